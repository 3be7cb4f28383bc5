/*
 * Builds the byte frame for a payment request from its remarks string. The first character of
 * remarks picks the frame layout, and the read* helpers slice fixed-width text fields out of
 * remarks into instance fields. Serialize then sizes a byte array for that layout and fills it in
 * order: tag 170, a one-byte opcode, the field at positions 1 to 6, an 11-digit zero-padded
 * attempt count, and the fields that layout needs. Each field is written through
 * DosadDataDoResult, which returns how many bytes it placed so that the write index can advance.
 */
using System;
using System.Text;

internal sealed class PacketBuilder : Message2
{
    /// <summary>
    /// These are fixed-width slices of request.remarks filled by the read* helpers. They are kept
    /// on the instance, and each case reloads only the slices it uses.
    /// </summary>
    private string strTID;
    private string strTSA;
    private string strTOT;
    private string strOperace;
    private string strUID;
    private string strCO;
    private string strRoc;

    /// <summary>
    /// Every frame this builder serializes starts with this tag byte (170).
    /// </summary>
    internal PacketBuilder(PaymentRequest aRequest)
        : base(MessageBase.ProtocolKind.Frame)
    {
        this.request = aRequest;
        this.tag = 170;
    }

    /// <summary>
    /// The size k of each case is the sum of the copy lengths it writes. If the first character of
    /// remarks matches no case, result stays null, and null is what the caller receives.
    /// </summary>
    internal override void Serialize(out byte[] data)
    {
        string s;
        int i = 0;
        int k = 0;
        bool b;
        int g;
        bool vysledekOperace = false;
        byte[] result = null;
        // This slice is loaded before the switch because every layout writes it right after the
        // opcode byte.
        this.readRoc();
        switch (request.remarks[0])
        {
            case '1':
                this.readTID();
                this.readTSA();
                this.readTOT(29);
                this.readOperace(40);
                this.readUID(44);
                // A UID is treated as absent when remarks is too short to hold it (readUID yields
                // null) or when it equals the resource sentinel string. An absent UID drops its 6
                // bytes from the frame.
                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    // For the layout without UID, k = 1 tag + 1 opcode + 6 + 11 count + 11 TID +
                    // 10 TSA + 10 TOT + 4 operation + 1 separator = 55. Adding the 6-byte UID
                    // gives 61.
                    k = 55;
                }
                else
                {
                    vysledekOperace = true;
                    k = 61;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x31;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                i = i + g;

                // TSA and TOT give 10 of their 11 characters here, so their last character is
                // dropped from the frame.
                g = DosadDataDoResult(result, i, strTSA, strTSA.Length - 1, strTSA.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strTOT, strTOT.Length - 1, strTOT.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strOperace, strOperace.Length, strOperace.Length);
                i = i + g;

                // A 0x1C byte closes the fixed part, and the optional UID follows it.
                result[i++] = 0x1C;

                if (vysledekOperace == true)
                {
                    g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                    i = i + g;
                }

                break;
            case '2':
                this.readTID();
                this.readTSA();
                this.readTOT(29);

                // User id and password are 6-character slices at positions 40 and 46, which pushes
                // the operation code to 65 and the UID to 69.
                string strUserId = this.request.remarks.Substring(40, 6);
                string strPassword = this.request.remarks.Substring(46, 6);
                this.readOperace(65);
                this.readUID(69);

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    // Here k = 1 + 1 + 6 + 11 + 10 (TID copy) + 10 (TSA copy) + 11 TOT + 6 user +
                    // 6 password + 4 operation = 66, or 72 with the UID.
                    k = 66;
                }
                else
                {
                    vysledekOperace = true;
                    k = 72;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x32;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                // All 11 characters are converted, but only 10 bytes are copied and the index
                // advances by 10, so the last character never reaches the frame.
                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length, strTSA.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strTOT, strTOT.Length, strTOT.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strUserId, strUserId.Length, strUserId.Length);
                i = i + g;
                g = DosadDataDoResult(result, i, strPassword, strPassword.Length, strPassword.Length);
                i = i + g;
                g = DosadDataDoResult(result, i, strOperace, strOperace.Length, strOperace.Length);
                i = i + g;

                if (vysledekOperace == true)
                {
                    g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                    i = i + g;
                }
                break;
            case '3':
                this.readTID();
                this.readTSA();
                this.readUID(29);

                // b marks a TID equal to the resource sentinel; in that case TID is left out of
                // the frame entirely.
                if (strTID == ResourceStrings.GetString(-951403481))
                    b = true;
                else
                    b = false;

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    // With b set, k = 1 + 1 + 6 + 11 + 11 TSA + 1 separator = 31, and dropping b
                    // adds the 11-byte TID for 42. The UID adds 6 more, giving 37 or 48.
                    k = (b == true) ? 31 : 42;
                }
                else
                {
                    vysledekOperace = true;
                    k = (b == true) ? 37 : 48;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x33;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length, strTSA.Length);
                i = i + g;

                // The separator byte is written in every branch. Only its position relative to TID
                // and the presence of the UID change.
                if (b == true)
                {
                    if (vysledekOperace == true)
                    {
                        result[i++] = 0x1C;

                        g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                        i = i + g;
                    }
                    else
                        result[i++] = 0x1C;
                }
                else
                {
                    g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                    i = i + g;

                    result[i++] = 0x1C;

                    if (vysledekOperace == true)
                    {
                        g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                        i = i + g;
                    }
                }
                break;

            case '4':
                this.readTID();
                this.readTSA();
                this.readUID(29);

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    // Here k = 1 + 1 + 6 + 11 + 1 flag + 11 TSA = 31, or 37 with the UID.
                    k = 31;
                }
                else
                {
                    vysledekOperace = true;
                    k = 37;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x34;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                // Instead of the TID text, this layout writes a single flag byte: 0x30 for one
                // sentinel and 0x31 for the other. If TID matches neither, no byte is written,
                // every later field shifts one place left, and the final byte of the array stays
                // zero.
                if (strTID == ResourceStrings.GetString(-951403481))
                    result[i++] = 0x30;
                else if (strTID == ResourceStrings.GetString(-951403467))
                    result[i++] = 0x31;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length, strTSA.Length);
                i = i + g;

                if (vysledekOperace == true)
                {
                    g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                    i = i + g;
                }

                break;

            case '5':
                this.readTID();
                if (strTID == ResourceStrings.GetString(-951403481))
                    b = true;
                else
                    b = false;

                // No attempt count in this layout: k = 1 + 1 + 6 = 8 when TID is the sentinel, or
                // 19 once the 11-byte TID is added.
                k = (b == true ? 8 : 19);
                result = new byte[k];
                result[i++] = tag;
                result[i++] = 0x35;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                if (!b)
                {
                    g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                    i = i + g;
                }
                break;

            case '7':
                this.readTID();
                this.readTSA();
                this.readTOT(29);
                // This layout has a 25-character field at position 40, so the operation code moves
                // to 65 and there is no UID.
                this.strCO = request.remarks.Substring(40, 25);
                this.readOperace(65);
                vysledekOperace = false;
                // Here k = 1 + 1 + 6 + 11 + 11 TID + 10 TSA + 10 TOT + 4 operation + 25 + 1
                // separator = 80.
                k = 80;

                result = new byte[k];
                result[i++] = tag;
                result[i++] = 0x37;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length - 1, strTSA.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strTOT, strTOT.Length - 1, strTOT.Length - 1);
                i = i + g;

                g = DosadDataDoResult(result, i, strOperace, strOperace.Length, strOperace.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strCO, strCO.Length, strCO.Length);
                i = i + g;

                result[i++] = 0x1C;
                break;
            case '8':
                this.readTID();
                this.readTSA();
                this.readTOT(29);
                this.readOperace(40);
                this.readUID(44);

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    // Here k = 1 + 1 + 6 + 11 + 11 TID + 4 operation + 10 TSA + 8 TOT = 52, or 58
                    // with the UID; this layout has no separator byte.
                    k = 52;
                }
                else
                {
                    vysledekOperace = true;
                    k = 58;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x38;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                i = i + g;

                // Unlike layout '1', the operation code goes before TSA here.
                g = DosadDataDoResult(result, i, strOperace, strOperace.Length, strOperace.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length - 1, strTSA.Length - 1);
                i = i + g;

                // Only the first 8 of TOT's 11 characters are written in this layout.
                g = DosadDataDoResult(result, i, strTOT, strTOT.Length - 3, strTOT.Length - 3);
                i = i + g;

                if (vysledekOperace == true)
                {
                    g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                    i = i + g;
                }
                break;
            case '9':
                this.readTID();
                // Here k = 1 + 1 + 6 + 11 + 9 = 28, since only 9 TID characters are copied below.
                k = 28;
                result = new byte[k];
                result[i++] = tag;
                result[i++] = 0x39;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length - 2, strTID.Length - 2);
                i = i + g;
                break;
            case '@':
                this.readTID();
                this.readTSA();
                this.readOperace(29);

                // The size is 1 + 1 + 6 + 11 + 11 TID + 4 operation + 10 TSA = 44. remarks has no
                // UID here, since positions 29 to 32 hold the operation code.
                result = new byte[44];

                result[i++] = tag;
                result[i++] = 0x40;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strOperace, strOperace.Length, strOperace.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length - 1, strTSA.Length - 1);
                i = i + g;
                break;
            case 'A':
                // Only the header is sent: 1 tag + 1 opcode + 6 + 11 count = 19 bytes.
                result = new byte[19];
                result[i++] = tag;
                result[i++] = 0x41;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;
                break;
            case 'B':
            case 'C':
                this.readTID();
                // The UID is read at 69 even though this layout uses no TSA or TOT. With remarks
                // shorter than 75 characters, readUID yields null and the frame is 30 bytes
                // instead of 36.
                this.readUID(69);

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    k = 30;
                }
                else
                {
                    vysledekOperace = true;
                    k = 36;
                }

                result = new byte[k];

                result[i++] = tag;
                // Both layouts share one body, and the opcode byte is the remarks character itself
                // ('B' or 'C').
                result[i++] = (byte)request.remarks[0];

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                i = i + g;

                if (vysledekOperace == true)
                {
                    g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                    i = i + g;
                }
                break;
            // Same structure and sizes as layout '3', differing only in the opcode byte 0x44.
            case 'D':
                this.readTID();
                this.readTSA();
                this.readUID(29);

                if (strTID == ResourceStrings.GetString(-951403481))
                    b = true;
                else
                    b = false;

                if (strUID == null || strUID == ResourceStrings.GetString(-951403500))
                {
                    vysledekOperace = false;
                    k = (b == true) ? 31 : 42;
                }
                else
                {
                    vysledekOperace = true;
                    k = (b == true) ? 37 : 48;
                }

                result = new byte[k];

                result[i++] = tag;
                result[i++] = 0x44;

                g = DosadDataDoResult(result, i, strRoc, strRoc.Length, strRoc.Length);
                i = i + g;

                s = padNumber(request.Attempts());
                g = DosadDataDoResult(result, i, s, s.Length, s.Length);
                i = i + g;

                g = DosadDataDoResult(result, i, strTSA, strTSA.Length, strTSA.Length);
                i = i + g;

                if (b == true)
                {
                    if (vysledekOperace == true)
                    {
                        result[i++] = 0x1C;

                        g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                        i = i + g;
                    }
                    else
                        result[i++] = 0x1C;
                }
                else
                {
                    g = DosadDataDoResult(result, i, strTID, strTID.Length, strTID.Length);
                    i = i + g;

                    result[i++] = 0x1C;

                    if (vysledekOperace == true)
                    {
                        g = DosadDataDoResult(result, i, strUID, strUID.Length, strUID.Length);
                        i = i + g;
                    }
                }
                break;
        }
        data = result;
    }

    /// <summary>
    /// Converts the first convertLength characters of value, copies copyLength bytes of that into
    /// result at index, and returns copyLength so the caller can advance its index. When copyLength
    /// is smaller than convertLength, the trailing converted bytes are discarded.
    /// </summary>
    private static int DosadDataDoResult(byte[] result, int index, string value, int convertLength, int copyLength)
    {
        Array.Copy(DataConverter.CharsToBytes(value.ToCharArray(), convertLength), 0, result, index, copyLength);
        return copyLength;
    }

    private void readRoc()
    {
        strRoc = request.remarks.Substring(1, 6);
    }

    /// <summary>
    /// Left-pads the decimal form of inx with zeros to 11 characters. For example, 42 gives 9 zeros
    /// plus "42", which is "00000000042".
    /// </summary>
    private string padNumber(int inx)
    {
        string data = inx.ToString();

        int k = 11 - data.Length;
        char[] buf = new char[k];
        for (int i = 0; i < k; i++)
        {
            buf[i] = '0';
        }
        data = new string(buf);
        data = data + inx;
        return data;
    }

    private void readTID()
    {
        // The TID is the 11 characters at positions 7 to 17 and TSA the 11 at 18 to 28. TOT, the
        // operation code and the UID have layout-specific offsets passed in. Unlike readUID, these
        // readers do not catch a too-short remarks, so the exception leaves Serialize.
        strTID = request.remarks.Substring(7, 11);
    }

    private void readTSA()
    {
        strTSA = request.remarks.Substring(18, 11);
    }

    private void readTOT(int inx)
    {
        strTOT = request.remarks.Substring(inx, 11);
    }

    private void readOperace(int inx)
    {
        strOperace = request.remarks.Substring(inx, 4);
    }

    /// <summary>
    /// A remarks string too short for the 6 characters at inx makes Substring throw. That case is
    /// mapped to null, which Serialize treats as "no UID" and sizes the frame without it.
    /// </summary>
    private void readUID(int inx)
    {
        try
        {
            strUID = request.remarks.Substring(inx, 6);
        }
        catch (ArgumentOutOfRangeException)
        {
            strUID = null;
        }
    }
}
