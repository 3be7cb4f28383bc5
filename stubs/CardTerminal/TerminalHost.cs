// Stand-in for the card terminal's host: a TCP server on 127.0.0.1 that answers the host data the
// library relays (a 2-byte big-endian length, then the data) with "OK" and the data it got.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuasaRix.CardTerminal
{
    public class TerminalHost
    {
        private TcpListener _listener;
        public readonly List<string> Received = new List<string>();

        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = _listener.AcceptTcpClient(); }
                    catch (Exception) { return; }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, got; read < count; read += got)
                if ((got = stream.Read(buffer, read, count - read)) <= 0)
                    return null;
            return buffer;
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                byte[] length;
                while ((length = ReadExactly(stream, 2)) != null)
                {
                    byte[] data = ReadExactly(stream, (length[0] << 8) | length[1]);
                    if (data == null)
                        return;
                    string text = Encoding.ASCII.GetString(data);
                    lock (Received)
                        Received.Add(text);
                    byte[] answer = Encoding.ASCII.GetBytes("OK " + text);
                    stream.Write(new[] { (byte)(answer.Length >> 8), (byte)(answer.Length & 255) }.Concat(answer).ToArray(), 0, answer.Length + 2);
                }
            }
        }
    }
}
