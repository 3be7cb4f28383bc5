/*
 * Keeps five message queues, one per Channel, each with its own lock and a ManualResetEvent that
 * is set while messages wait. Senders call Enqueue or EnqueueOrPrepend from any thread. A consumer
 * calls Receive, which blocks on the channel's event up to a timeout and yields either the first
 * message or a Timeout message.
 */
using System.Collections.Generic;
using System.Threading;
using System.Collections;


internal sealed class MessageRouter
{
    private MessageQueue sessionQueue = new MessageQueue();

    private MessageQueue terminalQueue = new MessageQueue();

    private MessageQueue clientQueue = new MessageQueue();

    private MessageQueue hostQueue = new MessageQueue();

    private MessageQueue replyQueue = new MessageQueue();

    public MessageRouter() {
    }

    /// <summary>
    /// Each Channel value maps to exactly one queue; any other value reaches ThrowError.
    /// </summary>
    private MessageQueue GetQueue(Channel _name)
    {
        MessageQueue queueObj = null;

        switch (_name)
        {
            case Channel.Session: queueObj = sessionQueue; break;
            case Channel.Terminal: queueObj = terminalQueue; break;
            case Channel.Client: queueObj = clientQueue; break;
            case Channel.Reply: queueObj = replyQueue; break;
            case Channel.Host: queueObj = hostQueue; break;
            default: ErrorText.ThrowError(ResourceStrings.GetString(-951408846)); break;
        }

        return queueObj;
    }

    /// <summary>
    /// Removes and returns the first item under the queue's lock; the caller must know the queue is
    /// not empty.
    /// </summary>
    private void TakeFirst(System.Collections.ArrayList _queue, object _obj, ref MessageBase _value)
    {
        IEnumerator listEnum;

        lock (_obj)
        {
            listEnum = _queue.GetEnumerator();
            listEnum.MoveNext();
            _value = (MessageBase)listEnum.Current;
            _queue.RemoveAt(0);

        }
    }

    private void AddItem(System.Collections.ArrayList _queue, object _obj, MessageBase _value, bool _insFlag)
    {
        lock (_obj)
        {

            if (_insFlag)
            {
                _queue.Insert(0, _value);
            }
            else
            {
                _queue.Add(_value);
            }
        }
    }

    private int CountItems(System.Collections.ArrayList _queue, object _obj)
    {
        int count;

        lock (_obj)
        {
            count = _queue.Count;
        }

        return count;
    }

    /// <summary>
    /// _timeOut is in milliseconds, and -1 waits without limit. When the wait runs out, a new
    /// Timeout-kind MessageBase is returned and the queue is left untouched.
    /// </summary>
    public void Receive(Channel _name, ref MessageBase _value, int _timeOut)
    {
        int index = -1;
        MessageQueue queueObj = GetQueue(_name);

        index = WaitHandle.WaitAny(queueObj.GetWaitHandles(), _timeOut, false);
        if (index == WaitHandle.WaitTimeout)
        {
            _value = new MessageBase( MessageBase.ProtocolKind.Timeout);
            return;
        }

        TakeFirst(queueObj.GetMessages() ,queueObj.GetSyncRoot(), ref _value);

        // The check and Reset hold the lock that EnqueueOrPrepend holds for its add and Set, so the
        // signal stays set exactly while items are queued.
        lock (queueObj.GetSyncRoot())
        {
            if (queueObj.GetMessages().Count == 0)
            {
                queueObj.GetSignal().Reset();
            }
        }

        // A null that was queued is also handed back as a Timeout message.
        if (_value == null)
        {
            _value = new MessageBase( MessageBase.ProtocolKind.Timeout);
        }
    }

    /// <summary>
    /// With _insFlag true, the message goes to the front and is received before anything already
    /// waiting. AddItem locks the same object again, which Monitor allows on the thread that
    /// already holds it.
    /// </summary>
    public void EnqueueOrPrepend(Channel _name, MessageBase _value, bool _insFlag)
    {
        MessageQueue queueObj = GetQueue(_name);

        lock (queueObj.GetSyncRoot())
        {
            AddItem(queueObj.GetMessages(), queueObj.GetSyncRoot(), _value, _insFlag);
            queueObj.GetSignal().Set();
        }
    }

    public void Enqueue (Channel _name, MessageBase _value)
    {
        EnqueueOrPrepend(_name, _value, false);
    }

    public int GetCount(Channel _name)
    {
        MessageQueue queueObj = GetQueue(_name);
        return CountItems(queueObj.GetMessages(), queueObj.GetSyncRoot());
    }
}
