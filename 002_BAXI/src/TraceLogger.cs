/*
 * Writes timestamped trace lines to a daily log file and fills unset control settings from a
 * configuration file. Configure turns logging on. Write then appends to a file named from the
 * prefix and today's date under the log path, starts each new file with a header of the control's
 * current settings, and holds a lock so concurrent writers do not interleave. LoadSettings
 * replaces control fields that still hold their empty or -1 value with the matching line from the
 * configuration file. A separate two-line flag file holds stored values;
 * TransactionJournal.Reconcile writes and compares it, and can replace it with a marker that
 * ReadFlag reports.
 */
using System;
using System.IO;
using FENSAREX.BAXI;

/// <summary>
/// Writes the trace log and keeps the settings of the control
/// </summary>
internal sealed class TraceLogger
{
	private bool m_bEnabled;
	private int m_iTraceLevel;
	private string m_strSeparator;
	private string m_strLogPath;
	private string m_strPrefix;
	private BaxiCtrl m_baxiCtrl;
	/// <summary>
	/// Serializes Write, so that two threads never open the same log file at once.
	/// </summary>
	private object m_lock = new object();

	public TraceLogger(BaxiCtrl baxiCtrl)
	{
		m_baxiCtrl = baxiCtrl;
		m_bEnabled = false;
		m_iTraceLevel = 0;
		m_strLogPath = string.Empty;
		m_strPrefix = string.Empty;
		// The separator text depends on the platform that DataConverter reports; Write places it
		// between the log path and the file name.
		if (DataConverter.IsUnixPlatform())
		{
			m_strSeparator = ResourceStrings.GetString(-951405536);
			return;
		}
		m_strSeparator = ResourceStrings.GetString(-951405512);
	}

	/// <summary>
	/// Returns false only when the directory is missing and cannot be created; the exception itself
	/// is swallowed.
	/// </summary>
	private bool EnsureDirectory(string strPath)
	{
		bool bResult = true;
		DirectoryInfo directory = new DirectoryInfo(strPath);
		try
		{
			if (!directory.Exists)
				directory.Create();
		}
		catch (Exception)
		{
			bResult = false;
		}
		return bResult;
	}

	private string FormatLine(string strMessage)
	{
		// Time of day only, because the file name carries the date.
		string strTime = DateTime.Now.TimeOfDay.ToString();
		return strTime + ResourceStrings.GetString(-951405520) + strMessage + Environment.NewLine;
	}

	private string BuildHeader()
	{
		// Values are read from the control each time, so a header shows the settings in force when
		// its file is started.
		string strHeader = FormatLine(m_baxiCtrl.Version);
		strHeader += FormatLine(ResourceStrings.GetString(-951405500));
		strHeader += FormatLine(ResourceStrings.GetString(-951405472) + m_baxiCtrl.LogFilePath);
		strHeader += FormatLine(ResourceStrings.GetString(-951405436) + m_baxiCtrl.LogFilePrefix);
		strHeader += FormatLine(ResourceStrings.GetString(-951405400) + m_baxiCtrl.TraceLevel);
		strHeader += FormatLine(ResourceStrings.GetString(-951405364) + m_baxiCtrl.BaudRate);
		strHeader += FormatLine(ResourceStrings.GetString(-951405360) + m_baxiCtrl.ComPort);
		strHeader += FormatLine(ResourceStrings.GetString(-951405324) + m_baxiCtrl.PowerCycleCheck);
		strHeader += FormatLine(ResourceStrings.GetString(-951404776) + m_baxiCtrl.TidSupervision);
		strHeader += FormatLine(ResourceStrings.GetString(-951404740) + m_baxiCtrl.HostPort);
		strHeader += FormatLine(ResourceStrings.GetString(-951404736) + m_baxiCtrl.HostIpAddress);
		strHeader += FormatLine(ResourceStrings.GetString(-951404700) + m_baxiCtrl.VendorInfoExtended);
		strHeader += FormatLine(ResourceStrings.GetString(-951404664) + m_baxiCtrl.CutterSupport);
		strHeader += FormatLine(ResourceStrings.GetString(-951404628) + m_baxiCtrl.PrinterWidth);
		strHeader += FormatLine(ResourceStrings.GetString(-951404624) + m_baxiCtrl.DisplayWidth);
		strHeader += FormatLine(ResourceStrings.GetString(-951404588) + m_baxiCtrl.IndicateEotTransaction);
		strHeader += FormatLine(ResourceStrings.GetString(-951404552));
		return strHeader;
	}

	private string BuildFileName()
	{
		DateTime now = DateTime.Now;
		string strSeparator = ResourceStrings.GetString(-951405036);
		string strFormat = ResourceStrings.GetString(-951405012);
		// Built from the prefix and the current date, so a new day starts a new file, and Write
		// adds a fresh header to it.
		return m_strPrefix + strSeparator + now.Year.ToString() + strSeparator + now.Month.ToString(strFormat)
			+ strSeparator + now.Day.ToString(strFormat) + ResourceStrings.GetString(-951405021);
	}

	private static string ReadConfigValue(string strKey)
	{
		string strValue = string.Empty;
		// A missing or unreadable file returns an empty string, which callers treat as not set.
		try
		{
			using (StreamReader reader = new StreamReader(ResourceStrings.GetString(-951405000)))
			{
				// Every line is read, so when a key appears twice the last one wins. The value
				// starts one character after the key, which leaves room for a one-character
				// separator.
				while (reader.Peek() > -1)
				{
					string strLine = reader.ReadLine();
					if (strLine.StartsWith(strKey + ResourceStrings.GetString(-951404983)))
						strValue = strLine.Substring(strKey.Length + 1);
				}
				reader.Close();
			}
		}
		catch (Exception)
		{
		}
		return strValue;
	}

	private static string ResolveSetting(string strValue, string strKey)
	{
		string strResult = string.Empty;
		// An empty value means not set. The configured text is then used with its leading and
		// trailing double quotes removed, so "\"abc\"" becomes abc.
		if (strValue == string.Empty)
		{
			string strConfig = ReadConfigValue(strKey);
			if (strConfig != string.Empty)
				strResult = strConfig.TrimStart('"').TrimEnd('"');
		}
		else
		{
			strResult = strValue;
		}
		return strResult;
	}

	private static int ResolveSetting(int iValue, string strKey)
	{
		int iResult = -1;
		// -1 marks an unset number. A missing key, or text that int.Parse rejects, leaves -1, so
		// the setting stays unset.
		if (iValue == -1)
		{
			string strConfig = ReadConfigValue(strKey);
			if (strConfig != string.Empty)
			{
				try
				{
					iResult = int.Parse(strConfig);
				}
				catch (Exception)
				{
				}
			}
		}
		else
		{
			iResult = iValue;
		}
		return iResult;
	}

	internal bool Configure(int iTraceLevel, string strLogPath, string strPrefix)
	{
		m_iTraceLevel = iTraceLevel;
		m_strLogPath = strLogPath;
		m_strPrefix = strPrefix;
		// Level 0 enables logging without touching the disk; any other level needs the log
		// directory, which is created if missing. Write only writes when the level is above 0, so
		// level 0 stays silent even though enabled. When the directory check fails, m_bEnabled
		// keeps its previous value until Reset clears it.
		if (m_iTraceLevel == 0)
			m_bEnabled = true;
		else if (EnsureDirectory(m_strLogPath))
			m_bEnabled = true;
		return m_bEnabled;
	}

	internal void Reset()
	{
		m_bEnabled = false;
	}

	internal static void LoadSettings(BaxiCtrl baxiCtrl)
	{
		// Explicit values on the control win; only fields still empty or -1 are filled from the
		// file, which is read once per setting.
		baxiCtrl.logFilePrefix = ResolveSetting(baxiCtrl.logFilePrefix, ResourceStrings.GetString(-951404991));
		baxiCtrl.logFilePath = ResolveSetting(baxiCtrl.logFilePath, ResourceStrings.GetString(-951404947));
		baxiCtrl.hostIpAddress = ResolveSetting(baxiCtrl.hostIpAddress, ResourceStrings.GetString(-951404933));
		baxiCtrl.vendorInfoExtended = ResolveSetting(baxiCtrl.vendorInfoExtended, ResourceStrings.GetString(-951404921));
		baxiCtrl.baudRate = ResolveSetting(baxiCtrl.baudRate, ResourceStrings.GetString(-951404882));
		baxiCtrl.hostPort = ResolveSetting(baxiCtrl.hostPort, ResourceStrings.GetString(-951404865));
		baxiCtrl.traceLevel = ResolveSetting(baxiCtrl.traceLevel, ResourceStrings.GetString(-951404880));
		baxiCtrl.comPort = ResolveSetting(baxiCtrl.comPort, ResourceStrings.GetString(-951404833));
		baxiCtrl.deviceString = ResolveSetting(baxiCtrl.deviceString, ResourceStrings.GetString(-951404847));
		baxiCtrl.indicateEotTransaction = ResolveSetting(baxiCtrl.indicateEotTransaction, ResourceStrings.GetString(-951404802));
		baxiCtrl.cutterSupport = ResolveSetting(baxiCtrl.cutterSupport, ResourceStrings.GetString(-951404287));
		baxiCtrl.printerWidth = ResolveSetting(baxiCtrl.printerWidth, ResourceStrings.GetString(-951404243));
		baxiCtrl.displayWidth = ResolveSetting(baxiCtrl.displayWidth, ResourceStrings.GetString(-951404230));
		baxiCtrl.powerCycleCheck = ResolveSetting(baxiCtrl.powerCycleCheck, ResourceStrings.GetString(-951404217));
		baxiCtrl.tidSupervision = ResolveSetting(baxiCtrl.tidSupervision, ResourceStrings.GetString(-951404207));
		baxiCtrl.autoGetCustomerInfo = ResolveSetting(baxiCtrl.autoGetCustomerInfo, ResourceStrings.GetString(-951404164));
		baxiCtrl.terminalReady = ResolveSetting(baxiCtrl.terminalReady, ResourceStrings.GetString(-951404158));
	}

	internal void Write(string strMessage, bool bHeader)
	{
		if (m_bEnabled)
		{
			lock (m_lock)
			{
				if (m_iTraceLevel > 0)
				{
					string strFile = m_strLogPath + m_strSeparator + BuildFileName();
					// A file that does not exist yet always gets the header, whatever bHeader
					// says; an existing file gets it only when the caller asks.
					if (!File.Exists(strFile))
						bHeader = true;
					// The file is opened in append mode and closed on every call, so each line
					// costs one open and one close.
					using (StreamWriter writer = new StreamWriter(strFile, true))
					{
						if (bHeader)
							writer.Write(BuildHeader());
						writer.Write(FormatLine(strMessage));
						writer.Close();
					}
				}
			}
		}
	}

	internal bool FlagFileExists()
	{
		return File.Exists(ResourceStrings.GetString(-951404114));
	}

	internal void WriteFlagFile(string strFirst, string strSecond)
	{
		// Overwrites the flag file with exactly two lines: the first value, then the second.
		using (StreamWriter writer = new StreamWriter(ResourceStrings.GetString(-951404114), false))
		{
			writer.Write(strFirst + Environment.NewLine);
			writer.Write(strSecond);
			writer.Close();
		}
	}

	internal bool ReadFlag()
	{
		bool bResult = false;
		if (FlagFileExists())
		{
			try
			{
				using (StreamReader reader = new StreamReader(ResourceStrings.GetString(-951404114)))
				{
					if (reader.Peek() > -1)
					{
						string strLine = reader.ReadLine();
						// True only when the first line is the marker text that ClearFlag writes.
						// A file holding stored values, a missing file or a read error gives
						// false.
						if (strLine == ResourceStrings.GetString(-951404103))
							bResult = true;
					}
					reader.Close();
				}
			}
			catch (Exception)
			{
			}
		}
		return bResult;
	}

	internal void ClearFlag()
	{
		// Replaces the stored values with the marker, so ReadFlag returns true afterwards.
		using (StreamWriter writer = new StreamWriter(ResourceStrings.GetString(-951404114), false))
		{
			writer.Write(ResourceStrings.GetString(-951404103));
			writer.Close();
		}
	}

	internal void ReadStatusLines(out string strFirst, out string strSecond)
	{
		strFirst = string.Empty;
		strSecond = string.Empty;
		try
		{
			using (StreamReader reader = new StreamReader(ResourceStrings.GetString(-951404114)))
			{
				// A missing second line leaves strSecond empty, and a read error keeps the empty
				// values set above.
				if (reader.Peek() > -1)
					strFirst = reader.ReadLine();
				if (reader.Peek() > -1)
					strSecond = reader.ReadLine();
				reader.Close();
			}
		}
		catch (Exception)
		{
		}
	}
}

/// <summary>
/// Checks the stored transaction values against the current ones
/// </summary>
internal sealed class TransactionJournal
{
	private bool m_bSecondEnabled;
	private bool m_bCheckEnabled;
	private TraceLogger m_logger;

	public TransactionJournal(int checkMode, int secondMode, TraceLogger logger)
	{
		m_bSecondEnabled = false;
		m_bCheckEnabled = false;
		// Only the value 1 turns a mode on; any other value leaves it off.
		if (checkMode == 1)
			m_bCheckEnabled = true;
		if (secondMode == 1)
			m_bSecondEnabled = true;
		m_logger = logger;
	}

	internal void Reconcile(string strFirst, string strSecond)
	{
		if (m_bCheckEnabled)
		{
			// On the first call with no flag file, the current values are stored. Later calls
			// compare against them, and any difference replaces the file with the marker, which
			// ReadFlag then reports as true.
			if (m_logger.FlagFileExists())
			{
				string strStoredFirst = string.Empty;
				string strStoredSecond = string.Empty;
				m_logger.ReadStatusLines(out strStoredFirst, out strStoredSecond);
				if (strStoredFirst != strFirst || strStoredSecond != strSecond)
					m_logger.ClearFlag();
			}
			else
			{
				m_logger.WriteFlagFile(strFirst, strSecond);
			}
		}
	}
}
