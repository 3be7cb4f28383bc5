// Runs the stand-ins for the outside services until it is stopped:
// QuasaRix.StandIns.exe MYWEBLOG_PORT SMTP_PORT NETWORK_TERMINAL_PORT RECEIPT_SERVICE_PORT
using System;
using System.IO;
using System.Threading;

namespace QuasaRix.StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            MyWebLogServer myWebLog = new MyWebLogServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "members.txt"));
            myWebLog.Start(int.Parse(args[0]));
            Console.WriteLine("myWebLog stand-in: " + myWebLog.Url);
            new SmtpServer().Start(int.Parse(args[1]));
            Console.WriteLine("SMTP stand-in: 127.0.0.1:" + args[1]);
            NetworkTerminal terminal = new NetworkTerminal();
            terminal.Start(int.Parse(args[2]));
            Console.WriteLine("network terminal stand-in: " + terminal.Url);
            ReceiptService receipts = new ReceiptService();
            receipts.Start(int.Parse(args[3]));
            Console.WriteLine("receipt and log service stand-in: " + receipts.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
