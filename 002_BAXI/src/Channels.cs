/// <summary>
/// Names of the router's five queues.
/// </summary>
internal enum Channel
{
    Session,
    Terminal,
    Client,
    Reply,
    Host
}

/// <summary>
/// States of the link layer in FrameProtocol.
/// </summary>
internal enum ProtocolState
{
    _reset,
    _waitDLE,
    _waitSTX,
    _waitEOT,
    _waitACK,
    _repeat
}

internal enum FrameStatus
{
    _none,
    _recBack
}

/// <summary>
/// States of the terminal session in TerminalSession.
/// </summary>
internal enum SessionState
{
    PowerOn,
    Opening,
    Ready,
    WaitTerminal,
    CardNumber,
    Transaction,
    IndicateEot,
    HostTransfer
}

/// <summary>
/// A serial port was added.
/// </summary>
internal delegate void StatusEventHandler(object sender, PortEventArgs e);

/// <summary>
/// A serial port was removed.
/// </summary>
internal delegate void ResponseEventHandler(object sender, MessageEventArgs e);
