using System;
using System.IO;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Quasarix
{
    /// <summary>
    /// Log file, XML files and mail.
    /// </summary>
    public class GenericTools
    {
        private static readonly object _logLock = new object();

        /// <summary>
        /// Appends a time-stamped line; an empty file name means the program's log file.
        /// </summary>
        public static void Logger(string text, string file)
        {
            if (!AppConst.LogMessagesMode)
                return;
            if (string.IsNullOrEmpty(file))
                file = AppConst.logfile;
            lock (_logLock)
            {
                File.AppendAllText(file, DateTime.Now.ToString(AppConst.DateTimeLogFormat) + " " + text + Environment.NewLine);
            }
        }

        public static void Logger(string text, string file, Config config)
        {
            Logger(text, file);
        }

        /// <summary>
        /// Logs the object as JSON and, when send is set, posts it to the central log.
        /// </summary>
        public static async Task LogObject(object data, QuasaRix.Utils.LogClass logClass, QuasaRix.Utils.LogType logType, bool send)
        {
            Logger(logClass + " " + logType + ": " + Newtonsoft.Json.JsonConvert.SerializeObject(data), AppConst.logfile);
            if (send)
                await new QuasaRix.Utils().SendLogToHome(data, logClass, logType);
        }

        public static void SerializeToXml(object data, string path)
        {
            XmlSerializer serializer = new XmlSerializer(data.GetType());
            using (StreamWriter writer = new StreamWriter(path, false))
            {
                serializer.Serialize(writer, data);
            }
        }

        /// <summary>
        /// Reads an object of the given object's type; without a file, or when the file can't be
        /// read, the given object comes back. logErrors logs a file that can't be read.
        /// </summary>
        public static object DeSerializeFromXml(object data, string path, bool logErrors)
        {
            if (!File.Exists(path))
                return data;
            try
            {
                XmlSerializer serializer = new XmlSerializer(data.GetType());
                using (StreamReader reader = new StreamReader(path))
                {
                    return serializer.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                if (logErrors)
                    Logger("Could not read " + path + ": " + e.Message, AppConst.logfile);
                return data;
            }
        }

        public static void SendMail(string to, string from, string subject, string body, string server)
        {
            using (SmtpClient client = new SmtpClient(server))
            {
                client.Send(from, to, subject, body);
            }
        }

        public static bool IsValidMail(string address)
        {
            try
            {
                return new MailAddress(address).Address == address;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
