/*
 * Starts the application. It reads an optional kiosk login from the arguments, ensures the data
 * folder and config file exist, loads the XML config and reports leftover failed payments before
 * choosing a mode. Switches select one window to run: config dialog, admin, credit or test
 * console. Without them, the terminal type is set, a login form runs and, only on success, the
 * payment form runs with the logged-in user. AppConst static fields carry the kiosk credentials,
 * test mode and terminal type to later code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using System.Globalization;


namespace Quasarix
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The user name and password follow the word, wherever it stands.
            int kiosk = Array.FindIndex(args, a => a.Equals("kioskmode", StringComparison.OrdinalIgnoreCase));
            // Two arguments must follow the word. With {"-x", "KIOSKMODE", "user1", "pw1"} the
            // index is 1 and 4 > 3, so user1 and pw1 are taken. With only one argument after it,
            // kiosk mode stays off.
            if (kiosk >= 0 && args.Length > kiosk + 2)
            {
                AppConst.argUsername = args[kiosk + 1];
                AppConst.argPassword = args[kiosk + 2];
                AppConst.kioskmode = true;
            }

           try
            {
                if (!Directory.Exists(AppConst.AppdataPath))
                    Directory.CreateDirectory(AppConst.AppdataPath);
            
                // Start main loop
                Application.EnableVisualStyles();
                // Both calls must run before any form is created, because
                // SetCompatibleTextRenderingDefault throws once a window exists.
                Application.SetCompatibleTextRenderingDefault(false);

                GenericTools.Logger(string.Format("Starting QuasaRix version {0}", Assembly.GetExecutingAssembly().GetName().Version), AppConst.logfile);
                GenericTools.Logger("Reading config.xml", AppConst.logfile);

                Config config = new Config();

                // On first run a default config with Baxnummer "000000" is written and shown in
                // the dialog. The file is read again after this block, so what the program uses is
                // the file as it stands once the dialog closes.
                if (!File.Exists(AppConst.ConfigFilePath))
                {
                    MessageBox.Show("Programmet må konfigureres, vennligst verifiser parametere.", "Verifiser", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    Utils.CreateDefaultConfig();
                    config = (Config)GenericTools.DeSerializeFromXml(config, AppConst.ConfigFilePath, false);
                    ConfigForm f = new ConfigForm(config);
                    f.ShowDialog();
                }

                // deSerialize config
                config = (Config)GenericTools.DeSerializeFromXml(config, AppConst.ConfigFilePath, false);
                GenericTools.Logger("Reading config.xml completed", AppConst.logfile);

                // Check if a payment were performed but not updated to myWebLog
                ReportCrashedPayments(config);


                // Failed payments were already reported above, so even a -config start sends or
                // shows them. Environment.Exit ends the process, so no later mode runs.
                if (args.Contains("-config", StringComparer.OrdinalIgnoreCase))
                {
                    ConfigForm f = new ConfigForm(config);
                    f.ShowDialog();
                    Environment.Exit(0);
                }
                
                // "000000" is what CreateDefaultConfig writes. After this dialog, startup
                // continues with the same config object, which is not read from the file again.
                if (config.Baxnummer == "000000")
                {
                    MessageBox.Show("Baxnummer er ikke konfigurert. Dette nummeret må stemme overens med ditt avtalenummer. Nummeret må også konfigureres av administrator i myWebLog. Starter konfigurasjonsverktøy.", 
                        "Baxnummer ikke konfigurert", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Information);
                    ConfigForm f = new ConfigForm(config);
                    f.ShowDialog();
                }

                // When several switches are given, the first check that matches wins, in the order
                // -admin, -credit, -testconsole.
                if (args.Contains("-admin", StringComparer.OrdinalIgnoreCase))
                {
                    GenericTools.Logger("Starting admin form", AppConst.logfile);
                    Adminmode form = new Adminmode(config);
                    Application.Run(form);
                    Environment.Exit(0);
                }

                if (args.Contains("-credit", StringComparer.OrdinalIgnoreCase))
                {
                    GenericTools.Logger("Starting credit form", AppConst.logfile);
                    Credit form = new Credit(config);
                    Application.Run(form);
                    Environment.Exit(0);
                }



                // The test console skips terminal type and login, and when it closes Main returns
                // without an explicit exit.
                if (args.Contains("-testconsole", StringComparer.OrdinalIgnoreCase))
                {
                    GenericTools.Logger("Starting testconsole form", AppConst.logfile);
                    TestConsole form = new TestConsole(config);
                    Application.Run(form);
                }
                else
                {
                    // This can end the process with exit code 199 before any login form appears.
                    SetTerminalTypeFromConfig(config);

                    GenericTools.Logger("Starting login form", AppConst.logfile);

                    if (args.Contains("-testmode", StringComparer.OrdinalIgnoreCase))
                    {
                        AppConst.TestMode = true;
                    }

                    LoginForm form = new LoginForm(config);
                    Application.Run(form);

                    // Application.Run returns only after the login form closes, so its flag and
                    // user are read once it has finished.
                    if (form.loginSuccessfull)
                    {
                        GenericTools.Logger("Login to MyWebLog accepted - starting payment form.", AppConst.logfile);
                        Userinfo user = form.user;
                        Payment paymentForm = new Payment(user, config);
                        Application.Run(paymentForm);
                        GenericTools.Logger("Paymentform closed. Closing application", AppConst.logfile);
                        Environment.Exit(0);
                    }
                    else
                    {
                        GenericTools.Logger("Login to MyWebLog not accepted. Wrong username or password.", AppConst.logfile);
                    } 
                }
            }
            catch (Exception e)
            {
                // Exceptions that reach Main end here as a warning box showing only the message,
                // after which Main returns.
                MessageBox.Show(e.Message, "Feil", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }

        /// <summary>
        /// When the failed-payment file holds entries, its raw lines, which are the serialized XML
        /// itself, are logged and then either mailed to the admin or flagged in a message box.
        /// </summary>
        private static void ReportCrashedPayments(Config config)
        {
            List<MyWeblogPayment> failedPayments = new List<MyWeblogPayment>();

            // read failed payments
            failedPayments = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(failedPayments, AppConst.failedPayments, false);

            // A null result or an empty list means there is nothing to report.
            if (failedPayments != null && failedPayments.Count > 0)
            {
                var all = System.IO.File.ReadAllLines(AppConst.failedPayments).ToList();
                
                StringBuilder msg = new StringBuilder();

                foreach (var item in all)
                {
                    msg.Append(item + Environment.NewLine);
                }


                GenericTools.Logger("Found " + failedPayments.Count.ToString() + " payments that no have been updated to myWebLog. Sending message to admin..." + msg.ToString(), AppConst.logfile);

                // Send mail if server and email are specified, otherwise show messagebox
                if ((string.IsNullOrEmpty(config.AdminEmailAddress) | string.IsNullOrEmpty(config.smtpServer)))
                {
                    // The single | evaluates both checks but gives the same result as ||. The file
                    // is left as is on this path, so the same payments are reported again on the
                    // next start.
                    MessageBox.Show("Det ligger feilmeldinger som skal sendes til admin. Sjekk at riktige parametere for e-mail er satt opp ved å starte programmet Quasarix Config", "Sjekk config", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    GenericTools.SendMail(config.AdminEmailAddress, 
                        "MyweblogQuasarix-do-not-reply@payments.example",
                        "Feilet å oppdatere utførte betalinger i myWebLog", 
                        "Det oppstod en feil da betalingen(e) under skulle opdpateres mot myWebLog. Dette må sjekkes ut manuelt" + Environment.NewLine + msg.ToString(), 
                        config.smtpServer);

                    // Overwriting the file with an empty list means each payment is mailed once.
                    // If SendMail throws, this line is skipped and the file keeps its entries.
                    failedPayments.Clear();
                    GenericTools.SerializeToXml(failedPayments, AppConst.failedPayments);
                }
            }
        }

        private static void SetTerminalTypeFromConfig(Config config)
        {
            // ToLower makes the match case-insensitive, so "Point" and "NETS" both match.
            switch(config.TerminalType.ToLower())
            {
                case "point":
                    AppConst.TerminalType = Payment.TerminalType.point;
                    break;
                case "nets":
                    AppConst.TerminalType = Payment.TerminalType.nets;
                    break;
                default:
                    // Unknown values list every enum member in title case, for example nets
                    // becomes "Nets", and then the process exits with code 199.
                    Array values = Enum.GetValues(typeof(Payment.TerminalType));
                    StringBuilder er = new StringBuilder();

                    foreach (object value in values)
                    {
                        er.Append("  - " + CultureInfo.CurrentCulture.TextInfo.ToTitleCase(value.ToString()) + Environment.NewLine);
                    }

                    MessageBox.Show(string.Format("Ukjent type betalingsterminal definert i {0}. Gyldige verdier for TerminalType er følgende:{1}{2}", AppConst.ConfigFilePath, Environment.NewLine, er), 
                        "Ukjent terminaltype", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
                    Environment.Exit(199);
                    // Environment.Exit never returns, but the compiler cannot know that, so this
                    // break is still needed to end the case.
                    break;
            }
        }
    }
}
