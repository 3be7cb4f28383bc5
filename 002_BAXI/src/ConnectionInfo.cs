using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// The TCP link to the terminal's host: connect, write one message, read its answer.
/// </summary>
internal sealed partial class ConnectionInfo
{
    /// <summary>
    /// The host address, or null when the text is no IP address (connect then fails).
    /// </summary>
    private static IPAddress ParseAddress(string strIpAddress)
    {
        IPAddress address;
        IPAddress.TryParse(strIpAddress, out address);
        return address;
    }

    internal bool isConnected()
    {
        return m_sockClient != null && m_sockClient.Connected;
    }

    internal bool connect()
    {
        if (m_ipAddress == null)
            return false;
        m_endPointLocal = new IPEndPoint(m_ipAddress, m_tcpPort);
        m_sockClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        if (new SocketConnector().Connect(m_sockClient, m_endPointLocal, 10) == 0)
            return true;
        disconnect();
        return false;
    }

    /// <summary>
    /// Writes the whole message within the timeout (ms); returns the bytes written, -1 on failure.
    /// </summary>
    internal int write(byte[] data, int timeout)
    {
        try
        {
            m_sockClient.SendTimeout = timeout;
            return m_sockClient.Send(data);
        }
        catch (Exception)
        {
            disconnect();
            return -1;
        }
    }

    /// <summary>
    /// Reads one answer, a 2-byte big-endian length and its data, within the timeout (ms); returns
    /// the bytes read, 0 or less when none came.
    /// </summary>
    internal int read(ref byte[] buffer, int timeout)
    {
        int count = 0;
        try
        {
            m_sockClient.ReceiveTimeout = timeout;
            do
            {
                int got = m_sockClient.Receive(buffer, count, buffer.Length - count, SocketFlags.None);
                if (got <= 0)
                    break;
                count += got;
            } while (count < 2 || count < 2 + ((buffer[0] << 8) | buffer[1]) && count < buffer.Length);
        }
        catch (Exception)
        {
            disconnect();
        }
        return count;
    }

    internal void disconnect()
    {
        if (m_sockClient != null)
        {
            try
            {
                m_sockClient.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            m_sockClient.Close();
            m_sockClient = null;
        }
    }
}
