// The HTTP loop the stand-ins share: listens on the prefix and hands each request to the handler
// on a background thread until the listener is closed.
using System;
using System.Net;
using System.Threading;

namespace QuasaRix.StandIns
{
    internal static class HttpStandIn
    {
        public static void Listen(HttpListener listener, string prefix, Action<HttpListenerContext> handle)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { handle(listener.GetContext()); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
