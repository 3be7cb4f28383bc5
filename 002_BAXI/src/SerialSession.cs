/*
 * A single ProcessLoop thread drives the host link. It blocks on the Host channel, writes each
 * HostData frame and then does one read for the reply. Open only records the timeout and address:
 * the TCP connection is made lazily by the first write and can be dropped by a CLOSE_CONNECTION
 * control message, to be reopened on the next write. Open must run before any HostData arrives,
 * because writeToHost uses hostLink.
 */
using System;
using System.Text;
using System.Threading;

/// <summary>
/// Runs the TCP link to the terminal's host for one router. It writes queued host data to the host
/// and posts each reply or failure back to the session channel.
/// </summary>
internal sealed class SerialSession
{
    private MessageRouter router;
    private ConnectionInfo hostLink;
    private int timeout;
    private byte[] buffer;

    public SerialSession(MessageRouter aRouter)
    {
        // Replies are read into this fixed 2048-byte buffer.
        this.buffer = new byte[2048];
        ////This class have to use specified router for communication with other parts of application
        this.router = aRouter;
    }

    internal void Open(int aHostPort, string aHostAddress, int aTimeout)
    {
        this.timeout = aTimeout;
        this.hostLink = new ConnectionInfo(aHostPort, aHostAddress);
    }

    ////Disconnect port connection
    internal void Close()
    {
        if (this.hostLink != null)
        {
            this.hostLink.disconnect();
        }
    }

    private void sendResultToSession(ControlMessage.ControlCode aResult)
    {
        ControlMessage controlMessage = new ControlMessage(aResult, MessageBase.MessageKind.TRANSACTION_RESULTS_FROM_PORT);
        router.Enqueue(Channel.Session, controlMessage);
    }

    /// <summary>
    /// Reconnects if the link is down. Success requires every payload byte to be written: a short
    /// write reports WRITE_FAILED and a failed connect reports NOT_OPEN, and both return false so
    /// ProcessLoop skips the read.
    /// </summary>
    private bool writeToHost(PayloadFrame aFrame)
    {
        bool connected = this.hostLink.isConnected();
        bool written = false;
        if (!connected)
        {
            connected = this.hostLink.connect();
        }
        if (connected)
        {
            int bytesWritten = this.hostLink.write(aFrame.GetPayload(), timeout);
            if (bytesWritten == aFrame.GetPayload().Length)
            {
                written = true;
            }
            else
            {
                this.sendResultToSession(ControlMessage.ControlCode.SERIAL_PORT_WRITE_FAILED);
            }
        }
        else
        {
            this.sendResultToSession(ControlMessage.ControlCode.SERIAL_PORT_NOT_OPEN);
        }
        return written;
    }

    /// <summary>
    /// Exactly readBytes bytes are copied into a new payload, so the shared buffer can be reused on
    /// the next read. A result of zero or less is reported to the session as a read timeout instead
    /// of as data.
    /// </summary>
    private void readFromHost()
    {
        int readBytes = this.hostLink.read(ref buffer, timeout);
        if (readBytes > 0)
        {
            PayloadFrame response = new PayloadFrame(MessageBase.ProtocolKind.HostData);
            response.SetPayload(new byte[readBytes]);
            System.Array.Copy(buffer, 0, response.GetPayload(), 0, readBytes);
            router.Enqueue(Channel.Session, response);
            return;
        }
        this.sendResultToSession(ControlMessage.ControlCode.SERIAL_PORT_READ_TIMEOUT);
    }

    internal void ProcessLoop()
    {
        MessageBase message = null;
        try
        {
            while (true)
            {
                // Waits without limit; the loop ends only through ThreadAbortException, which is
                // caught so that aborting the thread finishes it without an error.
                router.Receive(Channel.Host, ref message, Timeout.Infinite);
                switch (message.GetProtocolKind())
                {
                    case MessageBase.ProtocolKind.HostData:
                        PayloadFrame response = (PayloadFrame)message;
                        if (this.writeToHost(response))
                        {
                            this.readFromHost();
                        }
                        break;
                    case MessageBase.ProtocolKind.Control:
                        ControlMessage portControlMessage = (ControlMessage)message;
                        // Control codes other than CLOSE_CONNECTION are received and ignored.
                        if (portControlMessage.GetKind() == ControlMessage.ControlCode.CLOSE_CONNECTION)
                        {
                            this.hostLink.disconnect();
                        }
                        break;
                    default:
                        // Any other protocol kind on the Host channel is raised as an error, which
                        // leaves the loop unless it is a thread abort.
                        ErrorText.ThrowError(ResourceStrings.GetString(-951403453));
                        break;
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
    }
}
