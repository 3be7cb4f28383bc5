/*
 * Drives QuasaRix.Payment, a different class from Quasarix.Payment, against the fixture's network
 * terminal, account service and receipt service. The fixture outlives each test, so the
 * constructor resets the terminal's outcome and card product every time, while _config is new for
 * each test instance. Tests make a payment, then check the amount registered after the credit-card
 * fee, the message boxes and the posts the receipt service received. They also cover the follow-up
 * actions: mailing and printing the receipt, end of day, and fetching the last receipt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quasarix;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// The newer version's payment form (QuasaRix.Payment) against the network terminal, myWebLog
    /// and receipt service stand-ins, created as Main creates a payment form.
    /// </summary>
    [Collection("program")]
    public class NewerPaymentTests
    {
        private readonly ProgramFixture _fixture;
        private readonly Config _config;

        public NewerPaymentTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            AppConst.kioskmode = true;
            // CreditcardCut 1.6 is the percentage fee taken on credit-card payments. It produces
            // the 24, 1016.26 and 508.13 figures below.
            _config = new Config { Baxnummer = "771111", TerminalAddress = fixture.Terminal.Url, DoCutCreditcard = true, CreditcardCut = 1.6, SendToCentralLogging = true };
            fixture.Terminal.Outcome = "Approved";
            fixture.Terminal.CardProduct = "Visa";
        }

        private QuasaRix.Payment Form(double balance = 0)
        {
            Userinfo user = Quasarix.Utils.MyWeblogGetBalance(AppConst.myWebLogServiceUrl, "404-airtest", "TEST_PASSWORD_PLACEHOLDER", "771111");
            // Zero keeps the balance the service returned. Any other value overrides it, as the
            // fee menu test needs a debt of 1000.
            if (balance != 0)
                user.Balance = balance;
            QuasaRix.Payment form = new QuasaRix.Payment(user, _config);
            form.Show();
            // Lets the form handle the messages pending from Show before the test touches it.
            Application.DoEvents();
            return form;
        }

        private static List<string> Pay(QuasaRix.Payment form, string amount)
        {
            Ui.Field<TextBox>(form, "_textBoxAmount").Text = amount;
            return Ui.AnsweringMessageBoxes(() =>
            {
                Ui.Call(form, "_buttonPay_Click", null, EventArgs.Empty);
                // Done when the pay button is enabled and the control box is back, with up to 20 s
                // allowed for the terminal round trip.
                Ui.Until(() => Ui.Field<Button>(form, "_buttonPay").Enabled && form.ControlBox, 20000);
            });
        }

        private static string Status(QuasaRix.Payment form)
        {
            return Ui.Field<ToolStripStatusLabel>(form, "_labelToolStripStatusLabelPayment").Text;
        }

        private List<KeyValuePair<string, string>> PostsSince(int count)
        {
            // Takes a snapshot under a lock on the list, skipping the posts counted before the
            // action, so only this test's posts are checked.
            lock (_fixture.Receipts.Posts)
                return _fixture.Receipts.Posts.Skip(count).ToList();
        }

        [Fact]
        public void CreditCardPaymentIsRegisteredLessTheFeeWithNoticeAndCentralLog()
        {
            decimal before = _fixture.MyWebLog.Members["404-airtest"].Balance;
            int posts = _fixture.Receipts.Posts.Count;
            QuasaRix.Payment form = Form();

            List<string> boxes = Pay(form, "1500");

            // 1500 less 1.6 % (24) leaves 1476. That is registered in hundredths as 147600 and
            // reported in a message box as a fee of 24.
            Assert.Equal("147600", _fixture.MyWebLog.Transactions.Last()["amount"]);
            Assert.Equal("Visa", _fixture.MyWebLog.Transactions.Last()["CardType"]);
            Assert.Equal(before + 1476m, _fixture.MyWebLog.Members["404-airtest"].Balance);
            Assert.Equal("Betaling gjennomført", Status(form));
            Assert.Contains(boxes, b => b.Contains("Gebyret utgjorde 24"));
            List<KeyValuePair<string, string>> log = PostsSince(posts);
            Assert.Contains(log, p => p.Key == "/api/QuasaRixLog/worldline/info" && p.Value.Contains("Approved"));
            // The central log receives the terminal outcome and the account post with AmountCut
            // 2400, which is the fee in hundredths.
            Assert.Contains(log, p => p.Key == "/api/QuasaRixLog/myweblog/info" && p.Value.Contains("\"AmountCut\":\"2400\""));
            Assert.True(Ui.Field<GroupBox>(form, "_groupboxReceipt").Enabled);
        }

        [Fact]
        public void BankAxeptPaymentHasNoFeeAndNoCentralLogWhenItIsOff()
        {
            _fixture.Terminal.CardProduct = "BankAxept";
            _config.SendToCentralLogging = false;
            int posts = _fixture.Receipts.Posts.Count;
            QuasaRix.Payment form = Form();

            // A comma decimal amount: 19,99 is registered as 1999, with no fee cut for this card
            // product.
            List<string> boxes = Pay(form, "19,99");

            Assert.Equal("1999", _fixture.MyWebLog.Transactions.Last()["amount"]);
            Assert.Empty(boxes);
            // SendToCentralLogging is off, so the receipt service receives no posts at all.
            Assert.Empty(PostsSince(posts));
        }

        [Theory]
        [InlineData("Cancelled")]
        [InlineData("Declined")]
        public void PaymentNotApprovedIsNotRegistered(string outcome)
        {
            _fixture.Terminal.Outcome = outcome;
            int registered = _fixture.MyWebLog.Transactions.Count;
            QuasaRix.Payment form = Form();

            Pay(form, "100");

            Assert.Equal(registered, _fixture.MyWebLog.Transactions.Count);
            // The status shows the outcome text as given, and ProcessingPayment is cleared again.
            Assert.Equal(outcome, Status(form));
            Assert.False(_config.ProcessingPayment);
        }

        [Fact]
        public void FeeMenuItemsGrossUpTheAmountAndTheNoticeShowsTheRate()
        {
            // With a balance of -1000, the gross-up menu item finds the amount that leaves 1000
            // after the fee: 1000 / (1 - 0.016) = 1016.26.
            QuasaRix.Payment form = Form(-1000);

            Assert.Contains("(1.60 %)", Ui.Field<RichTextBox>(form, "_richTextBoxDisclaimer").Text.Replace(',', '.'));
            List<string> boxes = Ui.AnsweringMessageBoxes(() => Ui.Call(form, "beregnBeløpInklToolStripMenuItem_Click", null, EventArgs.Empty));
            // Commas are swapped for dots so the check holds under any culture.
            Assert.Equal("1016.26", Ui.Field<TextBox>(form, "_textBoxAmount").Text.Replace(',', '.'));
            Assert.Single(boxes);

            Ui.Field<TextBox>(form, "_textBoxAmount").Text = "500";
            Ui.AnsweringMessageBoxes(() => Ui.Call(form, "leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem_Click", null, EventArgs.Empty));
            // The same gross-up applied to a typed amount: 500 / 0.984 = 508.13.
            Assert.Equal("508.13", Ui.Field<TextBox>(form, "_textBoxAmount").Text.Replace(',', '.'));
        }

        [Fact]
        public void ReceiptIsSentByMail()
        {
            QuasaRix.Payment form = Form();
            Pay(form, "100");
            // Counted after the payment, so the single mail post found is the one the send button
            // made.
            int posts = _fixture.Receipts.Posts.Count;
            Ui.Field<TextBox>(form, "_textBoxReceiptMailAdress").Text = "pilot@club.example";

            Ui.Call(form, "button1_Click", null, EventArgs.Empty);
            Ui.Until(() => Status(form).StartsWith("Kvittering sendt"));

            KeyValuePair<string, string> mail = PostsSince(posts).Single(p => p.Key == "/api/pdf/generate-and-send");
            Assert.Contains("pilot@club.example", mail.Value);
            Assert.Contains("NOK 100,00", mail.Value);
        }

        [Fact]
        public void ReceiptIsPrinted()
        {
            QuasaRix.Payment form = Form();
            Pay(form, "100");
            // Folders where the PDF printer writes its output. The first one depends on HOME.
            string[] folders = { Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "/root", "PDF"), "/var/spool/cups-pdf/ANONYMOUS" };
            // Set one second back so a file stamped at the same moment as the click still counts.
            DateTime start = DateTime.Now.AddSeconds(-1);
            Func<bool> printed = () => folders.Where(Directory.Exists).SelectMany(f => Directory.GetFiles(f, "*.pdf")).Any(f => File.GetLastWriteTime(f) > start);
            ComboBox printers = Ui.Field<ComboBox>(form, "_comboBoxPrinters");
            // With no printer chosen, the button only sets the status.
            printers.SelectedIndex = -1;
            Ui.Call(form, "_buttonPrint_Click", null, EventArgs.Empty);
            Assert.Equal("Velg en skriver", Status(form));
            printers.SelectedItem = "Kvittering";

            Ui.Call(form, "_buttonPrint_Click", null, EventArgs.Empty);

            // Passes once a new PDF appears within 30 s.
            Assert.True(Ui.Until(printed, 30000));
            Assert.Equal("Kvittering sendt til skriver", Status(form));
        }

        [Fact]
        public void EndOfDayGivesTheMerchantReceiptAndLatestPaymentTheCustomerReceipt()
        {
            QuasaRix.Payment form = Form();
            Pay(form, "123");

            Ui.AnsweringMessageBoxes(() =>
            {
                Ui.Call(form, "dagsavslutningToolStripMenuItem_Click", null, EventArgs.Empty);
                Ui.Until(() => Ui.Field<string>(form, "_receipt").StartsWith("DAGSOPPGJØR"));
            }, DialogResult.Yes);
            Assert.Contains("TOTALT NOK", Ui.Field<string>(form, "_receipt"));

            Ui.Call(form, "hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem_Click", null, EventArgs.Empty);
            // The last-payment receipt replaces _receipt and shows the 123,00 paid above.
            Ui.Until(() => Ui.Field<string>(form, "_receipt").StartsWith("KVITTERING"));
            Assert.Contains("KJØP NOK 123,00", Ui.Field<string>(form, "_receipt"));
        }
    }
}
