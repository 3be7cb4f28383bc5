/*
 * Runs a byte-level link protocol on a single thread. RunReceiveLoop takes raw bytes, frames to
 * send and timeouts from Channel.Terminal and feeds each one to the state machine held in
 * currentState. A received frame is DLE STX, data with each DLE doubled, DLE ETX and an XOR
 * checksum byte; a matching checksum is answered with ACK and the frame goes to Channel.Session.
 * Outgoing frames wait in sendQueue and go out one at a time, and each state sets timeOut, the
 * wait for the next message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

internal sealed partial class FrameProtocol
{
    private TransportBase transport;

    private MessageRouter router;

    /// <summary>
    /// Outgoing Message2 frames in order; while in _repeat, index 0 is the frame awaiting an
    /// answer.
    /// </summary>
    private ArrayList sendQueue;
    ProtocolState currentState;
    /// <summary>
    /// Milliseconds RunReceiveLoop waits for the next message; -1 in _reset waits without limit, so
    /// OnTimeout never runs in that state.
    /// </summary>
    int timeOut;

    /// <summary>
    /// Running XOR of the frame being received, reset on each DLE STX; nakNum counts resends of the
    /// current head frame.
    /// </summary>
    byte checkSum = 0;
    int nakNum = 0;

    internal FrameProtocol(MessageRouter _router, TransportBase _device)
    {
        transport = _device;
        router = _router;
        sendQueue = new ArrayList();

        currentState = ProtocolState._reset;
        timeOut = -1;
    }

    private void SendByte(byte _dataByte)
    {
        Byte[] toSends = new Byte[1];
        toSends[0] = _dataByte;

        transport.Transmit ( toSends , 1);
    }

    private void ReportSendFailure()
    {
        ControlMessage _msg = new ControlMessage(ControlMessage.ControlCode.ProtocolError, MessageBase.MessageKind.SendFailed);

        router.Enqueue(Channel.Session, _msg);


    }

    private void ForwardFrame(byte[] _data, int _len)
    {
        Message2 _msg = Message2.Create ( MessageBase.ProtocolKind.Frame, _data, _len);
        router.Enqueue(Channel.Session, _msg);
    }

    /// <summary>
    /// XOR of every byte from index 2 up to, but not including, the last one, where the checksum
    /// goes. A doubled DLE counts once, and the trailing DLE ETX is included, matching what
    /// ReadDataByte accumulates on receipt. Example: for data 0x41, the frame 10 02 41 10 03 gives
    /// 0x41 ^ 0x10 ^ 0x03 = 0x52.
    /// </summary>
    private Byte CalcChecksum(byte[] _data)
    {
        Byte _bcc = 0;

        for (int i = 2; i < _data.Length - 1; i++)
        {
            if (_data[i] == 0x10 && _data[i + 1] == 0x10)
            {
                i++;
            }

            _bcc = (Byte) ( _bcc ^ _data[i]);
        }

        return _bcc;
    }

    /// <summary>
    /// Writes _src into _des from index 2, doubling each DLE; j tracks how far the output has run
    /// ahead of the input.
    /// </summary>
    private void CopyEscaped(byte[] _src, ref byte[] _des)
    {
        int j = 2;
        for (int i = 0; i < _src.Length; i++)
        {
            if (_src[i] == 0x10)
            {
                _des[i + j] = _src[i];
                j++;
                _des[i + j] = _src[i];
            }
            else
            {
                _des[i + j] = _src[i];
            }
        }
    }

    /// <summary>
    /// Sizes the buffer as the data length, plus one per DLE, plus five for DLE STX, DLE ETX and
    /// the checksum. Example: 41 10 42 becomes 10 02 41 10 10 42 10 03 and the checksum, nine
    /// bytes.
    /// </summary>
    private void EncodeFrame(Byte[] _data, out Byte[] _newBuff)
    {
        int cnt = 0;
        for (int i = 0; i < _data.Length; i++)
        {
            if (_data[i] == 0x10)
            {
                cnt++;
            }
        }

        _newBuff = new byte[_data.Length + cnt + 5];

        CopyEscaped(_data, ref _newBuff);

        _newBuff[0] = 0x10;
        _newBuff[1] = 0x02;

        _newBuff[_newBuff.Length - 3] = 0x10;
        _newBuff[_newBuff.Length - 2] = 0x03;

        // Must come last, after the trailer is in place, because CalcChecksum includes the DLE ETX
        // bytes.
        _newBuff[_newBuff.Length - 1] = CalcChecksum(_newBuff);
    }

    /// <summary>
    /// Sends the head of sendQueue without removing it, so a NAK or timeout can resend the same
    /// frame; the queue must not be empty.
    /// </summary>
    private void SendFirst()
    {
        Message2 message;
        Byte[] dataBuff;
        Byte[] newBuff;

        IEnumerator enumerator = sendQueue.GetEnumerator();
        enumerator.MoveNext();
        message = (Message2)enumerator.Current;

        message.Serialize(out dataBuff);

        EncodeFrame(dataBuff, out newBuff);

        transport.Transmit(newBuff, newBuff.Length);
    }

    /// <summary>
    /// Setting the current state again reaches ThrowError, so every call must be a real transition.
    /// Entering _reset with frames queued sends the head at once and moves on to _repeat.
    /// </summary>
    private void SetState(ProtocolState _state)
    {
        if (_state == currentState)
        {
            ErrorText.ThrowError(ResourceStrings.GetString(-951408740));
        }

        currentState = _state;

        switch (_state)
        {
            case ProtocolState._reset:
                timeOut = -1;

                if (sendQueue.Count > 0)
                {
                    SendFirst();
                    SetState ( ProtocolState._repeat);
                }
                break;
            case ProtocolState._waitDLE:
                timeOut= 1000;

                break;
            case ProtocolState._waitSTX:
                timeOut = 1000;

                break;

            case ProtocolState._waitEOT:
                timeOut = 1000;

                break;
            case ProtocolState._waitACK:
                timeOut = 2000;

                break;
            case ProtocolState._repeat:
                nakNum = 0;

                timeOut = 1000;

                break;

            default: ErrorText.ThrowError(ResourceStrings.GetString(-951410641)); break;

        }
    }

    /// <summary>
    /// Handles one byte of a frame being received and returns true only on DLE ETX. A DLE after a
    /// non-DLE is held back as an escape; DLE DLE stores one DLE, DLE STX restarts the frame, and
    /// any other byte is stored. Stored bytes and the DLE ETX pair are XORed into checkSum. A full
    /// buffer drops back to _reset.
    /// </summary>
    private bool ReadDataByte(byte _curByte, byte _preByte, byte[] _buff, ref int _i)
    {
        bool retFlag = false;

        if (0x10 != _curByte || 0x10 == _preByte)
        {
            if (0x03 == _curByte && 0x10 == _preByte)
            {
                checkSum = (Byte)(checkSum ^ 0x10);
                checkSum = (Byte)(checkSum ^ _curByte);
                retFlag = true;
            }
            else if (0x10 == _curByte && 0x10 == _preByte)
            {
                if (_i >= _buff.Length)
                {
                    SetState(ProtocolState._reset);
                    return false;
                }
                _buff[_i] = _curByte;
                _i = _i + 1;
                checkSum = (Byte)(checkSum ^ _curByte);
            }
            else if (0x02 == _curByte && 0x10 == _preByte)
            {
                Array.Clear(_buff, 0, _buff.Length);

                _i = 0;
                checkSum = 0;
            }
            else
            {
                if (_i >= _buff.Length)
                {
                    SetState(ProtocolState._reset);
                    return false;
                }
                _buff[_i] = _curByte;
                _i = _i + 1;
                checkSum = (Byte)(checkSum ^ _curByte);
            }
        }

        return retFlag;
    }

    private bool VerifyChecksum(byte _bcc)
    {
        bool retFlag;

        if (checkSum == _bcc)
        {
            retFlag = true;

            SendByte((byte)6);

        }
        else
        {
            retFlag = false;

            SendByte((byte)0x15);

        }

        return retFlag;
    }

    private bool IsNotDle(byte _ch)
    {
        bool retFlag = true;

        if (0x10 == _ch)
        {
            retFlag = false;
        }

        return retFlag;
    }

    /// <summary>
    /// One step of the state machine for a received byte; it returns _recBack only when a verified
    /// frame is confirmed in _waitACK. Bytes arriving in _repeat are read as the peer's answer to
    /// the frame sent, not as frame data.
    /// </summary>
    private FrameStatus ProcessByte(byte _curByte, byte _preByte, byte[] _buff, ref int _i)
    {
        FrameStatus _eventType = FrameStatus._none;
        switch( currentState)
        {
            case ProtocolState._reset:

                    if (0x10 == _curByte)
                    {
                        SetState(ProtocolState._waitDLE);
                    }

                break;
            case ProtocolState._waitDLE:

                    if (0x02 == _curByte)
                    {
                        Array.Clear(_buff, 0, 1024);

                        _i = 0;
                        checkSum = 0;

                        SetState(ProtocolState._waitSTX);
                    }
                    else
                    {
                        SetState(ProtocolState._reset);
                    }

                break;

            case ProtocolState._waitSTX:

                    if (ReadDataByte(_curByte, _preByte, _buff, ref _i))
                    {
                        SetState(ProtocolState._waitEOT);
                    }

                break;

            case ProtocolState._waitEOT:

                    if (VerifyChecksum(_curByte))
                    {
                        SetState(ProtocolState._waitACK);
                    }
                    else
                    {
                        SetState(ProtocolState._reset);
                    }

                    break;

            case ProtocolState._waitACK:
                    // After our ACK, any byte other than DLE confirms the frame, and ProcessBytes
                    // then forwards it. A DLE moves to _waitDLE, and the buffered frame is not
                    // forwarded; if nothing arrives, OnTimeout forwards it instead.
                    if (IsNotDle(_curByte))
                    {
                        _eventType = FrameStatus._recBack;

                        SetState(ProtocolState._reset);
                    }
                    else
                    {
                        SetState(ProtocolState._waitDLE);
                    }
                    break;
            case ProtocolState._repeat:
                    // ACK ends the send with an EOT, and NAK resends. Any other byte also ends the
                    // send, without EOT, and removes the frame as if it had been acknowledged.
                    if (0x06 == _curByte)
                    {
                        SendByte((byte)4);

                        repeat_end();
                    }
                    else if (0x15 == _curByte)
                    {
                        repeat();
                    }
                    else
                    {
                        repeat_end();
                    }
                    break;
            default: ErrorText.ThrowError(ResourceStrings.GetString(-951408711)); break;

        }
        return _eventType;
    }

    /// <summary>
    /// Resends up to four times after NAK or timeout. After that a SendFailed goes to Channel.Session
    /// and the frame is dropped.
    /// </summary>
    private void repeat()
    {
        if (nakNum < 4)
        {
            SendFirst();

            nakNum++;
        }
        else
        {
            ReportSendFailure();

            repeat_end();
        }
    }

    /// <summary>
    /// Drops the head frame and returns to _reset, which starts the next queued frame, if any.
    /// </summary>
    private void repeat_end()
    {
        sendQueue.RemoveAt(0);

        SetState ( ProtocolState._reset);
    }

    /// <summary>
    /// Queues a frame to send; it goes out at once only in _reset, and otherwise a later return to
    /// _reset sends it.
    /// </summary>
    private void _to_tx_mode(Message2 _cmd)
    {
        sendQueue.Add ( _cmd);
        if ( ProtocolState._reset == currentState)
        {
            SendFirst();

            SetState ( ProtocolState._repeat);
        }
    }

    /// <summary>
    /// A timeout while receiving abandons the partial frame; after our ACK, it forwards the
    /// verified frame; in _repeat, it counts like a NAK.
    /// </summary>
    private void OnTimeout(byte[] _buf, ref int _rev)
    {
        switch (currentState)
        {
            case ProtocolState._waitDLE:
            case ProtocolState._waitSTX:
            case ProtocolState._waitEOT:

                SetState(ProtocolState._reset);
                break;

            case ProtocolState._waitACK:

                ForwardFrame(_buf, _rev);
                SetState(ProtocolState._reset);
                break;

            case ProtocolState._repeat:
                repeat();
                break;

            default: ErrorText.ThrowError(ResourceStrings.GetString(-951408657));
                break;

        }
    }

    private void ProcessBytes(byte[] _rev, byte[] _buff, ref int _i)
    {
        FrameStatus _result = FrameStatus._none;

        for (int i = 0; i < _rev.Length; i++)
        {
            Byte _data = _rev[i];
            _result = ProcessByte(_data, previousByte, _buff, ref _i);

            // After a DLE DLE pair, previousByte becomes 0x99 so the second DLE cannot pair with
            // the next byte: 10 10 03 is a data DLE and then a plain 0x03, not DLE ETX. The field
            // persists, so an escape split across two reads is still recognized.
            if (0x10 == _data && 0x10 == previousByte)
            {
                previousByte = 0x99;
            }
            else
            {
                previousByte = _data;
            }

            if (_result == FrameStatus._recBack)
            {
                ForwardFrame(_buff, _i);
            }
        }
    }

    byte previousByte;



    /// <summary>
    /// Single protocol thread that handles incoming bytes, outgoing frames and timeouts from
    /// Channel.Terminal. It runs until the thread is aborted.
    /// </summary>
    internal void RunReceiveLoop()
    {
        MessageBase _recMsg = null;
        Byte[] _rev_buff = new Byte[1024];
        int _rev_i = 0;

        try
        {
            while (true)
            {
                // The wait restarts with every message, so timeOut limits the gap between
                // messages, not a whole exchange.
                router.Receive(Channel.Terminal, ref _recMsg, timeOut);

                switch ( _recMsg.GetProtocolKind ())
                {
                    case MessageBase.ProtocolKind.RawData:

                        PayloadFrame _btRev = (PayloadFrame) _recMsg;

                        ProcessBytes(_btRev.GetPayload(), _rev_buff, ref _rev_i);

                        break;
                    case MessageBase.ProtocolKind.Frame:
                        _to_tx_mode((Message2)_recMsg);
                        break;
                    case MessageBase.ProtocolKind.Timeout:
                        OnTimeout(_rev_buff, ref _rev_i);
                        break;
                    default: ErrorText.ThrowError(ResourceStrings.GetString(-951409140));
                        break;
                }
            }
        }
        catch (System.Threading.ThreadAbortException)
        {

        }
    }

}
