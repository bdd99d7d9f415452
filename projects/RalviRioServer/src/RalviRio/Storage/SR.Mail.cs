namespace RalviRio.Storage
{
	/// <summary>
	/// Messages of the storage line that its files name as RalviRio.Storage.SR (mail-sending part; each text is its
	/// key made readable). Other parts add theirs in their own part of this class.
	/// </summary>
	internal static partial class SR
	{
		public static string SmtpOAuthTokenRequestFailed(object message) => string.Format("SMTP OAuth token request failed: {0}", message);
	}
}
