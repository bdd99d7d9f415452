using System;

/// <summary>
/// Dates the server may leave unknown (null), shown as empty text.
/// </summary>
internal static class NullableDateExtensions
{
	public static string ToShortDateString(this DateTime? date)
	{
		return date.HasValue ? date.Value.ToShortDateString() : string.Empty;
	}
}
