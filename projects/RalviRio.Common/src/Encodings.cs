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
}
