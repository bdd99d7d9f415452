using System;
using System.Text;

/// <summary>
///   The "flags" field of a message in the search index: the lower-case names of the set MessageFlags, separated
///   by spaces ("outgoing hasattachments"), so that each flag is one term the analyzer keeps ("flags:outgoing").
/// </summary>
internal static class FlagsIndexFormatter
{
	public static string GetIndexString(MessageFlags flags)
	{
		StringBuilder builder = new StringBuilder();
		foreach (MessageFlags flag in Enum.GetValues(typeof(MessageFlags)))
		{
			if (flag != MessageFlags.None && Includes(flags, flag))
			{
				if (builder.Length > 0)
				{
					builder.Append(' ');
				}
				builder.Append(flag.ToString().ToLowerInvariant());
			}
		}
		return builder.ToString();
	}

	public static MessageFlags ParseIndexString(string value)
	{
		MessageFlags flags = MessageFlags.None;
		if (value == null)
		{
			return flags;
		}
		foreach (string name in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			MessageFlags flag;
			if (Enum.TryParse(name, true, out flag))
			{
				flags |= flag;
			}
		}
		return flags;
	}

	public static bool Includes(MessageFlags flags, MessageFlags flag)
	{
		return (flags & flag) == flag;
	}
}
