/*
 * Holds application-wide settings as static members: file locations under the user's roaming
 * application data folder, logging and mode flags, idle timeout, the web service address, and a
 * username/password pair that other code fills in. Paths are built once by the field initializers,
 * in declaration order, except TransactionFile, which is rebuilt on every read.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Quasarix
{
    public class AppConst
    {
        // Change to true to send messages to logfile
        public const bool LogMessagesMode = true;

        // Define paths and filenames used by the application
        // These files reside in the users AppData folder 
        public static string AppdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\QuasaRix\";
        /// <summary>
        /// Concatenated at type initialization, so assigning AppdataPath later does not move this
        /// file or the ones below.
        /// </summary>
        public static string ConfigFilePath = AppdataPath + @"config.xml";
        public static string logfile = AppdataPath + @"log.txt";
        public static bool TestMode = false;
        public static string failedPayments = AppConst.AppdataPath + @"PerformedPaymentsToBeMyWebLogUpdated.xml";
        public static int IdleTimeInSecsBeforeClosing = 180; 
        public const string DateTimeLogFormat = "yyyy-MM-dd HH:mm:ss";


        // Live web service url
        public static string myWebLogServiceUrl = Environment.GetEnvironmentVariable("QUASARIX_MYWEBLOG_URL") ?? "https://www.myweblog.se/API/api_quasarix_utf8.php";

        public static string TransactionFile
        {
            get
            {
                // Recomputed on each read from the current year and month, so a run that crosses a
                // month boundary starts writing to a new file.
                return string.Format("{0}Transaksjoner-{1}.xml", AppdataPath, DateTime.Now.ToString("yyyy-MM"));
            }
        }

        public static Quasarix.Payment.TerminalType TerminalType { get; set; }
        /// <summary>
        /// When true, LoginForm copies argUsername and argPassword into its text boxes and clicks
        /// OK on load.
        /// </summary>
        public static bool kioskmode = false;
        public static string argUsername = "";
        public static string argPassword = "";

    }
}
