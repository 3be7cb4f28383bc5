/*
 * Drives the program's forms and jobs inside the test process: forms are built directly, their
 * private text boxes are filled and their click handlers are called through Ui. Results are
 * checked against the records MyWebLogServer keeps, the SMTP server's messages and files under the
 * fixture's folder. The private static Program.ReportCrashedPayments is reached by reflection.
 * Tests that expect message boxes run the handler inside Ui.AnsweringMessageBoxes, so modal boxes
 * are closed and their texts gathered. The collection shares static AppConst values and files, so
 * tests that set AppConst fields or delete files change them for the tests that run later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quasarix;
using Xunit;

namespace ProgramTests
{
    [Collection("program")]
    public class ProgramJobsTests
    {
        private readonly ProgramFixture _fixture;

        public ProgramJobsTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        private static void ReportCrashedPayments(Config config)
        {
            // Program is found by name in the assembly that holds LoginForm; an exception from the
            // job reaches the test wrapped in TargetInvocationException.
            typeof(LoginForm).Assembly.GetType("Quasarix.Program").GetMethod("ReportCrashedPayments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { config });
        }

        [Fact]
        public void ManualCreditIsRegisteredAndCapturedWithTheConfiguredPassword()
        {
            // The balance is read first and compared afterwards, so the test holds whatever
            // earlier tests left in the shared server.
            decimal before = _fixture.MyWebLog.Members["404-student"].Balance;
            // A CreditPassword that differs must leave the balance untouched; the second Config
            // leaves CreditPassword at its default, which the test expects to be accepted.
            Credit refused = new Credit(new Config { Baxnummer = "771111", CreditPassword = "not-the-password" });
            Ui.Field<TextBox>(refused, "_textBoxMWLid").Text = "404-student";
            Ui.Field<TextBox>(refused, "_textBoxAmount").Text = "100";
            Ui.Call(refused, "_buttonCredit_Click", null, EventArgs.Empty);
            Assert.Equal(before, _fixture.MyWebLog.Members["404-student"].Balance);

            Credit form = new Credit(new Config { Baxnummer = "771111" });
            Ui.Field<TextBox>(form, "_textBoxMWLid").Text = "404-student";
            // The assertion below expects "250,5" to be taken as 250.50, that is, with a comma as
            // the decimal separator.
            Ui.Field<TextBox>(form, "_textBoxAmount").Text = "250,5";

            Ui.Call(form, "_buttonCredit_Click", null, EventArgs.Empty);

            Assert.Equal(before + 250.50m, _fixture.MyWebLog.Members["404-student"].Balance);
            Assert.Equal("ManualUpdate", _fixture.MyWebLog.Transactions.Last()["CardType"]);
            // The ID must be "T000B", then the Baxnummer 771111, then "D" and twelve digits, and
            // the capture must carry the same ID as the registration.
            Assert.Matches("^T000B771111D[0-9]{12}$", _fixture.MyWebLog.Transactions.Last()["TransactionID"]);
            Assert.Equal(_fixture.MyWebLog.Transactions.Last()["TransactionID"], _fixture.MyWebLog.Captures.Last()["TransactionID"]);
        }

        [Fact]
        public void UnreadableCreditAmountGivesTheMessage()
        {
            // The count taken before the click shows that an unreadable amount registers no
            // transaction.
            int registered = _fixture.MyWebLog.Transactions.Count;
            Credit form = new Credit(new Config { Baxnummer = "771111" });
            Ui.Field<TextBox>(form, "_textBoxMWLid").Text = "404-student";
            Ui.Field<TextBox>(form, "_textBoxAmount").Text = "mye";
            form.Show();

            List<string> boxes = Ui.AnsweringMessageBoxes(() => Ui.Call(form, "_buttonCredit_Click", null, EventArgs.Empty));

            // The assertion passes if any gathered box text contains the message.
            Assert.Contains(boxes, b => b.Contains("Kjenner ikke igjen beløpet"));
            Assert.Equal(registered, _fixture.MyWebLog.Transactions.Count);
        }

        [Fact]
        public void TestConsoleShowsTheTestUsersFields()
        {
            TestConsole form = new TestConsole(new Config());

            // The login button is expected to log in the user 404-airtest; only the label of the
            // balance line is checked, because its value is not fixed.
            Ui.Call(form, "_testConsoleButtonLogIn_Click", null, EventArgs.Empty);

            string text = Ui.Field<RichTextBox>(form, "_tetConsoleRichTextBoxMessages").Text;
            Assert.Contains("username: 404-airtest", text);
            Assert.Contains("givenname: Test", text);
            Assert.Contains("Surname: Flyger", text);
            Assert.Contains("balance: ", text);
        }

        [Fact]
        public void AdminReportListsPaymentsAndAttempts()
        {
            // Deleting the file first means the report counts exactly the two saves below.
            File.Delete(AppConst.TransactionFile);
            Utils.SaveTransaction(new MyWeblogPayment { Username = "404-airtest", Amount = "15050", PaymentRegistrationOk = true, MyWeblogConfirmed = true, TransactionId = "T1B771111D1" }, AppConst.TransactionFile);
            // A save with PaymentRegistrationOk false is expected to appear as an attempt, listed
            // with its username.
            Utils.SaveTransaction(new MyWeblogPayment { Username = "404-student", PaymentRegistrationOk = false }, AppConst.TransactionFile);

            // The report is read straight after construction without showing the form, so
            // Adminmode must build it in its constructor.
            string report = Ui.Field<TextBox>(new Adminmode(new Config { Baxnummer = "771111" }), "_textBoxReport").Text;

            Assert.Contains("15050", report);
            Assert.Contains("T1B771111D1", report);
            Assert.Contains("404-student", report);
            Assert.Contains("Forsøk", report);
            Assert.Contains("2 transaksjoner", report);
        }

        [Fact]
        public void CrashedPaymentsAreMailedToTheAdminAndCleared()
        {
            // One failed payment with an error message is written to failedPayments, the file the
            // job reads.
            GenericTools.SerializeToXml(new List<MyWeblogPayment> { new MyWeblogPayment { Username = "404-airtest", Amount = "9900", ErrorMessage = "Feil brukernavn eller passord" } }, AppConst.failedPayments);

            ReportCrashedPayments(new Config { AdminEmailAddress = "admin@club.example", smtpServer = "127.0.0.1" });

            string mail = _fixture.Smtp.Messages.Last();
            Assert.Contains("admin@club.example", mail);
            // The body is taken after the first blank line, its lines are joined and then
            // Base64-decoded as UTF-8, so the test expects a single Base64 body that holds the
            // payment list as XML.
            string body = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mail.Substring(mail.IndexOf("\n\n") + 2).Split('\n'))));
            Assert.Contains("<Amount>9900</Amount>", body);
            Assert.Contains("Feil brukernavn eller passord", body);
            // After the mail is sent, the file must hold an empty list.
            Assert.Empty((List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(new List<MyWeblogPayment>(), AppConst.failedPayments, false));
        }

        [Fact]
        public void CrashedPaymentsWithoutMailSettingsGiveTheMessageAndStay()
        {
            GenericTools.SerializeToXml(new List<MyWeblogPayment> { new MyWeblogPayment { Username = "404-airtest", Amount = "9900" } }, AppConst.failedPayments);

            // An empty Config has no admin address and no SMTP server, so the job is expected to
            // show a box and keep the payment.
            List<string> boxes = Ui.AnsweringMessageBoxes(() => ReportCrashedPayments(new Config()));

            // Either of the two message texts counts as a pass.
            Assert.Contains(boxes, b => b.Contains("Sjekk config") || b.Contains("feilmeldinger som skal sendes til admin"));
            Assert.Single((List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(new List<MyWeblogPayment>(), AppConst.failedPayments, false));
            Assert.Contains("payments that no have been updated", File.ReadAllText(AppConst.logfile));
        }

        [Fact]
        public void ConfigFormSavesWhatIsEdited()
        {
            Config config = new Config { Baxnummer = "000000", TerminalType = "Point" };
            ConfigForm form = new ConfigForm(config);
            PropertyGrid grid = Ui.Field<PropertyGrid>(form, "_grid");
            // The value is set through TypeDescriptor on the grid's SelectedObject, the way the
            // grid's own editor sets it, so the test works whatever object the grid shows.
            System.ComponentModel.TypeDescriptor.GetProperties(grid.SelectedObject)["Baxnummer"].SetValue(grid.SelectedObject, "654321");

            Ui.Call(form, "_buttonSave_Click", null, EventArgs.Empty);

            // The file is read back from ConfigFilePath in the fixture's folder, so the save must
            // write there.
            Assert.Equal("654321", ((Config)GenericTools.DeSerializeFromXml(new Config(), AppConst.ConfigFilePath, false)).Baxnummer);
        }

        [Fact]
        public void HelpAboutShowsTheProgramsVersion()
        {
            // These are static AppConst settings, so they stay set for the tests that run later in
            // the collection.
            AppConst.kioskmode = true;
            AppConst.TerminalType = Payment.TerminalType.point;
            Payment form = new Payment(new Userinfo { Username = "404-airtest" }, new Config { Baxnummer = "771111" });
            form.Show();
            string about = null;
            // The timer ticks on this thread while the about box runs its modal loop; it records
            // the box's first control text and closes the box, which lets the handler return.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                AboutBox box = Application.OpenForms.OfType<AboutBox>().FirstOrDefault();
                if (box != null)
                {
                    about = box.Controls[0].Text;
                    box.Close();
                }
            };
            timer.Start();

            Ui.Call(form, "_omToolStripMenuItem1_Click", null, EventArgs.Empty);
            // If the about box were not shown modally, the call would return before any tick and
            // about would stay null.
            timer.Stop();

            // The expected text is the program name followed by the assembly version in its
            // four-part Version.ToString form.
            Assert.Equal("QuasaRix " + typeof(Payment).Assembly.GetName().Version, about);
        }
    }
}
