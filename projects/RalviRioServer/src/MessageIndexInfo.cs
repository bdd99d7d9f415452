/*
 * Builds an indexing snapshot of a mail message. It copies the senders, recipients, subject,
 * priority and attachment names, and takes the body text as plain text or, failing that, text
 * taken from the HTML. Create can also run document filters over attachments whose extension is
 * listed, keeping only results that have content. The snapshot owns the body and each indexed
 * attachment's content, and Dispose releases them. Collections that would be empty are left null
 * rather than empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Mail;
using RalviRio.Core;

internal sealed class MessageIndexInfo : IDisposable
{
	private IMailAddress[] from;

	private IMailAddress[] to;

	private IMailAddress[] cc;

	private IMailAddress[] bcc;

	private string subject;

	private int priority;

	private string[] attachments;

	private BinaryContent body;

	private List<IndexedAttachment> indexedAttachments;

	public IMailAddress[] From => from;

	public IMailAddress[] To => to;

	public IMailAddress[] Cc => cc;

	public IMailAddress[] Bcc => bcc;

	public string Subject => subject;

	public int Priority => priority;

	public string[] Attachments => attachments;

	public BinaryContent Body => body;

	public List<IndexedAttachment> IndexedAttachments => indexedAttachments;

	private MessageIndexInfo()
	{
	}

	/// <summary>
	/// indexAttachments entries are compared against the lowercased extension without its dot. For
	/// example, "Report.PDF" becomes "pdf" and is processed only if the list contains "pdf". Failed
	/// or empty extractions are dropped, so IndexedAttachments stays null when nothing qualifies.
	/// </summary>
	public static MessageIndexInfo Create(MailMessage2 mailMessage, string[] indexAttachments, bool attachmentsOfAttachmentsShouldBeIndexed)
	{
		if (mailMessage == null)
		{
			throw new ArgumentNullException("mailMessage");
		}
		MessageIndexInfo info = new MessageIndexInfo();
		// From and Sender are merged into one deduplicated list, with Sender entries placed after
		// the From entries.
		info.from = CreateCopy(mailMessage.From, mailMessage.Sender);
		info.to = CreateCopy(mailMessage.To);
		info.cc = CreateCopy(mailMessage.Cc);
		info.bcc = CreateCopy(mailMessage.Bcc);
		info.subject = mailMessage.Subject;
		info.priority = mailMessage.Priority;
		info.attachments = CreateAttachmentFileNames(mailMessage.Attachments);
		// A plain-text body takes precedence. HTML is converted only when no plain-text body
		// exists.
		info.body = mailMessage.GetPlainTextBody() ?? ExtractHtmlText(mailMessage.GetHtmlBody());
		if (indexAttachments != null && indexAttachments.Length != 0 && mailMessage.Attachments != null)
		{
			MailAttachment3[] attachments = mailMessage.Attachments;
			foreach (MailAttachment3 attachment in attachments)
			{
				if (attachment.FileName == null)
				{
					continue;
				}
				string extension = FileNameHelper.SafeGetExtension(attachment.FileName);
				if (extension == null)
				{
					continue;
				}
				// TrimStart and ToLowerInvariant normalise ".PDF" to "pdf". Array.IndexOf then
				// uses ordinal string equality, so list entries must already be lowercase and have
				// no dot.
				extension = extension.TrimStart('.').ToLowerInvariant();
				if (extension == null || extension == string.Empty || Array.IndexOf(indexAttachments, extension) == -1)
				{
					continue;
				}
				BinaryContent content = ExtractAttachment(attachment, indexAttachments, attachmentsOfAttachmentsShouldBeIndexed);
				if (content == null)
				{
					continue;
				}
				// Content with zero length has no owner here, so it is disposed at once instead of
				// being kept.
				if (content.Length > 0)
				{
					if (info.indexedAttachments == null)
					{
						info.indexedAttachments = new List<IndexedAttachment>();
					}
					info.indexedAttachments.Add(new IndexedAttachment(attachment.FileName, content));
				}
				else
				{
					content.Dispose();
				}
			}
		}
		return info;
	}

	/// <summary>
	/// Addresses are deduplicated only when both DisplayName and EmailAddress match. For example,
	/// From {A &lt;a@x&gt;} plus Sender {A &lt;a@x&gt;} gives one entry, while "A" and "B" with the
	/// same email give two. Each entry is a fresh MailAddress2 copy, and the result is null when
	/// nothing is collected.
	/// </summary>
	internal static IMailAddress[] CreateCopy(params IMailAddress[][] addressLists)
	{
		List<IMailAddress> list = new List<IMailAddress>();
		for (int i = 0; i < addressLists.Length; i++)
		{
			if (addressLists[i] == null)
			{
				continue;
			}
			foreach (IMailAddress address in addressLists[i])
			{
				if (list.Find((IMailAddress m) => m.DisplayName == address.DisplayName && m.EmailAddress == address.EmailAddress) == null)
				{
					list.Add(new MailAddress2
					{
						DisplayName = address.DisplayName,
						EmailAddress = address.EmailAddress
					});
				}
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		return list.ToArray();
	}

	/// <summary>
	/// Attachments without a file name are skipped. The result is null when the input is null or no
	/// names remain.
	/// </summary>
	private static string[] CreateAttachmentFileNames(MailAttachment3[] attachments)
	{
		if (attachments == null)
		{
			return null;
		}
		List<string> list = new List<string>();
		foreach (MailAttachment3 attachment in attachments)
		{
			if (attachment.FileName != null)
			{
				list.Add(attachment.FileName);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		return list.ToArray();
	}

	// a message without a plain-text body is indexed by the text of its HTML body
	private static BinaryContent ExtractHtmlText(BinaryContent html)
	{
		if (html == null)
		{
			return null;
		}
		// The HTML content is disposed once it has been turned into a string and re-encoded as
		// UTF-8 for the ".html" filter.
		using (html)
		using (MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html.ToString())))
		{
			return ((IContentExtractor)DocumentFilterRegistry.Global.GetFilter(".html")).Extract(stream);
		}
	}

	/// <summary>
	/// A result is produced only when the attachment carries a MimeEntityReference with data and an
	/// IndexReference. Every other case returns null. Unlike in Create, the extension here keeps
	/// its dot, so a lookup uses ".pdf".
	/// </summary>
	private static BinaryContent ExtractAttachment(MailAttachment3 attachment, string[] indexAttachments, bool attachmentsOfAttachmentsShouldBeIndexed)
	{
		if (attachment == null)
		{
			throw new ArgumentNullException("attachment");
		}
		if (attachment.References == null)
		{
			return null;
		}
		MimeEntityReference mimeReference = Array.Find(attachment.References, (AttachmentReference m) => m is MimeEntityReference) as MimeEntityReference;
		if (mimeReference == null)
		{
			return null;
		}
		EmailValidator mimeEntity = mimeReference.MimeEntity;
		if (mimeEntity == null || mimeEntity.Data == null)
		{
			return null;
		}
		try
		{
			string extension = FileNameHelper.SafeGetExtension(attachment.FileName).ToLowerInvariant();
			IndexReference indexReference = Array.Find(attachment.References, (AttachmentReference m) => m is IndexReference) as IndexReference;
			if (indexReference == null)
			{
				return null;
			}
			DocumentFilter filter = DocumentFilterRegistry.Global.GetFilter(extension);
			if (filter == null)
			{
				return null;
			}
			// Filters that support settings receive the same extension list and nesting flag, so
			// attachments inside this attachment follow the same rules.
			if (filter is IIndexingSettings settings)
			{
				settings.AttachmentsShouldBeIndexed = attachmentsOfAttachmentsShouldBeIndexed;
				settings.IndexAttachments = indexAttachments;
			}
			// Extractors that read streams get the decoded data in memory. The stream is rewound
			// to position 0 so that extraction starts at the first byte.
			if (filter is IContentExtractor extractor)
			{
				using (MSMemoryStream contentStream = new MSMemoryStream())
				{
					mimeEntity.GetDecodedData(contentStream);
					contentStream.Flush();
					contentStream.Seek(0L, SeekOrigin.Begin);
					return extractor.Extract(contentStream);
				}
			}
			// The Guid makes each temp name unique, and the trailing extension lets the filter
			// recognise the file type.
			string tempFileName = indexReference.Gid.ToString() + "-" + indexReference.Mid + "-" + Guid.NewGuid().ToString() + extension;
			string tempFilePath = Path.Combine(MSTemp.GetTempFileDirectory(), tempFileName);
			try
			{
				using (Stream destinationStream = FileOperations.OpenCreate(tempFilePath))
				{
					mimeEntity.GetDecodedData(destinationStream);
				}
				return filter.Extract(tempFilePath);
			}
			finally
			{
				// The finally block deletes the temp file whether extraction succeeds or throws.
				if (File.Exists(tempFilePath))
				{
					FileOperations.DeleteFile(tempFilePath);
				}
			}
		}
		catch (Exception ex)
		{
			// Any failure is logged and turned into null, so one broken attachment does not stop
			// Create from processing the others.
			Logger.Exception("MessageIndexInfo.CreateMessageAttachmentIndexInfo", ex);
			return null;
		}
	}

	/// <summary>
	/// Each list slot is cleared before its item is disposed, and then the list is dropped. A
	/// second call finds the list null and returns after the body step.
	/// </summary>
	public void Dispose()
	{
		DisposeHelper.DisposeAndNull(ref body);
		if (indexedAttachments == null)
		{
			return;
		}
		for (int i = 0; i < indexedAttachments.Count; i++)
		{
			IDisposable disposable = indexedAttachments[i];
			if (disposable != null)
			{
				indexedAttachments[i] = null;
				disposable.Dispose();
			}
		}
		indexedAttachments = null;
	}
}
