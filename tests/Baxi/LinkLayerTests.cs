/*
 * Drives the frame protocol end to end without a real port. RecordingTransport keeps every byte
 * the protocol transmits. The tests feed terminal-side bytes by enqueuing raw-data messages on the
 * Terminal channel, where the receive loop started in the constructor picks them up. Outgoing
 * messages go on the same channel with the Frame kind, and decoded incoming frames come out on the
 * Session channel. Each test checks the exact control bytes and framing seen on the wire.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace QuasaRix.Tests.Baxi
{
    /// <summary>
    /// A transport that keeps what the link layer writes.
    /// </summary>
    internal sealed class RecordingTransport : TransportBase
    {
        /// <summary>
        /// Guarded by locking on itself, because the protocol thread appends while the test thread
        /// reads and clears it.
        /// </summary>
        private readonly List<byte> _sent = new List<byte>();

        internal byte[] Sent { get { lock (_sent) return _sent.ToArray(); } }

        internal byte[] WaitFor(int count)
        {
            // Polls every 10 ms for at most 200 rounds, about two seconds. It returns whatever has
            // arrived even if that is short, so a failing Assert.Equal shows the actual bytes.
            for (int i = 0; i < 200 && Sent.Length < count; i++)
                Thread.Sleep(10);
            return Sent;
        }

        internal void Clear() { lock (_sent) _sent.Clear(); }
        internal override bool Start() { return true; }
        internal override bool Initialize(int port, int speed, string name) { return true; }
        /// <summary>
        /// Only the first length bytes are kept, so a buffer longer than the frame adds nothing
        /// extra.
        /// </summary>
        internal override bool Transmit(byte[] data, int length) { lock (_sent) _sent.AddRange(data.Take(length)); return true; }
        internal override bool ClosePort(bool stopMonitor) { return true; }
        public override void Dispose() { }
    }

    public class LinkLayerTests
    {
        private readonly MessageRouter _router = new MessageRouter();
        private readonly RecordingTransport _transport = new RecordingTransport();

        public LinkLayerTests()
        {
            FrameProtocol protocol = new FrameProtocol(_router, _transport);
            // Runs on a background thread so the loop, which is never joined, cannot keep the test
            // process alive. Each test instance starts its own loop.
            new Thread(protocol.RunReceiveLoop) { IsBackground = true }.Start();
        }

        private void Receive(params byte[] bytes)
        {
            PayloadFrame frame = new PayloadFrame(MessageBase.ProtocolKind.RawData);
            frame.SetPayload(bytes);
            _router.Enqueue(Channel.Terminal, frame);
        }

        private static byte Bcc(byte[] payload)
        {
            // Starts from 0x10 ^ 0x03 = 0x13 and XORs the undoubled payload. For 0x41, 0x10, 0x42
            // this gives 0x13^0x41=0x52, then ^0x10=0x42, then ^0x42=0x00, which is the last byte
            // expected in the first test.
            byte bcc = 0x10 ^ 0x03;
            foreach (byte b in payload)
                bcc ^= b;
            return bcc;
        }

        [Fact]
        public void SentFrameDoublesDleCarriesBccAndEndsWithEotOnAck()
        {
            _router.Enqueue(Channel.Terminal, Message2.Create(MessageBase.ProtocolKind.Frame, new byte[] { 0x41, 0x10, 0x42 }, 3));

            // DLE STX, then the payload with its 0x10 doubled, then DLE ETX and the BCC. The BCC
            // is 0x00, so it was computed over the single 0x10, not the doubled one.
            Assert.Equal(new byte[] { 0x10, 0x02, 0x41, 0x10, 0x10, 0x42, 0x10, 0x03, 0x00 }, _transport.WaitFor(9));

            // Cleared so the next wait sees only the reply to the ACK (0x06), which must be an EOT
            // (0x04).
            _transport.Clear();
            Receive(0x06);
            Assert.Equal(new byte[] { 0x04 }, _transport.WaitFor(1));
        }

        [Fact]
        public void FrameIsSentAgainOnNak()
        {
            _router.Enqueue(Channel.Terminal, new BoolStatusMessage(true));
            byte[] first = _transport.WaitFor(9);
            _transport.Clear();

            Receive(0x15);

            // A NAK (0x15) must bring back a byte-for-byte copy of the first transmission.
            Assert.Equal(first, _transport.WaitFor(first.Length));
        }

        [Fact]
        public void GoodFrameIsAckedAndDeliveredToTheSession()
        {
            byte[] payload = { (byte)'[', (byte)'0', (byte)'0', (byte)']' };
            Receive(new byte[] { 0x10, 0x02 }.Concat(payload).Concat(new byte[] { 0x10, 0x03, Bcc(payload) }).ToArray());
            // The ACK comes as soon as the frame checks out. Delivery to Session is asserted only
            // after the terminal's EOT.
            Assert.Equal(new byte[] { 0x06 }, _transport.WaitFor(1));
            Receive(0x04);

            MessageBase message = null;
            _router.Receive(Channel.Session, ref message, 2000);

            Assert.IsType<BoolStatusMessage>(message);
            Assert.Equal("00", message.ReadCode());
        }

        [Fact]
        public void FrameWithWrongBccIsRefusedWithNak()
        {
            byte[] payload = { (byte)'A', (byte)'0', (byte)'0', (byte)'0' };
            // Flipping the lowest bit of the correct BCC leaves the checksum as the only fault in
            // the frame.
            Receive(new byte[] { 0x10, 0x02 }.Concat(payload).Concat(new byte[] { 0x10, 0x03, (byte)(Bcc(payload) ^ 1) }).ToArray());

            Assert.Equal(new byte[] { 0x15 }, _transport.WaitFor(1));
            // Checked once the NAK has been seen, showing that a refused frame never reaches the
            // Session channel.
            Assert.Equal(0, _router.GetCount(Channel.Session));
        }
    }
}
