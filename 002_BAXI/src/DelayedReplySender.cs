/*
 * Sends one status reply to Channel.Session one second after Start, on a thread of its own, so the
 * caller is not blocked; CreateStatusReply builds that reply and can also be called directly.
 */
using System.Text;
using System.Threading;
using System.Windows.Forms;

internal sealed class DelayedReplySender
{
    System.Threading.Thread thread;

    MessageRouter router;

    internal DelayedReplySender ( MessageRouter _router)
    {
        router = _router;
    }

    /// <summary>
    /// Runs on its own thread and posts a fixed status reply to Channel.Session after one second.
    /// </summary>
    private void SendReplyDelayed ()
    {
        System.Threading.Thread.Sleep(1000);
        router.Enqueue(Channel.Session, CreateStatusReply());
    }

    internal PaymentRequest CreateStatusReply()
    {
        PaymentRequest _dataObj = new PaymentRequest( PaymentRequest.RequestKind._SecuityData);

        _dataObj.merchantId = ResourceStrings.GetString(-951408761);
        _dataObj.Sequence(0x3132);

        return _dataObj;
    }

    /// <summary>
    /// Each call starts a new thread, and the field keeps only the latest one.
    /// </summary>
    internal void Start ()
    {
        thread = new System.Threading.Thread ( new ThreadStart(SendReplyDelayed) );
        thread.Start();

    }

}
