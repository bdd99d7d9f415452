using System.IO;

/// <summary>
/// The web access's name for reading a message's header block (RalviRio.Common.Mime.Header): one class, its
/// FromStream is Header.ParseFromStream.
/// </summary>
internal static class MimeParser2
{
	public static RalviRio.Common.Mime.Header FromStream(Stream stream)
	{
		return RalviRio.Common.Mime.Header.ParseFromStream(stream);
	}
}
