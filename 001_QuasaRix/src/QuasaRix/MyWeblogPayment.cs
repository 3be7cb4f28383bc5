using System;

namespace Quasarix
{
    /// <summary>
    /// The error part of a myWebLog reply, read as Userinfo reads it: an absent or empty errorcode
    /// is success, a null reply a failed request.
    /// </summary>
    public abstract class MyWeblogReply
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Returns true for a successful reply; otherwise fills in the error.
        /// </summary>
        protected bool ReadReply(string xml)
        {
            if (xml == null)
            {
                ErrorCode = 500;
                ErrorMessage = "Kunne ikke kommunisere med myWebLog";
                return false;
            }
            string errorcode = Utils.XmlRegexParser(xml, "errorcode");
            if (String.IsNullOrEmpty(errorcode))
                return true;
            int code;
            int.TryParse(errorcode, out code);
            ErrorCode = code;
            ErrorMessage = Utils.XmlRegexParser(xml, "message");
            return false;
        }
    }

    /// <summary>
    /// Result of a myWebLog RegisterTransaction call, parsed from the XML reply as Userinfo is.
    /// Also the record kept in the transaction and failed-payment files.
    /// </summary>
    public class MyWeblogPayment : MyWeblogReply
    {
        public string Username { get; set; }
        public string Amount { get; set; }
        public string TerminalId { get; set; }
        public string TransactionId { get; set; }
        public bool PaymentRegistrationOk { get; set; }
        public string NewBalance { get; set; }
        public int CardLastFour { get; set; }
        public int TerminalBatchNumber { get; set; }
        public string ReplyFromTerminal { get; set; }
        public string CardVendor { get; set; }
        public bool MyWeblogConfirmed { get; set; }
        public MyWeblogCapture MyWeblogCaptureResult { get; set; }
        public DateTime PaymentDate { get; set; }

        public MyWeblogPayment()
        {
        }

        public MyWeblogPayment(string xml)
        {
            PaymentDate = DateTime.Now;
            if (ReadReply(xml))
            {
                PaymentRegistrationOk = true;
                TransactionId = Utils.XmlRegexParser(xml, "TransactionID");
                NewBalance = Utils.XmlRegexParser(xml, "Balance");
            }
        }
    }

    /// <summary>
    /// Result of a myWebLog RegisterCapture call, parsed from the XML reply as Userinfo is.
    /// </summary>
    public class MyWeblogCapture : MyWeblogReply
    {
        public bool CaptureOk { get; set; }
        public string TerminalId { get; set; }
        public string TransactionId { get; set; }

        public MyWeblogCapture()
        {
        }

        public MyWeblogCapture(string xml)
        {
            if (ReadReply(xml))
            {
                CaptureOk = true;
                TransactionId = Utils.XmlRegexParser(xml, "TransactionID");
            }
        }
    }
}
