/*
 * Checks configuration values read from the parent BaxiCtrl, fields of payment requests, and
 * terminal command codes against fixed formats and ranges. Single-value predicates return true or
 * false. The Validate methods chain them in a fixed order, stop at the first failure and return
 * its numeric code, or -1 when every check passes. Callers therefore see one error at a time, and
 * which one they see depends on the order of the checks.
 */
using System;
using FENSAREX.BAXI;

/// <summary>
/// Validation of input values.
/// </summary>
internal sealed class SettingsValidator
{
    /// <summary>
    /// Codes returned by ValidateSettings, one for each setting it checks.
    /// </summary>
    private const int MSR_TRACINGPREFIX = 7401;
    private const int MSR_TRACINGPATH = 7402;
    private const int MSR_HOSTIPADRESS = 7403;
    private const int MSR_NTDEVICE = 7404;
    private const int MSR_TRACELEVEL = 7405;
    private const int MSR_BAUDRATE = 7406;
    private const int MSR_COMPORT = 7407;
    private const int MSR_HOSTPORT = 7408;
    private const int MSR_EOT_REQUIRED = 7409;
    private const int MSR_CUTTER = 7410;
    private const int MSR_PRINTER_WIDTH = 7411;
    private const int MSR_DISPLAY_WIDTH = 7412;
    private const int MSR_POWERUPCHECK = 7413;
    private const int MSR_TID_SUPERVISION = 7414;
    private const int MSR_AUTOGET_CUSTOMERINFO = 7415;
    private const int MSR_NODEVICE = 7416;
    private const int MSR_TERMINALREADY = 7420;

    /// <summary>
    /// Codes returned by the message and command validators; MSR_VALIDATION_ERROR is shared by
    /// several format checks.
    /// </summary>
    private const int MSR_CMD_DISPLAY_VISIBLE_CMD_NOT_SUPPORTED_ERROR = 7501;
    private const int MSR_CMD_DISPLAY_VISIBLE_STRING_TOO_LONG_ERROR = 7502;
    private const int MSR_RANGE_ERROR = 7503;
    private const int MSR_CUSTOMERNAME_LENGTH_ERROR = 7504;
    private const int MSR_REFERENCE_LENGTH_ERROR = 7505;
    private const int MSR_VALIDATION_ERROR = 7506;
    private const int MSR_CMD_NOT_SUPPORTED_ERROR = 7507;
    private const int MSR_CODE_LENGTH_ERROR = 7511;
    private const int MSR_CODE_CHARACTER_ERROR = 7512;

    /// <summary>
    /// Command bounds for ValidateRequestCode, ValidateDisplayCode and ValidateAmountField; both
    /// ends of each range count as valid.
    /// </summary>
    private const int MSREQ_CMD_DISPLAY_VISIBLE = 50;
    private const int MSREQ_CMD_KEY_FIRST = 12336;
    private const int MSREQ_CMD_KEY_LAST = 12800;
    private const int MSREQ_CMD_DIGITS_FIRST = 48;
    private const int MSREQ_CMD_DIGITS_LAST = 36864;

    private BaxiCtrl parent; //A reference to the parent object is needed to be able to get access to the parameters that shall be validated.

    internal SettingsValidator(BaxiCtrl parent)
    {
        this.parent = parent;
    }

    #region Data type checks
    //Check if string/char is either:
    //- numeric (0-9) or
    //- alphabetic (a-z or A-Z)
    internal Boolean IsAlphanumeric(String stringToCheck)
    {
        //Initial state of result
        Boolean result = true;

        char[] charArray = stringToCheck.ToCharArray();

        // check each character in the string
        if (stringToCheck == null)
        {
            result = false;
        }

        // Stops at the first character outside ASCII a-z, A-Z and 0-9, so letters such as 'é' fail
        // and an empty string passes.
        for (int i = 0; ((i < stringToCheck.Length) && (result != false)); i++)
        {
            if (stringToCheck[i] >= 'a' && stringToCheck[i] <= 'z')
            {
                // it's OK. All lower case lexical elements are allowed.
            }
            else if (stringToCheck[i] >= 'A' && stringToCheck[i] <= 'Z')
            {
                // it's OK. All upper case lexical elements are allowed.
            }
            else if (stringToCheck[i] >= '0' && stringToCheck[i] <= '9')
            {
                // it's OK. All numeric lexical elements are allowed.
            }
            else
            {
                // It's not OK. Fail Validation
                result = false;
            }
        }

        return result;
    }

    //Check if character is either:
    //- alphabetic (a-z or A-Z)
    internal Boolean IsAsciiLetter(Byte byteToCheck)
    {
        //Initial state of result
        Boolean result = false;

        //Check if its between a-z or A-Z
        if ((byteToCheck >= 'a') && (byteToCheck <= 'z'))
        {
            result = true;
        }

        //Check if its between a-z or A-Z
        if ((byteToCheck >= 'A') && (byteToCheck <= 'Z'))
        {
            result = true;
        }

        // Only the two ASCII letter ranges set the result; digits, ';' and bytes above 127 return
        // false.
        return result;
    }
    #endregion
    #region Parameter checks
    #region Configuration parameters
    // Range: [0..99]
    internal Boolean IsInTwoDigitRange(int valueToCheck)
    {
        // Both ends are included, so 0 and 99 pass and -1 and 100 fail.
        if ((valueToCheck >= 0) && (valueToCheck <= 99))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Possible values: 1200, 9600, 19200, 38400, 57600, 115200
    internal Boolean IsStandardBaudRate(int baudRateToCheck)
    {
        // Only an exact match with one of the six listed rates passes; 4800, for example, fails.
        Boolean validBaudRate = false;

        switch (baudRateToCheck)
        {
            case 1200:
            case 9600:
            case 19200:
            case 38400:
            case 57600:
            case 115200:
                validBaudRate = true;
                break;
            default:
                validBaudRate = false;
                break;
        }
        
        return validBaudRate;
    }

    // Range: [1024..65535]
    internal Boolean IsValidPort(int portToCheck)
    {
        // Ports 0 to 1023 are rejected, so the valid range is 1024 to 65535.
        if ((portToCheck > 1023) && (portToCheck <= 65535))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Checks that the string can be parsed as an IP address.
    internal Boolean IsValidIpAddress(String ipAddressToCheck)
    {
        System.Net.IPAddress ipAddress = null;

        try
        {
            // Parse throws on malformed or null text, and the catch turns that into false; both
            // IPv4 and IPv6 text can pass.
            ipAddress = System.Net.IPAddress.Parse(ipAddressToCheck);
        }
        catch (Exception)
        {
            return false;
        }

        if (ipAddress != null)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Range: [10..99]
    internal Boolean IsTwoDigitNumber(int displayWidthToCheck)
    {
        // Requires exactly two digits' worth of value: 9 fails and 10 passes.
        if ((displayWidthToCheck >= 10) && (displayWidthToCheck <= 99))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Range: [0..1]
    internal Boolean IsBinaryFlag(int flagToCheck)
    {
        if (flagToCheck == 0 ||
            flagToCheck == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // 0 or range: [18..99]
    internal Boolean IsValidPrinterWidth(int printerWidthToCheck)
    {
        // Zero is allowed on its own, while non-zero widths need at least 18: 0 and 18 pass, 17
        // fails.
        if ((printerWidthToCheck == 0) || ((printerWidthToCheck >= 18) && (printerWidthToCheck <= 99)))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Range: [0..20]
    internal Boolean IsWithinTwentyChars(String logFilePrefixToCheck)
    {
        Boolean isLengthOk = true;

        // Only an upper bound applies, so an empty prefix passes and 21 characters fail.
        if (20 < logFilePrefixToCheck.Length)
        {
            isLengthOk = false;
        }

        return isLengthOk;
    }

    // Range: [2..150]
    internal Boolean IsValidLengthText(String logFilePathToCheck)
    {
        Boolean isLengthOk = true;

        // Both bounds are included, so lengths 2 and 150 pass and 1 and 151 fail.
        if (150 < logFilePathToCheck.Length)
        {
            isLengthOk = false;
        }
        else if (2 > logFilePathToCheck.Length)
        {
            isLengthOk = false;
        }

        return isLengthOk;
    }

    // Range: [0..5]
    internal Boolean IsValidTraceLevel(int traceLevelToCheck)
    {
        if (5 >= traceLevelToCheck && 0 <= traceLevelToCheck)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // Printable text of 7-32 characters with exactly four ;-signs, starting with three letters and a ;-sign.
    internal Boolean IsValidVendorInfo(String vendorInfoToCheck)
    {
        Boolean result = true;
        char[] charArray;
        byte[] chars = null;
        int nrOfColons = 0;
        int stringLength;
        int i;

        stringLength = vendorInfoToCheck.Length;

        charArray = vendorInfoToCheck.ToCharArray();
        // Each character is narrowed to its low 8 bits, and the checks below run on those bytes.
        chars = DataConverter.CharsToBytes(charArray, vendorInfoToCheck.Length);

        // All characters must be printable; ASCII 32 - 126
        i = 0;
        while (i < stringLength)
        {
            if (chars[i] < 32 || chars[i] >= 127)
            {
                result = false;
                break;
            }
            i++;
        }

        // Exactly 4 ;-signs must be included in the string.
        if (result)
        {
            i = 0;
            while (i < stringLength)
            {
                if (chars[i] == ';')
                {
                    nrOfColons++;
                }
                i++;
            }
            // Exactly four ';' are required; "ABC;1;2;3;4" has four and passes this step.
            if (nrOfColons != 4)
            {
                result = false;
            }
        }

        // Total length is 7-32.
        if (result)
        {
            // The length check runs before the first four bytes are indexed, so at least seven
            // bytes exist when they are read.
            if (stringLength < 7 || stringLength > 32)
            {
                result = false;
            }
        }

        // First three characters before the first ;-sign must be alphabetic.
        if (result)
        {
            // The first three bytes must be ASCII letters followed directly by ';', so "AB1;..."
            // and "ABCD;..." both fail.
            if (!(IsAsciiLetter(chars[0]) && IsAsciiLetter(chars[1]) && IsAsciiLetter(chars[2]) && chars[3] == ';'))
            {
                result = false;
            }
        }

        return result;
    }

    // Exactly four decimal digits.
    private Boolean IsFourDigitCode(String codeToCheck)
    {
        Boolean result = true;

        // Null, any length other than 4, or a non-digit each give false; "0420" passes and "42a0"
        // fails.
        if (codeToCheck != null)
        {
            if (codeToCheck.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    if ((codeToCheck[i] > '9') || (codeToCheck[i] < '0'))
                    {
                        result = false;
                        break;
                    }
                }
            }
            else
            {
                result = false;
            }
        }
        else
        {
            result = false;
        }
        return result;
    }
    #endregion
    #region Operation parameters
    // Complete validation of all parameters in the configuration.
    internal int ValidateSettings()
    {        
        // Checks run in the order shown, and only the first failing setting's code is returned.
        int retval = -1;

        if (!IsWithinTwentyChars(parent.LogFilePrefix))
        {
            retval = MSR_TRACINGPREFIX;
        }
        else if (!IsValidLengthText(parent.LogFilePath))
        {
            retval = MSR_TRACINGPATH;
        }
        else if (!IsValidIpAddress(parent.HostIpAddress))
        {
            retval = MSR_HOSTIPADRESS;
        }
        else if (!IsValidVendorInfo(parent.vendorInfoExtended))
        {
            // A failing vendorInfoExtended value is reported under MSR_NTDEVICE.
            retval = MSR_NTDEVICE;
        }
        else if (!IsValidTraceLevel(parent.TraceLevel))
        {
            retval = MSR_TRACELEVEL;
        }
        else if (!IsStandardBaudRate(parent.BaudRate))
        {
            retval = MSR_BAUDRATE;
        }
        else if (!IsInTwoDigitRange(parent.ComPort))
        {
            retval = MSR_COMPORT;
        }
        else if ((parent.ComPort == 0) && ((parent.DeviceString == null) || (parent.DeviceString.Length == 0)))
        {
            // Reached only after ComPort is known to be in 0..99; ComPort 0 then requires a
            // non-empty DeviceString, so 0 with "" yields 7416.
            retval = MSR_NODEVICE;
        }
        else if (!IsValidPort(parent.HostPort))
        {
            retval = MSR_HOSTPORT;
        }
        else if (!IsBinaryFlag(parent.IndicateEotTransaction))
        {
            retval = MSR_EOT_REQUIRED;
        }
        else if (!IsBinaryFlag(parent.CutterSupport))
        {
            retval = MSR_CUTTER;
        }
        else if (!IsValidPrinterWidth(parent.PrinterWidth))
        {
            retval = MSR_PRINTER_WIDTH;
        }
        else if (!IsTwoDigitNumber(parent.DisplayWidth))
        {
            retval = MSR_DISPLAY_WIDTH;
        }
        else if (!IsBinaryFlag(parent.PowerCycleCheck))
        {
            retval = MSR_POWERUPCHECK;
        }
        else if (!IsBinaryFlag(parent.TidSupervision))
        {
            retval = MSR_TID_SUPERVISION;
        }
        else if (!IsBinaryFlag(parent.AutoGetCustomerInfo))
        {
            retval = MSR_AUTOGET_CUSTOMERINFO;
        }
        else if (!IsBinaryFlag(parent.TerminalReady))
        {
            retval = MSR_TERMINALREADY;
        }

        return retval;
    }

    internal int ValidateMessage(PaymentRequest msg)
    {
        // Each later stage runs only while retval is still -1, so the first failing check decides
        // the code.
        int retval = -1;

        // Checking for ranges.
        if ((msg.transactionType < 0) || (msg.transactionType > 255) ||
            (msg.currencyCode < 0) || (msg.currencyCode > 255) ||
            (msg.statusFlag < 0) || (msg.statusFlag > 255))
        {
            // Each of the three numeric fields must fit 0 to 255; any one outside that range
            // fails.
            retval = MSR_RANGE_ERROR;
        }

        // Checking max lengths.
        if ((retval == -1) && msg.customerName != null)
        {
            // customerName and reference are optional; a null value skips its length check, and
            // only the maximums of 40 and 512 apply.
            if (msg.customerName.Length > 40)
            {
                retval = MSR_CUSTOMERNAME_LENGTH_ERROR;
            }
        }

        if ((retval == -1) && msg.reference != null)
        {
            if ((msg.reference.Length > 512))
            {
                retval = MSR_REFERENCE_LENGTH_ERROR;
            }
        }

        // Checking for length and all characters.
        if ((retval == -1) && !IsFourDigitCode(msg.merchantId))
        {
            // merchantId is not optional: null fails here as well, through IsFourDigitCode.
            retval = MSR_VALIDATION_ERROR;
        }

        // Checking for length and all characters.
        if ((retval == -1) && msg.code != null && msg.code.Length != 0)
        {
            // A null or empty code is accepted. Otherwise it needs 1 to 3 ASCII letters or digits:
            // "AB1" passes, "ABCD" gives 7511 and "AB-" gives 7512.
            if (msg.code.Length > 3)
            {
                retval = MSR_CODE_LENGTH_ERROR;
            }
            else if (!IsAlphanumeric(msg.code))
            {
                retval = MSR_CODE_CHARACTER_ERROR;
            }
        }

        return retval;
    }

    internal int ValidateRequestCode(int i, String data)
    {
        // Only command 50 is accepted, and any other value returns 7501 without the text being
        // looked at.
        int retval = -1;

        // Checking for commands.
        if (i != MSREQ_CMD_DISPLAY_VISIBLE)
        {
            retval = MSR_CMD_DISPLAY_VISIBLE_CMD_NOT_SUPPORTED_ERROR;
        }

        // Checking for length.
        if (retval == -1)
        {
            // Checking input string.
            if ((data.Length > 100) || (data.Length == 0))
            {
                // Both an empty text and one over 100 characters return this same code.
                retval = MSR_CMD_DISPLAY_VISIBLE_STRING_TOO_LONG_ERROR;
            }
        }

        return retval;
    }

    internal int ValidateDisplayCode(int command, String dataString)
    {
        int retval = -1;

        // Checking for commands.
        if ((command < MSREQ_CMD_KEY_FIRST) || (command > MSREQ_CMD_KEY_LAST))
        {
            // Commands from 12336 to 12800 inclusive are accepted; anything else returns 7507
            // before the text is checked.
            retval = MSR_CMD_NOT_SUPPORTED_ERROR;
        }

        // Checking length of input string.
        if (retval == -1)
        {
            // The text must be exactly four decimal digits.
            if (!IsFourDigitCode(dataString))
            {
                retval = MSR_VALIDATION_ERROR;
            }
        }

        return retval;
    }

    internal int ValidateAmountField(int command, String dataString)
    {
        int retval = -1;

        // Checking for commands.
        if ((command < MSREQ_CMD_DIGITS_FIRST) || (command > MSREQ_CMD_DIGITS_LAST))
        {
            retval = MSR_CMD_NOT_SUPPORTED_ERROR;
        }

        // Checking length and digits.
        if (retval == -1)
        {
            // The text must be exactly six characters, each either a space or a digit, with spaces
            // allowed anywhere. "  1250" and six spaces pass, while "12.50 " fails at '.'.
            if (dataString.Length == 6)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (dataString[i] != ' ')
                    {
                        if (dataString[i] < '0' || dataString[i] > '9')
                        {
                            // The loop keeps going after a bad character, but every failure sets
                            // the same code.
                            retval = MSR_VALIDATION_ERROR;
                        }
                    }
                }
            }
            else
            {
                retval = MSR_VALIDATION_ERROR;
            }
        }

        return retval;
    }
    #endregion
    #endregion
}
