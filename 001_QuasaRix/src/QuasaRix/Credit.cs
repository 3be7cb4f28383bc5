/*
 * Form for a manual credit: it takes an account id and an amount, then registers and captures a
 * transaction on the web service using the credit password from Config.
 */
using System;
using System.Windows.Forms;
using System.Globalization;

namespace Quasarix
{
    public partial class Credit : Form
    {
        Config _config;

        public Credit(Config config)
        {
            InitializeComponent();
            _config = config;
        }

        private void _buttonCredit_Click(object sender, EventArgs e)
        {
            Userinfo u = new Userinfo();
            u.Username = _textBoxMWLid.Text;
            u.Password = _config.CreditPassword;
            double doubleAmount;

            // Commas become dots before an invariant-culture parse, so "12,50" and "12.50" both
            // yield 12.5.
            if(double.TryParse(_textBoxAmount.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out doubleAmount))
            {
                // Amount is sent in hundredths: 12.5 becomes 1250.
                int amount = (int) Math.Round(doubleAmount * 100);
                TransId _id = new TransId("000", _config.Baxnummer);
                string pan = "9999";
                string batchnumber = "000";
                string cardtype = "ManualUpdate";

                MyWeblogPayment payment = Utils.MyWeblogRegisterTransaction(u, _config, amount.ToString(), _id.CreateId(), pan, batchnumber, cardtype);
                // Capture needs the TransactionId returned by the registration call, so the two
                // calls must stay in this order.
                Utils.MyWeblogRegisterCapture(u, _config, amount.ToString(), payment.TransactionId);
            }
            else
            {
                // Unparseable input is only logged and shown; no request is sent.
                GenericTools.Logger("Wrong amount entered in textbox: " + _textBoxAmount.Text, AppConst.logfile);
                MessageBox.Show("Kjenner ikke igjen beløpet - vennligst sjekk.", "Feil", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
