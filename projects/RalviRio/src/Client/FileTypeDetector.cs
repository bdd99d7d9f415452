using System;
using System.IO;
using System.Text;

/// <summary>
/// What a mail file holds, by its first bytes.
/// </summary>
public enum DetectedFormat
{
	Unknown,
	Mbox,
	Rfc822,
	OutlookMsg,
}

/// <summary>
/// Tells a mail file's format from its start: an Outlook message is an OLE compound file, an mbox file starts with a
/// "From " line, a single message (RFC 822) with a header field.
/// </summary>
public static class FileTypeDetector
{
	private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

	public static DetectedFormat Detect(string path)
	{
		byte[] start = new byte[1024];
		int length;
		using (FileStream stream = File.OpenRead(path))
		{
			length = stream.Read(start, 0, start.Length);
		}
		if (length >= CompoundFileSignature.Length && ArrayHelper.StartsWith(start, CompoundFileSignature, null))
		{
			return DetectedFormat.OutlookMsg;
		}
		string text = Encoding.ASCII.GetString(start, 0, length);
		if (text.StartsWith("From ", StringComparison.Ordinal))
		{
			return DetectedFormat.Mbox;
		}
		int colon = text.IndexOf(':');
		int lineEnd = text.IndexOfAny(new[] { '\r', '\n' });
		if (colon > 0 && (lineEnd == -1 || colon < lineEnd) && text.Substring(0, colon).IndexOfAny(new[] { ' ', '\t' }) == -1)
		{
			return DetectedFormat.Rfc822;
		}
		return DetectedFormat.Unknown;
	}
}
