/*
 * Converts between protocol frames and tagged sub-element blocks laid out as four tag bytes, 0x1F,
 * four ASCII-digit length bytes, 0x1F, the data and 0x1E. TryReadReply returns a frame's payload
 * as is, or wrapped by BuildFrame under a tag chosen by message type, plus a type string that
 * TryParseDeviceKind maps to a DeviceKind. IsValidFrame checks the block layout, FindMatchingBlock
 * pulls one block's data out of a run of blocks, and TryBuildRecord and IsPaymentRecord build and
 * recognize card log requests. All members are static, and the only state is the tag arrays.
 */
using System;
using System.Text;


internal sealed partial class FrameCodec
{
    /// <summary>
    /// Four-byte block tags; BuildFrame writes one at offset 0, and FindMatchingBlock compares them
    /// with the tags of parsed blocks.
    /// </summary>
    internal static Byte[] Tag1000 = new Byte[] { 0x31, 0x30, 0x30, 0x30 }; 
    internal static Byte[] Tag1001 = new Byte[] { 0x31, 0x30, 0x30, 0x31 }; 
    internal static Byte[] Tag1002 = new Byte[] { 0x31, 0x30, 0x30, 0x32 }; 
    internal static Byte[] Tag1003 = new Byte[] { 0x31, 0x30, 0x30, 0x33 }; 
    internal static Byte[] Tag1004 = new Byte[] { 0x31, 0x30, 0x30, 0x34 }; 
    internal static Byte[] Tag1005 = new Byte[] { 0x31, 0x30, 0x30, 0x35 }; 
    internal static Byte[] Tag1010 = new Byte[] { 0x31, 0x30, 0x31, 0x30 }; 
    /// <summary>
    /// TryBuildRecord also compares a whole four-byte sub-element with these two tags and gives
    /// each a fixed customerName.
    /// </summary>
    internal static Byte[] EncrCardNumTag = new Byte[] { 0x33, 0x30, 0x30, 0x37 }; 
    internal static Byte[] EncrCardNumAndIssuerIdTag = new Byte[] { 0x33, 0x30, 0x30, 0x38 }; 
    internal static Byte[] ReportsDataHeaderTag = new Byte[] { 0x34, 0x30, 0x30, 0x30 }; 
    internal static Byte[] RecDataAmountsTag = new Byte[] { 0x34, 0x30, 0x30, 0x31 }; 
    internal static Byte[] XReportDataAmountsTag = new Byte[] { 0x34, 0x30, 0x30, 0x32 }; 
    internal static Byte[] ZReportDataAmountsTag = new Byte[] { 0x34, 0x30, 0x30, 0x33 }; 
    internal static Byte[] InfoFieldTag = new Byte[] { 0x34, 0x30, 0x30, 0x34 }; 
    internal static Byte[] TopupDataTag = new Byte[] { 0x34, 0x30, 0x30, 0x35 }; 

    /// <summary>
    /// Returns false with _data null when the frame has no payload or its type is not one of the
    /// listed ones.
    /// </summary>
    internal static bool TryReadReply(ProtocolFrame _frame, out Byte[] _data, out string _tldType)
    {
        ProtocolFrame.MessageType msgcode;
        bool returnFlag = true;
        // Default type string; TryParseDeviceKind maps this resource entry to DeviceKind._unknown,
        // so wrapped report, top-up and info blocks read as _unknown.
        _tldType = ResourceStrings.GetString(-951409230);

        _data = null;
        msgcode = _frame.GetMessageType ();

        byte[] payload;
        if (_frame.TryGetPayload(out payload))
        {
            switch (msgcode)
            {
            // The two TLD types pass the payload through unwrapped; their type strings are the
            // entries TryParseDeviceKind maps to _terminal and _terminalStatus.
            case ProtocolFrame.MessageType.TLD_RESPONSE_FROM_ITU_TO_ECR:
                _data=payload;
                _tldType = ResourceStrings.GetString(-951409209);
                break;
            case ProtocolFrame.MessageType.TLD_TERM_STAT_FROM_ITU_TO_ECR:
                _data=payload;
                _tldType = ResourceStrings.GetString(-951409188);
                break;
            case ProtocolFrame.MessageType.REC_DATA_AMOUNTS:
                BuildFrame(RecDataAmountsTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.REPORTS_DATA_HEADER:
                BuildFrame(ReportsDataHeaderTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.X_REPORT_DATA_AMOUNTS:
                BuildFrame(XReportDataAmountsTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.Z_REPORT_DATA_AMOUNTS:
                BuildFrame(ZReportDataAmountsTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.TOPUP_DATA_FROM_ITU_TO_ECR:
                BuildFrame(TopupDataTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.INFO_FIELD:
                BuildFrame(InfoFieldTag, payload, out _data);
                break;
            // The card number types are wrapped like the report blocks but carry the same type
            // string as a TLD response, which TryParseDeviceKind maps to _terminal.
            case ProtocolFrame.MessageType.ENCR_CARD_NUM:
                _tldType = ResourceStrings.GetString(-951409209);
                BuildFrame(EncrCardNumTag, payload, out _data);
                break;
            case ProtocolFrame.MessageType.ENCR_CARD_NUM_AND_ISSUER_ID:
                _tldType = ResourceStrings.GetString(-951409209);
                BuildFrame(EncrCardNumAndIssuerIdTag, payload, out _data);
                break;
            default:
                returnFlag = false;
                break;
            }
        }
        else
        {
            returnFlag = false;
        }

        return returnFlag;
    }

    /// <summary>
    /// Compares the code with five resource strings in turn; an unmatched code returns false and
    /// leaves _cardType at _none.
    /// </summary>
    internal static bool TryParseDeviceKind(string _subelementCode, out DeviceKind _cardType)
    {
        bool returnFlag = true;

        _cardType = DeviceKind._none;

        if (_subelementCode == ResourceStrings.GetString(-951409169))
        {
            _cardType = DeviceKind._cardReader;
        }
        else if (_subelementCode == ResourceStrings.GetString(-951409209))
        {
            _cardType = DeviceKind._terminal;
        }
        else if (_subelementCode == ResourceStrings.GetString(-951409179))
        {
            _cardType = DeviceKind._magcodeUnit;
        }
        else if (_subelementCode == ResourceStrings.GetString(-951409188))
        {
            _cardType = DeviceKind._terminalStatus;
        }
        else if (_subelementCode == ResourceStrings.GetString(-951409230))
        {
            _cardType = DeviceKind._unknown;
        }
        else
        {
            returnFlag = false;
        }

        return returnFlag;
    }
    
    /// <summary>
    /// Inclusive at both ends; with 0x30 and 0x39 it accepts exactly the ASCII digits '0' to '9'.
    /// </summary>
    private static bool IsInRange(Byte _byte, int _start, int _end)
    {
        bool retFlag;

        if (_byte <= _end && _byte >= _start)
        {
            retFlag = true;
        }
        else
        {
            retFlag = false;
        }

        return retFlag;
    }

    /// <summary>
    /// The result is always 11 bytes longer than the data. Example: three data bytes give the
    /// length characters '0','0','0','3' and a 14-byte block with 0x1F at 4 and 9, the data at 10
    /// to 12 and 0x1E at 13.
    /// </summary>
    internal static void BuildFrame(byte[] _hs_msg_code, byte[] _data, out byte[] _subelement)
    {
        _subelement = null;

        if (_hs_msg_code.Length == 4)
        {
            string hsData = _data.Length.ToString();
            char[] tempVal = new char[] { '0', '0', '0', '0' };

            // Right-aligns the decimal digits in four places: for length 42, hsData is "42" and
            // lands in positions 2 and 3.
            for (int j = 0; j < hsData.Length; j++)
                tempVal[j + (4 - hsData.Length)] = hsData.ToCharArray()[j];

            byte[] dataLenBytes = DataConverter.CharsToBytes(tempVal, tempVal.Length);

            _subelement = new byte[_data.Length + 8 + 3];
            Array.Copy(_hs_msg_code, 0, _subelement, 0, _hs_msg_code.Length);

            _subelement[4] = 0x1F;
            Array.Copy(dataLenBytes, 0, _subelement, 5, 4);

            _subelement[9] = 0x1F;
            Array.Copy(_data, 0, _subelement, 10, _data.Length);

            _subelement[_data.Length + 10] = 0x1E;
        }
        else
        {
            // A tag of any other length reaches ThrowError, and no block is built.
            ErrorText.ThrowError(ResourceStrings.GetString(-951409157));
        }
    }

    /// <summary>
    /// True only for equal lengths and equal bytes; the loop stops at the first difference.
    /// </summary>
    private static bool AreEqual(Byte[] _arr, Byte[] sample)
    {
        bool returnFlag = true;

        if (_arr.Length == sample.Length)
        {
            for (int i = 0; i < _arr.Length; i++)
            {
                if (_arr[i] != sample[i])
                {
                    returnFlag = false;
                    break;
                }
            }
        }
        else
        {
            returnFlag = false;
        }

        return returnFlag;
    }

    /// <summary>
    /// Compares the first ten characters with the two resource strings that TryBuildRecord uses as
    /// prefixes for card readers and magcode units, and requires '2' or '3' as the eleventh
    /// character. customerName needs at least eleven characters for these reads.
    /// </summary>
    internal static bool IsPaymentRecord(PaymentRequest _request)
    {
        bool ret = false;
        if (_request.customerName.Substring(0, 10) == ResourceStrings.GetString(-951409664) ||
            _request.customerName.Substring(0, 10) == ResourceStrings.GetString(-951409617) )
        {
            if (_request.customerName[10] == '2' || _request.customerName[10] == '3')
            {
                ret = true;
            }
        }
        return ret;
    }

    /// <summary>
    /// A _CardLogRequest object is always created, even when false is returned for a device kind
    /// other than _cardReader or _magcodeUnit. For a card reader, data equal to one of the two card
    /// number tags gets a fixed customerName; any other data, and all magcode unit data, is turned
    /// into characters and appended to that device's prefix.
    /// </summary>
    internal static bool TryBuildRecord(DeviceKind _cardType, byte[] _data, out PaymentRequest _dataObj)
    {
        bool returnFlag = true;

        _dataObj = new PaymentRequest ( PaymentRequest.RequestKind._CardLogRequest);

        if (_cardType == DeviceKind._cardReader)
        {
            if (AreEqual(_data, EncrCardNumTag))
            {
                _dataObj.customerName = ResourceStrings.GetString(-951409602);
            }
            else if (AreEqual(_data, EncrCardNumAndIssuerIdTag))
            {
                _dataObj.customerName = ResourceStrings.GetString(-951409587);
            }
            else
            {
                _dataObj.customerName = ResourceStrings.GetString(-951409664) + new string(DataConverter.BytesToChars(_data, _data.Length));
            }
        }
        else if (_cardType == DeviceKind._magcodeUnit)
        {
            _dataObj.customerName = ResourceStrings.GetString(-951409617) + new string(DataConverter.BytesToChars(_data, _data.Length));
        }
        else
        {
            returnFlag = false;
        }

        return returnFlag;
    }

    /// <summary>
    /// Accepts two shapes: a bare four-digit tag, allowed only for _cardReader, or a full block of
    /// at least 11 bytes as BuildFrame makes it. Lengths 0 to 3 and 5 to 10 fail at once. Example:
    /// a 14-byte block needs digits at 0 to 3 and 5 to 8, 0x1F at 4 and 9, and 0x1E at 13.
    /// </summary>
    internal static bool IsValidFrame(DeviceKind _cardType, byte[] _subElement )
    {
        bool returnFlag = true;

        int rest = 0;

        if (_subElement.Length < 4)
        {
            returnFlag = false;
        }
        else if(_subElement.Length != 4 && _subElement.Length < 11)
        {
            returnFlag = false;
        }

        if (returnFlag)
        {
            for (int i = 0; i < 4; i++)
            {
                if (!IsInRange(_subElement[i], 0x30, 0x39))
                {
                    returnFlag = false;
                }
            }
        }


        if (returnFlag)
        {
            if (_subElement.Length == 4)
            {
                if(_cardType != DeviceKind._cardReader)
                {
                    returnFlag = false;
                }
            }
            else
            {
                if (_subElement[4] != 0x1f || _subElement[9] != 0x1f)
                {
                    returnFlag = false;
                }

                if (returnFlag)
                {
                    for (int i = 5; i < 9; i++)
                    {
                        if (!IsInRange(_subElement[i], 0x30, 0x39))
                        {
                            returnFlag = false;
                        }
                    }
                }

                if (returnFlag)
                {
                    // rest is the data size, so more than 10000 data bytes (a block over 10011
                    // bytes) is rejected.
                    rest = _subElement.Length - 11;

                    if (rest < 0 || rest > 10000)
                    {
                        returnFlag = false;
                    }
                }

                if (returnFlag && _subElement[_subElement.Length - 1] != 0x1e)
                {
                    returnFlag = false;
                }
            }
        }



        return returnFlag;

    }


    /// <summary>
    /// Parses one block starting at _start, copying its tag into _hs_msg_code and its data into
    /// _data. On success it sets _dataLen and moves _start just past the closing 0x1E, ready for
    /// the next block. Each stage checks that the 0x1F or 0x1E it expects lies inside the buffer. A
    /// failed stage returns false, with _start possibly already moved past the tag or the length.
    /// </summary>
    private static bool TryReadBlock (byte[] _buff, ref int _start, ref byte[] _hs_msg_code, ref byte[] _data, ref int _dataLen)
    {
        bool returnFlag = false;
        bool hasHSMsgCode = false;
        int i;
        if (_start < _buff.Length - 4 && _buff[_start + 4] == 0x1f)
        {
            for (i = 0; i < 4; i++)
            {
                _hs_msg_code[i] = _buff[_start + i];
            }

            _start = _start + 4 + 1;
            hasHSMsgCode = true;
        }

        if (hasHSMsgCode)
        {
            Byte[] lenBytes = new Byte[10];

            if (_start + 4 < _buff.Length && _buff[_start + 4] == 0x1F)
            {
                for (i = 0; i < 4; i++)
                {
                    lenBytes[i] = _buff[_start + i];
                }

                _start = _start + 4 + 1;

                string msgLen = new string(DataConverter.BytesToChars(lenBytes, lenBytes.Length));

                try
                {
                    // A length field that Convert.ToInt32 cannot parse rejects the block instead
                    // of throwing.
                    _dataLen = Convert.ToInt32(msgLen);
                }
                catch (Exception)
                {
                    hasHSMsgCode = false;
                }
            }
            else
            {
                hasHSMsgCode = false;
            }
        }

        if (hasHSMsgCode)
        {
            // The declared length must fit the caller's _data array and be followed by 0x1E inside
            // the buffer; otherwise nothing is copied.
            if (_dataLen >= 0 && _dataLen <= _data.Length && _start + _dataLen < _buff.Length && _buff[_start + _dataLen] == 0x1E)
            {
                for (i = 0; i < _dataLen; i++)
                {
                    _data[i] = _buff[_start + i];
                }
                _start = _start + _dataLen + 1;
                returnFlag = true;
            }
            else
            {
                hasHSMsgCode = false;
            }
        }

        return returnFlag;
    }


    /// <summary>
    /// Scans _data from offset 0, block by block, and returns a copy of the data of the first block
    /// whose tag equals the first four bytes of _hs_msg_code. The scan ends at the first block that
    /// fails to parse, and a block longer than the 1024-byte hsData buffer also stops it. Example:
    /// with blocks tagged A then B and B sought, the first read consumes A without a match, and the
    /// second returns B's data.
    /// </summary>
    internal static bool FindMatchingBlock(byte[] _hs_msg_code, byte[] _data, out Byte[] _rec)
    {
        bool returnValue = false;
        byte[] hsCode = new byte[4];
        byte[] hsData = new byte[1024];

        int hsLen = 0;
        int index = 0;

        _rec = null;

        while ( TryReadBlock ( _data, ref index, ref hsCode, ref hsData, ref hsLen ) )
        {
            bool match = true;
            for (int k = 0; k < 4 && match != false; k++)
            {
                if (_hs_msg_code[k] != hsCode[k])
                {
                    match = false;
                }
            }

            if (match)
            {
                _rec = new Byte[hsLen];
                for (int k = 0; k < hsLen; k++)
                {
                    _rec[k] = hsData[k];
                }
                returnValue = true;
                break;
            }
        }
        return returnValue;
    }
}
