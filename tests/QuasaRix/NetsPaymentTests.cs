/*
 * Runs the payment form with the BaxiCtrl terminal type against a card terminal on a serial port
 * and a TCP host. Both are started per test in the constructor and stopped in Dispose. Pay logs in
 * through the account service, waits for the terminal id, enters an amount and presses pay while
 * answering message boxes. The tests then check the balance, the registered transaction, what the
 * host received, the status text, the log and the saved transaction file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FENSAREX.BAXI;
using QuasaRix.CardTerminal;
using Quasarix;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// The payment form with TerminalType Nets: BaxiCtrl against the card-terminal and host
    /// stand-ins (the test run loads the stand-in's pty shim).
    /// </summary>
    [Collection("program")]
    public class NetsPaymentTests : IDisposable
    {
        /// <summary>
        /// Shared across instances and incremented atomically, so each test gets its own port (the
        /// first is 61) and its own trace folder.
        /// </summary>
        private static int _nextPort = 60;
        private readonly ProgramFixture _fixture;
        private readonly QuasaRix.CardTerminal.CardTerminal _terminal = new QuasaRix.CardTerminal.CardTerminal();
        private readonly TerminalHost _host = new TerminalHost();
        private readonly Config _config;
        private Payment _form;

        public NetsPaymentTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            AppConst.kioskmode = true;
            AppConst.TerminalType = Payment.TerminalType.nets;
            int port = System.Threading.Interlocked.Increment(ref _nextPort);
            // Each terminal writes its trace in a folder of its own.
            AppConst.AppdataPath = fixture.Folder + "/nets" + port + "/";
            System.IO.Directory.CreateDirectory(AppConst.AppdataPath);
            _terminal.Start(SerialTransport.FormatPortName(port));
            // _host.Start(0) returns the port the host listens on, and that port becomes HostPort.
            _config = new Config { Baxnummer = "771111", TerminalType = "Nets", BetalingsterminalPort = "COM" + port, Baudrate = 9600, HostIpAddress = "127.0.0.1", HostPort = _host.Start(0) };
        }

        public void Dispose()
        {
            // The form's BaxiCtrl is disposed before the terminal and host are shut down. _form is
            // null when a test never reached Pay.
            if (_form != null)
                Ui.Field<BaxiCtrl>(_form, "_nets").Dispose();
            _terminal.Dispose();
            _host.Stop();
        }

        private List<string> Pay(string amount)
        {
            Userinfo user = Utils.MyWeblogGetBalance(AppConst.myWebLogServiceUrl, "404-airtest", "TEST_PASSWORD_PLACEHOLDER", "771111");
            _form = new Payment(user, _config);
            _form.Show();
            BaxiCtrl nets = Ui.Field<BaxiCtrl>(_form, "_nets");
            // Paying waits until the control has read a terminal id from the terminal.
            Ui.Until(() => nets.TerminalID != "");
            Ui.Field<TextBox>(_form, "_textBoxAmount").Text = amount;
            return Ui.AnsweringMessageBoxes(() =>
            {
                Ui.Call(_form, "_buttonPay_Click", null, EventArgs.Empty);
                // The first wait (2 s) sees the button become disabled as the payment starts. The
                // second (20 s) sees it come back when the payment ends. Waiting only for enabled
                // could return before the payment had begun.
                Ui.Until(() => !Ui.Field<Button>(_form, "_buttonPay").Enabled, 2000);
                Ui.Until(() => Ui.Field<Button>(_form, "_buttonPay").Enabled, 20000);
            });
        }

        [Fact]
        public void ApprovedPaymentThroughTheTerminalChangesTheBalance()
        {
            decimal before = _fixture.MyWebLog.Members["404-airtest"].Balance;

            Pay("75");

            Assert.Equal(before + 75m, _fixture.MyWebLog.Members["404-airtest"].Balance);
            var transaction = _fixture.MyWebLog.Transactions.Last();
            // An amount of 75 is registered as 7500, in hundredths.
            Assert.Equal("7500", transaction["amount"]);
            Assert.Equal("4321", transaction["CardLastFour"]);
            Assert.Equal("Visa", transaction["CardType"]);
            Assert.Equal(transaction["TransactionID"], _fixture.MyWebLog.Captures.Last()["TransactionID"]);
            // The host received exactly one authorisation line, carrying the terminal id and the
            // amount in hundredths.
            Assert.Equal("AUTH TID12345 7500", _host.Received.Single());
            Assert.Equal("Betaling utført.", Ui.Field<ToolStripStatusLabel>(_form, "_labelToolStripStatusLabelPayment").Text);
            Assert.Contains("Getting message from terminal: GODKJENT", System.IO.File.ReadAllText(AppConst.logfile));
            MyWeblogPayment record = ((List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(new List<MyWeblogPayment>(), AppConst.TransactionFile, false)).Last();
            // The receipt text from the terminal is kept in the saved record.
            Assert.Contains("KJØP NOK 75.00", record.ReplyFromTerminal);
            Assert.True(record.MyWeblogConfirmed);
        }

        [Fact]
        public void RefusedPaymentIsSavedAsAnAttempt()
        {
            // The terminal declines, so nothing may be registered and the attempt is saved with
            // PaymentRegistrationOk false.
            _terminal.Decline = true;
            int registered = _fixture.MyWebLog.Transactions.Count;

            Pay("75");

            Assert.Equal(registered, _fixture.MyWebLog.Transactions.Count);
            Assert.False(((List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(new List<MyWeblogPayment>(), AppConst.TransactionFile, false)).Last().PaymentRegistrationOk);
            Assert.Equal("Ikke kontakt med terminal eller betaling avvist", Ui.Field<ToolStripStatusLabel>(_form, "_labelToolStripStatusLabelPayment").Text);
        }
    }
}
