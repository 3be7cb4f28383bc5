/*
 * Sends requests to the terminal's HTTP address taken from Config and returns the parsed JSON
 * answers. ProcessPayment and Capture post JSON bodies, and LatestPayment sends a GET with no
 * body. All three go through Send, which builds the URL, sends the request, checks the status and
 * parses the reply. Each call creates its own HttpClient, so calls share no connection state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Quasarix;

namespace QuasaRix
{
    /// <summary>
    /// Client of the newer version's network card terminal (Config.TerminalAddress), which answers
    /// in JSON. Each call gives null when the terminal can't be reached.
    /// </summary>
    public class TerminalClient
    {
        private readonly Config _config;

        public TerminalClient(Config config)
        {
            _config = config;
        }

        public Task<JObject> ProcessPayment(int amountInOre, string username)
        {
            // ProcessPayment(12950, "user1") posts the body {"amount":12950,"reference":"user1"}.
            JObject request = new JObject { ["amount"] = amountInOre, ["reference"] = username };
            return Send(HttpMethod.Post, "payment", request);
        }

        public Task<JObject> Capture()
        {
            // An empty object is still sent, so the POST carries a body of "{}".
            return Send(HttpMethod.Post, "capture", new JObject());
        }

        public Task<JObject> LatestPayment()
        {
            return Send(HttpMethod.Get, "payment/latest", null);
        }

        private async Task<JObject> Send(HttpMethod method, string path, JObject body)
        {
            try
            {
                using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(3) })
                {
                    // TrimEnd removes any trailing slashes so exactly one slash joins the base to
                    // the path: "base/" and "base" both become "base/payment".
                    HttpRequestMessage request = new HttpRequestMessage(method, _config.TerminalAddress.TrimEnd('/') + "/" + path);
                    if (body != null)
                        request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    // A reply slower than the three-minute timeout throws here, and the catch
                    // turns that into null.
                    HttpResponseMessage response = await client.SendAsync(request);
                    // Any status outside the 2xx range throws, so the caller gets null instead of
                    // an error body.
                    response.EnsureSuccessStatusCode();
                    // The reply must be a single JSON object. An array or invalid text throws and
                    // also gives null.
                    return JObject.Parse(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception)
            {
                // Every failure type ends here, so callers can tell only that a result is null,
                // not why.
                return null;
            }
        }
    }
}
