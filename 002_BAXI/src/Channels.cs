/// <summary>
/// Names of the router's five queues. The code names each queue in more than one vocabulary, so
/// several names share one value.
/// </summary>
internal enum Channel
{
    _rx,
    Session = _rx,
    BXI_XML_SYNC_OBJ = _rx,
    POS_MODEL_DESTINATION = _rx,
    _tx,
    Terminal = _tx,
    _repeat,
    Client = _repeat,
    COM_SYNC_OBJ = _repeat,
    _from_light,
    Reply = _from_light,
    ETX_SYNC_OBJ = _from_light,
    _from_magcode_unit,
    Host = _from_magcode_unit,
    READ_WRITE_SERVICE_DESTINATION = _from_magcode_unit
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
