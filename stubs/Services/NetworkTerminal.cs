// Stand-in for the newer version's network card terminal, a device that can't be had here. An
// HTTP server on 127.0.0.1 answering in JSON: POST payment {amount, reference} with the outcome and
// the receipts computed from the amount, POST capture (end of day) with the merchant receipt of the
// day's totals, GET payment/latest with the latest payment's answer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace QuasaRix.StandIns
{
    public class NetworkTerminal
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<int> _batch = new List<int>();
        private int _receiptNumber;
        private JObject _latest;

        /// <summary>The outcome of the next payments: Approved, Cancelled or Declined.</summary>
        public string Outcome = "Approved";
        /// <summary>The card of the next payments, e.g. BankAxept or Visa.</summary>
        public string CardProduct = "BankAxept";
        public string MaskedPan = "************4321";
        public int BatchNumber = 12;
        public string Url { get; private set; }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            HttpStandIn.Listen(_listener, Url, Handle);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private static JObject Receipt(bool print, string text)
        {
            return new JObject { ["shouldPrint"] = print, ["plain"] = text };
        }

        private static string Kr(int ore)
        {
            return (ore / 100) + "," + (ore % 100).ToString("00");
        }

        private JObject Answer(string method, string path, string body)
        {
            lock (_batch)
            {
                if (method == "POST" && path == "/payment")
                {
                    int amount = (int)JObject.Parse(body)["amount"];
                    string lines = "KJØP NOK " + Kr(amount) + "\n" + CardProduct + " " + MaskedPan + "\n" + Outcome.ToUpperInvariant() + "\n";
                    string receipt = (++_receiptNumber).ToString("0000");
                    if (Outcome == "Approved")
                        _batch.Add(amount);
                    _latest = new JObject
                    {
                        ["transactionOutcome"] = Outcome,
                        ["cardProductName"] = CardProduct,
                        ["maskedPan"] = MaskedPan,
                        ["batchNumber"] = BatchNumber.ToString(),
                        ["receiptNumber"] = receipt,
                        ["receipt"] = new JObject
                        {
                            ["customer"] = Receipt(true, "KVITTERING " + receipt + "\n" + lines),
                            ["merchant"] = Receipt(false, "BRUKERSTED " + receipt + "\n" + lines)
                        }
                    };
                    return _latest;
                }
                if (method == "POST" && path == "/capture")
                {
                    JObject capture = new JObject
                    {
                        ["batchNumber"] = BatchNumber.ToString(),
                        ["receipt"] = new JObject { ["merchant"] = Receipt(true, "DAGSOPPGJØR BATCH " + BatchNumber + "\nANTALL " + _batch.Count + "\nTOTALT NOK " + Kr(_batch.Sum()) + "\n") }
                    };
                    _batch.Clear();
                    BatchNumber++;
                    return capture;
                }
                if (method == "GET" && path == "/payment/latest")
                    return _latest;
                return null;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            JObject answer = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimEnd('/'), body);
            if (answer == null)
                context.Response.StatusCode = 404;
            else
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
    }
}
