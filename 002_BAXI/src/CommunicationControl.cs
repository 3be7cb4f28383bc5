using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Address and port of the TCP/IP host connection
/// </summary>
internal sealed partial class ConnectionInfo
{
    private Socket m_sockClient;
    private IPEndPoint m_endPointLocal;
    private IPAddress m_ipAddress;
    private int m_tcpPort;
    internal ConnectionInfo(int tcpPort, string strIpAddress)
    {
        // The endpoint and socket stay null until a connection is made.
        m_ipAddress = ParseAddress(strIpAddress);
        m_tcpPort = tcpPort;

        m_endPointLocal = null;
        m_sockClient = null;
    }
}

/// <summary>
/// Base class for the transport layers
/// </summary>
internal abstract class TransportBase : NativeWindow, IDisposable
{
    /// <summary>
    /// Every transport implements this lifecycle; the bool results report success to the caller.
    /// </summary>
    internal abstract bool Start();
    internal abstract bool Initialize(int port, int speed, string name);
    internal abstract bool Transmit(byte[] data, int length);
    internal abstract bool ClosePort(bool stopMonitor);
    public abstract void Dispose();
}

internal sealed class NullTransport
{
}
