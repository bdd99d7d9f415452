using System;

/// <summary>
/// A file of an export scope's folder tree: a message to export (ProviderData, the scope's key of it)
/// or a file on disk (PhysicalPath, with its time and length).
/// </summary>
public sealed class VirtualFile
{
	public string Name { get; set; }

	/// <summary>
	/// The content type, "message/rfc822" for a message.
	/// </summary>
	public string Type { get; set; }

	public object ProviderData { get; set; }

	public string PhysicalPath { get; set; }

	public DateTime? LastWriteTimeUtc { get; set; }

	public long? Length { get; set; }
}
