/*
 * Exercises Quasarix.Payment with the Point terminal type, whose terminal object is reached
 * through the form's _point field. Form logs the member in, optionally swaps in a wrong password
 * for the later registration, and shows the form. Pay enters the amount and presses pay while
 * answering message boxes. The tests read results from the fixture's account service, the form's
 * labels, and the saved XML files of transactions and failed payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Quasarix;
using Xunit;

namespace ProgramTests
{
    [Collection("program")]
    public class PointPaymentTests
    {
        private readonly ProgramFixture _fixture;
        private readonly Config _config = new Config { Baxnummer = "771111", TerminalType = "Point" };

        public PointPaymentTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            // Kiosk mode keeps the idle-exit worker from ending the test run.
            AppConst.kioskmode = true;
            AppConst.TerminalType = Payment.TerminalType.point;
        }

        /// <summary>
        /// The balance is fetched with the right password and only then is the user's password
        /// replaced, so just the registration after payment can fail.
        /// </summary>
        private Payment Form(string password = "TEST_PASSWORD_PLACEHOLDER")
        {
            Userinfo user = Utils.MyWeblogGetBalance(AppConst.myWebLogServiceUrl, "404-airtest", "TEST_PASSWORD_PLACEHOLDER", "771111");
            user.Password = password;
            Payment form = new Payment(user, _config);
            form.Show();
            return form;
        }

        private static List<string> Pay(Payment form, string amount)
        {
            Ui.Field<TextBox>(form, "_textBoxAmount").Text = amount;
            return Ui.AnsweringMessageBoxes(() =>
            {
                Ui.Call(form, "_buttonPay_Click", null, EventArgs.Empty);
                // The pay button is enabled again when payment handling is over.
                Ui.Until(() => Ui.Field<Button>(form, "_buttonPay").Enabled);
            });
        }

        private static List<MyWeblogPayment> Saved(string file)
        {
            // Deserializes the whole XML list from file on each call, so counts reflect what the
            // form has written so far.
            return (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(new List<MyWeblogPayment>(), file, false);
        }

        private static string Status(Payment form)
        {
            return Ui.Field<ToolStripStatusLabel>(form, "_labelToolStripStatusLabelPayment").Text;
        }

        [Fact]
        public void ApprovedPaymentIsRegisteredCapturedAndSaved()
        {
            decimal before = _fixture.MyWebLog.Members["404-airtest"].Balance;
            int saved = Saved(AppConst.TransactionFile).Count;
            Payment form = Form();

            // Comma decimal: 150,50 is added as 150.50 and registered as 15050.
            Pay(form, "150,50");

            Assert.Equal(before + 150.50m, _fixture.MyWebLog.Members["404-airtest"].Balance);
            var transaction = _fixture.MyWebLog.Transactions.Last();
            Assert.Equal("15050", transaction["amount"]);
            Assert.Equal("4321", transaction["CardLastFour"]);
            // T, six digits, B, the Baxnummer 771111, D and twelve digits.
            Assert.Matches("^T[0-9]{6}B771111D[0-9]{12}$", transaction["TransactionID"]);
            Assert.Equal(transaction["TransactionID"], _fixture.MyWebLog.Captures.Last()["TransactionID"]);
            Assert.Equal("Betaling utført.", Status(form));
            // The balance label uses two decimals with a dot, independent of culture.
            Assert.Equal((before + 150.50m).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), Ui.Field<Label>(form, "_labelSaldoAmount").Text);
            MyWeblogPayment record = Saved(AppConst.TransactionFile).Last();
            Assert.Equal(saved + 1, Saved(AppConst.TransactionFile).Count);
            Assert.True(record.MyWeblogConfirmed);
            Assert.Equal(4321, record.CardLastFour);
            // The saved record holds the same batch number as the registered transaction, stored
            // as an int.
            Assert.Equal(int.Parse(transaction["TerminalBatchNumber"]), record.TerminalBatchNumber);
            Assert.Contains("Getting message from terminal: TAST PIN", System.IO.File.ReadAllText(AppConst.logfile));
        }

        [Fact]
        public void BatchWithLettersIsBookedAs000()
        {
            Payment form = Form();
            PAYPOINTAPILib.paypoint point = Ui.Field<PAYPOINTAPILib.paypoint>(form, "_point");
            // Sets the terminal object's result and receipt text by reflection, as if a payment
            // had just finished.
            typeof(PAYPOINTAPILib.paypoint).GetProperty("result").SetValue(point, (short)32);
            typeof(PAYPOINTAPILib.paypoint).GetProperty("printNormal").SetValue(point, "BAX: Point0000-1 *****4321 REF:12AB34      SEQ: 017\n");
            // Disabled as it would be during a payment, so the handler's re-enabling can be seen.
            Ui.Field<Button>(form, "_buttonPay").Enabled = false;

            // Calls the return handler directly instead of running a payment.
            Ui.AnsweringMessageBoxes(() => Ui.Call(form, "_point_OnReturn"));

            // With letters in the receipt line's reference, the registered batch number is 000.
            Assert.Equal("000", _fixture.MyWebLog.Transactions.Last()["TerminalBatchNumber"]);
            Assert.True(Ui.Field<Button>(form, "_buttonPay").Enabled);
        }

        [Fact]
        public void RefusedPaymentIsSavedAsAnAttempt()
        {
            int registered = _fixture.MyWebLog.Transactions.Count;
            Payment form = Form();
            // Set after the form is created and cleared in finally, so only this payment is
            // declined and later tests are not.
            Environment.SetEnvironmentVariable("PAYPOINT_DECLINE", "1");
            try
            {
                Pay(form, "200");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PAYPOINT_DECLINE", null);
            }

            Assert.Equal(registered, _fixture.MyWebLog.Transactions.Count);
            MyWeblogPayment attempt = Saved(AppConst.TransactionFile).Last();
            Assert.False(attempt.PaymentRegistrationOk);
            // The attempt is saved with the member's user name even though nothing was registered.
            Assert.Equal("404-airtest", attempt.Username);
            Assert.Equal("Ikke kontakt med terminal eller betaling avvist", Status(form));
        }

        [Fact]
        public void FailedRegistrationIsKeptWithTheServicesMessage()
        {
            Payment form = Form("not-the-password");

            List<string> boxes = Pay(form, "99");

            // A registration refused by the service ends up in the failedPayments file with its
            // message, and the amount 99 is stored as 9900.
            MyWeblogPayment failed = Saved(AppConst.failedPayments).Last();
            Assert.False(failed.PaymentRegistrationOk);
            Assert.Equal("Feil brukernavn eller passord", failed.ErrorMessage);
            Assert.Equal("9900", failed.Amount);
            // Either of two message box texts is accepted.
            Assert.Contains(boxes, b => b.Contains("Saldooppdatering feilet") || b.Contains("myWebLog kunne ikke oppdateres"));
        }

        /// <summary>
        /// A non-number, 0,99 and 10000 are each refused before anything is sent.
        /// </summary>
        [Theory]
        [InlineData("tusen")]
        [InlineData("0,99")]
        [InlineData("10000")]
        public void AmountsOutsideTheRulesAreNotSent(string amount)
        {
            int registered = _fixture.MyWebLog.Transactions.Count;
            Payment form = Form();
            Ui.Field<TextBox>(form, "_textBoxAmount").Text = amount;

            List<string> boxes = Ui.AnsweringMessageBoxes(() => Ui.Call(form, "_buttonPay_Click", null, EventArgs.Empty));

            // Exactly one message box appears, the pay button stays enabled and no transaction is
            // registered.
            Assert.Single(boxes);
            Assert.True(Ui.Field<Button>(form, "_buttonPay").Enabled);
            Assert.Equal(registered, _fixture.MyWebLog.Transactions.Count);
        }
    }
}
