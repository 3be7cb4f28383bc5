/*
 * A Log-kind message that carries a text; GetKind returns a fixed resource string.
 */
using System.Text;

internal sealed class TextMessage : MessageBase
{
    private string text;

    internal TextMessage(string _msg) : base(MessageBase.ProtocolKind.Log) { 
        text = _msg;
    }

    internal override string GetKind()
    {
        return ResourceStrings.GetString(-951409120);
    }

    internal override string GetText()
    {
        return text;
    }

}
