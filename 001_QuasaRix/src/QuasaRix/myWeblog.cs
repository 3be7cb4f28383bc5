/*
 * Talks to a remote web service by posting form fields and reading its tagged text reply with a
 * regular expression per tag. Utils.WebFetcher does the posting and returns null on any failure.
 * The results are wrapped in Userinfo, MyWeblogPayment and MyWeblogCapture objects, and Userinfo
 * reads a null reply as a communication error. The stored user name and password from a balance
 * lookup are sent again when a transaction is registered. Utils also writes a default Config and
 * appends payments to an XML list file through GenericTools.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Quasarix
{
    /// <summary>
    /// Filled from a balance reply: an empty or missing errorcode tag means the login succeeded.
    /// </summary>
    public class Userinfo
    {
        public string BalanceString { get; set; }
        public double Balance { get; set; }
        public bool BalanceReturnOk { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Surname { get; set; }
        public string GivenName { get; set; }
        private string _loginErrorCode { get; set; }
        public string LoginErrorText { get; set; }
        public int LoginErrorCode { get; set; }

        public Userinfo()
        {

        }

        public Userinfo(string xml)
        {
            // A null reply comes from WebFetcher swallowing an exception, so no tags can be read.
            if (xml != null)
            {
                // XmlRegexParser returns "" when the tag is absent, so a reply with no errorcode
                // tag takes the success branch.
                _loginErrorCode = Utils.XmlRegexParser(xml, "errorcode");
                if (String.IsNullOrEmpty(_loginErrorCode))
                {
                    BalanceReturnOk = true;
                    LoginErrorCode = 0;
                    LoginErrorText = null;
                    GivenName = Utils.XmlRegexParser(xml, "Fornamn");
                    Surname = Utils.XmlRegexParser(xml, "Efternamn");
                    BalanceString = Utils.XmlRegexParser(xml, "Balance");
                    double balance;
                    // The invariant culture makes "12.50" parse as 12.5 on any machine locale. An
                    // empty or unparseable balance gives 0, while BalanceReturnOk stays true.
                    if (double.TryParse(BalanceString, System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out balance))
                    {
                        Balance = balance;
                    }
                    else
                    {
                        Balance = 0;
                    }
                }
                else
                {
                    int errorcode;
                    // A non-numeric error code leaves LoginErrorCode at 0, LoginErrorText null and
                    // BalanceReturnOk false.
                    if (int.TryParse(_loginErrorCode, out errorcode))
                    {
                        LoginErrorCode = errorcode;
                        LoginErrorText = Utils.XmlRegexParser(xml, "message");
                    }
                }
            }
            else                      //not able to communicate with myWebLog
            {
                LoginErrorCode = 500; //Server returned internal server error
                LoginErrorText = "Kunne ikke kommunisere med myWebLog";
            }
        }

    }

    public class Utils
    {
        /// <summary>
        /// Webfetcher hämtar från örskick sida med parametrar för inloggning
        /// </summary>
        /// <param name="url">url-sträng som ska hämtas</param>
        /// <param name="postData">collection med parametrar som ska skickas</param>
        public static string WebFetcher(string url, NameValueCollection postData)
        {
            // Sends the body at once instead of waiting for a 100-Continue reply. The setting is
            // process-wide and affects other requests too.
            ServicePointManager.Expect100Continue = false;
            using WebClient webClient = new WebClient();
            if (postData == null)
            {
                // UploadValues rejects a null collection, so one empty name/value pair is posted
                // instead.
                NameValueCollection blankCollection = new NameValueCollection();
                blankCollection.Add("", "");
                postData = blankCollection;
            }
            // Any exception, including an HTTP error status, becomes a null result. The body is
            // always decoded as UTF-8.
            try
            { byte[] responebytes = webClient.UploadValues(url, postData); return Encoding.UTF8.GetString(responebytes); }
            catch (Exception)
            { return null; }
        }

        /// <summary>
        /// hämtningsfunktion för vanlig htmlsida som inte behöver indata
        /// </summary>
        /// <param name="url">sökvägen som sidan ska hämtas från</param>
        public static string WebFetcher(string url)
        { return WebFetcher(url, null); }

        public static string XmlRegexParser(string xml, string key)
        {
            // The match is non-greedy and case-insensitive, and only the first occurrence is used.
            // For example, key "balance" on "<Balance>12.5</Balance>" gives "12.5". '.' does not
            // cross line breaks, so a value spanning lines is not found. When nothing matches,
            // group 1's Value is "".
            string pattern = String.Format("<{0}>(.+?)</{0}>", key);
            Match m = Regex.Match(xml, pattern, RegexOptions.IgnoreCase);
            string result = m.Groups[1].Value;
            return result;
        }

        /// <summary>
        /// The Userinfo constructor reads only the reply, so the credentials are set afterwards for
        /// use by MyWeblogRegisterTransaction.
        /// </summary>
        public static Userinfo MyWeblogGetBalance(string url, string username, string password, string terminalID)
        {
            NameValueCollection postData = new NameValueCollection();
            postData.Add("action", "GetBalance");
            postData.Add("username", username);
            postData.Add("password", password);
            postData.Add("TerminalID", terminalID);
            Userinfo user = new Userinfo(WebFetcher(url, postData));
            user.Username = username;
            user.Password = password;
            return user;
        }
        /// <summary>
        /// The service URL comes from AppConst, not from a parameter. The terminal ID comes from
        /// config.Baxnummer.
        /// </summary>
        public static MyWeblogPayment MyWeblogRegisterTransaction(Userinfo user, Config config, string amount, string transactionId, string cardLastFour, string batchNumber, string cardType)
        {
            NameValueCollection postData = new NameValueCollection();
            postData.Add("action", "RegisterTransaction");
            postData.Add("username", user.Username);
            postData.Add("password", user.Password);
            postData.Add("TerminalID", config.Baxnummer);
            postData.Add("amount", amount);
            postData.Add("CardLastFour", cardLastFour);
            postData.Add("TransactionID", transactionId);
            postData.Add("TerminalBatchNumber", batchNumber);
            postData.Add("CardType", cardType);
            MyWeblogPayment payment = new MyWeblogPayment(WebFetcher(AppConst.myWebLogServiceUrl, postData));
            payment.Username = user.Username;
            payment.Amount = amount;
            // On a failed registration, the terminal and transaction IDs are copied onto the
            // result so it still carries them.
            if (!payment.PaymentRegistrationOk)
            {
                payment.TerminalId = config.Baxnummer;
                payment.TransactionId = transactionId;
            }
            return payment;
        }
        /// <summary>
        /// Unlike the transaction call, this request sends the user name without the password.
        /// </summary>
        public static MyWeblogCapture MyWeblogRegisterCapture(Userinfo user, Config config, string amount, string transactionId)
        {
            NameValueCollection postData = new NameValueCollection();
            postData.Add("action", "RegisterCapture");
            postData.Add("username", user.Username);
            postData.Add("TerminalID", config.Baxnummer);
            postData.Add("amount", amount);
            postData.Add("TransactionID", transactionId);
            MyWeblogCapture capture = new MyWeblogCapture(WebFetcher(AppConst.myWebLogServiceUrl, postData));
            if (!capture.CaptureOk)
            {
                capture.TerminalId = config.Baxnummer;
                capture.TransactionId = transactionId;
            }
            return capture;
        }

        /// <summary>
        /// Writes port COM1, terminal number "000000", 115200 baud and type "Point" to
        /// AppConst.ConfigFilePath.
        /// </summary>
        internal static void CreateDefaultConfig()
        {
            Config defaultConfig = new Config();
            defaultConfig.BetalingsterminalPort = "COM1";
            defaultConfig.Baxnummer = "000000";
            defaultConfig.Baudrate = 115200;
            defaultConfig.TerminalType = "Point";
            GenericTools.SerializeToXml(defaultConfig, AppConst.ConfigFilePath);
        }

        /// <summary>
        /// Reads the whole stored list, appends the payment, and writes the whole list back. If
        /// deserialization yields null, the file ends up holding just this payment. It returns true
        /// whenever it completes.
        /// </summary>
        public static bool SaveTransaction(MyWeblogPayment payment, string pathToFile)
        {
            List<MyWeblogPayment> payList = new List<MyWeblogPayment>();
            List<MyWeblogPayment> deserialization = new List<MyWeblogPayment>();
            deserialization = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(deserialization, pathToFile, false);
            if (deserialization != null)
                payList = deserialization;
            payList.Add(payment);
            GenericTools.SerializeToXml(payList, pathToFile);
            return true;
        }
    }
}
