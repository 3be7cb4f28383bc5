/*
 * Runs the card payment window: it shows the user's name and balance, sends an entered amount to
 * one of two payment terminal types, and records the outcome. The constructor creates and wires
 * either the paypoint control or the BaxiCtrl control, as chosen by AppConst.TerminalType, and
 * starts a background worker that exits the process once the pay button has gone unclicked for the
 * idle period, unless kiosk mode is on. _buttonPay_Click converts the text to øre and starts the
 * transaction. The terminal then answers through _point_OnReturn or _nets_OnLocalMode, which
 * register and capture the payment through Utils, save it with Utils.SaveTransaction and show the
 * new balance. Approved payments whose registration fails are appended to the
 * AppConst.failedPayments XML list. Terminal events reach the controls through UpdateBalanceInfo,
 * UpdateToolStripStatus and LogToFile, which hop onto the UI thread when needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PAYPOINTAPILib;
using FENSAREX.BAXI;
using System.Threading;
using System.Globalization;

namespace Quasarix
{
    public partial class Payment : Form
    {

        /// <summary>
        /// The signed-in user: shown in the labels and passed to every Utils registration and
        /// capture call.
        /// </summary>
        Userinfo _currentUser;
        private Config _config;
        /// <summary>
        /// Amount of the most recently started transaction in øre (1/100 krone). It is set only
        /// after the range check passes, and the result handlers copy it into _amountInOrePaid
        /// instead of reading an amount back from the terminal.
        /// </summary>
        int _amountInOreToBePaid = 0;
        int _amountInOrePaid = 0;
        private string _netsReturnDataRaw = null;
        /// <summary>
        /// Receipt text from _nets_OnPrintText with newline/form-feed pairs collapsed. Null means
        /// no receipt has arrived yet for the current transaction, and the wait loop in
        /// _nets_OnLocalMode relies on that.
        /// </summary>
        private string _netsReturnData;
        /// <summary>
        /// Read by _BWAppExit_DoWork to decide when the idle period has run out.
        /// </summary>
        private DateTime _lastActivity;
        /// <summary>
        /// Built from the terminal batch and the configured Baxnummer on each approval; its
        /// CreateId result is the id sent with the registration.
        /// </summary>
        private TransId _transactionId;

        PAYPOINTAPILib.paypoint _point;
        BaxiCtrl _nets;

        /// <summary>
        /// Values of AppConst.TerminalType. The constructor creates only the matching control,
        /// _point or _nets, and the other stays null, so every later use switches on the same
        /// setting.
        /// </summary>
        public enum TerminalType
        {
            point,
            nets
        }


      

        /// <summary>
        /// Fills the user labels, sets up the chosen terminal control and starts the idle-exit
        /// worker.
        /// </summary>
        public Payment(Userinfo user, Config config)
        {
            _currentUser = user;
            _config = config;
            // Must run before the label assignments below, because it is what creates those
            // controls.
            InitializeComponent();

            _labelName.Text = string.Format("{0} {1}", user.GivenName, user.Surname);
            _labelBrukernavn.Text = user.Username;
            _labelSaldoAmount.Text = user.BalanceString;

            switch (AppConst.TerminalType)
            {
                case TerminalType.point:
                    _point = new PAYPOINTAPILib.paypoint();
                    _point.OnReturn += _point_OnReturn;
                    _point.OnStatus += _point_OnStatus;
                    break;
                case TerminalType.nets:
                    _nets = new BaxiCtrl();
                    _nets.OnLocalMode += _nets_OnLocalMode;
                    _nets.OnError += _nets_OnError;
                    _nets.OnDisplayText += _nets_OnDisplayText;
                    _nets.OnPrintText += _nets_OnPrintText;
                    // The port is named as on Windows: "COM3" is port 3.
                    _nets.ComPort = int.Parse(new string(config.BetalingsterminalPort.Where(char.IsDigit).ToArray()));
                    _nets.BaudRate = config.Baudrate;
                    _nets.HostIpAddress = config.HostIpAddress;
                    _nets.HostPort = config.HostPort;
                    _nets.LogFilePath = AppConst.AppdataPath;
                    _nets.LogFilePrefix = "baxi";
                    _nets.VendorInfoExtended = "QRX;1;0;0;";
                    _nets.TraceLevel = 1;
                    _nets.IndicateEotTransaction = 0;
                    _nets.CutterSupport = 0;
                    _nets.PrinterWidth = 24;
                    _nets.DisplayWidth = 20;
                    _nets.PowerCycleCheck = 0;
                    _nets.TidSupervision = 0;
                    _nets.AutoGetCustomerInfo = 0;
                    _nets.TerminalReady = 0;
                    // Open is treated as successful only when it returns 1. Any other value is
                    // logged together with the control's reject code and text, and construction
                    // carries on, so the form still opens.
                    if (_nets.Open() != 1)
                        GenericTools.Logger("Could not open the terminal: " + _nets.MethodRejectCode + " " + _nets.MethodRejectInfo, AppConst.logfile);
                    break;
            }

            // The idle countdown starts at construction. The worker is started last so that its
            // loop reads an initialised _lastActivity.
            _lastActivity = DateTime.Now;
            _BWAppExit.RunWorkerAsync();
        }

        private void Payment_Load(object sender, EventArgs e)
        {
        }

        // The Delegate-thingie.

        delegate void ObjectDelegate(object obj);

        /// <summary>
        /// When called off the UI thread, it re-calls itself through Invoke and waits for the UI
        /// thread to run it. On the UI thread it writes the balance to both the status strip and
        /// the balance label. The message is cast to string, so callers must pass a string or null.
        /// </summary>
        public void UpdateBalanceInfo(object message)
        {

            if (this.InvokeRequired)
            {
                ObjectDelegate a = new ObjectDelegate(UpdateBalanceInfo);
                this.Invoke(a, new object[] { message });
            }
            else
            {
                _labelToolStripStatusLabelPayment.Text = "Ny saldo: " + (string)message;
                _labelSaldoAmount.Text = (string)message;
                
            }

        }

        /// <summary>
        /// Same Invoke pattern as UpdateBalanceInfo; it replaces the status strip text only.
        /// </summary>
        public void UpdateToolStripStatus(object message)
        {
            if (this.InvokeRequired)
            {
                ObjectDelegate a = new ObjectDelegate(UpdateToolStripStatus);
                this.Invoke(a, new object[] { message });
            }
            else
            {
                _labelToolStripStatusLabelPayment.Text = (string)message;
            }

        }

        /// <summary>
        /// Same Invoke pattern; the write to AppConst.logfile happens on the UI thread.
        /// </summary>
        public void LogToFile(object message)
        {
            if (this.InvokeRequired)
            {
                ObjectDelegate a = new ObjectDelegate(LogToFile);
                this.Invoke(a, new object[] { message });
            }
            else
            {
                GenericTools.Logger((string)message, AppConst.logfile);
            }

        }


        /// <summary>
        /// Validates the typed amount, disables the pay button and starts a terminal transaction.
        /// The result arrives later through the terminal's event handler, which re-enables the
        /// button.
        /// </summary>
        private void _buttonPay_Click(object sender, EventArgs e)
        {
            // Initialize empty string
            _netsReturnDataRaw = null;
            // Clearing this matters because _nets_OnLocalMode waits while it is null. A receipt
            // left over from the previous payment would otherwise be parsed straight away as this
            // payment's receipt.
            _netsReturnData = null;
            // This pushes back the idle shutdown in _BWAppExit_DoWork. Any click counts, even one
            // with an amount that fails validation.
            _lastActivity = DateTime.Now;   // Initialize time

            // Validate the recieving string.
            double amount;
            // Commas become dots and parsing uses the invariant culture, so "12,50" and "12.50"
            // both give 12.5.
            bool amountConverted = double.TryParse(_textBoxAmount.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out amount);

            if (amountConverted)
            {
                GenericTools.Logger("Trying to perform payment. Amount: " + amount.ToString(), AppConst.logfile);

                // Rounds to the nearest øre: 12.5 becomes 1250, while 0.994 becomes 99.4 and then
                // 99, which the range check below rejects.
                int amountInOre = (int)Math.Round(amount * 100);

                // Accepts 100 through 999999 øre, that is 1.00 to 9999.99 kroner. Typing "10000"
                // gives 1000000 and is rejected.
                if ((amountInOre >= 100) && (amountInOre < 1000000))
                {
                    this._buttonPay.Enabled = false;    // Disable button until transaction is finished.

                    switch (AppConst.TerminalType)
                    {
                        case TerminalType.point:
                            _point.setTransactionData("0000", 50);
                            _point.startTransaction(48, amountInOre, 0, 48, 0, 0);
                            break;
                        case TerminalType.nets:
                            _nets.TransferAmount_V3("0000", 48, amountInOre, 48, 0,
                            48, 0,
                             "", "", "");
                            break;
                    }
                    // We save the amount we expect to be paid in case myWeblog isn't updated OK, so we can try to update again later.
                    _amountInOreToBePaid = amountInOre;
                }
                else
                {
                    // Both cases are logged separately but share one message box.
                    if (amountInOre < 100) { GenericTools.Logger("Amount < 1 kr used: " + _textBoxAmount.Text, AppConst.logfile); }
                    if (amountInOre >= 1000000) { GenericTools.Logger("Amount >= 10000 kr used: " + _textBoxAmount.Text, AppConst.logfile); }
                    MessageBox.Show("Beløpet må være på 1 krone eller mer, og mindre enn 10.000 kroner.", "Feil", MessageBoxButtons.OK, MessageBoxIcon.Information);

                }


            }
            else
            {
                GenericTools.Logger("Wrong amount entered in textbox: " + _textBoxAmount.Text, AppConst.logfile);
                MessageBox.Show("Kjenner ikke igjen beløpet - vennligst sjekk.", "Feil", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }


        }

        #region meny

        private void _omToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            AboutBox box = new AboutBox();
            box.ShowDialog();
        }

        /// <summary>
        /// Environment.Exit ends the process at once, including the idle worker, without the form's
        /// normal close sequence.
        /// </summary>
        private void _avsluTtToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GenericTools.Logger("Quitting application", AppConst.logfile);
            Environment.Exit(0);
        }
        #endregion

        #region pointstuff



        /// <summary>
        /// Copies the paypoint control's result properties into locals, then handles result 32
        /// (approved) and 33 (rejected). Any other result only re-enables the pay button.
        /// </summary>
        private void _point_OnReturn()
        {
            short result = _point.result;
            int accumulator = _point.accumulator;
            string printNormal = _point.printNormal;
            string printSignature = _point.printSignature;
            string localModeData = _point.localModeData;
            string reportHeader = _point.reportHeader;
            var isReportDataAvailable = _point.isReportDataAvailable;
            var reportData = _point.reportData;
            var isExtendedReportDataAvaliable = _point.isExtendedReportDataAvaliable;
            var extendedReportData = _point.extendedReportData;
            string issuerName = _point.issuerName;

            // Calling these delegates runs the helpers directly. Each helper does its own
            // InvokeRequired check, so this handler may run on any thread.
            ObjectDelegate UpdateStatusBar = new ObjectDelegate(UpdateToolStripStatus);
            ObjectDelegate UpdateBalance = new ObjectDelegate(UpdateBalanceInfo);
            ObjectDelegate Logger = new ObjectDelegate(LogToFile);

            Logger("Communicating with terminal.");

            // Vi mottar 32 ved godkjenning. Regex velger ut <batch> og de fire siste sifrene på kortet
            // Eksempel:
            // BAX: Quasarix-1 *****1234 REF:000012      SEQ: 017
            // AID: A0 00 00 00 03 80 20 TVR 00 20 00 00 40

            if (result == 32) // Note: This is the result from the nets terminal, not the transaction/myweblog server
            {

                Logger("Payment approved from card vendor.");
                string input = printNormal; //Collect raw output from the terminal
                // With Singleline, .+ can cross line breaks. On the example above, group 2 is
                // "1234" and group 3 is "000012"; group 1 is not used.
                string regex = @"BAX: (.+?)-.+\*(\d\d\d\d).+REF:(.+?)\s"; // Actual regex


                string cardLastFour = (System.Text.RegularExpressions.Regex.Match(input, regex, System.Text.RegularExpressions.RegexOptions.Singleline)).Groups[2].Value.Trim();
                // When the regex does not match, Groups[2].Value is empty and this falls back to
                // "9999". That also keeps the Int32.Parse of cardLastFour below from receiving an
                // empty string.
                if (!System.Text.RegularExpressions.Regex.IsMatch(cardLastFour, @"\d\d\d\d"))
                {
                    cardLastFour = "9999";
                }

                // Runs the same regex again; group 3 is the text after "REF:" up to the first
                // whitespace.
                string terminalBatch = (System.Text.RegularExpressions.Regex.Match(input, regex, System.Text.RegularExpressions.RegexOptions.Singleline)).Groups[3].Value.Trim();

                // Check the terminal-batch to see if it is numbers only... because some terminal eco-systems combine letters to it.
                // If there's letters or something else odd in this number, use 000 instead, since this number is used for refunding.

                bool batchIsNumeric = System.Text.RegularExpressions.Regex.IsMatch(terminalBatch, @"^\d{1,}$");

                if (!batchIsNumeric)
                {
                    Logger("Error getting batch number, using 000 instead.");
                    terminalBatch = "000";
                }

                // The batch passed in here is the possibly substituted "000", so the id and the
                // stored batch number always agree.
                _transactionId = new TransId(terminalBatch, _config.Baxnummer);

                _amountInOrePaid = _amountInOreToBePaid;    // This would be smarter to get from the terminal itself. On a related note, modulo this need, would it be necessary to send both paymentId and amount, or just paymentid?

                Logger(String.Format("Trying to update myWebLog with new balance: Current user: {0} ({1} {2}), Amount in øre: {3}, Card last four: {4}, Batch number: {5}, Issuer name: {6}", _currentUser.Username, _currentUser.GivenName, _currentUser.Surname, _amountInOrePaid.ToString(), cardLastFour, terminalBatch, issuerName));

                // The terminal details are filled into the returned record after registration, so
                // the copy written to the failed list or the transaction file carries them.
                // Int32.Parse("000012") stores 12, while the string sent to registration keeps the
                // leading zeros.
                MyWeblogPayment res = Utils.MyWeblogRegisterTransaction(_currentUser, _config, _amountInOrePaid.ToString(), _transactionId.CreateId(), cardLastFour, terminalBatch, issuerName);
                res.CardLastFour = Int32.Parse(cardLastFour);
                res.TerminalBatchNumber = Int32.Parse(terminalBatch);
                res.ReplyFromTerminal = printNormal;
                res.CardVendor = issuerName;
                res.TerminalId = _config.Baxnummer;
                
                // The failed list is read, extended by one entry and written back whole, so
                // earlier unsent payments stay in the file.
                if (!res.PaymentRegistrationOk)
                {
                    GenericTools.Logger("Betaling ble utført, men my web log kunne ikke oppdateres med betalingsinfo. Lagrer for senere oppdatering", AppConst.logfile);
                    MessageBox.Show("En feil har oppstått. Betaling har blitt utført, men myWebLog kunne ikke oppdateres med betalingsinformasjon. Dette kan skyldes linjeproblemer, eller at myWebLog er nede. Betalingen blir lagret, og det vil bli gjort forsøk på å oppdatere myWebLog på et senere tidspunkt. Dersom saldoen etter noen dager ikke har blitt oppdatert, må kasserer kontaktes.", "Saldooppdatering feilet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    List<MyWeblogPayment> tempLog = new List<MyWeblogPayment>();
                    tempLog = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(tempLog, AppConst.failedPayments, false);
                    tempLog.Add(res);
                    GenericTools.SerializeToXml(tempLog, AppConst.failedPayments);
                }

                // Capture is attempted only after a successful registration and uses the
                // transaction id that registration returned. The record is saved even when capture
                // fails; MyWeblogConfirmed is set only when CaptureOk is true.
                if (res.PaymentRegistrationOk)
                {
                    MyWeblogCapture c = Utils.MyWeblogRegisterCapture(_currentUser, _config, _amountInOrePaid.ToString(), res.TransactionId);
                    if (c.CaptureOk)
                    {
                        res.MyWeblogConfirmed = true;
                        Logger("Myweblog payment capture OK.");
                    }
                    res.MyWeblogCaptureResult = c;
                    Logger("Saving transaction to xml file.");
                    Utils.SaveTransaction(res, AppConst.TransactionFile); // Saves the transaction in a "global" list. There might be a better way to do this.
                    UpdateBalanceInfo(res.NewBalance);
                    UpdateStatusBar("Betaling utført.");
                    
                }

            }

            // 33 means user canceled payment, or terminal didn't respond
            if (result == 33)
            {
                Logger("Payment rejected.");
                // MyWebLog wasn't updated, so there is no need to do anything here except updating the GUI. We also register an empty payment to show attempted payments in the report.
                MyWeblogPayment res = new MyWeblogPayment();
                res.Username = _currentUser.Username;
                res.TransactionId = null;
                res.TerminalId = _config.Baxnummer;
                res.PaymentRegistrationOk = false;
                res.PaymentDate = DateTime.Now;
                Utils.SaveTransaction(res, AppConst.TransactionFile);
                UpdateToolStripStatus("Ikke kontakt med terminal eller betaling avvist");
            }

            // Runs for every result, including values neither branch handles, so the button is
            // always freed once the terminal answers.
            _buttonPay.Enabled = true; // Re-enable button


        }

        /// <summary>
        /// Reads the paypoint display text, always logs it, and shows it only when it is non-empty,
        /// so a blank display does not wipe the current status text.
        /// </summary>
        private void _point_OnStatus(short statusType)
        {

            string displayText = _point.display; //lest ut status strengen

            // Now we have to "invoke" these in a safe way, cause the "other thread" needs to invoke them. 
            ObjectDelegate UpdateStatusBar = new ObjectDelegate(UpdateToolStripStatus);
            ObjectDelegate Logger = new ObjectDelegate(LogToFile);
            Logger("Getting message from terminal: " + _point.display);

            if (!String.IsNullOrEmpty(displayText))
            {
                UpdateStatusBar(displayText);
            }
        }

        #endregion

        #region nets_events

        /// <summary>
        /// Result 0 is handled as approved and 2 as rejected. Any other value only re-enables the
        /// pay button. Card vendor and last four digits come from the receipt text captured by
        /// _nets_OnPrintText, while the batch comes from sessionNumber.
        /// </summary>
        private void _nets_OnLocalMode(int result, int accumulatorUpdate, int issuerId, int verificationMethod, int totalAmount, string cardData, string timestamp, string sessionNumber, string sequenceNumber, string stanAuth, string localModeResultData)
        {
            ObjectDelegate UpdateStatusBar = new ObjectDelegate(UpdateToolStripStatus);
            ObjectDelegate UpdateBalance = new ObjectDelegate(UpdateBalanceInfo);
            ObjectDelegate Logger = new ObjectDelegate(LogToFile);

            // Group 1 is the text on the line two breaks after a line holding "Bax", up to the
            // first space. For "Bax 12\n\nABC DEF" it gives "ABC".
            string bankRegex = @"Bax.+\n\n(.+?) ";
            // The greedy .+ backtracks just far enough to leave four digits, so the last four
            // digits on the line after "***" are taken. For "****1234" it gives "1234".
            string cardRegex = @"\*\*\*.+(\d\d\d\d)";

            // Store paymentinfo temporarily:
            StringBuilder stb = new StringBuilder();
            stb.Append("result: " + result.ToString());
            stb.Append("\n accumulatorUpdate: " + accumulatorUpdate.ToString());
            stb.Append("\n issuerId: " + issuerId.ToString());
            stb.Append("\n verificationMethod: " + verificationMethod.ToString());
            stb.Append("\n totalAmount: " + totalAmount.ToString());
            stb.Append("\n cardData: " + cardData.ToString());
            stb.Append("\n timestamp: " + timestamp.ToString());
            stb.Append("\n sessionNumber: " + sessionNumber.ToString());
            stb.Append("\n sequenceNumber: " + sequenceNumber.ToString());
            stb.Append("\n stanAuth: " + stanAuth.ToString());
            stb.Append("\n localModeResultData: " + localModeResultData.ToString());
            
            string cardLastFour = "";
            string terminalBatch = "";
            string cardVendor = "";

            if (result == 0)
            {
                int i = 0;  // Counter to prevent endless loop
                _amountInOrePaid = _amountInOreToBePaid;    // This should be from the terminal, not the posted amount.

                // Waits for _nets_OnPrintText to fill _netsReturnData. The counter is checked
                // after each 250 ms sleep and breaks once it has passed 20, so the loop makes at
                // most 22 sleeps, about 5.5 seconds.
                while (_netsReturnData == null)
                {
                    System.Threading.Thread.Sleep(250);
                    if (i++ > 20)
                    {
                        break;
                    }
                }

                // If no receipt arrived, vendor, card and batch stay empty. The TransId is then
                // built with an empty batch, and the catch blocks below store 9999 and 0.
                if (_netsReturnData != null)
                {
                    cardVendor = System.Text.RegularExpressions.Regex.Match(_netsReturnData, bankRegex).Groups[1].Value;
                    cardLastFour = System.Text.RegularExpressions.Regex.Match(_netsReturnData, cardRegex).Groups[1].Value;
                    if (!System.Text.RegularExpressions.Regex.IsMatch(cardLastFour, @"\d\d\d\d"))
                    {
                        cardLastFour = "9999";
                    }

                    // Unlike the paypoint path, the batch is not parsed out of the receipt; it is
                    // the sessionNumber argument of this event.
                    terminalBatch = sessionNumber;

                    // Check the terminal-batch to see if it is numbers only... because some terminal eco-systems combine letters to it.
                    // If there's letters or something else odd in this number, use 000 instead, since this number is used for refunding.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(terminalBatch, @"^\d{1,}$"))
                    {
                        Logger("Error getting batch number, using 000 instead.");
                        terminalBatch = "000";
                    }
                }
                _transactionId = new TransId(terminalBatch, _config.Baxnummer);
                Logger("Payment approved from card vendor.");


                Logger(String.Format("Trying to update myWebLog with new balance: Current user: {0} ({1} {2}), Amount in øre: {3}, Card last four: {4}, Batch number: {5}, Issuer name: {6}", _currentUser.Username, _currentUser.GivenName, _currentUser.Surname, _amountInOrePaid.ToString(), cardLastFour, terminalBatch, cardVendor));

                MyWeblogPayment res = Utils.MyWeblogRegisterTransaction(_currentUser, _config, _amountInOrePaid.ToString(), _transactionId.CreateId(), cardLastFour, terminalBatch, cardVendor);

                // An empty or non-numeric card string makes Int32.Parse throw, and 9999 is stored
                // instead, matching the text fallback used above.
                try
                {
                    res.CardLastFour = Int32.Parse(cardLastFour);
                }
                catch (Exception)
                {
                    res.CardLastFour = 9999;
                }
                
                try
                {
                    res.TerminalBatchNumber = Int32.Parse(terminalBatch);
                }
                catch (Exception)
                {

                    res.TerminalBatchNumber = 0;
                }

                // This stays null when the wait loop timed out without a receipt.
                res.ReplyFromTerminal = _netsReturnData;
                res.CardVendor = cardVendor;


                if (!res.PaymentRegistrationOk)
                {
                    GenericTools.Logger("Betaling ble utført, men my web log kunne ikke oppdateres med betalingsinfo. Lagrer for senere oppdatering", AppConst.logfile);
                    MessageBox.Show("En feil har oppstått. Betaling har blitt utført, men myWebLog kunne ikke oppdateres med betalingsinformasjon. Dette kan skyldes linjeproblemer, eller at myWebLog er nede. Betalingen blir lagret, og det vil bli gjort forsøk på å oppdatere myWebLog på et senere tidspunkt. Dersom saldoen etter noen dager ikke har blitt oppdatert, må kasserer kontaktes.", "Saldooppdatering feilet", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    List<MyWeblogPayment> tempLog = new List<MyWeblogPayment>();

                    // Without an existing file the list starts empty, and the file is created by
                    // the serialize call below.
                    if (File.Exists(AppConst.failedPayments))
                    {
                        tempLog = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(tempLog, AppConst.failedPayments, false);
                    }
                    tempLog.Add(res);
                    GenericTools.SerializeToXml(tempLog, AppConst.failedPayments);    // Save new failed payments to the logfile
                }

                // Update myWebLog.         
                
                if (res.PaymentRegistrationOk)
                {
                    // Same capture-then-save sequence as in _point_OnReturn.
                    MyWeblogCapture c = Utils.MyWeblogRegisterCapture(_currentUser, _config, _amountInOrePaid.ToString(), res.TransactionId);
                    if (c.CaptureOk)
                    {
                        res.MyWeblogConfirmed = true;
                        Logger("Myweblog payment capture OK.");
                    }
                    res.MyWeblogCaptureResult = c;
                    Logger("Saving transaction to xml file.");
                    Utils.SaveTransaction(res, AppConst.TransactionFile); // Saves the transaction in a "global" list. There might be a better way to do this.
                    UpdateBalanceInfo(res.NewBalance);
                    UpdateStatusBar("Betaling utført.");
                }
            }

            
            
            // As in the paypoint path, a rejected attempt is saved with PaymentRegistrationOk
            // false so that reports can show it.
            if (result == 2)
            {
                Logger("Payment rejected.");
                // MyWebLog wasn't updated, so there is no need to do anything here except updating the GUI. We also register an empty payment to show attempted payments in the report.
                MyWeblogPayment res = new MyWeblogPayment();
                res.Username = _currentUser.Username;
                res.TerminalId = _config.Baxnummer;
                res.PaymentRegistrationOk = false;
                res.PaymentDate = DateTime.Now;
                Utils.SaveTransaction(res, AppConst.TransactionFile);
                UpdateStatusBar("Ikke kontakt med terminal eller betaling avvist");
            }

            _buttonPay.Enabled = true; // Re-enable button
        }

        private void _nets_OnError(int errorCode, string errorString)
        {
        }

        private void _nets_OnDisplayText(string displayText)
        {
            // Now we have to "invoke" these in a safe way, cause the "other thread" needs to invoke them. 
            ObjectDelegate UpdateStatusBar = new ObjectDelegate(UpdateToolStripStatus);
            ObjectDelegate Logger = new ObjectDelegate(LogToFile);
            Logger("Getting message from terminal: " + displayText);

            if (!String.IsNullOrEmpty(displayText))
            {
                UpdateStatusBar(displayText);
            }

        }

        /// <summary>
        /// Empty print text is ignored, so the last non-empty receipt is kept. Each "\n\f" pair is
        /// collapsed to a single "\n" before the text is stored for _nets_OnLocalMode.
        /// </summary>
        private void _nets_OnPrintText(string printText)
        {
            if (!String.IsNullOrEmpty(printText))
            {
                _netsReturnDataRaw = printText;
                _netsReturnData = System.Text.RegularExpressions.Regex.Replace(printText, "\n\f", "\n");
            }
        }
        #endregion

        #region resumable_faile_payments

        /// <summary>
        /// Checks once a second whether _lastActivity plus the idle period has passed. Because pay
        /// clicks move _lastActivity forward, a click at time T with a 300-second idle period ends
        /// the loop at the first check after T+300 s.
        /// </summary>
        private void _BWAppExit_DoWork(object sender, DoWorkEventArgs e)
        {
            while (_lastActivity.AddSeconds(AppConst.IdleTimeInSecsBeforeClosing) > DateTime.Now)
            {
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void _BWAppExit_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// In kiosk mode nothing happens here, and the worker is started only in the constructor,
        /// so the window then stays open without any further idle check.
        /// </summary>
        private void _BWAppExit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!AppConst.kioskmode)
            {

                GenericTools.Logger("Application closing due to inactivity", AppConst.logfile);
                Environment.Exit(0);
            }
        }

        #endregion
    }
}
