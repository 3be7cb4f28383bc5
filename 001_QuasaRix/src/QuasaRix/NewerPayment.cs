/*
 * Runs one user's card payment window. It shows the user's name and balance, sends the entered
 * amount to the payment terminal and, on approval, registers the amount less any credit card fee
 * as a MyWeblog transaction before showing the new balance. While the terminal call is pending,
 * the shared Config is saved with ProcessingPayment set, and it is saved again once the call
 * returns. Terminal receipts are kept in _receipt for the mail and print buttons. A background
 * worker ends the program after inactivity.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using Quasarix;

namespace QuasaRix
{
    public partial class Payment : Form
    {
        private Userinfo _currentUser;
        private Config _config;
        /// <summary>
        /// Amount sent to the terminal, in øre. It is reset to 0 at the start of every pay click.
        /// </summary>
        private int _amountInOreToBePaid;
        /// <summary>
        /// Net øre credited to MyWeblog: the approved amount minus _cutAmount. It stays 0 unless
        /// the terminal approved, and it gates the fee popup at the end of the click.
        /// </summary>
        private int _amountInOrePaid;
        private TransId _transactionId;
        /// <summary>
        /// Card product name from the terminal reply, trimmed. It is compared case-insensitively
        /// with bankaxept to decide whether the fee applies.
        /// </summary>
        private string _issuerName;

        /// <summary>
        /// Start of the idle period. The background worker ends the program once this time plus
        /// AppConst.IdleTimeInSecsBeforeClosing has passed, and a pay click resets it.
        /// </summary>
        private DateTime _lastActivity = DateTime.Now;
        /// <summary>
        /// Plain-text receipt from the latest terminal reply that asked for printing. The mail and
        /// print handlers use it.
        /// </summary>
        private String _receipt = "";
        private static int _maxAmount = 25000; // Default max amount payment limit
        private int _cutAmount = 0; // Amount in øre cut for creditcard fee
        /// <summary>
        /// The static _maxAmount is initialised before instance fields, so this is 2,500,000 øre.
        /// It is fixed when the form is constructed.
        /// </summary>
        private int _maxAmountInOre = _maxAmount * 100;

        /// <summary>
        /// Takes the looked-up user and the shared Config instance. This form also writes that
        /// instance back to disk.
        /// </summary>
        public Payment(Userinfo user, Config config)
        {

            _config = config;
            _currentUser = user;

            // The designer part of the class creates the controls, so every label assignment has
            // to come after this call.
            InitializeComponent();

            // Fill in username, name, balance etc
            _labelName.Text = string.Format("{0} {1}", user.GivenName, user.Surname);
            _labelSaldoAmount.Text = user.Balance.ToString();
            _labelBrukernavn.Text = user.Username;
            _labelToolStripStatusLabelPayment.Text = "Klar til betaling";

            // Fill in negative balance og payment textbox
            if (user.Balance < 0)
                _textBoxAmount.Text = Math.Abs(user.Balance).ToString();

            // Start backgroundworker to monitor idle time
            _BWAppExit.RunWorkerAsync();

        }


        /// <summary>
        /// Sets the fixed size and fills the fee disclaimer only when the fee is switched on and
        /// above zero. It then lists the installed printers.
        /// </summary>
        private void Payment_Load(object sender, EventArgs e)
        {
            // Sample amount in kroner for the disclaimer. With a CreditcardCut of 2, the text
            // shows a fee of 30.00 and a credit of 1470.00.
            int thePayAmount = 1500;

            if (_config.DoCutCreditcard && _config.CreditcardCut > 0)
            {
                this.MaximumSize = new Size(330, 550);
                this.MinimumSize = new Size(330, 550);

                _richTextBoxDisclaimer.Clear();
                _richTextBoxDisclaimer.SelectionFont = new Font("Segoe UI", 9f, FontStyle.Bold);
                _richTextBoxDisclaimer.SelectionColor = Color.DarkRed;
                _richTextBoxDisclaimer.AppendText(
                    $"Ved bruk av kredittkort trekkes klubbens gebyr ({_config.CreditcardCut:F2} %) fra beløpet som registreres i MWL.\n\n");

                _richTextBoxDisclaimer.SelectionFont = new Font("Segoe UI", 9f, FontStyle.Regular);
                _richTextBoxDisclaimer.AppendText(
                    $"Eks: Betales {thePayAmount} kr med MasterCard/ApplePay etc trekkes {thePayAmount * (_config.CreditcardCut/100):F2}, og saldo oppdateres med kr {thePayAmount-(thePayAmount * (_config.CreditcardCut/100)):F2}\n\n");

                _richTextBoxDisclaimer.SelectionFont = new Font("Segoe UI", 9f, FontStyle.Bold);
                _richTextBoxDisclaimer.AppendText("Vanlig bankkort (BankAxept) gir ingen gebyr.");

                // The fee panel and the two gross-up menu items stay hidden unless the fee is
                // active.
                _groupBoxGebyr.Visible = true;

                beregnBeløpInklToolStripMenuItem.Visible = true;

                leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Visible = true;
            }



            // Populate printers combobox
            try
            {
                // An exception while listing printers disables the print button instead of failing
                // the load.
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    _comboBoxPrinters.Items.Add(printer);
                }

                // Set default selected printer
                PrinterSettings settings = new PrinterSettings();
                string defaultPrinter = settings.PrinterName;

                // The default printer is preselected only if it appears in the installed list.
                // Otherwise nothing is selected, and printing asks the user to choose one.
                if (_comboBoxPrinters.Items.Contains(defaultPrinter))
                {
                    _comboBoxPrinters.SelectedItem = defaultPrinter;
                }
            }
            catch (Exception)
            {
                _buttonPrint.Enabled = false;
                LogToFile("Error getting printers");
            }

        }


        #region MadeOverridable
        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-enters itself through Invoke,
        /// which waits until the UI thread has run it. The message must be a string or null because
        /// it is cast.
        /// </summary>
        public void UpdateBalanceInfoGUI(object message)
        {

            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                ObjectDelegate d = new ObjectDelegate(UpdateBalanceInfoGUI);
                this.Invoke(d, new object[] { message });
            }
            else
            {
                this._labelToolStripStatusLabelPayment.Text = "Ny saldo: " + (string)message;
                this._labelSaldoAmount.Text = (string)message;
            }
        }
        /// <summary>
        /// Uses the same thread marshalling as UpdateBalanceInfoGUI but sets only the status text.
        /// </summary>
        public void UpdateToolStripStatus(object message)
        {
            if (this.InvokeRequired)
            {
                ObjectDelegate d = new ObjectDelegate(UpdateToolStripStatus);
                this.Invoke(d, new object[] { message });
            }
            else
                this._labelToolStripStatusLabelPayment.Text = (string)message;
        }

        /// <summary>
        /// Marshals to the UI thread before writing, so log lines from other threads are written on
        /// the form's thread.
        /// </summary>
        public void LogToFile(object message)
        {
            if (this.InvokeRequired)
            {
                ObjectDelegate d = new ObjectDelegate(LogToFile);
                this.Invoke(d, new object[] { message });
            }
            else
                GenericTools.Logger((string)message, AppConst.logfile, _config);

        }

        /// <summary>
        /// One signature shared by the three marshalling helpers, so each can pass itself to
        /// Invoke.
        /// </summary>
        private delegate void ObjectDelegate(object obj);





        #endregion

        /// <summary>
        /// Handles one payment attempt from start to finish. It validates the amount and calls the
        /// terminal. On approval it works out the fee and registers the net amount. Finally it
        /// restores the controls and the config flag. Every path ends at the fee popup check.
        /// </summary>
        private async void _buttonPay_Click(object sender, EventArgs e)
        {
            var utils = new Utils();

            // Clears state from the previous attempt so the receipt group, fee and popup reflect
            // only this click.
            _groupboxReceipt.Enabled = false;
            _lastActivity = DateTime.Now;
            _amountInOreToBePaid = 0;
            _amountInOrePaid = 0;
            _receipt = "";
            _issuerName = "";
            _transactionId = null;
            _cutAmount = 0;

            // Parse amount in textbox
            if (Double.TryParse(_textBoxAmount.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double amount))
            {
                GenericTools.Logger("Trying to perform payment. Amount: " + amount, AppConst.logfile, _config);

                // Rounded to whole øre, so 4.35 (434.99999... in binary) becomes 435.
                int amountInOre = (int)Math.Round(amount * 100);

                // The accepted range runs from 100 øre (1 kr) to _maxAmountInOre inclusive. For
                // example, 0.99 becomes 99 øre and is rejected.
                if (amountInOre >= 100 && amountInOre <= _maxAmountInOre)
                {
                    _amountInOreToBePaid = amountInOre;

                    _labelToolStripStatusLabelPayment.Text = "Utfør betaling på terminal";
                    // The close box and pay button stay disabled until the terminal call returns,
                    // so a second request cannot start meanwhile.
                    ControlBox = false; // Disable close button while payment is processing
                    _buttonPay.Enabled = false;

                    TerminalClient terminalClient = new TerminalClient(_config);

                    GenericTools.Logger("Sending payment request to terminal for user " + _currentUser.Username, "", _config);

                    // Save config to indicate payment in progress and also save the id of the requesting user
                    _config.ProcessingPayment = true;
                    _config.LastUserLoggedOn = _currentUser.Username;
                    // Saved before the await, so the flag and the requesting user are on disk
                    // while the terminal is busy.
                    GenericTools.SerializeToXml( _config, AppConst.ConfigFilePath);

                    // A null result means no usable reply. The flag is still cleared below, and
                    // the status then reads that the payment was not carried out.
                    JObject terminalResponse = await terminalClient.ProcessPayment(amountInOre, _currentUser.Username);

                    if (terminalResponse != null)
                    {
                        var responseLogObject = new
                        {
                            Date = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                            MsgType = "PaymentResponse",
                            Source = Utils.GetLocalIPAddress(),
                            UserID = _currentUser.Username,
                            PaymentResponse = terminalResponse.ToString(Newtonsoft.Json.Formatting.None)
                        };

                        // The raw terminal reply is logged, and posted centrally when
                        // SendToCentralLogging is set, before any outcome is handled.
                        await GenericTools.LogObject(responseLogObject, Utils.LogClass.WorldLine, Utils.LogType.Info, _config.SendToCentralLogging);

                        // A reply without a receipt leaves _receipt empty and the receipt group
                        // disabled. Newtonsoft renders a JSON true as "True", which is why that
                        // text is compared.
                        if (terminalResponse["receipt"]?["customer"]?["shouldPrint"]?.ToString() == "True")
                        {
                            _receipt = terminalResponse["receipt"]["customer"]["plain"].ToString();
                            _groupboxReceipt.Enabled = true;
                        }

                        // Only the exact outcome text Approved credits the user. Cancelled,
                        // Declined and any other outcome leave the paid amount at 0.
                        if (terminalResponse["transactionOutcome"]?.ToString() == "Approved")
                        {

                            GenericTools.Logger("Payment approved for user " + _currentUser.Username, "", _config);

                            _amountInOrePaid = _amountInOreToBePaid;          // ← official approved amount

                            // New flow to not charge user a cut fee if they pay with Bank Axept
                            _issuerName = terminalResponse["cardProductName"]?.ToString()?.Trim() ?? "";

                            if (_config.DoCutCreditcard &&
                                !_issuerName.Equals("bankaxept", StringComparison.OrdinalIgnoreCase))
                            {
                                // The fee is rounded to whole øre. For example, 150000 øre at 1.6
                                // % gives a cut of 2400 and registers 147600. With CreditcardCut 0
                                // the cut is 0.
                                _cutAmount = (int)Math.Round(_amountInOrePaid * (_config.CreditcardCut / 100.0));
                                _amountInOrePaid = _amountInOrePaid - _cutAmount;

                                GenericTools.Logger(
                                    $"Creditcard cut of {_config.CreditcardCut} % applied (cut {_cutAmount} øre) for user {_currentUser.Username}",
                                    "",
                                    _config);
                            }

                            // Takes the last four characters of the masked card number. Anything
                            // other than four digits is replaced by 9999 before registration.
                            String _accountLastFour = terminalResponse["maskedPan"].ToString().Substring(terminalResponse["maskedPan"].ToString().Length - 4);
                            if (!Regex.IsMatch(_accountLastFour, @"\d\d\d\d"))
                                _accountLastFour = "9999";

                            String _batchNumber = terminalResponse["batchNumber"].ToString();

                            // The id is built from the terminal batch number and the configured
                            // Baxnummer, then used for MyWeblog and the logs.
                            _transactionId = new TransId(_batchNumber, _config.Baxnummer);

                            GenericTools.Logger("Trying to update myweblogBalance for " + _currentUser.Username, "", _config);

                            // The net amount is sent as a string of øre. PaymentRegistrationOk on
                            // the result decides which payload is logged.
                            MyWeblogPayment _balanceUpdateStatus = await Utils.MyWeblogRegisterTransactionAsync(_currentUser, _config, _amountInOrePaid.ToString(), _transactionId.CreateId(), _accountLastFour, _batchNumber, _issuerName);

                            if ( _balanceUpdateStatus.PaymentRegistrationOk )
                            {
                                // Payment completed and MyWeblog tranasction completed, send info to central database/MyWeblog json
                                var payload = new
                                {
                                    Date = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                                    PaymentTransactionCompleted = true,
                                    Message = "Payment completed and balance updated",
                                    UserID = _currentUser.Username,
                                    AmountGross = (_amountInOrePaid + _cutAmount).ToString(),
                                    AmountCut = _cutAmount.ToString(),
                                    AmountNet = _amountInOrePaid.ToString(),
                                    TransactionID = _transactionId.CreateId(),
                                    CardLastFour = _accountLastFour,
                                    BatchNumber = _batchNumber,
                                    Issuer = _issuerName,
                                    ConfigData = JsonSerializer.Serialize(_config)
                                };

                                string json = JsonSerializer.Serialize(payload);

                                GenericTools.Logger("MyWeblogBalance updated for " + _currentUser.Username, "", _config);
                                // The success payload carries gross (net plus cut, the amount the
                                // terminal charged), cut and net, all in øre, along with the
                                // serialized Config.
                                await GenericTools.LogObject(payload, Utils.LogClass.MyWebLog, Utils.LogType.Info, _config.SendToCentralLogging);

                                // NewBalance is the balance text parsed from the MyWeblog reply.
                                // It updates both the status and the balance label.
                                UpdateBalanceInfoGUI(_balanceUpdateStatus.NewBalance);

                            }
                            else
                            {
                                // Payment completed but MyWeblog tranasction is not completed, send info to central database/MyWeblog json
                                var payload = new
                                {
                                    Date = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                                    PaymentTransactionCompleted = false,
                                    Message = "Payment completed but balance NOT updated",
                                    UserID = _currentUser.Username,
                                    AmountNet = _amountInOrePaid.ToString(),
                                    TransactionID = _transactionId.CreateId(),
                                    CardLastFour = _accountLastFour,
                                    BatchNumber = _batchNumber,
                                    Issuer = _issuerName,
                                    ConfigData = JsonSerializer.Serialize(_config)
                                };

                                string json = JsonSerializer.Serialize(payload);

                                GenericTools.Logger("Update MyweblogBalance failed for " + _currentUser.Username, "", _config);

                                // Here the terminal approved but registration failed. This is
                                // logged as an error with the net amount and transaction id, and
                                // the balance label is left unchanged.
                                await GenericTools.LogObject(payload, Utils.LogClass.MyWebLog, Utils.LogType.Error, _config.SendToCentralLogging);
                            }

                        }
                        else if (terminalResponse["transactionOutcome"]?.ToString() == "Cancelled")
                        {
                            _amountInOrePaid = 0;
                            GenericTools.Logger("Payment cancelled for user " + _currentUser.Username, "", _config);
                        }
                        else if (terminalResponse["transactionOutcome"]?.ToString() == "Declined")
                        {
                            _amountInOrePaid = 0;
                            GenericTools.Logger("Payment declined for user " + _currentUser.Username, "", _config);
                        }
                        else
                        {
                            // Any other outcome is logged as unknown and credits nothing.
                            GenericTools.Logger("Unknown response from terminal " + _currentUser.Username, "", _config);
                            _amountInOrePaid = 0;
                        }

                    }

                    // Reset ProcessingPayment flag in config to tell the terminalpolling proccess that payment has status
                    _config.LastProcessedReceipt = terminalResponse?["receiptNumber"]?.ToString();
                    _config.ProcessingPayment = false;
                    // Saved after every terminal call whatever the outcome. LastProcessedReceipt
                    // becomes null when the reply or its receiptNumber is missing.
                    GenericTools.SerializeToXml(_config, AppConst.ConfigFilePath);

                    ControlBox = true; // Enable close button
                    _buttonPay.Enabled = true;

                    if (terminalResponse != null)
                    {
                        if (terminalResponse.ContainsKey("transactionOutcome"))
                        {
                            // Compared here in lower case. For any other outcome, the status shows
                            // the terminal's raw outcome text.
                            if (terminalResponse["transactionOutcome"].ToString().ToLower() == "approved")
                            {
                                _labelToolStripStatusLabelPayment.Text = "Betaling gjennomført";
                            }
                            else
                            {
                                GenericTools.Logger($"Payment not approved or cancelled for user {_currentUser.Username}. Message from terminal: {terminalResponse["transactionOutcome"]}", "", _config);
                                _labelToolStripStatusLabelPayment.Text = terminalResponse["transactionOutcome"].ToString();
                            }
                        }
                        else
                        {
                            // A reply without transactionOutcome and no reply at all produce the
                            // same log line and status text.
                            GenericTools.Logger("Payment not approved or cancelled for user " + _currentUser.Username + ".", "", _config);
                            _labelToolStripStatusLabelPayment.Text = "Betaling ikke utført";
                        }
                    }
                    else
                    {
                        GenericTools.Logger("Payment not approved or cancelled for user " + _currentUser.Username + ".", "", _config);
                        _labelToolStripStatusLabelPayment.Text = "Betaling ikke utført";
                    }

                }
                else
                {
                    // Reached for amounts below 100 øre or above the maximum. Each case logs
                    // separately before the shared message that states both limits.
                    if (amountInOre < 100)
                    {
                        GenericTools.Logger("Amount < 1 kr used: " + _textBoxAmount.Text, AppConst.logfile, _config);
                    }
                    if (amountInOre >= _maxAmountInOre)
                    {
                        GenericTools.Logger($"Amount >= {_maxAmount} kr used: " + _textBoxAmount.Text, AppConst.logfile, _config);
                    }
                    MessageBox.Show($"Beløpet må være på 1 krone eller mer, og maksimalt {_maxAmount} kroner.", "Feil", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }


            }
            else
            {
                // Reached when the text still does not parse as a number after commas are replaced
                // with dots.
                GenericTools.Logger("Wrong amount entered in textbox: " + _textBoxAmount.Text, AppConst.logfile, _config);
                MessageBox.Show("Kjenner ikke igjen beløpet - vennligst sjekk.", "Feil", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }

            // VVVVVVVVVVVVVVV  NEW popup after everything else  VVVVVVVVVVVVVVV
            if (_amountInOrePaid > 0 &&                                         
                _config.DoCutCreditcard &&                                    
                !string.IsNullOrWhiteSpace(_issuerName) &&
                !_issuerName.Equals("bankaxept", StringComparison.OrdinalIgnoreCase))
            {                                                                    
                // Shown only after an approved payment on a card other than bankaxept with the fee
                // switched on, even if the MyWeblog registration failed. The cut is shown in
                // kroner, so 2400 øre reads 24.00 kr.
                MessageBox.Show(
                    $"Betalingen ble gjennomført med {_issuerName}-kort.\n" +   // issuer shown
                    $"Et gebyr på {_config.CreditcardCut:F2}\u202F% ble trukket fra saldoen i MyWebLog.\n" +
                    $"Gebyret utgjorde {_cutAmount / 100.0:F2} kr.",            // cut amount
                    "Gebyr ved bruk av kredittkort",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        private void _omToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Modal, so it blocks this form until it is closed.
            AboutBox box = new AboutBox();

            box.ShowDialog();
        }

        private void _avsluTtToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GenericTools.Logger("Quitting application", AppConst.logfile, _config);
            // Ends the whole process at once with exit code 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Runs on a worker thread, checking every 3 ms until _lastActivity plus
        /// AppConst.IdleTimeInSecsBeforeClosing lies in the past. Returning raises
        /// RunWorkerCompleted.
        /// </summary>
        private void _BWAppExit_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_lastActivity.AddSeconds(AppConst.IdleTimeInSecsBeforeClosing) > DateTime.Now)
            {
                System.Threading.Thread.Sleep(3);
            }


        }

        private void _BWAppExit_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs once the idle loop ends. In kiosk mode the window stays open; otherwise the process
        /// exits.
        /// </summary>
        private void _BWAppExit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (AppConst.kioskmode != true)
            {
                GenericTools.Logger("Application closing due to inactivity", AppConst.logfile, _config);

                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Mails the stored receipt. IsValidMail accepts only text that parses to an address
        /// identical to the input, so any extra text such as a display name is rejected.
        /// </summary>
        private async void button1_Click(object sender, EventArgs e)
        {
            if (GenericTools.IsValidMail(_textBoxReceiptMailAdress.Text))
            {
                _labelToolStripStatusLabelPayment.Text = "Sender kvittering...";
                var utils = new Utils();
                await utils.SendKvittering(_textBoxReceiptMailAdress.Text, _receipt);
                _labelToolStripStatusLabelPayment.Text = "Kvittering sendt til " + _textBoxReceiptMailAdress.Text;
                GenericTools.Logger("Receipt sent to " + _textBoxReceiptMailAdress.Text, AppConst.logfile, _config);
            }
            else
            {
                _labelToolStripStatusLabelPayment.Text = "Ugyldig epostadresse";
            }
        }

        /// <summary>
        /// Prints the last stored receipt to the chosen printer. Nothing is sent without a
        /// selection.
        /// </summary>
        private void _buttonPrint_Click(object sender, EventArgs e)
        {
            if (_comboBoxPrinters.SelectedItem == null)
            {
                _labelToolStripStatusLabelPayment.Text = "Velg en skriver";
                return;
            }
            GenericTools.Logger("Printing receipt to printer " + _comboBoxPrinters.SelectedItem.ToString(), AppConst.logfile, _config);
            PrinterHelper ph = new PrinterHelper(_receipt);
            ph.Print(_comboBoxPrinters.SelectedItem.ToString());
            _labelToolStripStatusLabelPayment.Text = "Kvittering sendt til skriver";
        }

        /// <summary>
        /// After a Yes confirmation, asks the terminal to run day closing. It keeps the merchant
        /// receipt, not the customer one, for mail or print.
        /// </summary>
        private async void dagsavslutningToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show("Er du sikker på at du vil gjennomføre dagsavslutning på terminalen? DEtte gjøres i utgangspunktet automatisk en gang i døgnet", "Dagsavslutning", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

            if (dialogResult == DialogResult.Yes)
            {

                var utils = new Utils();

                _groupboxReceipt.Enabled = false;

                TerminalClient terminalClient = new TerminalClient(_config);

                JObject terminalResponse = await terminalClient.Capture();
                
                if (terminalResponse != null)
                {
                    if (terminalResponse["receipt"]["merchant"]["shouldPrint"].ToString() == "True")
                    {
                        _receipt = terminalResponse["receipt"]["merchant"]["plain"].ToString();
                        _groupboxReceipt.Enabled = true;
                    }
                }
            }

        }

        /// <summary>
        /// Fetches the terminal's latest payment. Like a pay click, it keeps the customer receipt
        /// when the terminal marks it for printing.
        /// </summary>
        private async void hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var utils = new Utils();

            _groupboxReceipt.Enabled = false;

            TerminalClient terminalClient = new TerminalClient(_config);

            JObject terminalResponse = await terminalClient.LatestPayment();

            if (terminalResponse != null)
            {
                if (terminalResponse["receipt"]["customer"]["shouldPrint"].ToString() == "True")
                {
                    _receipt = terminalResponse["receipt"]["customer"]["plain"].ToString();
                    _groupboxReceipt.Enabled = true;
                }
            }
        }

        #region kode for å beregne inkl. beløp og cut fra innskutt beløp
        /// <summary>
        /// Fills the amount box with what must be charged to bring a negative balance to zero. When
        /// the fee is active, the amount is grossed up.
        /// </summary>
        private void beregnBeløpInklToolStripMenuItem_Click(
        object sender,  // the menu item raising the event
        EventArgs e)    // event parameters
        {
            // 1️⃣  Read balance
            double balance = _currentUser.Balance;

            // 2️⃣  Check for negative balance
            if (balance >= 0)
            {
                MessageBox.Show(
                    "Saldo er ikke negativ – ingen betaling nødvendig.",
                    "Ingen gjeld",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;                       // exit early
            }

            // 3️⃣  Decide what the user has to pay to reach zero balance

            if (!_config.DoCutCreditcard || _config.CreditcardCut <= 0)
            {
                // CUT not active → pay the exact negative amount
                _textBoxAmount.Text = Math.Abs(balance).ToString("F2", CultureInfo.CurrentCulture);
            }
            else
            {
                // CUT active → gross-up the amount so that NET == |balance|
                double cut = _config.CreditcardCut;          // e.g. 1.6 (%)
                double netAmount   = Math.Abs(balance);            // = -balance

                // Gross-up so that gross minus the fee equals the debt. For example, a balance of
                // -500 with a cut of 2.5 gives 500 / 0.975 = 512.82 after rounding.
                double grossAmount = netAmount / (1.0 - cut / 100.0);

                // Round to two decimals exactly like a POS terminal
                _textBoxAmount.Text = Math.Round(grossAmount, 2)
                                        .ToString("F2", CultureInfo.CurrentCulture);
                MessageBox.Show(
                    $"For å nullstille saldo på {netAmount:F2} kr med {_config.CreditcardCut:F2}% gebyr, må du betale {grossAmount:F2} kr.",
                    "Foreslått beløp",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Treats the current amount as the net wanted on the balance and replaces it with the
        /// gross amount. Running it twice compounds: 100 at 2 % becomes 102.04, then 104.12.
        /// </summary>
        private void leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!_config.DoCutCreditcard || _config.CreditcardCut <= 0)
            {
                MessageBox.Show("Kredittkortgebyr er ikke aktivert i konfigurasjonen.",
                    "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (double.TryParse(_textBoxAmount.Text.Replace(',', '.'),
                                NumberStyles.Any, CultureInfo.InvariantCulture,
                                out double netAmount))
            {
                double cut = _config.CreditcardCut;        // eg 1,6
                // Same formula as the balance gross-up: net divided by (1 - cut/100).
                double grossAmount = netAmount / (1 - cut / 100.0);
                double feeOnly = grossAmount - netAmount;

                // Written with the current culture's decimal separator. The pay handler turns
                // commas into dots before parsing, so either separator is read back correctly.
                _textBoxAmount.Text = Math.Round(grossAmount, 2)
                                        .ToString("F2", CultureInfo.CurrentCulture);

                MessageBox.Show(
                    $"For at {netAmount:F2} kr skal gå til saldo etter {cut:F2}% gebyr,\n" +
                    $"må du betale {grossAmount:F2} kr (inkl. {feeOnly:F2} kr i gebyr).",
                    "Kredittkortgebyr lagt til",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("Ugyldig beløp i tekstfeltet.", "Feil",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

    }
}
