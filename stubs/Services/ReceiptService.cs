// Stand-in for the receipt and central-log service (quasarix-api), which can't be reached here:
// an HTTP server on 127.0.0.1 that keeps every post it receives (receipts to e-mail, log entries)
// with its path.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace QuasaRix.StandIns
{
    public class ReceiptService
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();
        public string Url { get; private set; }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port;
            HttpStandIn.Listen(_listener, Url + "/", context =>
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (Posts)
                    Posts.Add(new KeyValuePair<string, string>(context.Request.Url.AbsolutePath, body));
                context.Response.Close();
            });
        }

        public void Stop()
        {
            _listener.Close();
        }
    }
}
