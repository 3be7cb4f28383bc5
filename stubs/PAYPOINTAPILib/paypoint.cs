// Stand-in for the Point card terminal's component (PAYPOINTAPILib.paypoint), a device that
// can't be had here. It runs a payment as a terminal would: status texts while it runs, then
// result 32 with a receipt, or 33 when the payment is refused (PAYPOINT_DECLINE=1 refuses).
using System;
using System.Threading;

namespace PAYPOINTAPILib
{
    public delegate void _IpaypointEvents_OnReturnEventHandler();
    public delegate void _IpaypointEvents_OnStatusEventHandler(short statusType);

    public class paypoint
    {
        private static int _batch;
        private string _bax = "";

        public event _IpaypointEvents_OnReturnEventHandler OnReturn;
        public event _IpaypointEvents_OnStatusEventHandler OnStatus;

        public short result { get; private set; }
        public int accumulator { get; private set; }
        public string printNormal { get; private set; } = "";
        public string printSignature { get; private set; } = "";
        public string localModeData { get; private set; } = "";
        public string reportHeader { get; private set; } = "";
        public int isReportDataAvailable { get; private set; }
        public string reportData { get; private set; } = "";
        public int isExtendedReportDataAvaliable { get; private set; }
        public string extendedReportData { get; private set; } = "";
        public string issuerName { get; private set; } = "";
        public string display { get; private set; } = "";

        public void setTransactionData(string operatorId, int data)
        {
            _bax = "Point" + operatorId;
        }

        public void startTransaction(int type, int amount, int amount2, int type2, int amount3, int type3)
        {
            new Thread(() => Run(amount)) { IsBackground = true }.Start();
        }

        private void Status(string text)
        {
            display = text;
            OnStatus?.Invoke(1);
        }

        private void Run(int amount)
        {
            Status("SETT INN KORT");
            Thread.Sleep(200);
            Status("TAST PIN");
            Thread.Sleep(200);
            if (Environment.GetEnvironmentVariable("PAYPOINT_DECLINE") == "1")
            {
                Status("AVBRUTT");
                result = 33;
                printNormal = "";
            }
            else
            {
                int batch = Interlocked.Increment(ref _batch);
                issuerName = "BankAxept";
                printNormal = string.Format("BAX: {0}-1 *****{1} REF:{2:000000}      SEQ: {2:000}\nBELØP NOK {3}.{4:00}\nGODKJENT\n",
                    _bax, "4321", batch, amount / 100, amount % 100);
                Status("GODKJENT");
                result = 32;
            }
            OnReturn?.Invoke();
        }
    }
}
