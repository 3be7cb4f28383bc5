/*
 * Wraps one port control code in a message of the Control protocol kind, along with a message kind
 * chosen by the caller. It can turn that code into a human-readable description taken from the
 * resource string table. SerialSession uses these to report link failures to the session channel.
 */
using System.Text;

internal sealed partial class ControlMessage : Message2
{
    private ControlCode portControlCode;

    /// <summary>
    /// The base call fixes the protocol kind to Control, so each instance varies only in its
    /// message kind and its control code.
    /// </summary>
    internal ControlMessage(ControlCode aPortControlCode, MessageBase.MessageKind aMessageKind)
        : base(MessageBase.ProtocolKind.Control)
    {
        this.messageType = aMessageKind;
        this.portControlCode = aPortControlCode;
    }

    internal ControlCode GetKind()
    {
        return this.portControlCode;
    }

    /// <summary>
    /// Looks up the stored code's text in the resource table, with one case per named code. Any
    /// code that has no case of its own, including enum values added later, falls through to the
    /// default text.
    /// </summary>
    internal override string GetDescription()
    {
        string description = null;
        switch (GetKind())
        {
            case ControlCode.SEND_BYTES:
                description = ResourceStrings.GetString(-951410097);
                break;
            case ControlCode.PORT_CONNECTED:
                description = ResourceStrings.GetString(-951410065);
                break;
            case ControlCode.CONNECTION_OPENED:
                description = ResourceStrings.GetString(-951410039);
                break;
            case ControlCode.OPEN_CONNECTION:
                description = ResourceStrings.GetString(-951410013);
                break;
            case ControlCode.SERIAL_PORT_READ_TIMEOUT:
                description = ResourceStrings.GetString(-951409955);
                break;
            case ControlCode.SERIAL_PORT_NOT_OPEN:
                description = ResourceStrings.GetString(-951409952);
                break;
            case ControlCode.SERIAL_PORT_WRITE_FAILED:
                description = ResourceStrings.GetString(-951409408);
                break;
            case ControlCode.CLOSE_CONNECTION:
                description = ResourceStrings.GetString(-951409371);
                break;
            case ControlCode.CONNECTION_CLOSED:
                description = ResourceStrings.GetString(-951409339);
                break;
            case ControlCode.CONNECTION_FAILED:
                description = ResourceStrings.GetString(-951409299);
                break;
            case ControlCode.PORT_DISCONNECTED:
                description = ResourceStrings.GetString(-951409270);
                break;
            default:
                description = ResourceStrings.GetString(-951409238);
                break;
        }
        return description;
    }
}
