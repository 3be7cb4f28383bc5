using System;

/// <summary>
/// The members of the message hierarchy that the subclasses override and the receive loops read.
/// </summary>
internal partial class MessageBase
{
    /// <summary>
    /// What a message is for; it decides the receive loop branch.
    /// </summary>
    internal enum ProtocolKind
    {
        Timeout,
        RawData,
        Frame,
        Request,
        HostData,
        Control,
        State,
        Log
    }

    /// <summary>
    /// The kind of a message that reaches the client, paired with the event it raises.
    /// </summary>
    internal enum MessageKind
    {
        Data,
        SendFailed,
        TRANSACTION_RESULTS_FROM_PORT,
        APP_INIT_OK,
        APP_DISPLAY_TEXT,
        APP_REPORT_TEXT,
        APP_LOCAL_MODE,
        APP_TLD_DATA,
        APP_STD_RSP,
        APP_TERMINAL_READY,
        APP_ERROR
    }

    internal ProtocolKind GetProtocolKind()
    {
        return m_protocolKind;
    }

    internal MessageKind GetMessageType()
    {
        return messageType;
    }

    internal virtual string GetDescription()
    {
        return GetType().Name;
    }

    internal virtual string GetKind()
    {
        return null;
    }

    internal virtual string GetText()
    {
        return null;
    }

    internal virtual string ReadCode() { return null; }
    internal virtual string GetDisplayText() { return null; }
    internal virtual string GetPrintText() { return null; }
    internal virtual string GetPayloadText() { return null; }
    internal virtual string GetData(byte[] tag) { return null; }
    internal virtual byte[] GetAllTLDTags() { return null; }

    // Local-mode result fields; only DisplayFrame carries them.
    internal virtual int GetAccUpdate() { return 0; }
    internal virtual int GetResult() { return 0; }
    internal virtual int GetIssuerId() { return 0; }
    internal virtual int GetVerifMethod() { return -1; }
    internal virtual int GetAmount() { return 0; }
    internal virtual string GetResultData() { return ""; }
    internal virtual string GetCardData() { return ""; }
    internal virtual string GetTime() { return ""; }
    internal virtual string GetInvoiceNo() { return ""; }
    internal virtual string GetSessionNo() { return ""; }
    internal virtual string GetAuth() { return ""; }
}

internal sealed partial class StateMessage
{
    /// <summary>
    /// A request's outcome.
    /// </summary>
    internal enum MessageState
    {
        Ok,
        Failed,
        Busy,
        Pending,
        NotOpen
    }
}

internal sealed partial class PaymentRequest
{
    /// <summary>
    /// What a request asks the terminal to do, named by BaxiCtrl, by the session and by
    /// GetDescription. An administration (merchant id and sequence) goes out as ParamsFrame and a
    /// transfer (the amount fields) as ReceiptMessage.
    /// </summary>
    internal enum RequestKind
    {
        Poll,
        None = Poll,
        Query,
        OPT = Query,
        Balance = Query,
        Open,
        CRE = Open,
        Authorization = Open,
        Close,
        CLO = Close,
        Cancellation = Close,
        TransferAmount,
        SND_ADM_VAR = TransferAmount,
        Purchase = TransferAmount,
        Administration,
        SND_TXN = Administration,
        TransferAmountNoReply,
        _SecuityData = TransferAmountNoReply,
        Deposit = TransferAmountNoReply,
        TransferExtended,
        SND_BIB_ADM_VAR = TransferExtended,
        Cashback = TransferExtended,
        SendPacket,
        SND_BIB_TXN = SendPacket,
        Completion = SendPacket,
        SendFrame,
        _CardLogRequest = SendFrame,
        Refund = SendFrame,
        Reversal,
        SND_DATA_VAR = Reversal
    }
}

internal sealed partial class ControlMessage
{
    /// <summary>
    /// Port, link and session control codes. The host-link failures are answered to the terminal
    /// like the operator replies; session failures map onto BaxiCtrl's error codes.
    /// </summary>
    internal enum ControlCode
    {
        SEND_BYTES,
        PORT_CONNECTED,
        CONNECTION_OPENED,
        OPEN_CONNECTION,
        CONNECTION_CLOSED,
        CONNECTION_FAILED,
        PORT_DISCONNECTED,
        CLOSE_CONNECTION,
        HostDisconnected = CLOSE_CONNECTION,
        SERIAL_PORT_NOT_OPEN,
        NoCustomerPresence = SERIAL_PORT_NOT_OPEN,
        SERIAL_PORT_WRITE_FAILED,
        ProcessedInEcr = SERIAL_PORT_WRITE_FAILED,
        SERIAL_PORT_READ_TIMEOUT,
        WrongPassword = SERIAL_PORT_READ_TIMEOUT,
        Cancel,
        ProtocolError,
        DataError = ProtocolError,
        Timeout,
        NoAnswer = Timeout,
        RetriesExceeded,
        CommError = RetriesExceeded,
        InvalidState,
        Busy = InvalidState,
        HostError,
        PortError,
        PowerCycle,
        TerminalCommand,
        EotReceived
    }
}

internal sealed partial class DisplayFrame
{
    /// <summary>
    /// Frames from the terminal never set Kind, so the zero value must not be Aborted.
    /// </summary>
    internal enum DisplayKind
    {
        Empty,
        Accepted,
        Rejected,
        Aborted
    }
}

internal sealed partial class FrameCodec
{
    internal enum DeviceKind
    {
        _none,
        _cardReader,
        _terminal,
        _magcodeUnit,
        _terminalStatus,
        _unknown
    }
}
