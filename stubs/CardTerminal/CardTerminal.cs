// Stand-in for the card terminal on a serial line, a device that can't be had here. It makes a
// pseudo-terminal, links the port name the library opens to it, and speaks the link layer
// (DLE STX .. DLE ETX BCC, ACK/NAK/EOT) and the terminal's side of the requests: the open reply,
// a purchase (with host data relayed through the host link, display and print text, the local-mode
// result carrying the amount, terminal ready), an administration and the other requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace QuasaRix.CardTerminal
{
    public class CardTerminal : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int symlink(string target, string link);

        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        private const byte DLE = 0x10, STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15, EOT = 0x04;

        private int _master = -1, _slave = -1;
        private string _link;
        private readonly BlockingCollection<byte[]> _frames = new BlockingCollection<byte[]>();
        private readonly AutoResetEvent _linkAnswer = new AutoResetEvent(false);
        private volatile bool _nak, _running;
        private readonly object _sendLock = new object();
        private int _sequence;

        public string TerminalId = "TID12345";
        public string Version = "1.0.3";
        /// <summary>The card's number as the receipt masks it.</summary>
        public string CardNumber = "************4321";
        /// <summary>Refuses every purchase.</summary>
        public bool Decline;
        /// <summary>Leaves every frame unanswered, as a terminal that is switched off.</summary>
        public bool Silent;
        /// <summary>Every request frame received, tag first.</summary>
        public readonly List<byte[]> Requests = new List<byte[]>();

        /// <summary>
        /// Opens the pseudo-terminal and links the given port name to it.
        /// </summary>
        public void Start(string link)
        {
            _master = posix_openpt(O_RDWR | O_NOCTTY);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
                throw new IOException("no pseudo-terminal");
            string slave = Marshal.PtrToStringAnsi(ptsname(_master));
            // Held open so that the line stays up while the library closes and opens it.
            _slave = open(slave, O_RDWR | O_NOCTTY);
            _link = link;
            File.Delete(link);
            symlink(slave, link);
            _running = true;
            new Thread(ReadLoop) { IsBackground = true }.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _running = false;
            if (_link != null)
                File.Delete(_link);
            close(_slave);
            close(_master);
        }

        private void Write(params byte[] bytes)
        {
            write(_master, bytes, (IntPtr)bytes.Length);
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[1024];
            List<byte> frame = null;
            bool dle = false, bcc = false;
            while (_running)
            {
                int count = (int)read(_master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(20);
                    continue;
                }
                for (int i = 0; i < count; i++)
                {
                    byte b = buffer[i];
                    if (bcc)
                    {
                        bcc = false;
                        byte sum = DLE ^ ETX;
                        foreach (byte d in frame)
                            sum ^= d;
                        if (Silent)
                            continue;
                        Write(sum == b ? ACK : NAK);
                        if (sum == b)
                        {
                            lock (Requests)
                                Requests.Add(frame.ToArray());
                            _frames.Add(frame.ToArray());
                        }
                        frame = null;
                    }
                    else if (frame == null)
                    {
                        if (dle && b == STX)
                            frame = new List<byte>();
                        else if (b == ACK || b == NAK)
                        {
                            _nak = b == NAK;
                            _linkAnswer.Set();
                        }
                        dle = !dle && b == DLE;
                    }
                    else if (dle)
                    {
                        dle = false;
                        if (b == ETX)
                            bcc = true;
                        else if (b == DLE)
                            frame.Add(DLE);
                        else if (b == STX)
                            frame.Clear();
                    }
                    else if (b == DLE)
                        dle = true;
                    else
                        frame.Add(b);
                }
            }
        }

        /// <summary>
        /// Sends one frame: waits for ACK, repeats on NAK or silence, then ends it with EOT.
        /// </summary>
        private bool Send(byte[] payload)
        {
            List<byte> wire = new List<byte> { DLE, STX };
            byte sum = DLE ^ ETX;
            foreach (byte b in payload)
            {
                wire.Add(b);
                if (b == DLE)
                    wire.Add(DLE);
                sum ^= b;
            }
            wire.AddRange(new byte[] { DLE, ETX, sum });
            lock (_sendLock)
            {
                for (int attempt = 0; attempt < 4; attempt++)
                {
                    _linkAnswer.Reset();
                    Write(wire.ToArray());
                    if (_linkAnswer.WaitOne(1000) && !_nak)
                    {
                        Write(EOT);
                        return true;
                    }
                }
            }
            return false;
        }

        private static byte[] Ascii(string text)
        {
            return text.Select(c => (byte)c).ToArray();
        }

        private static string Text(byte[] payload, int from)
        {
            return new string(payload.Skip(from).Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// The next frame from the library that the test asks for, skipping others.
        /// </summary>
        private byte[] Next(Func<byte[], bool> wanted)
        {
            byte[] frame;
            while (_frames.TryTake(out frame, 10000))
                if (wanted(frame))
                    return frame;
            return null;
        }

        private static bool IsAcknowledgement(byte[] frame)
        {
            return Text(frame, 0) == "[00]";
        }

        /// <summary>
        /// Sends a frame the library delivers and acknowledges with "[00]".
        /// </summary>
        private void Deliver(byte[] payload)
        {
            if (Send(payload))
                Next(IsAcknowledgement);
        }

        /// <summary>
        /// A TLD block: tag, 0x1F, four-digit length, 0x1F, data, 0x1E.
        /// </summary>
        private static byte[] Tld(string tag, string data)
        {
            return Ascii(tag + "\x1F" + data.Length.ToString("0000") + "\x1F" + data + "\x1E");
        }

        private void Serve()
        {
            byte[] frame;
            while (_running)
            {
                if (!_frames.TryTake(out frame, 200) || frame.Length == 0)
                    continue;
                switch (frame[0])
                {
                    case (byte)'a':
                        Send(Ascii("c").Concat(Tld("1002", TerminalId)).Concat(Tld("1004", Version)).ToArray());
                        break;
                    case (byte)'Q':
                        Purchase(frame);
                        break;
                    case (byte)'S':
                        Administration(frame);
                        break;
                    case (byte)'R':
                    case 0xAA:
                        Send(Ascii("[00]"));
                        Deliver(Ascii("A000DATA MOTTATT"));
                        Deliver(LocalMode(true, 0));
                        Deliver(Ascii("I1="));
                        break;
                    case (byte)'I':
                        // A request for terminal data; host replies are taken inside a purchase.
                        Send(Ascii("[00]"));
                        Deliver(Ascii("I1:00000000").Concat(Tld("1002", TerminalId)).ToArray());
                        break;
                }
            }
        }

        private byte[] LocalMode(bool approved, int amount)
        {
            return Ascii("D" + (approved ? " " : "!") + " 03;" + CardNumber + ";;" + DateTime.Now.ToString("yyyyMMddHHmmss") + ";" +
                _sequence.ToString("000") + ";" + _sequence.ToString("000000") + ";" + amount);
        }

        /// <summary>
        /// The transfer frame: tag, 20 zeros, the 4-digit operator id, '0', the type, then the
        /// amount in 11 digits.
        /// </summary>
        private void Purchase(byte[] request)
        {
            int amount = int.Parse(Text(request, 27).Substring(0, 11));
            _sequence++;
            Send(Ascii("[00]"));

            // The authorisation goes to the host through the library's host link.
            Deliver(Ascii("I10" + "0000000000000" + "AUTH " + TerminalId + " " + amount));
            byte[] reply = Next(f => f[0] == 'I' && f.Length > 2 && f[1] == '1' && (f[2] == '1' || f[2] == '5'));
            bool approved = !Decline && reply != null && reply[2] == '1' && Text(reply, 11).StartsWith("OK");
            Send(Ascii("[00]"));

            Deliver(Ascii("A000" + (approved ? "GODKJENT" : "AVVIST")));
            string receipt = "Bax: " + TerminalId + "-" + _sequence + "\n\nVisa " + DateTime.Now.ToString("dd.MM.yyyy HH:mm") + "\n" + CardNumber + "\n" +
                "KJØP NOK " + (amount / 100) + "." + (amount % 100).ToString("00") + "\n" + (approved ? "GODKJENT" : "AVVIST") + "\n\f";
            Deliver(Ascii("B  *" + receipt));
            Deliver(LocalMode(approved, amount));
            Deliver(Ascii("I1="));
        }

        private void Administration(byte[] request)
        {
            int code = (request[25] << 8) | request[26];
            Send(Ascii("[00]"));
            Deliver(Ascii("B  *ADMINISTRASJON " + code.ToString("X4") + "\nTERMINAL " + TerminalId + "\nKJØP " + _sequence + "\n"));
            Deliver(LocalMode(true, 0));
            Deliver(Ascii("I1="));
        }
    }
}
