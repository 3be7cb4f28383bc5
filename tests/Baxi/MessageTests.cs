/*
 * Pins how Message2.Create turns raw terminal bytes into typed messages, choosing the type by the
 * first byte, and how request messages serialize back to wire bytes. The parsing tests build their
 * input from ASCII strings or FrameCodec field frames and read it back through getters. The
 * serializing tests fill a PaymentRequest and wrap it in the message class that writes it.
 */
using System;
using System.Linq;
using FENSAREX.BAXI;
using Xunit;

namespace QuasaRix.Tests.Baxi
{
    public class MessageTests
    {
        private static byte[] Bytes(string text)
        {
            // Each char becomes its low byte, which is exact for the ASCII strings used here.
            return text.Select(c => (byte)c).ToArray();
        }

        [Theory]
        [InlineData("[00]", typeof(BoolStatusMessage))]
        [InlineData("D  07;x", typeof(DisplayFrame))]
        [InlineData("A000HEI", typeof(TextMessage2))]
        [InlineData("B  *KVITTERING", typeof(DetailTextMessage))]
        [InlineData("C030", typeof(ResultMessage))]
        [InlineData("b", typeof(DataMessage))]
        [InlineData("c", typeof(RawPayloadMessage))]
        [InlineData("`", typeof(ControlFrame))]
        [InlineData("I10", typeof(ProtocolFrame))]
        [InlineData("Z", typeof(Message2))]
        public void CreateMakesTheMessageOfEachTerminalTag(string frame, Type expected)
        {
            // The buffer is larger than the frame, so Create must honour the length argument and
            // ignore the zero tail.
            byte[] data = new byte[1024];
            Bytes(frame).CopyTo(data, 0);

            Message2 message = Message2.Create(MessageBase.ProtocolKind.Frame, data, frame.Length);

            Assert.Equal(expected, message.GetType());
            // The tag is the first byte of the input. The 'Z' case shows that an unknown tag
            // yields the base Message2 type itself.
            Assert.Equal((byte)frame[0], message.GetTag());
        }

        [Fact]
        public void CreatedMessagesReadTheirOwnCopy()
        {
            byte[] data = Bytes("A000HEI");
            Message2 text = Message2.Create(MessageBase.ProtocolKind.Frame, data, data.Length);
            // Changed after Create, so the assertion passes only if the message reads from its own
            // copy of the bytes.
            data[4] = (byte)'X';

            Assert.Equal("HEI", text.GetDisplayText());
            // The digits 030 come back from GetTimeout as 30000.
            Assert.Equal(30000, ((ResultMessage)Message2.Create(MessageBase.ProtocolKind.Frame, Bytes("C030"), 4)).GetTimeout());
        }

        [Fact]
        public void ProtocolFrameLosesItsTagAndGetsItBackOnTheWire()
        {
            byte[] data = Bytes("I1=rest");
            ProtocolFrame frame = (ProtocolFrame)Message2.Create(MessageBase.ProtocolKind.Frame, data, data.Length);
            byte[] wire;
            // Serialize writes the tag back in front, so the output equals the full input
            // including the leading 'I'.
            frame.Serialize(out wire);

            Assert.Equal(ProtocolFrame.MessageType.TERMINAL_READY, frame.GetMessageType());
            Assert.Equal(data, wire);
        }

        [Fact]
        public void OpenReplyGivesTheTerminalIdAndVersion()
        {
            byte[] tld = Bytes("c");
            byte[] id, version;
            FrameCodec.BuildFrame(FrameCodec.Tag1002, Bytes("TID00042"), out id);
            FrameCodec.BuildFrame(FrameCodec.Tag1004, Bytes("1.2.3"), out version);
            // Tag byte 'c' followed by two FrameCodec fields. A third tag is left out to check
            // that GetData returns null for a missing field.
            byte[] data = tld.Concat(id).Concat(version).ToArray();

            Message2 reply = Message2.Create(MessageBase.ProtocolKind.Frame, data, data.Length);

            Assert.Equal(MessageBase.MessageKind.APP_INIT_OK, reply.GetMessageType());
            Assert.Equal("TID00042", reply.GetData(FrameCodec.Tag1002));
            Assert.Equal("1.2.3", reply.GetData(FrameCodec.Tag1004));
            Assert.Null(reply.GetData(FrameCodec.Tag1005));
        }

        [Fact]
        public void LocalModeResultIsReadFromItsFields()
        {
            // The head 'D  07' carries the result, account-update and issuer values. After it come
            // ';'-separated card, verification, time, session, invoice and amount fields.
            byte[] data = Bytes("D  07;************1234;X;20261214120000;017;000123;15050");

            DisplayFrame frame = (DisplayFrame)Message2.Create(MessageBase.ProtocolKind.Frame, data, data.Length);

            Assert.Equal(0, frame.GetResult());
            Assert.Equal(' ', frame.GetAccUpdate());
            Assert.Equal(7, frame.GetIssuerId());
            // The non-numeric verification field 'X' reads as -1.
            Assert.Equal(-1, frame.GetVerifMethod());
            Assert.Equal(15050, frame.GetAmount());
            Assert.Equal("************1234", frame.GetCardData());
            Assert.Equal("20261214120000", frame.GetTime());
            Assert.Equal("017", frame.GetSessionNo());
            Assert.Equal("000123", frame.GetInvoiceNo());
        }

        [Fact]
        public void LocalModeResultCodes()
        {
            // Only the characters after 'D' differ: '!' then '0' gives 2, a space then '0' gives
            // 1. A DisplayFrame built as Aborted reports 99.
            Assert.Equal(2, ((DisplayFrame)Message2.Create(MessageBase.ProtocolKind.Frame, Bytes("D!0"), 3)).GetResult());
            Assert.Equal(1, ((DisplayFrame)Message2.Create(MessageBase.ProtocolKind.Frame, Bytes("D 0"), 3)).GetResult());
            Assert.Equal(99, new DisplayFrame(DisplayFrame.DisplayKind.Aborted).GetResult());
        }

        [Fact]
        public void TransferGoesOutAsTheAmountFrameAndAdministrationAsTheParamsFrame()
        {
            PaymentRequest transfer = new PaymentRequest(PaymentRequest.RequestKind.SND_TXN);
            Assert.Equal(PaymentRequest.RequestKind.Administration, transfer.GetKind());
            PaymentRequest administration = new PaymentRequest(PaymentRequest.RequestKind.SND_ADM_VAR);
            Assert.Equal(PaymentRequest.RequestKind.TransferAmount, administration.GetKind());

            transfer.merchantId = "0000";
            transfer.transactionType = '0';
            transfer.amount = 15050;
            transfer.currencyCode = '0';
            transfer.statusFlag = '0';
            byte[] wire;
            // ReceiptMessage writes tag 'Q' and the amount as eleven zero-padded digits, so 15050
            // appears as 00000015050.
            new ReceiptMessage(transfer).Serialize(out wire);
            Assert.Equal((byte)'Q', wire[0]);
            Assert.Contains("00000015050", new string(wire.Select(b => (char)b).ToArray()));
        }

        [Fact]
        public void CardDataAndBibAdministrationReachTheWire()
        {
            PaymentRequest card = new PaymentRequest(PaymentRequest.RequestKind.SND_DATA_VAR) { flags = 50, extraInfo = "TRACK2" };
            byte[] wire;
            // flags is written as the single byte 50 after tag 'R', followed by the extra-info
            // text.
            new ResponseMessage(card).Serialize(out wire);
            Assert.Equal(Bytes("R2TRACK2"), wire);

            PaymentRequest bib = new PaymentRequest(PaymentRequest.RequestKind.SND_BIB_ADM_VAR) { merchantId = "123456" };
            bib.Sequence(0x3031);
            // The value passed to Sequence appears high byte first after the 0xAA tag, followed by
            // the merchant id text.
            new AckMessage(bib).Serialize(out wire);
            Assert.Equal(new byte[] { 0xAA, 0x30, 0x31 }.Concat(Bytes("123456")).ToArray(), wire);
        }

        [Fact]
        public void EveryRequestTheSessionHandlesHasADescription()
        {
            // Goes through every RequestKind value, so any kind without a description makes this
            // test fail.
            foreach (PaymentRequest.RequestKind kind in Enum.GetValues(typeof(PaymentRequest.RequestKind)))
                Assert.NotNull(new PaymentRequest(kind).GetDescription());
        }
    }
}
