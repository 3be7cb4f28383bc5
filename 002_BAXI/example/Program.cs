// Example of the card-terminal library: opens the terminal, makes a purchase and an
// administration, closes, and prints every event.
// BaxiExample.exe COM_PORT HOST_PORT AMOUNT_IN_ORE
using System;
using System.Threading;
using FENSAREX.BAXI;

public static class Program
{
    /// <summary>
    /// args[0] is the COM port number, args[1] the host port and args[2] the amount. int.Parse
    /// throws if an argument is missing or not a number.
    /// </summary>
    public static int Main(string[] args)
    {
        // Both the terminal-ready and error handlers set this event. A Set that happens while
        // nothing waits stays pending, and the next WaitOne then returns at once.
        AutoResetEvent done = new AutoResetEvent(false);
        BaxiCtrl baxi = new BaxiCtrl
        {
            ComPort = int.Parse(args[0]), BaudRate = 9600, HostIpAddress = "127.0.0.1", HostPort = int.Parse(args[1]),
            LogFilePath = Environment.CurrentDirectory, LogFilePrefix = "baxi", TraceLevel = 1, VendorInfoExtended = "EXA;1;0;0;",
            IndicateEotTransaction = 0, CutterSupport = 0, PrinterWidth = 24, DisplayWidth = 20,
            PowerCycleCheck = 0, TidSupervision = 0, AutoGetCustomerInfo = 0, TerminalReady = 1
        };
        baxi.OnStdRsp += rsp => Console.WriteLine("OnStdRsp: " + rsp);
        baxi.OnDisplayText += text => Console.WriteLine("OnDisplayText: " + text);
        baxi.OnPrintText += text => Console.WriteLine("OnPrintText:\n" + text);
        baxi.OnLocalMode += (result, acc, issuer, verification, amount, card, time, session, sequence, auth, data) =>
            Console.WriteLine("OnLocalMode: result " + result + ", amount " + amount + ", card " + card + ", session " + session);
        // Ends the current wait when the terminal reports it is ready.
        baxi.OnTerminalReady += () => { Console.WriteLine("OnTerminalReady"); done.Set(); };
        // An error also ends the current wait, so the run goes on to the next step.
        baxi.OnError += (code, text) => { Console.WriteLine("OnError: " + code + " " + text); done.Set(); };

        // Any result other than 1 means the call was refused, and the reject code and info say
        // why.
        if (baxi.Open() != 1)
        {
            Console.WriteLine("Open failed: " + baxi.MethodRejectCode + " " + baxi.MethodRejectInfo);
            baxi.Dispose();
            return 1;
        }
        // Waits for TerminalID to be filled in, polling up to 50 × 100 ms = 5 s, and continues
        // even if it is still empty.
        for (int i = 0; i < 50 && baxi.TerminalID == ""; i++)
            Thread.Sleep(100);
        Console.WriteLine("Terminal " + baxi.TerminalID + ", version " + baxi.Term_sw_version);

        // The wait runs only if the request was accepted. It lasts up to 30 s for terminal-ready
        // or an error.
        if (baxi.TransferAmount_V3("0000", 48, int.Parse(args[2]), 48, 0, 48, 0, "", "", "") == 1)
            done.WaitOne(30000);
        if (baxi.Administration(0x3130, "0000") == 1)
            done.WaitOne(30000);
        // Close runs before Dispose.
        baxi.Close();
        baxi.Dispose();
        return 0;
    }
}
