// Stand-in for an SMTP server on this machine: takes mail on 127.0.0.1 and keeps what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace QuasaRix.StandIns
{
    public class SmtpServer
    {
        private TcpListener _listener;
        public readonly List<string> Messages = new List<string>();

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    try { Serve(_listener.AcceptTcpClient()); }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost stand-in SMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Every command but DATA and QUIT gets 250 OK here, with no check of syntax or
                    // order, unlike an SMTP server, which answers unknown commands with 500 and
                    // RCPT before MAIL with 503.
                    string command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            message.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        lock (Messages)
                            Messages.Add(message.ToString());
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else
                        writer.WriteLine("250 OK");
                }
            }
        }
    }
}
