using System;

namespace Quasarix
{
    /// <summary>
    /// Result of a myWebLog RegisterTransaction call, parsed from the XML reply as Userinfo is.
    /// Also the record kept in the transaction and failed-payment files.
    /// </summary>
    public class MyWeblogPayment
    {
        public string Username { get; set; }
        public string Amount { get; set; }
        public string TerminalId { get; set; }
        public string TransactionId { get; set; }
        public bool PaymentRegistrationOk { get; set; }
        public string NewBalance { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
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

        /// <summary>
        /// A null reply means the request failed.
        /// </summary>
        public MyWeblogPayment(string xml)
        {
            PaymentDate = DateTime.Now;
            if (xml == null)
            {
                ErrorCode = 500;
                ErrorMessage = "Kunne ikke kommunisere med myWebLog";
                return;
            }
            string errorcode = Utils.XmlRegexParser(xml, "errorcode");
            if (String.IsNullOrEmpty(errorcode))
            {
                PaymentRegistrationOk = true;
                TransactionId = Utils.XmlRegexParser(xml, "TransactionID");
                NewBalance = Utils.XmlRegexParser(xml, "Balance");
            }
            else
            {
                int code;
                int.TryParse(errorcode, out code);
                ErrorCode = code;
                ErrorMessage = Utils.XmlRegexParser(xml, "message");
            }
        }
    }

    /// <summary>
    /// Result of a myWebLog RegisterCapture call, parsed from the XML reply as Userinfo is.
    /// </summary>
    public class MyWeblogCapture
    {
        public bool CaptureOk { get; set; }
        public string TerminalId { get; set; }
        public string TransactionId { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public MyWeblogCapture()
        {
        }

        public MyWeblogCapture(string xml)
        {
            if (xml == null)
            {
                ErrorCode = 500;
                ErrorMessage = "Kunne ikke kommunisere med myWebLog";
                return;
            }
            string errorcode = Utils.XmlRegexParser(xml, "errorcode");
            if (String.IsNullOrEmpty(errorcode))
            {
                CaptureOk = true;
                TransactionId = Utils.XmlRegexParser(xml, "TransactionID");
            }
            else
            {
                int code;
                int.TryParse(errorcode, out code);
                ErrorCode = code;
                ErrorMessage = Utils.XmlRegexParser(xml, "message");
            }
        }
    }
}
