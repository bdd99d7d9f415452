using System;
using System.Globalization;

/// <summary>
/// The daily time window ("hh:mm-hh:mm", local time of the server) in which a server-side profile runs automatically;
/// a window whose end lies before its start spans midnight. The client calls it MaintenanceTimeWindow.
/// </summary>
public sealed class MaintenanceWindows
{
	public MaintenanceWindows(TimeSpan fromIncluding, TimeSpan toExcluding)
	{
		FromIncluding = fromIncluding;
		ToExcluding = toExcluding;
	}

	public TimeSpan FromIncluding { get; }

	public TimeSpan ToExcluding { get; }

	public bool Contains(TimeSpan timeOfDay)
	{
		if (FromIncluding <= ToExcluding)
		{
			return timeOfDay >= FromIncluding && timeOfDay < ToExcluding;
		}
		return timeOfDay >= FromIncluding || timeOfDay < ToExcluding;
	}

	/// <exception cref="FormatException">The text is not of the form hh:mm-hh:mm.</exception>
	public static MaintenanceWindows Parse(string s)
	{
		string[] parts = (s ?? string.Empty).Split('-');
		if (parts.Length != 2)
		{
			throw new FormatException("Expected format is 'hh:mm-hh:mm'.");
		}
		return new MaintenanceWindows(ParseTime(parts[0]), ParseTime(parts[1]));
	}

	private static TimeSpan ParseTime(string s)
	{
		TimeSpan result = TimeSpan.ParseExact(s.Trim(), "hh\\:mm", CultureInfo.InvariantCulture);
		if (result.TotalHours >= 24)
		{
			throw new FormatException("Expected format is 'hh:mm-hh:mm'.");
		}
		return result;
	}

	public override string ToString()
	{
		return FromIncluding.ToString("hh\\:mm", CultureInfo.InvariantCulture) + "-" + ToExcluding.ToString("hh\\:mm", CultureInfo.InvariantCulture);
	}
}
