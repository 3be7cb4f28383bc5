/*
 * Builds and parses the byte frames exchanged with the payment terminal. ParamsFrame and
 * ProtocolFrame serialize outgoing data taken from a PaymentRequest. ProtocolFrame, ControlFrame
 * and DisplayFrame copy received bytes into their own payload arrays and expose them through their
 * Message2 overrides. ProtocolFrame classifies a frame by its first two payload bytes. It also has
 * static helpers that put fixed 10-byte headers in front of control texts and host data.
 * DisplayFrame either splits received text on semicolons into fields for its getters, or builds
 * one of four fixed three-byte status payloads to send.
 */
#pragma warning disable 1591
using System;

/// <summary>
/// Outgoing frame built from a PaymentRequest; the session sends it for TransferAmount and
/// TransferAmountNoReply requests.
/// </summary>
internal sealed class ParamsFrame : Message2 {
	internal ParamsFrame(PaymentRequest request) : base(MessageBase.ProtocolKind.Frame) {
		this.request = request;
		base.tag = 83;
	}

	/// <summary>
	/// Writes the tag, 20 filler bytes of value 48, the merchant id, the two-byte sequence and a
	/// closing byte 28. The fixed 28-byte buffer fits exactly when merchantId has 4 characters (1 +
	/// 20 + 4 + 2 + 1). The copy assumes CharsToBytes yields one byte per character.
	/// </summary>
	internal override void Serialize(out byte[] buffer) {
		buffer = new byte[28];
		int index = 0;
		buffer[index++] = this.tag;
		for (int k = 0; k < 20; k++) {
			buffer[index++] = 48;
		}
		Array.Copy(DataConverter.CharsToBytes(this.request.merchantId.ToCharArray(), this.request.merchantId.Length), 0, buffer, index, this.request.merchantId.Length);
		index += this.request.merchantId.Length;
		// The sequence goes out high byte first: a sequence of 300 gives bytes 1 and 44.
		buffer[index++] = (byte)(this.request.Sequence() >> 8);
		buffer[index++] = (byte)(this.request.Sequence() & 255);
		buffer[index++] = 28;
	}
}

/// <summary>
/// Frame whose first two payload bytes select its MessageType; used both for frames the session
/// sends to the terminal and for frames received from it.
/// </summary>
internal sealed class ProtocolFrame : Message2 {
	private ProtocolFrame.MessageType frameType;

	/// <summary>
	/// The payload is the request's customerName converted to bytes, so the frame type is read from
	/// the first two characters of customerName.
	/// </summary>
	internal ProtocolFrame(PaymentRequest request) : base(MessageBase.ProtocolKind.Frame) {
		this.request = request;
		this.payload = DataConverter.CharsToBytes(this.request.customerName.ToCharArray(), this.request.customerName.Length);
		this.payloadLength = this.payload.Length;
		base.messageType = MessageBase.MessageKind.APP_TLD_DATA;
		this.ReadFrameType();
		this.tag = 73;
	}

	/// <summary>
	/// Copies length bytes of data, so the caller may reuse its buffer afterwards, as
	/// HandleHostData does with its shared frame buffer.
	/// </summary>
	internal ProtocolFrame(byte[] data, int length) : base(MessageBase.ProtocolKind.Frame) {
		this.payloadLength = length;
		this.payload = new byte[this.payloadLength];
		this.tag = 73;
		Array.Copy(data, 0, this.payload, 0, this.payloadLength);
		this.ReadFrameType();
		base.messageType = MessageBase.MessageKind.APP_TLD_DATA;
		this.request = null;
	}

	/// <summary>
	/// Takes the type from the caller instead of reading it from the payload, so the type and the
	/// first two payload bytes can disagree.
	/// </summary>
	internal ProtocolFrame(ProtocolFrame.MessageType type, byte[] data, int length) : base(MessageBase.ProtocolKind.Frame) {
		this.frameType = type;
		this.payloadLength = length;
		this.payload = new byte[this.payloadLength];
		this.tag = 73;
		base.messageType = MessageBase.MessageKind.APP_TLD_DATA;
		Array.Copy(data, 0, this.payload, 0, this.payloadLength);
		this.request = null;
	}

	/// <summary>
	/// Both headers are 10 bytes. BuildReplyHeader puts ReplyHeader before host data, and
	/// BuildControlFrame puts RequestHeader before control texts.
	/// </summary>
	internal static byte[] ReplyHeader = new byte[] { 49, 49, 50, 48, 48, 48, 48, 48, 48, 48 };

	internal static byte[] RequestHeader = new byte[] { 49, 53, 50, 48, 48, 48, 48, 48, 48, 48 };

	/// <summary>
	/// Reads the first two payload bytes high byte first: bytes 48 and 49 give 48 * 256 + 49 =
	/// 12337, REPORTS_DATA_HEADER. Payloads shorter than two bytes get type 0, which matches no
	/// named member.
	/// </summary>
	private void ReadFrameType() {
		if (this.payload == null || this.payload.Length < 2) {
			this.frameType = (ProtocolFrame.MessageType)0;
			return;
		}
		int value = this.payload[0] << 8;
		value += this.payload[1];
		this.frameType = (ProtocolFrame.MessageType)value;
	}

	/// <summary>
	/// Returns the payload after its first 10 bytes; a payload of 10 bytes or fewer yields false
	/// and null. Example: payloadLength 25 gives 15 bytes.
	/// </summary>
	internal bool TryGetPayload(out byte[] data) {
		bool result = false;
		int count = 0;
		data = null;
		if (this.payloadLength > 10) {
			count = this.payloadLength - 10;
			data = new byte[count];
			Array.Copy(this.payload, 10, data, 0, count);
			result = true;
		}
		return result;
	}

	internal override string GetPayloadText() {
		return new string(DataConverter.BytesToChars(this.payload, this.payloadLength));
	}

	/// <summary>
	/// Output is the tag byte 73 followed by the whole payload, so a 12-byte payload serializes to
	/// 13 bytes.
	/// </summary>
	internal override void Serialize(out byte[] buffer) {
		int index = 0;
		buffer = new byte[1 + this.payloadLength];
		buffer[index++] = 73;
		Array.Copy(this.payload, 0, buffer, index, this.payloadLength);
		index += this.payloadLength;
	}

	internal ProtocolFrame.MessageType GetMessageType() {
		return this.frameType;
	}

	/// <summary>
	/// Builds RequestHeader, one code byte and a resource text. Unknown codes reuse the
	/// NoCustomerPresence code byte but with their own text. The frame is sized from text.Length,
	/// which assumes CharsToBytes yields one byte per character.
	/// </summary>
	internal static byte[] BuildControlFrame(ControlMessage.ControlCode code) {
		byte codeByte;
		string text;
		switch (code) {
		case ControlMessage.ControlCode.NoCustomerPresence:
			codeByte = 50;
			text = ResourceStrings.GetString(-951403143);
			break;
		case ControlMessage.ControlCode.ProcessedInEcr:
			codeByte = 49;
			text = ResourceStrings.GetString(-951403132);
			break;
		case ControlMessage.ControlCode.WrongPassword:
			codeByte = 48;
			text = ResourceStrings.GetString(-951403093);
			break;
		default:
			codeByte = 50;
			text = ResourceStrings.GetString(-951403085);
			break;
		}
		byte[] frame = new byte[RequestHeader.Length + 1 + text.Length];
		Array.Copy(RequestHeader, 0, frame, 0, RequestHeader.Length);
		frame[RequestHeader.Length] = codeByte;
		Array.Copy(DataConverter.CharsToBytes(text.ToCharArray(), text.Length), 0, frame, RequestHeader.Length + 1, text.Length);
		return frame;
	}

	/// <summary>
	/// Replaces the first two bytes of data with ReplyHeader. target is kept when it is already big
	/// enough, so it may be longer than targetLength, and callers must use targetLength. Example:
	/// length 50 gives count 48 and targetLength 58; a length of 2 or less gives only the 10 header
	/// bytes.
	/// </summary>
	internal static void BuildReplyHeader(byte[] data, int length, ref byte[] target, ref int targetLength) {
		int count = (length > 2) ? (length - 2) : 0;
		targetLength = count + ReplyHeader.Length;
		if (target == null || target.Length < targetLength) {
			target = new byte[targetLength];
		}
		Array.Copy(ReplyHeader, 0, target, 0, ReplyHeader.Length);
		if (count > 0) {
			Array.Copy(data, 2, target, ReplyHeader.Length, count);
		}
	}

	/// <summary>
	/// Only DATA_FROM_ITU_TO_HOST frames carry host data; all other types yield null.
	/// </summary>
	internal byte[] GetDataPayload() {
		byte[] data;
		if (this.GetMessageType() != ProtocolFrame.MessageType.DATA_FROM_ITU_TO_HOST) {
			data = null;
		} else {
			// Skips the first 15 payload bytes and prefixes the rest with its length, high byte
			// first. A 40-byte payload gives count 25 and a 27-byte result starting with 0, 25. A
			// payload under 15 bytes yields null, which the session treats as a protocol error.
			int count = this.GetPayloadBytes().Length - 15;
			if (count < 0) {
				return null;
			}
			data = new byte[count + 2];
			data[0] = (byte)(count >> 8);
			data[1] = (byte)(count & 255);
			Array.Copy(this.GetPayloadBytes(), 15, data, 2, count);
		}
		return data;
	}

	/// <summary>
	/// Each value is the first two payload bytes read high byte first by ReadFrameType.
	/// </summary>
	internal enum MessageType {
		REPORTS_DATA_HEADER = 12337,
		REC_DATA_AMOUNTS = 12338,
		TURNOVER_DATA_AMOUNTS = 12339,
		X_REPORT_DATA_AMOUNTS = 12340,
		Z_REPORT_DATA_AMOUNTS = 12341,
		NOT_USED = 12342,
		INFO_FIELD = 12343,
		REQ_ENCR_CARD_NUM = 12344,
		ENCR_CARD_NUM = 12345,
		REQ_ENCR_CARD_NUM_AND_ISSUER_ID = 12346,
		ENCR_CARD_NUM_AND_ISSUER_ID = 12347,
		DATA_FROM_ITU_TO_HOST = 12592,
		DATA_FROM_HOST_TO_ITU = 12593,
		DATA_PARAMS_FROM_ITU_TO_ECR = 12594,
		DATA_PARAMS_FROM_ECR_TO_ITU = 12595,
		HOST_DISCONNECT = 12596,
		ERROR_CMD_FROM_ECR_TO_ITU = 12597,
		B2B_FROM_ECR_TO_HOST_VIA_ITU = 12598,
		B2B_FROM_HOST_TO_ECR = 12599,
		TOPUP_DATA_FROM_ITU_TO_ECR = 12600,
		TLD_REQUEST_FROM_ECR_TO_ITU = 12601,
		TLD_RESPONSE_FROM_ITU_TO_ECR = 12602,
		TLD_TERM_STAT_FROM_ITU_TO_ECR = 12603,
		TERMINAL_READY = 12605
	}
}

internal sealed class SessionException : Exception {
	public SessionException() {
	}
}

/// <summary>
/// Received frame with tag 96; in WaitTerminal the session answers it by resending the summary and
/// reopening.
/// </summary>
internal sealed class ControlFrame : Message2 {
	internal ControlFrame(byte[] data, int length) : base(MessageBase.ProtocolKind.Frame) {
		this.tag = 96;
		this.payloadLength = length;
		this.payload = new byte[this.payloadLength];
		base.messageType = MessageBase.MessageKind.APP_STD_RSP;
		Array.Copy(data, 0, this.payload, 0, this.payloadLength);
	}
}

internal sealed class MessageEventArgs : EventArgs {
	private string text;
	private int code;

	public MessageEventArgs(string text, int code) {
		this.text = text;
		this.code = code;
	}

	public string GetText() {
		return this.text;
	}

	public void SetText(string value) {
		this.text = value;
	}

	public int GetCode() {
		return this.code;
	}

	public void SetCode(int value) {
		this.code = value;
	}
}

internal sealed partial class DisplayFrame : Message2 {
	/// <summary>
	/// The whole payload as text; both constructors set it whenever a payload exists.
	/// </summary>
	internal string Text;
	/// <summary>
	/// Null when the text has no semicolon; GetField then returns empty strings.
	/// </summary>
	internal string[] Fields;
	internal DisplayFrame.DisplayKind Kind;

	/// <summary>
	/// The split limit of 7 keeps any further semicolons inside the last field, which is the one
	/// GetAmount parses.
	/// </summary>
	internal DisplayFrame(byte[] data, int length) : base(MessageBase.ProtocolKind.Frame) {
		this.payloadLength = length;
		this.payload = new byte[this.payloadLength];
		Array.Copy(data, 0, this.payload, 0, this.payloadLength);
		this.Text = new string(DataConverter.BytesToChars(this.payload, this.payloadLength));
		if (this.Text.IndexOf(';') != -1) {
			this.Fields = this.Text.Split(new char[] { ';' }, 7);
		}
		base.messageType = MessageBase.MessageKind.APP_LOCAL_MODE;
		this.tag = 68;
	}

	/// <summary>
	/// Builds a fixed three-byte status payload for one of four kinds; any other kind reports an
	/// error. The null branch below leaves payloadLength at 0 for a kind with no payload.
	/// </summary>
	internal DisplayFrame(DisplayFrame.DisplayKind kind) : base(MessageBase.ProtocolKind.Frame) {
		this.Kind = kind;
		if (this.Kind == DisplayFrame.DisplayKind.Accepted) {
			this.payload = new byte[]
			{
				68,
				32,
				48
			};
		} else if (this.Kind == DisplayFrame.DisplayKind.Empty) {
			this.payload = new byte[]
			{
				68,
				32,
				32
			};
		} else if (this.Kind == DisplayFrame.DisplayKind.Rejected) {
			this.payload = new byte[]
			{
				68,
				33,
				48
			};
		} else if (this.Kind == DisplayFrame.DisplayKind.Aborted) {
			this.payload = new byte[]
			{
				68,
				41,
				48
			};
		} else {
			ErrorText.ThrowError(ResourceStrings.GetString(-951403044));
		}
		if (this.payload != null) {
			this.payloadLength = this.payload.Length;
			this.Text = new string(DataConverter.BytesToChars(this.payload, this.payloadLength));
		} else {
			this.payloadLength = 0;
		}
		base.messageType = MessageBase.MessageKind.APP_LOCAL_MODE;
		this.tag = 68;
	}

	/// <summary>
	/// Third payload byte; needs a payload of at least three bytes.
	/// </summary>
	internal override int GetAccUpdate() {
		return this.payload[2];
	}

	/// <summary>
	/// Checks run in order: the Aborted kind gives 99, verification method 3 gives 3, and a second
	/// byte other than 32 gives 2. After that the third byte decides: 48 gives 1, 33 gives 2,
	/// anything else 0. Example: when the method check does not give 3, Rejected {68, 33, 48} fails
	/// the second-byte test and returns 2, and Empty {68, 32, 32} returns 0.
	/// </summary>
	internal override int GetResult() {
		int result = 0;
		if (this.Kind == DisplayFrame.DisplayKind.Aborted) {
			result = 99;
		} else if (3 == this.GetVerifMethod()) {
			result = 3;
		} else if (this.payload[1] != 32) {
			result = 2;
		} else {
			byte b = this.payload[2];
			switch (b) {
			case 32:
			case 34:
				result = 0;
				break;
			default:
				if (b != 48) {
					result = 0;
				} else {
					result = 1;
				}
				break;
			case 33:
				result = 2;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Parses characters 3 and 4 of the text as a number when neither is a semicolon; a short text
	/// or a failed parse gives 0. Example: '1' and '2' there give 12.
	/// </summary>
	internal override int GetIssuerId() {
		int result = 0;
		if (this.Text != null && this.Text.Length >= 5 && this.Text[3] != ';' && this.Text[4] != ';') {
			try {
				result = int.Parse(this.Text.Substring(3, 2));
			}
			catch (Exception) {
			}
		}
		return result;
	}

	internal override string GetResultData() {
		return this.Text;
	}

	internal override string GetCardData() {
		return this.GetField(1);
	}

	internal override string GetAuth() {
		return string.Empty;
	}

	/// <summary>
	/// Maps field 2 to 0 through 3 by comparing it with four resource strings; no match gives -1.
	/// GetResult treats 3 separately.
	/// </summary>
	internal override int GetVerifMethod() {
		int result = -1;
		string text = this.GetField(2);
		if (text != null) {
			if (text == ResourceStrings.GetString(-951403020)) {
				result = 0;
			} else if (text == ResourceStrings.GetString(-951403508)) {
				result = 1;
			} else if (text == ResourceStrings.GetString(-951403516)) {
				result = 2;
			} else if (text == ResourceStrings.GetString(-951403492)) {
				result = 3;
			}
		}
		return result;
	}

	internal override string GetTime() {
		return this.GetField(3);
	}

	internal override string GetSessionNo() {
		return this.GetField(4);
	}

	internal override string GetInvoiceNo() {
		return this.GetField(5);
	}

	/// <summary>
	/// Field 6 is the last split piece, so leftover semicolons in it make the parse fail and return
	/// 0, as any non-numeric text does.
	/// </summary>
	internal override int GetAmount() {
		int result = 0;
		if (this.GetField(6).Length > 0) {
			try {
				result = int.Parse(this.GetField(6));
			}
			catch (Exception) {
			}
		}
		return result;
	}

	/// <summary>
	/// Out-of-range indexes and frames without fields give an empty string, never null, so callers
	/// can read Length directly.
	/// </summary>
	private string GetField(int index) {
		string result;
		if (this.Fields == null) {
			result = string.Empty;
		} else if (index < this.Fields.Length) {
			result = this.Fields[index];
		} else {
			result = string.Empty;
		}
		return result;
	}
}

internal sealed class Placeholder {
	public Placeholder() {
	}
}
#pragma warning restore 1591
