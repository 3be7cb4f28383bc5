using System;

internal sealed class DataConverter
{
    public DataConverter()
    {
    }

    private static char[] hexDigitChar = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

    #region Character set conversions

    // This method takes a byte array containing c-language char values [0,255] and returns a .NET-framework array of characters.
    internal static char[] BytesToChars(byte[] array, int length)
    {
        if (array == null)
            return null;
            
        char[] charArray = new char[length];

        for (int i = 0; i < length; i++)
        {
            charArray[i] = (char)array[i];
        }

        return charArray;
    }

    // This method takes a .NET framework char array and returns a c-language type char array.
    internal static byte[] CharsToBytes(char[] data, int length)
    {
        if (data == null)
            return null;

        byte[] byteArray = new byte[length];

        for (int i = 0; i < length; i++)
        {
            byteArray[i] = (byte)data[i];
        }

        return byteArray;
    }

    // This method replace '<toberep>' characters in a byte array with '<rep>'
    internal static void ReplaceByte(char toberep, char rep, ref byte[] array, int length)
    {
        for (int i = 0; i < length; i++)
        {
            if (array[i] == (byte)toberep)
            {
                array[i] = (byte)rep;
            }
        }
    }
    #endregion

    #region MISC
    //Convert decimal value to hexadecimal string (uint version)
    internal static string ToHexString(uint value)
    {
        // Fills up to 8 nibbles from the right and keeps no leading zeros, so 0x1A3 gives "1A3"
        // and 0 gives "0".
        int index = 8;
        char[] hexChar = new String(hexDigitChar[0], index).ToCharArray();

        while (index > 0)
        {
            if (value == 0)
            {
                break;
            }
            hexChar[index - 1] = hexDigitChar[value & 0xF];
            value >>= 4;
            index--;
        }

        if (index == 8)
        {
            return hexDigitChar[0].ToString();
        }
        else
        {
            return new String(hexChar, index, 8 - index);
        }
    }

    // This method can detect if the OS that is running the application is Unix based or not.
    internal static Boolean IsUnixPlatform()
    {
        Boolean runOn = false;

        System.PlatformID platform = System.Environment.OSVersion.Platform;

        // Based on Unix.
        if (platform == System.PlatformID.Unix)
        {
            runOn = true;
        }
        else // Anything else.
        {
            runOn = false;
        }

        return runOn;
    }
    #endregion
}
