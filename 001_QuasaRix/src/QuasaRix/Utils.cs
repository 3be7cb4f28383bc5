/*
 * Wraps the HTTP calls and small helpers that the payment flow uses. WebFetcherAsync posts form
 * fields as multipart data and returns the response text, or null on any failure. The balance,
 * transaction and capture methods build their field sets on top of it and hand the text to
 * Userinfo, MyWeblogPayment or MyWeblogCapture to parse. Receipts and log entries go instead as
 * JSON to a second API, whose base URL comes from QUASARIX_API_URL and falls back to a built-in
 * default. Default config and saved transactions are written as XML through GenericTools, and the
 * two enums pick the log endpoint.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net;
using System.Text.Json;
using Quasarix;

namespace QuasaRix
{
    public class Utils
    {


        /// <summary>
        /// Each call creates its own HttpClient and disposes it on return. Every failure is turned
        /// into null: network errors, a non-2xx status thrown by EnsureSuccessStatusCode, and
        /// content errors. Callers get no exception and no status code.
        /// </summary>
        public static async Task<string> WebFetcherAsync(string url, Dictionary<string, string> postData)
        {
            using HttpClient client = new HttpClient();
            // Null or empty input is replaced by a single field with an empty name and an empty
            // value, so the multipart body always has at least one part.
            if (postData == (null) || (postData.Count == 0))
                postData = new Dictionary<string, string>() { { "", "" } }; // sendes med som tomt formdata-felt

            try
            {
                MultipartFormDataContent content = new MultipartFormDataContent();
                // Each pair becomes one form part named by its key. Keys are unique because the
                // input is a Dictionary.
                foreach (var item in postData)
                {
                    content.Add(new StringContent(item.Value), item.Key); // Legger til parametrene som en Multipart POST.
                }

                HttpResponseMessage response = await client.PostAsync(url, content);
                response.EnsureSuccessStatusCode(); // Kaster exception eller fortsetter
                byte[] responseBytes = await response.Content.ReadAsByteArrayAsync(); // Leser responsen inn i en byteArray
                // The body is decoded as UTF-8 whatever charset the response headers declare.
                string responContents = Encoding.UTF8.GetString(responseBytes); // Konverterer byteArray til stringen responContents 
                return responContents; // Returnerer responContents til den som kalte metoden.
            }
            catch (Exception)
            {
                return null; // Hvis noe galt skjer returneres null
            }
        }
        /// <summary>
        /// Finds the first element named key and returns its text. The key goes into the pattern
        /// unescaped, and IgnoreCase makes the tag match in any case. For example,
        /// "&lt;Balance&gt;150&lt;/Balance&gt;" with key "balance" gives "150". The lazy (.+?)
        /// stops at the first closing tag. Without Singleline, '.' does not cross line breaks, so
        /// content spanning lines does not match. An empty element or no match yields ""
        /// (Groups[1].Value), never null.
        /// </summary>
        public static string XmlRegexParser(string xml, string key)
        {
            // Regex som matcher innholdet mellom <key> og </key>
            string s = @"<" + key + @">(.+?)</" + key + @">";
            // Group 1 inneholder innholdet mellom taggene.
            return Regex.Match(xml, s, RegexOptions.IgnoreCase).Groups[1].Value;
        }

        /// <summary>
        /// Logs the request, fetches and parses the user, then logs success. The URL comes from the
        /// caller, unlike the transaction and capture methods. Any exception in the try, including
        /// one from logging or from the Userinfo constructor, is logged as an error and gives null.
        /// </summary>
        public static async Task<Userinfo> MyWeblogGetBalance(string url, string username, string password, string terminalID, bool centralLogging)
        {
            try
            {
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("action", "GetBalance");
                postData.Add("username", username);
                postData.Add("password", password);
                postData.Add("TerminalID", terminalID);

                var logObjectReq = new
                {
                    DateTime = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                    Username = username,
                    TerminalId = terminalID,
                    Data = $"Requesting user info and balance from MyWebLog"
                };
                await GenericTools.LogObject(logObjectReq, LogClass.MyWebLog, LogType.Info, centralLogging);

                // Username and Password are set after construction, overwriting whatever the
                // parser put there, so the returned user carries the credentials that were sent.
                Userinfo returnUser = new Userinfo(await WebFetcherAsync(url, postData));
                returnUser.Username = username;
                returnUser.Password = password;

                var logObjectOk = new
                {
                    DateTime = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                    Username = username,
                    TerminalId = terminalID,
                    Data = $"Successfully received user info and balance from MyWebLog"
                };
                await GenericTools.LogObject(logObjectOk, LogClass.MyWebLog, LogType.Info, centralLogging);

                return returnUser;
            }
            catch (Exception)
            {
                // The error entry holds no exception detail, only the user, the terminal and a
                // fixed text.
                var logObject = new
                {
                    DateTime = DateTime.Now.ToString(AppConst.DateTimeLogFormat),
                    Username = username,
                    TerminalId = terminalID,
                    Data = $"Error getting user info and balance from MyWebLog"
                };
                await GenericTools.LogObject(logObject, LogClass.MyWebLog, LogType.Error, centralLogging);

                return null;
            }

        }

        /// <summary>
        /// Sends the payment fields with the user's stored credentials and Baxnummer as TerminalID.
        /// The URL comes from QUASARIX_MYWEBLOG_URL or a built-in default. There is no try/catch
        /// here, so exceptions from the payment constructor or earlier reach the caller.
        /// </summary>
        internal static async Task<MyWeblogPayment> MyWeblogRegisterTransactionAsync(Userinfo user, Config config, string amount, string transactionId, string cardLastFour, string batchNumber, string cardType)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "RegisterTransaction");
            postData.Add("username", user.Username);
            postData.Add("password", user.Password);
            postData.Add("TerminalID", config.Baxnummer);
            postData.Add("amount", amount);
            postData.Add("CardLastFour", cardLastFour);
            postData.Add("TransactionID", transactionId);
            postData.Add("TerminalBatchNumber", batchNumber);
            postData.Add("CardType", cardType);

            MyWeblogPayment payment = new MyWeblogPayment(await WebFetcherAsync(Environment.GetEnvironmentVariable("QUASARIX_MYWEBLOG_URL") ?? "https://api.myweblog.se/api_quasarix.php", postData));
            payment.Username = user.Username;
            payment.Amount = amount;

            // On a failed registration, the terminal and transaction ids that were sent are copied
            // onto the result, so it still identifies the attempt.
            if (!payment.PaymentRegistrationOk)
            {
                payment.TerminalId = config.Baxnummer;
                payment.TransactionId = transactionId;
            }

            return payment;
        }
        /// <summary>
        /// Same pattern as the transaction call, but only the username is posted, with no password.
        /// A failed capture also gets the sent ids copied back.
        /// </summary>
        public static async Task<MyWeblogCapture> MyWeblogRegisterCapture(Userinfo user, Config config, string amount, string transactionId)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("action", "RegisterCapture");
            postData.Add("username", user.Username);
            postData.Add("TerminalID", config.Baxnummer);
            postData.Add("amount", amount);
            postData.Add("TransactionID", transactionId);

            MyWeblogCapture capture = new MyWeblogCapture(await WebFetcherAsync(Environment.GetEnvironmentVariable("QUASARIX_MYWEBLOG_URL") ?? "https://api.myweblog.se/api_quasarix.php", postData));

            if (!capture.CaptureOk)
            {
                capture.TerminalId = config.Baxnummer;
                capture.TransactionId = transactionId;
            }

            return capture;
        }

        /// <summary>
        /// Writes a Config whose Baxnummer is the placeholder "000000" that Main checks for. Any
        /// existing file at the config path is replaced.
        /// </summary>
        internal static void CreateDefaultConfig()
        {
            Config conf = new Config();
            conf.Baxnummer = "000000";

            GenericTools.SerializeToXml(conf, AppConst.ConfigFilePath);
        }

        /// <summary>
        /// Read, append and rewrite of the whole list. For example, a file with 2 payments is
        /// rewritten with 3. A null read result starts a fresh list. It always returns true; errors
        /// from serializing propagate instead of giving false.
        /// </summary>
        internal static bool SaveTransaction(MyWeblogPayment payment, string pathToFile)
        {
            List<MyWeblogPayment> allTransactions = new List<MyWeblogPayment>();
            List<MyWeblogPayment> readResult = new List<MyWeblogPayment>();
            readResult = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(readResult, pathToFile, false);

            if (readResult != null)
                allTransactions = readResult;
            allTransactions.Add(payment);

            GenericTools.SerializeToXml(allTransactions, pathToFile);
            return true;
        }



        /// <summary>
        /// Posts {Email, Text} as JSON with an ApiKey header. It returns true only for a 2xx
        /// status. A non-2xx status does not throw here, and exceptions from the post give false.
        /// </summary>
        internal async Task<bool> SendKvittering(string email, string text)
        {
            using HttpClient _httpClient = new HttpClient();

            var requestData = new
            {
                Email = email,
                Text = text
            };

            // Serialize the data to JSON
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(requestData);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            _httpClient.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
            try
            {
                HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/pdf/generate-and-send", content);
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the path from the two enums: LogClass picks the segment and LogType picks info or
        /// error. For example, MyWebLog with Error posts to /api/QuasaRixLog/myweblog/error.
        /// Serialization runs before the try, so an exception from it propagates.
        /// </summary>
        internal async Task<bool> SendLogToHome(object data, LogClass logType, LogType logEventType)
        {
            using HttpClient _httpClient = new HttpClient();

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            _httpClient.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
            try
            {
                if (logType == LogClass.WorldLine)
                {
                    if (logEventType == LogType.Info)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/worldline/info", content);
                        return response.IsSuccessStatusCode;
                    }
                    else if (logEventType == LogType.Error)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/worldline/error", content);
                        return response.IsSuccessStatusCode;
                    }
                }

                if (logType == LogClass.MyWebLog)
                {
                    if (logEventType == LogType.Info)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/myweblog/info", content);
                        return response.IsSuccessStatusCode;
                    }
                    else if (logEventType == LogType.Error)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/myweblog/error", content);
                        return response.IsSuccessStatusCode;
                    }
                }

                if (logType == LogClass.QuasaRix)
                {
                    if (logEventType == LogType.Info)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/quasarix/info", content);
                        return response.IsSuccessStatusCode;
                    }
                    else if (logEventType == LogType.Error)
                    {
                        HttpResponseMessage response = await _httpClient.PostAsync((Environment.GetEnvironmentVariable("QUASARIX_API_URL") ?? "https://quasarix-api.example") + "/api/QuasaRixLog/quasarix/error", content);
                        return response.IsSuccessStatusCode;
                    }
                }
                // Reached only by an enum value outside the listed members, for example one made
                // by a cast from an int.
                return false;
                
            }
            catch (Exception)
            {
                return false;
                
            }
        }

        internal static string GetLocalIPAddress()
        {
            string localIP = "0.0.0.0";
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }
            return localIP;
        }

        internal static string Base64decode(string base64EncodedData)
        {
            // Input that is not valid Base64 makes FromBase64String throw FormatException, which
            // is not caught here.
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.GetEncoding(28591).GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Selects which endpoint segment SendLogToHome posts to.
        /// </summary>
        public enum LogClass
        { 
            QuasaRix,
            WorldLine,
            MyWebLog
        }

        /// <summary>
        /// Selects the info or error endpoint within a LogClass.
        /// </summary>
        public enum LogType
        {
            Info,
            Error
        }
    }
}
