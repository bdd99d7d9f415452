/// <summary>
/// Text for one line of a list: a list of mail addresses cut to at most maxLength characters, at the last address that fits
/// whole (then "…"), or within the first address when even that one is longer.
/// </summary>
internal static class TextUtility
{
	public static string ShortenMailAddresses(string addresses, int maxLength)
	{
		if (addresses == null || addresses.Length <= maxLength)
		{
			return addresses;
		}
		int cut = addresses.LastIndexOf(',', maxLength - 1);
		if (cut <= 0)
		{
			cut = maxLength - 1;
		}
		return addresses.Substring(0, cut).TrimEnd() + "\u2026";
	}
}
