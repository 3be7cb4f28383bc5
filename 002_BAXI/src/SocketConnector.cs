using System;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Class for handling connecting socket over tcp/ip
/// </summary>
internal sealed class SocketConnector
{
    private ManualResetEvent connectEvent;
    private ManualResetEvent connectBreakEvent;
    private Socket saveSocket;
    private System.Net.EndPoint saveEndPoint;
    private int errorcode;
    private Object innerLock = new Object();

    public SocketConnector()
    {
    }

    /// <summary>
    /// Connects a socket to server pointed to be endpoint, timeout for connection is in seconds.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="endpoint"></param>
    /// <param name="timeout"></param>
    /// <returns>-1 for failed, 0 for OK or socket error</returns>
    public int Connect(Socket s, System.Net.IPEndPoint endpoint, int timeout)
    {
        int errorcode = -1;

        Thread t;
        int index;

        // Lock everything
        lock (innerLock)
        {
            try
            {
                connectEvent = new ManualResetEvent(false);
                connectBreakEvent = new ManualResetEvent(false);

                WaitHandle[] waitHandles = new WaitHandle[2];
                waitHandles[0] = connectEvent;
                waitHandles[1] = connectBreakEvent;

                //Save for cross thread access.
                saveSocket = s;
                saveEndPoint = endpoint;

                t = new Thread(new ThreadStart(ConnectWorker));

                // Start the connection
                t.Start();

                // wait for event and timeout
                index = WaitHandle.WaitAny(waitHandles, timeout * 1000, false);

                switch (index)
                {
                    case 0:     //Signaled connectEvent
                        {
                            errorcode = 0;
                        }
                        break;

                    case 1:     //Signaled connectBreakEvent
                        {
                            // Get the error if any, if none return -1 for comm failure.
                            errorcode = this.errorcode;

                            // A failure without a SocketException leaves errorcode at 0, so it is
                            // turned into -1 to keep 0 meaning success.
                            if (errorcode == 0)
                            {
                                errorcode = -1;
                            }
                        }
                        break;

                    case WaitHandle.WaitTimeout:
                        {
                            errorcode = -1; //No error code available, use this.
                            // Aborts the blocked worker; the worker catches ThreadAbortException
                            // and sets neither event.
                            t.Abort();

                            // Let the thread some time to finish.
                            Thread.Sleep(10);
                        }
                        break;
                }
            }
            catch (Exception)
            {
                errorcode = -1;
            }
            finally
            {
                // the event has finished
                connectEvent = null;
                connectBreakEvent = null;
            }
        }

        return errorcode;
    }

    private void ConnectWorker()
    {
        try
        {
            if (saveSocket != null && saveEndPoint != null)
            {
                saveSocket.Connect(saveEndPoint);
            }

            if (connectEvent != null)
            {
                connectEvent.Set();
            }
        }
        catch (ThreadAbortException)
        {
            // Try to be quick and not call methods.
        }
        catch (SocketException e)
        {
            // Stored for reference and retrieval. Not thread safe.
            errorcode = e.ErrorCode;

            if (connectBreakEvent != null)
            {
                connectBreakEvent.Set();
            }
        }
        catch (Exception)
        {
            if (connectBreakEvent != null)
            {
                connectBreakEvent.Set();
            }
        }
        finally
        {
            // Clearing the shared fields lets the next Connect use its own socket and endpoint.
            saveEndPoint = null;
            saveSocket = null;
        }
    }
}
