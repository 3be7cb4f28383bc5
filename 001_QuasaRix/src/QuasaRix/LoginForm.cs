/*
 * Login dialog that checks a username and password against the web service on a BackgroundWorker
 * and leaves the outcome in the public user and loginSuccessfull fields. OK starts the worker, and
 * DoWork calls Utils.MyWeblogGetBalance. The completion handler runs on the UI thread, logs the
 * result, saves the club id to the config file after the first successful login, and closes the
 * form. Kiosk mode fills in credentials from AppConst and clicks OK on load. Cancel ends the whole
 * process.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Linq;


namespace Quasarix
{
    public partial class LoginForm : Form
    {
        /// <summary>
        /// Lets LogToFile re-invoke itself through Control.Invoke when called off the UI thread.
        /// </summary>
        private delegate void ObjectDelegate(object obj);  // create new delegate

        public Userinfo user;
        public   bool loginSuccessfull;
        Config _config;

        public LoginForm(Config config)
        {
            _config = config;
            InitializeComponent();

            if (AppConst.TestMode) 
            {
                _textBoxUsername.Text = "404-airtest";
                _textBoxPassword.Text = "TEST_PASSWORD_PLACEHOLDER";
            }

            // Runs after the test-mode block, so kiosk credentials win when both flags are set.
            if (AppConst.kioskmode)
            {
                _textBoxUsername.Text = AppConst.argUsername;
                _textBoxPassword.Text = AppConst.argPassword;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            _toolStripStatusLabel.Text = "Kontakter myweblog...";
            GenericTools.Logger("Trying to log on " + _textBoxUsername.Text, AppConst.logfile);

            // only start fetching userbalance if backgroudworker is not busy
            if (!_backgroundWorkerLogon.IsBusy)
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is busy, hence
                // the IsBusy check above.
                _backgroundWorkerLogon.RunWorkerAsync();
            }
            else
            {
                MessageBox.Show("Pålogging pågår, vennligst vent");
            }
        }

        public void LogToFile(object message)
        {
            if (this.InvokeRequired)
            {
                // Create and invoke a new delegate specifically for the logging method,
                // since the call was made from another thread.
                ObjectDelegate stringDelegate = new ObjectDelegate(LogToFile);
                this.Invoke(stringDelegate, new object[] { message });
            }
            else
            {
                // When we reach here, the call has been made by the GUI thread
                // and thus is safe to assume that it can now execute the logging method.
                GenericTools.Logger((string)message, AppConst.logfile);
            }
        }

        private void _buttonAvbryt_Click(object sender, EventArgs e)
        {
            GenericTools.Logger("Cancel clicked. Quitting application", AppConst.logfile);
            // Exits the process, not just this dialog.
            Environment.Exit(0);
        }

        private void _backgroundWorkerLogon_DoWork(object sender, DoWorkEventArgs e)
        {
            string username = _textBoxUsername.Text;
            // A name without a dash gets the configured club id as a prefix: with club id "12",
            // "jdoe" is sent as "12-jdoe". A name that already contains a dash is sent unchanged.
            if (!username.Contains('-') && !string.IsNullOrEmpty(_config.MyWebLogClubId))
            {
                username = _config.MyWebLogClubId + "-" + username;
            }
            
            Userinfo tempUser = Utils.MyWeblogGetBalance(  AppConst.myWebLogServiceUrl, username,
                    _textBoxPassword.Text, _config.Baxnummer);

            // Hands the Userinfo to RunWorkerCompleted, which casts it back.
            e.Result = tempUser;
        }

        private void _backgroundWorkerLogon_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void _backgroundWorkerLogon_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            user = (Userinfo)e.Result;
            ObjectDelegate del;

            // A LoginErrorCode of 0 is treated as success; any other value takes the failure
            // branch.
            if (user.LoginErrorCode == 0)
            {
                del = new ObjectDelegate(LogToFile);
                del.Invoke(string.Format("User {0} ({1} {2}) successfully logged on.", user.Username, user.GivenName, user.Surname));
                loginSuccessfull = true;

                if (string.IsNullOrEmpty(_config.MyWebLogClubId))
                {
                    // update config file
                    _config.MyWebLogClubId = Regex.Match(user.Username, @"(.+?)-").Groups[1].Value;
                    GenericTools.SerializeToXml(_config, AppConst.ConfigFilePath);
                }
                // The form closes only on success; after it closes, the user and loginSuccessfull
                // fields are still readable.
                Close();
            }
            else
            {
                del = new ObjectDelegate(LogToFile);
                del.Invoke("Login failed. Error message: " + user.LoginErrorText);
                loginSuccessfull = false;
                // On failure the form stays open with the error text shown, so the user can retry.
                _toolStripStatusLabel.Text = user.LoginErrorText;
            }
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            GenericTools.Logger("Starting admin form", AppConst.logfile);
            Adminmode form = new Adminmode(_config);
            form.ShowDialog();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            if (AppConst.kioskmode)
            {
                // Fires the same handler as the OK button, so a kiosk login starts as soon as the
                // form loads.
                _buttonOK.PerformClick();
            }
        }
    }
}
