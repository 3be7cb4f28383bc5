/*
 * Diagnostic form with one button that fetches the balance for a fixed account through
 * Utils.MyWeblogGetBalance. It appends the username, names and balance to the text box.
 */
using System;
using System.Windows.Forms;

namespace Quasarix
{
    public partial class TestConsole : Form
    {
        Config _conofig; 
        public TestConsole(Config config)
        {
            InitializeComponent();
            _conofig = config;
        }

        private void _testConsoleButtonLogIn_Click(object sender, EventArgs e)
        {

            Userinfo user;
            // The call is made directly on the UI thread, so the form does not respond until the
            // service replies.
            user = Utils.MyWeblogGetBalance(AppConst.myWebLogServiceUrl, "404-airtest", "TEST_PASSWORD_PLACEHOLDER", "771111");

            _tetConsoleRichTextBoxMessages.AppendText("username: " + user.Username + Environment.NewLine);
            _tetConsoleRichTextBoxMessages.AppendText("givenname: " + user.GivenName + Environment.NewLine);
            _tetConsoleRichTextBoxMessages.AppendText("Surname: " + user.Surname + Environment.NewLine);
            _tetConsoleRichTextBoxMessages.AppendText("balance: " + user.BalanceString + Environment.NewLine);
        }
    }
}
