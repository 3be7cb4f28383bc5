/*
 * Exercises the login form against the fixture's account service. Tests in the "program"
 * collection share ProgramFixture and do not run in parallel. LogIn fills the private text boxes,
 * shows the form, fires the click handler directly and waits for the result. AppConst holds static
 * mode flags, so the constructor resets them for every test and the kiosk test restores its own
 * flag.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quasarix;
using Xunit;

namespace ProgramTests
{
    [Collection("program")]
    public class LoginTests
    {
        private readonly ProgramFixture _fixture;

        public LoginTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            // Static settings left over from other tests in the collection would change how the
            // form logs in.
            AppConst.kioskmode = false;
            AppConst.TestMode = false;
        }

        private static LoginForm LogIn(Config config, string username, string password)
        {
            LoginForm form = new LoginForm(config);
            Ui.Field<TextBox>(form, "_textBoxUsername").Text = username;
            Ui.Field<TextBox>(form, "_textBoxPassword").Text = password;
            form.Show();
            // The handler is invoked by name with a null sender, as the button would invoke it.
            Ui.Call(form, "button1_Click", null, System.EventArgs.Empty);
            // Waits until the form either hides itself or holds a user object, which covers both
            // success and failure.
            Ui.Until(() => !form.Visible || form.user != null);
            return form;
        }

        [Fact]
        public void FirstLoginGetsTheBalanceAndSavesTheClubId()
        {
            Config config = new Config { Baxnummer = "771111", TerminalType = "Point" };

            LoginForm form = LogIn(config, "404-airtest", "TEST_PASSWORD_PLACEHOLDER");

            Assert.True(form.loginSuccessfull);
            Assert.Equal("Test", form.user.GivenName);
            Assert.Equal(_fixture.MyWebLog.Members["404-airtest"].Balance, (decimal)form.user.Balance);
            // Reads the config file back to show that the club id was taken from the '404-' prefix
            // of the user name and saved.
            Config saved = (Config)GenericTools.DeSerializeFromXml(new Config(), AppConst.ConfigFilePath, false);
            Assert.Equal("404", saved.MyWebLogClubId);
        }

        [Fact]
        public void ClubIdIsPutInFrontOfAPlainUserName()
        {
            LoginForm form = LogIn(new Config { Baxnummer = "771111", MyWebLogClubId = "404" }, "airtest", "TEST_PASSWORD_PLACEHOLDER");

            Assert.True(form.loginSuccessfull);
            // A plain name combined with the configured club id 404 is sent as 404-airtest.
            Assert.Equal("404-airtest", form.user.Username);
        }

        [Fact]
        public void WrongPasswordShowsTheServicesMessage()
        {
            LoginForm form = LogIn(new Config { Baxnummer = "771111", MyWebLogClubId = "404" }, "404-airtest", "wrong");

            Assert.False(form.loginSuccessfull);
            Assert.Equal("Feil brukernavn eller passord", form.user.LoginErrorText);
            // The failure is also written to the log file.
            Assert.Contains("Login failed", File.ReadAllText(AppConst.logfile));
        }

        [Fact]
        public void AdminButtonOpensTheAdminFormFromTheRunningLogin()
        {
            LoginForm form = new LoginForm(new Config { Baxnummer = "771111" });
            string admin = null;
            // Both timers tick on the UI thread inside Application.Run. The click timer fires
            // once: it opens the admin form through its handler and closes the login form. The
            // close timer keeps polling the open forms for an Adminmode window, records its title
            // and closes it.
            Timer click = new Timer { Interval = 200 }, close = new Timer { Interval = 200 };
            click.Tick += (s, e) =>
            {
                click.Stop();
                Ui.Call(form, "button1_Click_1", null, System.EventArgs.Empty);
                form.Close();
            };
            close.Tick += (s, e) =>
            {
                Form open = Application.OpenForms.OfType<Adminmode>().FirstOrDefault();
                if (open != null)
                {
                    admin = open.Text;
                    open.Close();
                }
            };
            click.Start();
            close.Start();

            // Blocks until the login form closes, which ends the message loop the timers depend
            // on.
            Application.Run(form);
            close.Stop();

            // The admin window's title carries the configured Baxnummer.
            Assert.Equal("QuasaRix Admin - 771111", admin);
        }

        [Fact]
        public void KioskModeLogsInByItself()
        {
            AppConst.kioskmode = true;
            // In kiosk mode the form takes these credentials itself when shown, so no click is
            // made.
            AppConst.argUsername = "404-airtest";
            AppConst.argPassword = "TEST_PASSWORD_PLACEHOLDER";
            try
            {
                LoginForm form = new LoginForm(new Config { Baxnummer = "771111", MyWebLogClubId = "404" });
                form.Show();
                Ui.Until(() => !form.Visible);

                Assert.True(form.loginSuccessfull);
            }
            finally
            {
                // Reset even when the test fails, because the flag is static and would otherwise
                // carry into the next test.
                AppConst.kioskmode = false;
            }
        }
    }
}
