namespace RalviRio.Common.Utils
{
	public static class StringExtensions
	{
		/// <summary>
		/// The integer the string holds, or null where it is blank or no integer.
		/// </summary>
		public static int? ToInt(this string s)
		{
			return StringNormalizer.ToInt32(s);
		}
	}
}
