using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FENSAREX.BAXI;
using QuasaRix.CardTerminal;
using Xunit;

namespace QuasaRix.Tests.Baxi
{
    /// <summary>
    /// BaxiCtrl's public calls against the card-terminal and host stand-ins. The test run loads the
    /// stand-in's pty shim (LD_PRELOAD), as scripts/test.sh does.
    /// </summary>
    public class BaxiCtrlTests : IDisposable
    {
        /// <summary>
        /// Each constructor takes the next value, so the first instance uses 41; the interlocked
        /// increment keeps two instances built at once from getting the same number.
        /// </summary>
        private static int _nextPort = 40;
        private readonly CardTerminal.CardTerminal _terminal = new CardTerminal.CardTerminal();
        private readonly TerminalHost _host = new TerminalHost();
        private readonly BaxiCtrl _baxi;
        private readonly List<string> _events = new List<string>();
        /// <summary>
        /// Starts unset; each Set releases one WaitOne and then resets, so a test that waits twice
        /// needs one ending event per operation.
        /// </summary>
        private readonly AutoResetEvent _ended = new AutoResetEvent(false);

        public BaxiCtrlTests()
        {
            int port = Interlocked.Increment(ref _nextPort);
            _terminal.Start(SerialTransport.FormatPortName(port));
            _baxi = SettingsValidatorTests.ValidSettings();
            _baxi.ComPort = port;
            // Port 0 lets the system choose a free port, and Start returns the port actually
            // bound, which the control is then given.
            _baxi.HostPort = _host.Start(0);
            _baxi.LogFilePath = System.IO.Path.GetTempPath();
            _baxi.LogFilePrefix = "baxi" + port;
            _baxi.TerminalReady = 1;
            _baxi.OnStdRsp += rsp => Event("StdRsp " + rsp);
            _baxi.OnDisplayText += text => Event("Display " + text);
            _baxi.OnPrintText += text => Event("Print " + text);
            // Only the result, amount and card text are kept, giving records such as "LocalMode 0
            // 15050 ************4321" that the purchase tests match.
            _baxi.OnLocalMode += (result, acc, issuer, verification, amount, card, time, session, sequence, auth, data) =>
                Event("LocalMode " + result + " " + amount + " " + card);
            _baxi.OnTerminalReady += () => { Event("TerminalReady"); _ended.Set(); };
            _baxi.OnError += (code, text) => { Event("Error " + code); _ended.Set(); };
            // Each byte becomes the char with the same code, so the TLD test can turn the text
            // back into the exact bytes with (byte)c.
            _baxi.OnTLDReceived += (type, data) => { Event("TLD " + new string(data.Select(b => (char)b).ToArray())); _ended.Set(); };
        }

        public void Dispose()
        {
            _baxi.Dispose();
            _terminal.Dispose();
            _host.Stop();
        }

        /// <summary>
        /// Handlers can run on threads other than the test's, hence the lock, which Events shares.
        /// </summary>
        private void Event(string text)
        {
            lock (_events)
                _events.Add(text);
        }

        private List<string> Events()
        {
            // Returns a copy taken under the lock, so assertions never walk the list while
            // handlers are adding to it.
            lock (_events)
                return _events.ToList();
        }

        private void Open()
        {
            Assert.Equal(1, _baxi.Open());
            // TerminalID can still be empty when Open returns, so this polls up to 100 times at 50
            // ms, about 5 seconds, and then falls through without failing, leaving the assertions
            // that follow to catch a missing ID.
            for (int i = 0; i < 100 && _baxi.TerminalID == ""; i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void OpenReadsTheTerminalAndCloseEndsTheSession()
        {
            Open();

            Assert.Equal("TID12345", _baxi.TerminalID);
            Assert.Equal("1.0.3", _baxi.Term_sw_version);
            Assert.Equal((byte)'a', _terminal.Requests[0][0]);
            Assert.Equal(1, _baxi.Close());
        }

        [Fact]
        public void PurchaseRaisesEveryEventWithTheAmountAndRelaysTheHostData()
        {
            Open();

            // 15050 is in hundredths: the print text expected below shows it as 150.50, and the
            // host must receive it unchanged in "AUTH TID12345 15050".
            Assert.Equal(1, _baxi.TransferAmount_V3("0000", 48, 15050, 48, 0, 48, 0, "", "", ""));
            Assert.True(_ended.WaitOne(20000));

            List<string> events = Events();
            Assert.Equal("StdRsp 00", events[0]);
            Assert.Contains("Display GODKJENT", events);
            Assert.Contains(events, e => e.StartsWith("Print Bax: TID12345") && e.Contains("KJØP NOK 150.50"));
            Assert.Contains("LocalMode 0 15050 ************4321", events);
            // The wait only proves that some ending event arrived; for a purchase it must be
            // TerminalReady and nothing may be recorded after it.
            Assert.Equal("TerminalReady", events.Last());
            Assert.Equal("AUTH TID12345 15050", _host.Received.Single());
        }

        [Fact]
        public void RefusedPurchaseThroughV2GivesTheRejectedResult()
        {
            _terminal.Decline = true;
            Open();

            Assert.Equal(1, _baxi.TransferAmount_V2("0000", 48, 9900, 48, 0, 48, 0, "", ""));
            Assert.True(_ended.WaitOne(20000));

            Assert.Contains("Display AVVIST", Events());
            Assert.Contains("LocalMode 2 9900 ************4321", Events());
        }

        [Fact]
        public void AdministrationPrintsTheTerminalsReport()
        {
            Open();

            // The report header is expected to carry the code as the hex digits 3132, and the
            // terminal's last request that does not start with '[' must start with 'S'.
            Assert.Equal(1, _baxi.Administration(0x3132, "0000"));
            Assert.True(_ended.WaitOne(20000));

            Assert.Contains(Events(), e => e.StartsWith("Print ADMINISTRASJON 3132"));
            Assert.Equal((byte)'S', _terminal.Requests.Last(r => r[0] != '[')[0]);
        }

        [Fact]
        public void CardDataAndBibRequestsReachTheTerminal()
        {
            Open();

            Assert.Equal(1, _baxi.TransferCardData(50, "TRACK2DATA"));
            Assert.True(_ended.WaitOne(20000));
            Assert.Contains("Display DATA MOTTATT", Events());
            Assert.Equal("R2TRACK2DATA", new string(_terminal.Requests.Last(r => r[0] == 'R').Select(b => (char)b).ToArray()));

            Assert.Equal(1, _baxi.BiBAdministration(0x0100, "123456"));
            Assert.True(_ended.WaitOne(20000));
            byte[] bib = WaitForRequest(r => r[0] == 0xAA && r[1] == 0x01);
            // The first three bytes of the frame are skipped; the rest must be exactly the 123456
            // passed in.
            Assert.Equal("123456", new string(bib.Skip(3).Select(b => (char)b).ToArray()));

            // No ending event is awaited here; the test only polls the request log for the packet,
            // which must hold the amount 4200 padded to eleven digits.
            Assert.Equal(1, _baxi.BiBTransaction(4200, "1ROC001TID00000042TSA00000001TOT00000002OPER"));
            byte[] packet = WaitForRequest(r => r[0] == 0xAA && r[1] == '1');
            Assert.Contains("00000004200", new string(packet.Select(b => (char)b).ToArray()));
        }

        /// <summary>
        /// Polls the request log under a lock on the list, up to 100 times at 50 ms, and returns
        /// the newest match, or null after about 5 seconds.
        /// </summary>
        private byte[] WaitForRequest(Func<byte[], bool> wanted)
        {
            for (int i = 0; i < 100; i++)
            {
                lock (_terminal.Requests)
                {
                    byte[] found = _terminal.Requests.LastOrDefault(wanted);
                    if (found != null)
                        return found;
                }
                Thread.Sleep(50);
            }
            return null;
        }

        [Fact]
        public void TerminalDataComesBackThroughOnTldReceived()
        {
            Open();
            byte[] request;
            // The request is a Tag1002 frame with an empty value; the answer, read back through
            // GetTLDTag, must hold TID12345 under that tag and nothing under Tag1004.
            FrameCodec.BuildFrame(FrameCodec.Tag1002, new byte[0], out request);

            Assert.Equal(1, _baxi.SendTLD("", request));
            Assert.True(_ended.WaitOne(20000));

            string tld = Events().Single(e => e.StartsWith("TLD ")).Substring(4);
            byte[] value;
            Assert.True(_baxi.GetTLDTag(FrameCodec.Tag1002, tld.Select(c => (byte)c).ToArray(), out value));
            Assert.Equal("TID12345", new string(value.Select(b => (char)b).ToArray()));
            Assert.False(_baxi.GetTLDTag(FrameCodec.Tag1004, tld.Select(c => (byte)c).ToArray(), out value));
        }

        [Fact]
        public void CallsBeforeOpenAreRefused()
        {
            // Without Open, operations return 0 and set MethodRejectCode to 7103, while Close
            // still returns 1.
            Assert.Equal(0, _baxi.TransferAmount_V3("0000", 48, 100, 48, 0, 48, 0, "", "", ""));
            Assert.Equal(7103, _baxi.MethodRejectCode);
            Assert.Equal(0, _baxi.Administration(0x3130, "0000"));
            Assert.Equal(1, _baxi.Close());
        }

        [Fact]
        public void InvalidSettingsRefuseTheOpen()
        {
            _baxi.BaudRate = 4800;

            Assert.Equal(0, _baxi.Open());
            Assert.Equal(7406, _baxi.MethodRejectCode);
        }

        [Fact]
        public void InvalidArgumentsAreRefusedWithTheirCodes()
        {
            Open();

            // An operator ID with a non-digit gives 7506, an administration code of 0x2000 is
            // refused under some other code, and an unknown TLD name gives 7508; none of these may
            // send the terminal a request starting with 'Q'.
            Assert.Equal(0, _baxi.TransferAmount_V3("00A0", 48, 100, 48, 0, 48, 0, "", "", ""));
            Assert.Equal(7506, _baxi.MethodRejectCode);
            Assert.Equal(0, _baxi.Administration(0x2000, "0000"));
            Assert.NotEqual(7506, _baxi.MethodRejectCode);
            Assert.Equal(0, _baxi.SendTLD("unknown", new byte[] { 0x31, 0x30, 0x30, 0x32 }));
            Assert.Equal(7508, _baxi.MethodRejectCode);
            Assert.Empty(_terminal.Requests.Where(r => r[0] == 'Q'));
        }

        [Fact]
        public void TerminalThatDoesNotAnswerIsReportedThroughOnError()
        {
            // With a silent terminal, Open's return value is not checked: the failure must arrive
            // later through OnError with 7015, and TerminalID must stay empty.
            _terminal.Silent = true;

            _baxi.Open();

            Assert.True(_ended.WaitOne(20000));
            Assert.Contains("Error 7015", Events());
            Assert.Equal("", _baxi.TerminalID);
        }
    }
}
