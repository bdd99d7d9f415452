namespace RalviRio.Common.IO
{
	/// <summary>
	/// Messages of the content transfer encoders (App.Ranges). Each text is its key made readable.
	/// </summary>
	internal static class SR
	{
		public static string Base64InvalidCharacter => "Invalid character in base64 data.";

		public static string QuotedPrintableInvalidEqNotFollowed => "Invalid quoted-printable data: '=' not followed by two hexadecimal digits or a line break.";

		public static string QuotedPrintableInvalidHexCharacter(object character) => string.Format("Invalid hexadecimal character in quoted-printable data: {0}", character);

		public static string SevenBitInvalidCharacter => "Invalid character in 7bit data.";
	}
}
