using System;
using System.Globalization;

/// <summary>
/// Writes and reads dates as invariant text (stored properties, reports, API values) and as binary values.
/// </summary>
public static class DateTimeSerializer
{
	private const string Format = "yyyy-MM-ddTHH:mm:ss.fff";
	private const string DateISOFormat = "yyyy-MM-dd";
	private static readonly Random _random = new Random();

	/// <summary>
	/// The date and time as invariant text, without its kind (UTC values stay UTC by convention).
	/// </summary>
	public static string Serialize(DateTime value)
	{
		return value.ToString(Format, CultureInfo.InvariantCulture);
	}

	public static DateTime Deserialize(string value)
	{
		return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
	}

	/// <summary>
	/// The date and time with its kind (round-trip form).
	/// </summary>
	public static string SerializeWithKind(DateTime value)
	{
		return value.ToString("o", CultureInfo.InvariantCulture);
	}

	public static DateTime DeserializeWithKind(string value)
	{
		return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
	}

	public static string SerializeDateISO(DateTime value)
	{
		return value.ToString(DateISOFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The date of a yyyy-MM-dd text, or null where the text is blank.
	/// </summary>
	public static DateTime? DeserializeDateISO(string value)
	{
		value = StringNormalizer.Normalize(value);
		if (value == null)
			return null;
		return DateTime.ParseExact(value, DateISOFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The date and time as shown in reports: yyyy-MM-dd HH:mm:ss.
	/// </summary>
	public static string FormatInvariant(DateTime value)
	{
		return value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	public static long ToBinaryUtc(DateTime value)
	{
		return DateTime.SpecifyKind(value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value, DateTimeKind.Utc).Ticks;
	}

	public static DateTime FromBinaryUtc(long value)
	{
		return new DateTime(value, DateTimeKind.Utc);
	}

	/// <summary>
	/// Completes two-digit years (00–49 as 20xx, 50–99 as 19xx) and keeps the year within what DateTime holds.
	/// </summary>
	public static int FixupYear(int year)
	{
		if (year < 50)
			return 2000 + Math.Max(year, 0);
		if (year < 100)
			return 1900 + year;
		return Math.Min(year, 9999);
	}

	/// <summary>
	/// A moment at random between minMinutes and maxMinutes after the given one (spreads periodic checks of many installations).
	/// </summary>
	public static DateTime RandomNextDateTime(DateTime from, int minMinutes, int maxMinutes)
	{
		int minutes;
		lock (_random)
			minutes = _random.Next(minMinutes, maxMinutes + 1);
		return from.AddMinutes(minutes);
	}

	/// <summary>
	/// A moment at random between fromHours and toHours after the given one.
	/// </summary>
	public static DateTime RandomNextDateWithinHours(DateTime from, int fromHours, int toHours)
	{
		return RandomNextDateTime(from, fromHours * 60, toHours * 60);
	}

	/// <summary>
	/// The date of an Internet message date (RFC 822/2822 text) in UTC, or null where it can't be read.
	/// </summary>
	public static DateTime? SafeParseInetDate(string value)
	{
		value = StringNormalizer.Normalize(value);
		if (value == null)
			return null;
		int comment = value.IndexOf('(');
		if (comment > 0)
			value = value.Substring(0, comment).Trim();
		if (value.EndsWith(" UT", StringComparison.Ordinal) || value.EndsWith(" GMT", StringComparison.Ordinal))
			value = value.Substring(0, value.LastIndexOf(' ')) + " +0000";
		string[] formats =
		{
			"ddd, d MMM yyyy H:m:s zzz", "d MMM yyyy H:m:s zzz", "ddd, d MMM yyyy H:m zzz", "d MMM yyyy H:m zzz",
			"ddd, d MMM yy H:m:s zzz", "d MMM yy H:m:s zzz",
		};
		DateTimeOffset result;
		string normalized = System.Text.RegularExpressions.Regex.Replace(value, @"([+-]\d\d)(\d\d)$", "$1:$2");
		if (DateTimeOffset.TryParseExact(normalized, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result)
			|| DateTimeOffset.TryParse(normalized, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result))
			return result.UtcDateTime;
		return null;
	}
}
