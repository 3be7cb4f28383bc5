// Runs the card-terminal and host stand-ins until stopped:
// QuasaRix.CardTerminal.exe COM_PORT HOST_PORT  (TERMINAL_DECLINE=1 refuses every purchase)
// The terminal is linked to the port name the library forms for COM_PORT, in the current folder.
using System;
using System.Threading;

namespace QuasaRix.CardTerminal
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string link = SerialTransport.FormatPortName(int.Parse(args[0]));
            CardTerminal terminal = new CardTerminal { Decline = Environment.GetEnvironmentVariable("TERMINAL_DECLINE") == "1" };
            terminal.Start(link);
            Console.WriteLine("card terminal stand-in on " + link);
            new TerminalHost().Start(int.Parse(args[1]));
            Console.WriteLine("terminal host stand-in on 127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
