using System;
using System.Linq;
using RalviRio.Common.Types;

/// <summary>
/// What of an archived message's header a user sees: users who are not administrators don't see the blind-copy
/// recipients (Bcc) of messages they received, only of the ones they sent.
/// </summary>
internal static class HeaderFilter
{
	public static string FilterHeaderString(string headerString, bool userIsAdmin, MessageFlags flags)
	{
		if (headerString == null || userIsAdmin || (flags & MessageFlags.Outgoing) != 0)
			return headerString;

		string[] lines = headerString.Split(new[] { "\r\n" }, StringSplitOptions.None);
		var kept = new System.Collections.Generic.List<string>(lines.Length);
		bool skipping = false;
		foreach (string line in lines)
		{
			bool continuation = line.Length > 0 && (line[0] == ' ' || line[0] == '\t');
			if (!continuation)
				skipping = line.StartsWith("Bcc:", StringComparison.OrdinalIgnoreCase);
			if (!skipping)
				kept.Add(line);
		}
		return string.Join("\r\n", kept);
	}
}
