using System.Threading;
using System.Collections;

/// <summary>
/// Holds a list, its lock and a manual-reset signal. The signal is set while items may be present.
/// </summary>
internal sealed class MessageQueue
{
    private object syncRoot = new object();

    private ArrayList messages = new ArrayList();

    private ManualResetEvent signal = new ManualResetEvent(false);

    private WaitHandle[] waitHandles = new WaitHandle[1];

    //to initialize all the variables
    public MessageQueue()
    {
        waitHandles[0] = signal;

    }

    //to get the lock obj
    public object GetSyncRoot()
    {
        return syncRoot;
    }

    //to get the queue
    public ArrayList GetMessages()
    {
        return messages;
    }

    //to get the manual reset event
    public ManualResetEvent GetSignal()
    {
        return signal;
    }

    // to get the wait handle
    public WaitHandle[] GetWaitHandles()
    {
        return waitHandles;
    }

}
