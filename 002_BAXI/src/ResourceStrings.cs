/*
 * Looks up texts by integer id. Each id maps to an entry in an embedded resource stream; the entry
 * is read, decrypted with StreamCipher, optionally masked with the assembly's public key token and
 * decompressed, then cached as an interned string. Every call runs under a lock on the cache, so
 * the shared reader, key and stream position are never used by two callers at once. The first
 * uncached call opens the resource and reads its header. Once 245 entries are cached, the reader
 * and key material are released, and a later uncached id opens them again.
 */
using System;
using System.IO;

/// <summary>
/// Reads encrypted strings from an embedded resource and caches them by id.
/// </summary>
internal static class ResourceStrings
{
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static short fixedKeyLength;
    private static int checkValue;
    private static byte[] publicKeyToken;
    private static readonly System.Collections.Generic.Dictionary<int, string> cache = new System.Collections.Generic.Dictionary<int, string>(245);

    /// <summary>
    /// NoInlining keeps GetString as its own stack frame, which the caller lookup below relies on.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        lock (cache)
        {
            string value;
            if (cache.TryGetValue(id, out value))
                return value;

            if (reader == null)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

                checkValue = 1610370;
                Stream resourceStream = assembly.GetManifestResourceStream("\u2001\u2001\u2001\u2004\u2004\u2009\u2005\u2000\u2009\u200B\u200A\u2007\u2002\u2007");
                // Without the resource every id stands for an empty text. (A longer stand-in, such
                // as the id in hex, overruns the fixed-width frames the texts are copied into.)
                if (resourceStream == null)
                {
                    value = string.Empty;
                    cache.Add(id, value);
                    return value;
                }
                int frame = 1;
                // Skipping one frame drops GetString itself, so frame 0 is its direct caller; that
                // caller's declaring type feeds into checkValue.
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(frame, false);
                checkValue ^= 6470 | frame;
                frame--;
                System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(frame);
                System.Reflection.MethodBase method = (object)stackFrame == null ? null : stackFrame.GetMethod();
                checkValue ^= frame + 128;
                Type type = (object)method == null ? null : method.DeclaringType;
                if (stackFrame == null)
                    checkValue ^= 219315;
                bool inListCall = type == typeof(System.RuntimeMethodHandle);
                checkValue ^= 160;
                if (!inListCall)
                {
                    inListCall = type == null;
                    if (inListCall)
                        checkValue ^= 219283;
                }
                if (inListCall == !(stackTrace == null))
                    checkValue ^= 32;
                checkValue ^= 6502 | frame + 1;
                reader = new BinaryReader(resourceStream);
                // A non-zero first field gives the length of one key shared by every entry. Zero
                // means each entry carries its own key, either of a fixed length or, when the
                // second field decodes to -1, with a length stored in the entry.
                short resourceDataLength = (short)(reader.ReadInt16() ^ -21017);
                if (resourceDataLength == 0)
                {
                    fixedKeyLength = (short)(reader.ReadInt16() ^ -6729);
                }
                else
                {
                    sharedKey = reader.ReadBytes((int)resourceDataLength);
                }
                System.Reflection.AssemblyName assemblyName;
                try
                {
                    assemblyName = assembly.GetName();
                }
                catch
                {
                    assemblyName = new System.Reflection.AssemblyName(assembly.FullName);
                }
                publicKeyToken = assemblyName.GetPublicKeyToken();
                // An empty token, which is what an unsigned assembly yields, is treated the same
                // as having no token.
                if (publicKeyToken != null && publicKeyToken.Length == 0)
                    publicKeyToken = null;
                checkValue = (checkValue & 268435314) ^ 6788;
            }

            // The id XORed with a constant gives the entry's absolute offset in the stream, and
            // that position also masks the length fields read there.
            int position = id ^ -951406321;
            reader.BaseStream.Position = position;
            byte[] data;
            if (sharedKey != null)
                data = sharedKey;
            else
            {
                short count;
                if (fixedKeyLength == -1)
                    count = (short)((int)(reader.ReadInt16() ^ 14533) ^ position);
                else
                    count = fixedKeyLength;
                if (count == 0)
                    data = null;
                else
                    data = reader.ReadBytes((int)count);
            }

            int length = reader.ReadInt32() ^ position ^ -1137451144;
            // Bit 31 marks single-byte text, bit 30 marks a compressed body, and the low 30 bits
            // hold the stored byte count; for example, a decoded 0x40000010 means a 16-byte
            // compressed body.
            bool isAnsi = (length & int.MinValue) != 0;
            bool isCompressed = (length & 1073741824) != 0;
            length = length & 1073741823;
            byte[] resultRaw = StreamCipher.Decrypt(data, reader.ReadBytes(length));

            // The mask is applied when exactly one of the two conditions holds. Each byte uses
            // token byte i mod 8 rotated left by 3 bits, so 0x81 becomes 0x0C.
            if ((publicKeyToken != null) != (checkValue != 1607814))
            {
                for (int i = 0; i < length; i++)
                {
                    byte b = publicKeyToken[i & 7];
                    b = (byte)((b << 3) | (b >> 5));
                    resultRaw[i] = (byte)(resultRaw[i] ^ b);
                }
            }

            int calc = checkValue - 12;
            byte[] ret;
            int retlen;
            if (isCompressed == false)
            {
                ret = resultRaw;
                retlen = length;
            }
            else
            {
                // The first four bytes give the unpacked size, with bytes 1, 0, 3, 2 ordered from
                // most to least significant; unpacking starts right after them.
                retlen = (resultRaw[2] | (resultRaw[0] << 16) | (resultRaw[3] << 8) | (resultRaw[1] << 24));
                ret = new byte[retlen];
                Decompress(resultRaw, 4, ret);
            }

            if (isAnsi && calc == 1607802)
            {
                char[] chars = new char[retlen];
                for (int i = 0; i < retlen; i++)
                {
                    chars[i] = (char)ret[i];
                }
                value = new string(chars);
            }
            else
                value = System.Text.Encoding.Unicode.GetString(ret, 0, ret.Length);

            // Shift binds looser than addition, so this adds (127 + (calc & 3)) << 5. Any result
            // other than the expected value replaces the text with a hex number.
            calc += 127 + (calc & 3) << 5;
            if (calc != 1611930)
                value = (id + length ^ 936568 ^ calc & 1293).ToString("X");
            value = string.Intern(value);
            cache.Add(id, value);
            if (cache.Count == 245)
            {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
            }
            return value;
        }
    }

    /// <summary>
    /// A flag byte is read before every eight items, and its bits, lowest first, choose a literal
    /// byte (0) or a two-byte copy (1). For a copy, the first byte's top six bits plus 3 give the
    /// length and the low 10 bits of both bytes give the distance back. For example, 0x0C 0x05
    /// copies 6 bytes from 5 back, repeating the last five. The method returns -1 if a distance
    /// reaches before the output start, and 0 otherwise.
    /// </summary>
    private static int Decompress(byte[] source, int current, byte[] destination)
    {
        int destCurrent = 0;
        int destLength = destination.Length;
        int i = 0;
        int length;
        int prefixOffset;
        int b = 128;
        while (destCurrent < destLength)
        {
            // b starts at 128, so the first pass wraps to 256, resets to bit 1 and reads the first
            // flag byte.
            if ((b <<= 1) == 256)
            {
                b = 1;
                i = source[current++];
            }

            if ((i & b) != 0)
            {
                length = (source[current] >> 2) + 3;
                prefixOffset = ((source[current] << 8) | source[current + 1]) & 1023;
                current += 2;
                int k = destCurrent - prefixOffset;
                if (k < 0)
                    return -1;

                while (--length >= 0)
                {
                    if (destCurrent >= destLength)
                        break;

                    destination[destCurrent++] = destination[k++];
                }
            }
            else
            {
                destination[destCurrent++] = source[current++];
            }
        }
        return 0;
    }
}

/// <summary>
/// Decrypts in place and returns the same array. A linear congruential generator, seeded from key
/// bytes 0 to 2 and the data length, yields 16 bits for every two bytes, low byte first. Each byte
/// is XORed with key byte 1, the previous ciphertext byte plus 3, and that stream byte. The key
/// needs at least three bytes.
/// </summary>
internal static class StreamCipher
{
    public static byte[] Decrypt(byte[] key, byte[] data)
    {
        byte keyByte = key[1];
        int length = data.Length;
        byte previous = (byte)(length + 11 ^ keyByte + 7);
        uint state = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
        ushort stream = 0;
        for (int i = 0; i < length; i++)
        {
            if ((i & 1) == 0)
            {
                state = (state * 214013u) + 2531011u;
                stream = (ushort)(state >> 16);
            }
            byte streamByte = (byte)stream;
            stream >>= 8;
            byte current = data[i];
            data[i] = (byte)(current ^ keyByte ^ previous + 3 ^ streamByte);
            previous = current;
        }
        return data;
    }
}
