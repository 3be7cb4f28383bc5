/*
 * Message type whose only data is a byte array held by reference, with a description text fetched
 * from ResourceStrings by a fixed id.
 */
using System;
using FENSAREX.BAXI;

/// <summary>
/// Message that carries a raw byte payload.
/// </summary>
internal sealed class PayloadFrame : MessageBase
{
    private byte[] payload;

    internal PayloadFrame(ProtocolKind kind) : base(kind)
    {
    }

    internal byte[] GetPayload()
    {
        return payload;
    }

    internal void SetPayload(byte[] validIdentification)
    {
        this.payload = validIdentification;
    }

    internal override String GetDescription()
    {
        return ResourceStrings.GetString(-951408782);
    }
}
