using System.IO;

/// <summary>
/// The archived message as Outlook .msg file (REST API's and web access's "msg" download), by MsgKit's EML → MSG
/// converter.
/// </summary>
internal static partial class MsgConverter
{
	/// <summary>
	/// Writes the MIME message (read from its start) to msgStream as .msg. The code page argument is 0 (default) at
	/// every call; MsgKit writes Unicode properties.
	/// </summary>
	public static void ToOutlookMsg(Stream mimeStream, int codePage, Stream msgStream)
	{
		mimeStream.Seek(0, SeekOrigin.Begin);
		MsgKit.Converter.ConvertEmlToMsg(mimeStream, msgStream);
	}
}
