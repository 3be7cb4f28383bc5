/// <summary>
/// Base class for the communication class hierarchy 
/// </summary>
/// 
internal partial class MessageBase
{
	/// <summary>
	/// Stores the protocol kind passed up by each subclass constructor; subclasses set messageType
	/// themselves.
	/// </summary>
	public MessageBase(ProtocolKind kind) 
	{
		m_protocolKind = kind;
	}
	private ProtocolKind m_protocolKind;
	/// <summary>
	/// Set in subclass constructors to tell received frame kinds apart.
	/// </summary>
	protected MessageKind messageType;
}

/// <summary>
/// Message carrying a connection state
/// </summary>
internal sealed partial class StateMessage : MessageBase
{
	private MessageState m_state;

	public StateMessage(MessageState state) : base(ProtocolKind.State)
	{
		m_state = state;
	}

	internal MessageState GetState()
	{
		return m_state;
	}

	internal override string GetDescription()
	{
		string strText = null;
		// Each listed state maps to its own text. Any other value throws through
		// ErrorText.ThrowError, so null is never returned.
		switch (GetState())
		{
			case MessageState.Pending:
				strText = ResourceStrings.GetString(-951403397);
				break;
			case MessageState.Ok:
				strText = ResourceStrings.GetString(-951403387);
				break;
			case MessageState.Busy:
				strText = ResourceStrings.GetString(-951403345);
				break;
			case MessageState.Failed:
				strText = ResourceStrings.GetString(-951403333);
				break;
			case MessageState.NotOpen:
				strText = ResourceStrings.GetString(-951403323);
				break;
			default:
				ErrorText.ThrowError(ResourceStrings.GetString(-951403292));
				break;
		}
		return strText;
	}
}

/// <summary>
/// Payment request sent to the terminal
/// </summary>
internal sealed partial class PaymentRequest : MessageBase
{
	/// <summary>
	/// Read by AckMessage, which sends it as two bytes, high byte first.
	/// </summary>
	private int m_iSequence;
	private RequestKind m_kind;
	public string merchantId;
	public int transactionType;
	public int amount;
	public int currencyCode;
	public int secondaryAmount;
	public int statusFlag;
	public int detail;
	public string customerName;
	public string reference;
	public byte flags;
	public string extraInfo;
	public string code;
	public string remarks;
	private int m_iAttempts;

	internal PaymentRequest() : base(ProtocolKind.Request)
	{
	}

	internal PaymentRequest(RequestKind kind) : base(ProtocolKind.Request)
	{
		m_kind = kind;
	}

	/// <summary>
	/// These overloads work like a property: with no argument they read the value, and with one
	/// argument they set it.
	/// </summary>
	public int Sequence()
	{
		return m_iSequence;
	}

	public void Sequence(int sequence)
	{
		m_iSequence = sequence;
	}

	internal RequestKind GetKind()
	{
		return m_kind;
	}

	public int Attempts()
	{
		return m_iAttempts;
	}

	/// <summary>
	/// The count is only stored here; the caller reads and writes it through these two overloads.
	/// </summary>
	public void Attempts(int attempts)
	{
		m_iAttempts = attempts;
	}

	internal override string GetDescription()
	{
		string strText = null;
		// Every listed RequestKind gets its own text. An unlisted value throws an
		// ApplicationException instead of returning.
		switch (GetKind())
		{
			case RequestKind.Refund:
				strText = ResourceStrings.GetString(-951403965);
				break;
			case RequestKind.Reversal:
				strText = ResourceStrings.GetString(-951403948);
				break;
			case RequestKind.Purchase:
				strText = ResourceStrings.GetString(-951403935);
				break;
			case RequestKind.Administration:
				strText = ResourceStrings.GetString(-951403894);
				break;
			case RequestKind.Deposit:
				strText = ResourceStrings.GetString(-951403887);
				break;
			case RequestKind.Cashback:
				strText = ResourceStrings.GetString(-951403845);
				break;
			case RequestKind.None:
				strText = ResourceStrings.GetString(-951403832);
				break;
			case RequestKind.Authorization:
				strText = ResourceStrings.GetString(-951403794);
				break;
			case RequestKind.Balance:
				strText = ResourceStrings.GetString(-951403249);
				break;
			case RequestKind.Cancellation:
				strText = ResourceStrings.GetString(-951403220);
				break;
			case RequestKind.Completion:
				strText = ResourceStrings.GetString(-951403188);
				break;
			default:
				ErrorText.ThrowError(ResourceStrings.GetString(-951403153));
				break;
		}
		return strText;
	}
}
