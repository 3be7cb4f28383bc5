/*
 * Builds and reads the byte frames exchanged with the payment terminal. Incoming frames go through
 * Message2.Create, which picks a subclass by the first byte and hands it a private copy of the
 * bytes. Those subclasses expose the payload as display, print or status text or as TLD blocks.
 * Outgoing frames are built from a PaymentRequest or ReceiptData object, and each subclass's
 * Serialize override turns them into bytes by laying out fields with CopyText and advancing one
 * shared index. The base Serialize returns the stored payload, so a message built from received
 * bytes is sent back byte for byte.
 */
using System;

/// <summary>
/// Base class for communication objects carrying a payload
/// </summary>
/// 
internal class Message2 : MessageBase
{
	internal Message2(ProtocolKind kind): base(kind)
	{
	}
	#region "Instance variables..."
	/// <summary>
	/// For most received frames index 0 holds the tag byte, and only the first payloadLength bytes
	/// count.
	/// </summary>
	protected byte[] payload;
	protected int payloadLength;
	/// <summary>
	/// Set only by the constructors that build outgoing frames from a request; their Serialize
	/// overrides read their fields from it.
	/// </summary>
	protected PaymentRequest request;
	protected byte tag;		// The ascii code of physikal identifier
	#endregion

	/// <summary>
	/// Writes one byte per character and moves index past the text, so the caller must size data to
	/// fit or Array.Copy throws. For example, index 5 and text "1234" fill bytes 5 to 8 and leave
	/// index at 9.
	/// </summary>
	protected static void CopyText(string text, byte[] data, ref int index)
	{
		Array.Copy(DataConverter.CharsToBytes(text.ToCharArray(), text.Length), 0, data, index, text.Length);
		index += text.Length;
	}

	/// <summary>
	/// Makes the message for a frame the terminal sent, by its tag byte. The bytes are copied,
	/// because the link layer reuses its buffer; a 'I' frame loses its tag, which Serialize adds
	/// back.
	/// </summary>
	internal static Message2 Create(ProtocolKind kind, byte[] data, int len)
	{
		byte[] copy = new byte[len];
		Array.Copy(data, 0, copy, 0, len);
		// An empty frame maps to '\0', matches no case and falls through to a plain Message2 with
		// tag 0; any unknown first byte also lands there, with the bytes kept whole.
		switch (len > 0 ? (char)copy[0] : '\0')
		{
			case '[': return new BoolStatusMessage(copy, len);
			case 'D': return new DisplayFrame(copy, len);
			case 'A': return new TextMessage2(copy, len);
			case 'B': return new DetailTextMessage(copy, len);
			case 'C': return new ResultMessage(copy, len);
			case 'b': return new DataMessage(copy, len);
			case 'c': return new RawPayloadMessage(copy, len);
			case '`': return new ControlFrame(copy, len);
			case 'I':
				// Strips the leading 'I' so the frame object sees only its body: a five-byte frame
				// gives a body of bytes 1 to 4, length 4.
				byte[] body = new byte[len - 1];
				Array.Copy(copy, 1, body, 0, len - 1);
				return new ProtocolFrame(body, len - 1);
		}
		Message2 message = new Message2(kind);
		message.payload = copy;
		message.payloadLength = len;
		message.tag = len > 0 ? copy[0] : (byte)0;
		return message;
	}

	internal byte GetTag()
	{
		return tag;
	}

	internal byte[] GetPayloadBytes()
	{
		return payload;
	}

	/// <summary>
	/// The raw payload, tag included.
	/// </summary>
	internal virtual void Serialize(out byte[] data)
	{
		data = new byte[payloadLength];
		Array.Copy(payload, 0, data, 0, payloadLength);
	}

	/// <summary>
	/// The TLD blocks after the tag byte.
	/// </summary>
	internal override byte[] GetAllTLDTags()
	{
		// A payload holding only the tag gives an empty array, not null.
		if (payload == null || payloadLength < 1)
			return null;
		byte[] blocks = new byte[payloadLength - 1];
		Array.Copy(payload, 1, blocks, 0, payloadLength - 1);
		return blocks;
	}

	/// <summary>
	/// The value of one TLD block as text, or null when the payload has no such block.
	/// </summary>
	internal string GetTagValue(byte[] tldTag)
	{
		byte[] blocks = GetAllTLDTags();
		byte[] value;
		// A missing payload and a block FrameCodec cannot find both give null, so callers cannot
		// tell them apart.
		if (blocks == null || !FrameCodec.FindMatchingBlock(tldTag, blocks, out value))
			return null;
		return new string(DataConverter.BytesToChars(value, value.Length));
	}

	internal override string GetData(byte[] tldTag)
	{
		return GetTagValue(tldTag);
	}

	/// <summary>
	/// Makes NUL bytes in a text payload printable.
	/// </summary>
	protected void ReplaceNulsWithSpaces(ref byte[] data, int length)
	{
		DataConverter.ReplaceByte('\0', ' ', ref data, length);
	}
}

sealed class RawPayloadMessage : Message2
{
	public RawPayloadMessage(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		payloadLength = length;
		payload = new byte[payloadLength];
		messageType = MessageKind.APP_INIT_OK;
		tag = (byte)'c';
		Array.Copy(pData, 0, payload, 0, payloadLength);
	}
}

sealed class ResponseMessage : Message2
{
	public ResponseMessage(PaymentRequest paymentRequest) : base(ProtocolKind.Frame)
	{
		request = paymentRequest;
		tag = (byte)'R';
	}

	/// <summary>
	/// Tag, track type, then the track data.
	/// </summary>
	internal override void Serialize(out byte[] data)
	{
		int index = 0;
		// Two header bytes plus one per character: an extraInfo of 37 characters gives a 39-byte
		// frame.
		data = new byte[2 + request.extraInfo.Length];
		data[index++] = tag;
		data[index++] = request.flags;
		CopyText(request.extraInfo, data, ref index);
	}
}

sealed class ResultMessage : Message2
{
	#region "Instance variables.."
	private int m_iValue;
	#endregion
	internal ResultMessage(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		// Reads the three ASCII digits after the tag as seconds: payload "C045" gives 0*100 + 4*10
		// + 5 = 45. Any other length falls back to 60.
		if (length == 4)
			m_iValue = pData[3] - '0' + 10 * (pData[2] - '0') + 100 * (pData[1] - '0');
		else
			m_iValue = 60;
		// Keeps the caller's array rather than a copy; Create passes its own copy, so the link
		// layer's buffer is not shared.
		payload = pData;
		payloadLength = length;
		tag = (byte)'C';
	}

	/// <summary>
	/// The terminal's wait time in ms.
	/// </summary>
	internal int GetTimeout()
	{
		// For example, 45 seconds becomes 45000 ms and the default of 60 becomes 60000.
		return m_iValue * 1000;
	}
}

sealed class AckMessage : Message2
{
	internal AckMessage(PaymentRequest paymentRequest) : base(ProtocolKind.Frame)
	{
		request = paymentRequest;
		tag = 0xAA;
	}

	/// <summary>
	/// Tag, the administration code big-endian, then the operator id.
	/// </summary>
	internal override void Serialize(out byte[] data)
	{
		int index = 0;
		data = new byte[3 + request.merchantId.Length];
		data[index++] = tag;
		// High byte first: sequence 300 (0x012C) goes out as 0x01 then 0x2C, and only the low 16
		// bits are sent.
		data[index++] = (byte)(request.Sequence() >> 8);
		data[index++] = (byte)(request.Sequence() & 255);
		CopyText(request.merchantId, data, ref index);
	}
}

sealed class ReceiptMessage : Message2
{
	public ReceiptMessage(PaymentRequest paymentRequest) : base(ProtocolKind.Frame)
	{
		request = paymentRequest;
		tag = (byte)'Q';
	}

	internal override void Serialize(out byte[] data)
	{
		string strField;
		// 62 is the fixed part with the four-digit merchant id that the validator requires: 1 tag +
		// 20 zeros + 4 id + 1 + 1 + 11 amount + 1 + 11 + 1 + 11.
		int length = 62;
		int index = 0;
		// customerName is written without a separator, so it adds only its own length.
		if (request.customerName != null)
			length += request.customerName.Length;
		// A reference costs one separator byte plus its text. A code always costs four bytes: a
		// separator and three characters.
		if (request.reference != null && request.reference.Length > 0)
			length += request.reference.Length + 1;
		if (request.code != null && request.code.Length > 0)
			length += 4;

		data = new byte[length];
		data[index++] = tag;
		// Twenty ASCII zeros fill the field that comes before the merchant id.
		for (int i = 0; i < 20; i++)
			data[index++] = (byte)'0';
		CopyText(request.merchantId, data, ref index);
		data[index++] = (byte)'0';
		data[index++] = (byte)request.transactionType;
		// Amounts go out as 11 zero-padded digits, so 1250 becomes 00000001250.
		CopyText(PadNumber(request.amount), data, ref index);
		data[index++] = (byte)request.currencyCode;

		// Only transaction type '3' sends secondaryAmount. Other types send a fixed text, which
		// must also be 11 characters to keep the frame at its computed length.
		if (request.transactionType == '3')
			strField = PadNumber(request.secondaryAmount);
		else
			strField = ResourceStrings.GetString(-951403481);
		CopyText(strField, data, ref index);
		data[index++] = (byte)request.statusFlag;

		// A statusFlag of '0' sends no detail value, and the same fixed text takes its place.
		if (request.statusFlag != '0')
			strField = PadNumber(request.detail);
		else
			strField = ResourceStrings.GetString(-951403481);
		CopyText(strField, data, ref index);

		if (request.customerName != null && request.customerName.Length > 0)
			CopyText(request.customerName, data, ref index);

		if (request.reference != null && request.reference.Length > 0)
		{
			data[index++] = 0x1C;	// field separator
			CopyText(request.reference, data, ref index);
		}

		if (request.code != null && request.code.Length > 0)
		{
			// Shorter codes are padded with spaces, so "7" becomes "7  ". A code longer than three
			// characters does not fit this array.
			char[] code = new char[] { ' ', ' ', ' ' };
			data[index++] = 0x1C;	// field separator
			for (int i = 0; i < request.code.Length; i++)
				code[i] = request.code[i];
			CopyText(new string(code), data, ref index);
		}
	}

	private string PadNumber(int value)
	{
		string strValue = value.ToString();
		// Precondition: the value has at most 11 characters; otherwise the pad count is negative
		// and new string throws.
		return new string('0', 11 - strValue.Length) + strValue;
	}
}

sealed class BoolStatusMessage : Message2
{
	#region "Instance variables.."
	private bool m_bState;
	#endregion
	public BoolStatusMessage(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		payloadLength = length;
		payload = new byte[payloadLength];
		messageType = MessageKind.APP_STD_RSP;
		tag = (byte)'[';
		Array.Copy(pData, 0, payload, 0, payloadLength);
	}

	public BoolStatusMessage(bool started) : base(ProtocolKind.Frame)
	{
		messageType = MessageKind.APP_STD_RSP;
		tag = (byte)'[';
		m_bState = started;
	}

	internal override void Serialize(out byte[] data)
	{
		// Always four bytes: "[00]" when started is true and "[03]" when it is false.
		data = new byte[4];
		int index = 0;
		data[index++] = (byte)'[';
		data[index++] = (byte)'0';
		if (m_bState)
			data[index++] = (byte)'0';
		else
			data[index++] = (byte)'3';
		data[index++] = (byte)']';
	}

	internal override string ReadCode()
	{
		byte[] code = new byte[2];
		// Returns the two characters between the brackets, for example "00" from "[00]". Only the
		// byte-array constructor sets payload, so this applies to received frames.
		if (payload.Length == 4)
		{
			Array.Copy(payload, 1, code, 0, 2);
			return new string(DataConverter.BytesToChars(code, 2));
		}
		return null;
	}
}

sealed class TextMessage2 : Message2
{
	internal TextMessage2(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		payloadLength = length;
		payload = new byte[payloadLength];
		messageType = MessageKind.APP_DISPLAY_TEXT;
		tag = (byte)'A';
		Array.Copy(pData, 0, payload, 0, payloadLength);
	}

	internal TextMessage2(string text) : base(ProtocolKind.Frame)
	{
		// The "A000" header goes before the text, matching the four bytes GetDisplayText later
		// strips.
		payloadLength = 4 + text.Length;    // 4 Bytes commandinfo -+ textlength
		payload = new byte[payloadLength];
		payload[0] = 0x41;              // A
		payload[1] = (byte) '0';        // 0 
		payload[2] = (byte) '0';        // 0
		payload[3] = (byte) '0';        // 0
		Array.Copy(DataConverter.CharsToBytes(text.ToCharArray(), text.Length), 0, payload, 4, text.Length); 
		messageType = MessageKind.APP_DISPLAY_TEXT;
		tag = (byte) 'A';
	}

	/// <summary>
	/// NUL bytes in the payload become spaces before decoding, and the first four header characters are cut off; a
	/// payload shorter than four throws.
	/// </summary>
	internal override string GetDisplayText()
	{
		// Overwrites NUL bytes in the stored payload itself, so the message keeps the spaces
		// afterwards. A payload of "A000HELLO" yields "HELLO".
		this.ReplaceNulsWithSpaces(ref payload, payloadLength);
		string text = new string(DataConverter.BytesToChars(payload, payloadLength));
		text = text.Substring(4);
		return text;
	}
}

sealed class DetailTextMessage : Message2
{
	public DetailTextMessage(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		payloadLength = length;
		payload = new byte[payloadLength];
		messageType = MessageKind.APP_REPORT_TEXT;
		tag = (byte)'B';
		Array.Copy(pData, 0, payload, 0, payloadLength);
	}

	internal DetailTextMessage(string text) : base(ProtocolKind.Frame)
	{
		payloadLength = 4 + text.Length;    // 4 Bytes commandinfo -+ textlength
		payload = new byte[payloadLength];
		payload[0] = 0x42;              // B
		payload[1] = (byte) ' ';        //  space
		payload[2] = (byte) ' ';        //  space
		payload[3] = (byte) '*';        // *
		Array.Copy(DataConverter.CharsToBytes(text.ToCharArray(), text.Length), 0, payload, 4, text.Length);			
		messageType = MessageKind.APP_REPORT_TEXT;
		tag = (byte) 'B';
	}

	/// <summary>
	/// Same layout as GetDisplayText: four header characters are dropped after the NUL bytes are made spaces.
	/// </summary>
	internal override string GetPrintText()
	{
		// As in GetDisplayText, the stored payload keeps the spaces after this call.
		this.ReplaceNulsWithSpaces(ref payload, payloadLength);
		string text = new string(DataConverter.BytesToChars(payload, payloadLength));
		text = text.Substring(4);
		return text;
	}
}

sealed class DataMessage : Message2
{
	public DataMessage(byte[] pData, int length) : base(ProtocolKind.Frame)
	{
		payloadLength = length;
		payload = new byte[payloadLength];
		messageType = MessageKind.Data;
		tag = (byte)'b';
		Array.Copy(pData, 0, payload, 0, payloadLength);
	}
}

/// <summary>
/// Data of a summary message
/// </summary>
internal sealed class ReceiptData
{
	internal string terminalId;
	internal string merchantId;
	internal int sequenceNumber;
	/// <summary>
	/// These four fields act as switches only when they equal 1; any other value counts as off.
	/// </summary>
	internal int compressed;
	internal int encrypted;
	internal int batchNumber;
	internal int reprint;
	internal int useHashMark;
}

sealed class SummaryMessage : Message2
{
	#region "Instance variables.."
	private ReceiptData m_data;
	#endregion
	internal SummaryMessage(ReceiptData data) : base(ProtocolKind.Frame)
	{
		m_data = data;
		tag = (byte)'a';
		// Pads the merchantId of the caller's ReceiptData object in place, so that object stays
		// padded after this constructor returns.
		PadMerchantId();
	}

	private void PadMerchantId()
	{
		// Appends the fill text 32 minus length times; an id of 32 characters or more gets nothing
		// added.
		for (int i = 32 - m_data.merchantId.Length; i > 0; i--)
			m_data.merchantId += ResourceStrings.GetString(-951404467);
	}

	internal override void Serialize(out byte[] data)
	{
		// The size is fixed at 51, so the terminal id and both counters must fit in what is left
		// after the tag, the padded merchant id and the four trailing bytes.
		data = new byte[51];
		int index = 0;
		data[index++] = (byte)'a';
		CopyText(m_data.terminalId, data, ref index);
		CopyText(m_data.merchantId, data, ref index);

		string strField = m_data.sequenceNumber.ToString();
		// A single-digit counter gets a prefix text, so 7 becomes that prefix followed by "7".
		if (strField.Length == 1)
			strField = ResourceStrings.GetString(-951403020) + strField;
		if (strField.Length < 1)
			strField = ResourceStrings.GetString(-951402840);
		CopyText(strField, data, ref index);

		strField = m_data.batchNumber.ToString();
		if (strField.Length == 1)
			strField = ResourceStrings.GetString(-951403020) + strField;
		if (strField.Length < 1)
			strField = ResourceStrings.GetString(-951402840);
		CopyText(strField, data, ref index);

		data[index++] = (byte)'2';
		data[index++] = (byte)' ';
		// The flag byte starts as '#' (0x23) or '"' (0x22) and gains bit 0x04 for compressed and
		// 0x08 for encrypted. For example, '"' with both bits set gives 0x2E.
		if (m_data.useHashMark == 1)
			data[index] = (byte)'#';
		else
			data[index] = (byte)'"';
		if (m_data.compressed == 1)
			data[index] |= 4;
		if (m_data.encrypted == 1)
			data[index] |= 8;
		// The flag byte is written through data[index] without advancing, so the index moves only
		// after all bits are set.
		index++;

		if (m_data.reprint == 1)
			data[index++] = (byte)'1';
		else
			data[index++] = (byte)' ';
	}
}
