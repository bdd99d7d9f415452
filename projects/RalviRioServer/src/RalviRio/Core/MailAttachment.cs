// StatusReportBuilder calls the attachment of a notification mail ReportAttachment: one class, two names.
global using ReportAttachment = global::RalviRio.Core.MailAttachment;

using System.IO;

namespace RalviRio.Core
{
	/// <summary>
	/// A file sent with a notification mail (ArchiveFileGroupManager.MessageSend/MessageSendToAdmins): as an
	/// attachment, or as a linked resource that the HTML body shows by its file name (cid:).
	/// The caller owns the stream.
	/// </summary>
	internal sealed class MailAttachment
	{
		public MailAttachment(Stream contentStream, string fileName, string mimeType)
		{
			ContentStream = contentStream;
			FileName = fileName;
			MimeType = mimeType;
		}

		public Stream ContentStream { get; }

		public string FileName { get; }

		public string MimeType { get; }
	}
}
