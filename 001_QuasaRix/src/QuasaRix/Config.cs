using System;

namespace Quasarix
{
    /// <summary>
    /// The settings in config.xml (AppConst.ConfigFilePath), read and written by GenericTools.
    /// </summary>
    public class Config
    {
        public string Baxnummer { get; set; }
        public string BetalingsterminalPort { get; set; }
        public int Baudrate { get; set; }
        public string TerminalType { get; set; }
        public string MyWebLogClubId { get; set; }
        public string AdminEmailAddress { get; set; }
        public string smtpServer { get; set; }
        // The password that manual credits (-credit) are registered with in myWebLog.
        public string CreditPassword { get; set; } = "404-airtest";

        // The terminal's host, for TerminalType Nets.
        public string HostIpAddress { get; set; }
        public int HostPort { get; set; }

        // The newer version's network terminal and card fee.
        public string TerminalAddress { get; set; }
        public bool DoCutCreditcard { get; set; }
        public double CreditcardCut { get; set; }
        public bool SendToCentralLogging { get; set; }
        public bool ProcessingPayment { get; set; }
        public string LastUserLoggedOn { get; set; }
        public string LastProcessedReceipt { get; set; }
    }
}
