using System.Text;

/// <summary>
/// Shared constants of the archive: the text encoding of stored message headers and text resources (UTF-8, no byte
/// order mark, as the MIME parser reads headers), and the HttpListener error of a connection the client closed.
/// The client calls it ArchiveNames. Members other parts need go in here too.
/// </summary>
internal static class Encodings
{
	public static readonly Encoding Encoding = new UTF8Encoding(false);

	public static readonly Encoding UTF8 = new UTF8Encoding(false);

	/// <summary>
	/// ERROR_CONNECTION_INVALID: HttpListener's error when writing to a connection the client has closed.
	/// </summary>
	public const int ErrorConnectionNoLongerValid = 1229;

	/// <summary>
	/// Automatic store creation: once a year a new store is begun if the current one holds at least this many messages.
	/// </summary>
	public const int MinimumNumberOfMessagesThreshold = 1000000;

	/// <summary>
	/// Automatic store creation begins a new store when the current one reaches this many messages; a store transfer
	/// refuses a target store that would reach it.
	/// </summary>
	public const int MaximumNumberOfMessagesThreshold = 10000000;

	/// <summary>
	/// How long recent worker results are kept when "recentWorkerResults.deleteAfter" is not set (DateCalculator form).
	/// </summary>
	public const string DefaultRecentWorkerResultsDeleteAfter = "1:month";

	/// <summary>
	/// How long job results are kept when "jobResults.deleteAfter" is not set (DateCalculator form).
	/// </summary>
	public const string DefaultJobResultsDeleteAfter = "1:month";

	/// <summary>
	/// The archive messages go to that match no user (a profile's catch-all target folder starts with it). No name is given in
	/// the first commit: the plainest one.
	/// </summary>
	public const string CatchAllArchiveName = "catchall";

	/// <summary>
	/// How the Outlook side stores a MIME message it is handed (the flags go to the MAPI helper with the message; the
	/// Outlook-message path adds 2). The first commit names one flag and gives no values: the plainest ones.
	/// </summary>
	[System.Flags]
	public enum MimeConversionFlags
	{
		None = 0,
		/// <summary>MAPI's MIME conversion would change the message (a signed or encrypted S/MIME message): store it as an Outlook message.</summary>
		MIMECONV_FORCE_NOCONVERSION = 0x100,
	}
}
