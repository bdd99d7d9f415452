using System;
using System.Text.RegularExpressions;
using RalviRio.Common.Types;

/// <summary>
/// The date of an archived message a retention policy counts from (its archiving date or its own date, UTC; a policy
/// without one counts from the archiving date, the first choice of the policy dialog), and the choice's display text.
/// The server calls it DateSelector.
/// </summary>
internal static class ReferenceDateTranslator
{
	public static DateTime SelectDate(ReferenceDateType? referenceDateType, MessageArchiveInfo archiveInfo)
	{
		if (referenceDateType.GetValueOrDefault() == ReferenceDateType.ArchiveDate)
		{
			return archiveInfo.ArcDateUtc;
		}
		return archiveInfo.DateUtc;
	}

	/// <summary>
	/// The choice as words ("ArchiveDate" → "Archive date").
	/// </summary>
	public static string Translate(ReferenceDateType? referenceDateType)
	{
		return Translate(referenceDateType.GetValueOrDefault());
	}

	public static string Translate(ReferenceDateType referenceDateType)
	{
		return Regex.Replace(referenceDateType.ToString(), "([a-z])([A-Z])", m => m.Groups[1].Value + " " + m.Groups[2].Value.ToLowerInvariant());
	}
}
