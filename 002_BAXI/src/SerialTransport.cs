/*
 * Serial port transport for the frame protocol. Initialize opens a port by number or by name
 * search and starts PortMonitor, whose events open the reported port when one is added and close
 * it when one is removed. Incoming bytes are read by the DataReceived event, or on Unix by a
 * ReadLoop thread, and each read becomes a RawData PayloadFrame on Channel.Terminal. Dispose
 * closes the port, stops the monitor and disposes the SerialPort; the finalizer does none of this.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.IO.Ports;

/// <summary>
/// Serial transport. Received bytes are queued raw on Channel.Terminal for the frame protocol thread.
/// </summary>
internal sealed class SerialTransport : TransportBase
{
    SerialPort serialPort;
    int channelIndex;
    int baudRate;
    string portName;
    MessageRouter router;

    PayloadFrame frame;

    Byte[] buff ;
    PortMonitor portMonitor;
    int timeout;
    System.Threading.Thread th_read;
    bool readThreadFlag;

    public SerialTransport(MessageRouter _router)
    {
        router = _router;

        portMonitor = PortMonitor.GetInstance();

        portMonitor.AddPortAdded(new StatusEventHandler(this.OnPortAdded));
        portMonitor.AddPortRemoved(new ResponseEventHandler(this.OnPortRemoved));

        // Read timeout in milliseconds: 10 on Unix, 5 elsewhere; it bounds each blocking Read in
        // ReadLoop.
        if (DataConverter.IsUnixPlatform())
        {
            timeout = 10;
        }
        else
        {
            timeout = 5;
        }

        buff= new Byte[1024];

    }

    /// <summary>
    /// Closes with false, so the monitor keeps running and can report the port's return.
    /// </summary>
    private void OnPortRemoved(Object _sender, MessageEventArgs _removedEventArgs)
    {
        ClosePort(false);
    }

    private void OnPortAdded(object _sender, PortEventArgs _addedEventArgs)
    {
        OpenPort(_addedEventArgs.PortNumber());
    }

    ~SerialTransport()
    {
        DisposeResources(false);
    }

    /// <summary>
    /// Turns a one-based port number into a device name; on Unix the number is lowered by one.
    /// Example: 3 gives the Unix prefix followed by "2", or the other prefix followed by "3".
    /// Numbers below 1 reach ThrowError.
    /// </summary>
    internal static string FormatPortName(int portNum)
    {
        if (portNum < 1) ErrorText.ThrowError(ResourceStrings.GetString(-951409573));

        string prefix;
        int number;
        if (DataConverter.IsUnixPlatform())
        {
            prefix = ResourceStrings.GetString(-951409550);
            number = portNum - 1;
        }
        else
        {
            prefix = ResourceStrings.GetString(-951409534);
            number = portNum;
        }
        return prefix + number.ToString();
    }

    /// <summary>
    /// Parses the text after the first three characters; if it is not a number, TryParse leaves 0,
    /// which callers treat as no port.
    /// </summary>
    internal static int ParsePortIndex(string name)
    {
        string str = name.Substring(3, name.Length - 3);
        int ret;
        try
        {
            int.TryParse(str, out ret);
        }
        catch (System.ArgumentException)
        {
            ret = -1;
        }
        return ret;
    }

    protected void DisposeResources(bool disposing)
    {
        if (disposing)
        {
            ClosePort(true);
            if (serialPort != null)
            {
                serialPort.Dispose();
            }
        }
    }

    public override void Dispose()
    {
        DisposeResources(true);

        GC.SuppressFinalize(this);
    }

    internal override bool Start()
    {
        return true;
    }

    /// <summary>
    /// A channel index of 0 means a search by name only. Otherwise the numbered port is tried
    /// first, and the name search is the fallback when a name is given. PortMonitor starts only
    /// after a port has opened.
    /// </summary>
    internal override bool Initialize(int _channelIndex, int _baudRate, string _portName)
    {
        bool ret = false;

        channelIndex = _channelIndex;
        baudRate = _baudRate;
        portName = _portName;

        if (channelIndex == 0)
        {
            ret = TryOpenPortByName(_portName);
        }
        else
        {
            ret = OpenPort(_channelIndex);

            if (!ret && _portName.Length > 0)
            {
                ret = TryOpenPortByName(_portName);
            }
        }
        if (ret)
        {
            portMonitor.Start(channelIndex, portName);
        }
        return ret;
    }

    internal bool TryOpenPortByName(string startPortString)
    {
        bool success = false;
        System.Collections.ArrayList portList = new System.Collections.ArrayList();

        if (DataConverter.IsUnixPlatform())
        {
            // Name search is not done on Unix.
            return false;
        }

        try
        {
            portList = portMonitor.FindPortNames(startPortString);
        }
        catch (SessionException)
        {
            return false;
        }

        // The loop stops at the first port that opens. An entry with an unparsable index sets
        // success false and moves on; an empty list opens nothing and gives false.
        foreach (string name in portList)
        {
            int _channelIndex = ParsePortIndex(name);
            if (_channelIndex > 0)
            {
                success = OpenPort(_channelIndex);
                if (!success)
                {
                    continue;
                }
                else
                {
                    break;
                }
            }
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Reuses one SerialPort: an existing one is detached from OnDataReceived and closed first,
    /// because its port name cannot change while open. Apart from the baud rate, the settings are
    /// fixed: even parity, one stop bit, 8 data bits, no handshake and a 4000 ms write timeout. Any
    /// failure to open gives false.
    /// </summary>
    internal bool OpenPort(int _channelIndex)
    {
        bool success = true;

        string com_name = FormatPortName(_channelIndex);


        if (null == serialPort)
        {
            serialPort = new SerialPort();
        }
        else
        {
            try
            {
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(OnDataReceived);
                serialPort.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }


        serialPort.PortName = com_name;
        serialPort.BaudRate = baudRate;
        serialPort.Parity = Parity.Even;
        serialPort.StopBits = StopBits.One;
        serialPort.DataBits = 8;
        serialPort.Handshake = Handshake.None;

        serialPort.WriteTimeout = 4000;
        serialPort.ReadTimeout = timeout;

        try
        {
            serialPort.Open();
            // Unix reads on a thread of its own; elsewhere the DataReceived event delivers the
            // data.
            if (DataConverter.IsUnixPlatform())
            {
                readThreadFlag = true;
                th_read = new Thread(new ThreadStart(ReadLoop));
                th_read.Start();
            }
            else
            {
                serialPort.DataReceived += new SerialDataReceivedEventHandler(OnDataReceived);
            }
        }
        catch (Exception)
        {
            success = false;
        }

        return success;
    }

    /// <summary>
    /// Stops the reader thread first: clearing readThreadFlag before Abort lets ReadLoop end
    /// through its loop condition, and Join waits at most a second. Dispose passes true and a
    /// removed port passes false; the result is always true.
    /// </summary>
    override internal bool ClosePort(bool _stopMonitor)
    {
        if (th_read != null)
        {
            readThreadFlag = false;
            th_read.Abort();
            th_read.Join(1000);
            th_read = null;
        }
        if (serialPort != null)
        {
            try
            {
                serialPort.Close();
            }
            catch (System.IO.IOException)
            {
            }
        }

        if (_stopMonitor)
        {
            portMonitor.Stop(channelIndex, portName);
        }

        return true;
    }


    override internal bool Transmit(Byte[] data, int length)
    {
        try
        {
            serialPort.Write(data, 0, length);
        }
        catch (Exception)
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Runs on the event thread and takes at most 1024 bytes per event; read errors drop the data
    /// rather than reaching the caller.
    /// </summary>
    internal void OnDataReceived(object _sendor, SerialDataReceivedEventArgs _serialDataReceivedEventArgs)
    {
        int rev = 0;
        try
        {
            rev = serialPort.BytesToRead;
            if (rev > 1024)
            {
                rev = 1024;
            }
        }
        catch (Exception)
        {
            rev = 0;
        }

        if ( rev > 0)
        {
            try
            {
                frame = new PayloadFrame( MessageBase.ProtocolKind.RawData);
                frame.SetPayload(new Byte[rev]);

                // Read may return fewer bytes than BytesToRead reported; only those are passed on.
                rev = serialPort.Read(frame.GetPayload(), 0, rev);
                frame.SetPayload(frame.GetPayload().Take(rev).ToArray());
                router.Enqueue( Channel.Terminal, frame);
            }
            catch (Exception)
            { }
        }
        
        Thread.Sleep(1);
    }



    /// <summary>
    /// Unix reader: a TimeoutException only means no data yet; any other error (the port gone, for
    /// example unplugged) ends the reading.
    /// </summary>
    internal void ReadLoop()
    {
        int read = 0;

        Byte[] temp = new Byte[1024];

        while (readThreadFlag)
        {
            try
            {
                // Each Read waits at most the read timeout set in OpenPort.
                read = serialPort.Read(temp, 0, 1024);
                if (read > 0)
                {
                    // The bytes are copied into a fresh array because temp is reused on the next
                    // pass.
                    frame = new PayloadFrame(MessageBase.ProtocolKind.RawData);
                    frame.SetPayload(new Byte[read]);
                    Array.Copy(temp, frame.GetPayload(), read);
                    router.Enqueue(Channel.Terminal, frame);
                }
            }
            catch (TimeoutException) { }
            catch (Exception e)
            {
                if (readThreadFlag)
                {
                    // Rethrown on this thread, the error would end the whole process.
                    break;
                }
            }
        }
    }

}
