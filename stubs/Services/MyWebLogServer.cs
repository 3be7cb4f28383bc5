// Stand-in for the myWebLog service (the flight-log service's API), which can't be reached here.
// An HTTP server on 127.0.0.1 that takes the posts the program sends (GetBalance,
// RegisterTransaction, RegisterCapture; form or multipart bodies), checks the member's password,
// adds a registered amount in øre to the balance and answers in the XML tags the program reads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace QuasaRix.StandIns
{
    public class Member
    {
        public string Password, GivenName, Surname;
        public decimal Balance;
    }

    public class MyWebLogServer
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, Member> Members = new Dictionary<string, Member>();
        public readonly List<NameValueCollection> Transactions = new List<NameValueCollection>();
        public readonly List<NameValueCollection> Captures = new List<NameValueCollection>();
        public string Url { get; private set; }

        public MyWebLogServer(string membersFile)
        {
            foreach (string line in File.ReadAllLines(membersFile).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] f = line.Split(';');
                Members[f[0]] = new Member { Password = f[1], GivenName = f[2], Surname = f[3], Balance = decimal.Parse(f[4], CultureInfo.InvariantCulture) };
            }
        }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port + "/API/api_quasarix_utf8.php";
            HttpStandIn.Listen(_listener, "http://127.0.0.1:" + port + "/", Handle);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection form = ParseForm(context.Request.ContentType ?? "", body);
            string reply;
            lock (Members)
                reply = Answer(form);
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Result>" + reply + "</Result>");
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        internal static NameValueCollection ParseForm(string contentType, string body)
        {
            NameValueCollection form = new NameValueCollection();
            Match boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)");
            if (boundary.Success)
            {
                foreach (string part in body.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
                {
                    Match m = Regex.Match(part, "name=\"?([^\";\\r\\n]*)\"?.*?\\r\\n\\r\\n(.*)\\r\\n$", RegexOptions.Singleline);
                    if (m.Success)
                        form.Add(m.Groups[1].Value, m.Groups[2].Value);
                }
                return form;
            }
            return System.Web.HttpUtility.ParseQueryString(body);
        }

        private static string Error(int code, string message)
        {
            return "<errorcode>" + code + "</errorcode><message>" + message + "</message>";
        }

        private static string Kr(decimal balance)
        {
            return balance.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private string Answer(NameValueCollection form)
        {
            string action = form["action"];
            Member member;
            Members.TryGetValue(form["username"] ?? "", out member);
            if (member == null)
                return Error(2, "Ukjent bruker");
            if (action == "GetBalance" || action == "RegisterTransaction")
            {
                if (member.Password != form["password"])
                    return Error(3, "Feil brukernavn eller passord");
                if (action == "GetBalance")
                    return "<Fornamn>" + member.GivenName + "</Fornamn><Efternamn>" + member.Surname + "</Efternamn><Balance>" + Kr(member.Balance) + "</Balance>";
                int amount;
                if (!int.TryParse(form["amount"], out amount) || string.IsNullOrEmpty(form["TransactionID"]))
                    return Error(4, "Ugyldig beløp eller transaksjon");
                member.Balance += amount / 100m;
                Transactions.Add(form);
                return "<TransactionID>" + form["TransactionID"] + "</TransactionID><Balance>" + Kr(member.Balance) + "</Balance>";
            }
            if (action == "RegisterCapture")
            {
                if (!Transactions.Any(t => t["TransactionID"] == form["TransactionID"] && t["username"] == form["username"]))
                    return Error(5, "Ukjent transaksjon");
                Captures.Add(form);
                return "<TransactionID>" + form["TransactionID"] + "</TransactionID>";
            }
            return Error(1, "Ukjent action");
        }
    }
}
