/*
 * Turns numeric codes into texts taken from ResourceStrings and raises errors with a common
 * prefix. ResponseCodeText.Lookup covers the terminal's response codes in the 7100, 7400 and 7500
 * ranges. ErrorText.GetMessageText covers a separate set of error codes. Both fall back to a
 * general text followed by the number when a code is not listed. ErrorText.ThrowError is what the
 * message classes call when a state or request kind has no text.
 */
using System;

/// <summary>
/// Texts for the response codes received from the terminal
/// </summary>
internal sealed class ResponseCodeText
{
	internal static string Lookup(int code)
	{
		// The empty start value is always replaced, because every path through the switch assigns
		// strText.
		string strText = string.Empty;
		switch (code)
		{
			case 7101:
				strText = ResourceStrings.GetString(-951406563);
				break;
			case 7100:
				strText = ResourceStrings.GetString(-951406555);
				break;
			case 7102:
				strText = ResourceStrings.GetString(-951406525);
				break;
			case 7103:
				strText = ResourceStrings.GetString(-951406512);
				break;
			case 7104:
				strText = ResourceStrings.GetString(-951406465);
				break;
			case 7401:
				strText = ResourceStrings.GetString(-951406459);
				break;
			case 7402:
				strText = ResourceStrings.GetString(-951406426);
				break;
			case 7403:
				strText = ResourceStrings.GetString(-951406391);
				break;
			case 7404:
				strText = ResourceStrings.GetString(-951406358);
				break;
			case 7405:
				strText = ResourceStrings.GetString(-951405818);
				break;
			case 7406:
				strText = ResourceStrings.GetString(-951405781);
				break;
			case 7407:
				strText = ResourceStrings.GetString(-951405774);
				break;
			case 7408:
				strText = ResourceStrings.GetString(-951405734);
				break;
			case 7409:
				strText = ResourceStrings.GetString(-951405727);
				break;
			case 7410:
				strText = ResourceStrings.GetString(-951405671);
				break;
			case 7411:
				strText = ResourceStrings.GetString(-951405637);
				break;
			case 7412:
				strText = ResourceStrings.GetString(-951405602);
				break;
			case 7413:
				strText = ResourceStrings.GetString(-951405599);
				break;
			case 7414:
				strText = ResourceStrings.GetString(-951406080);
				break;
			case 7415:
				strText = ResourceStrings.GetString(-951406047);
				break;
			case 7420:
				strText = ResourceStrings.GetString(-951405989);
				break;
			case 7501:
				strText = ResourceStrings.GetString(-951405955);
				break;
			case 7502:
				strText = ResourceStrings.GetString(-951405922);
				break;
			case 7503:
				strText = ResourceStrings.GetString(-951405889);
				break;
			case 7504:
				strText = ResourceStrings.GetString(-951405864);
				break;
			case 7505:
				strText = ResourceStrings.GetString(-951405840);
				break;
			case 7511:
				strText = ResourceStrings.GetString(-951405279);
				break;
			case 7512:
				strText = ResourceStrings.GetString(-951405222);
				break;
			case 7506:
				strText = ResourceStrings.GetString(-951405174);
				break;
			case 7507:
				strText = ResourceStrings.GetString(-951405167);
				break;
			case 7508:
				strText = ResourceStrings.GetString(-951405132);
				break;
			case 7509:
				strText = ResourceStrings.GetString(-951405095);
				break;
			case 7510:
				strText = ResourceStrings.GetString(-951405061);
				break;
			default:
				// An unlisted code such as 7416 or 7513 gets the general text with the number
				// appended, so the code stays visible in the result.
				strText = ResourceStrings.GetString(-951405539) + code.ToString();
				break;
		}
		return strText;
	}
}

/// <summary>
/// Error texts and error reporting
/// </summary>
internal static class ErrorText
{
	internal static string GetMessageText(int code)
	{
		string strText = string.Empty;
		switch (code)
		{
			case 7010:
				strText = ResourceStrings.GetString(-951402752);
				break;
			case 6006:
				strText = ResourceStrings.GetString(-951402713);
				break;
			case 7008:
				strText = ResourceStrings.GetString(-951402703);
				break;
			case 7007:
				strText = ResourceStrings.GetString(-951402662);
				break;
			case 7009:
				strText = ResourceStrings.GetString(-951402634);
				break;
			case 6003:
				strText = ResourceStrings.GetString(-951402606);
				break;
			case 2011:
				strText = ResourceStrings.GetString(-951402562);
				break;
			case 7011:
				strText = ResourceStrings.GetString(-951402560);
				break;
			case 7012:
				strText = ResourceStrings.GetString(-951402528);
				break;
			case 7005:
				strText = ResourceStrings.GetString(-951402980);
				break;
			case 7013:
				strText = ResourceStrings.GetString(-951402972);
				break;
			case 7014:
				strText = ResourceStrings.GetString(-951402933);
				break;
			case 7015:
				strText = ResourceStrings.GetString(-951402907);
				break;
			default:
				// Same fallback as Lookup: code 7006 gives the general text followed by "7006".
				strText = ResourceStrings.GetString(-951402876) + code.ToString();
				break;
		}
		return strText;
	}

	internal static void ThrowError(string strMessage)
	{
		// Always throws an ApplicationException whose message is the prefix text followed by
		// strMessage, so a break placed after a call to this method is never reached.
		string strPrefix = ResourceStrings.GetString(-951404475);
		throw new ApplicationException(strPrefix + strMessage);
	}
}
