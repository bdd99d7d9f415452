/*
 * Presents a parsed MIME entity as an IMailMessage. The constructor copies the addresses, subject
 * and priority, and chooses the body format. It then walks the entity tree depth-first and
 * records, with references back to the part, every part that has a file name, content ID or
 * content type. The first message/rfc822 part is also read as a file container, and each of its
 * entries becomes one more attachment. Bodies are not cached: each body call searches the tree
 * again, decodes the part and wraps it in a CoreStream, and the HTML body of a plain-text message
 * is built from its text part.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using RalviRio.Common.Mime;
using RalviRio.Core;


namespace RalviRio.Common.Mail
{
	public sealed class MailMessageOnMimeEntity : IMailMessage
	{
		/// <summary>
		/// Matches generic names such as "unnamed", "image1" or "attachment.pdf": one listed word,
		/// then optionally one digit or a dot and up to seven characters, ignoring case.
		/// </summary>
		private static readonly Regex s_GarbageFileNameRegex = new Regex(@"\A(unbenannt|unnamed|noname|file|image|anlage|bild|attachment|zzz)(\d|\..{0,7})?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private readonly EmailValidator m_MimeEntity;

		/// <summary>
		/// gid and mid only go into attachment references; the shorter constructor passes -1 for
		/// both.
		/// </summary>
		public MailMessageOnMimeEntity(int gid, long mid, EmailValidator mimeEntity)
		{
			if (mimeEntity == null)
			{
				throw new ArgumentNullException(nameof(mimeEntity));
			}

			m_MimeEntity = mimeEntity;
            m_Sender = GetArray(mimeEntity.Sender);
            m_From = GetArray(mimeEntity.From);
            m_To = GetArray(mimeEntity.To);
            m_Cc = GetArray(mimeEntity.Cc);
            m_Bcc = GetArray(mimeEntity.Bcc);
			m_Subject = mimeEntity.Subject;
			m_Priority = mimeEntity.Priority;

			// Plain text is chosen when any inline, unnamed text/plain part exists anywhere in the
			// tree; otherwise the format is Html, even if no HTML part exists.
			if (FindMimeEntity(mimeEntity, "text/plain") != null)
			{
				m_BodyFormat = MailMessageFormat.PlainText;
			}
			else
			{
				m_BodyFormat = MailMessageFormat.Html;
			}

			List<IMailAttachment> attachments = new List<IMailAttachment>();
			// Generated file names are numbered from 001. The part counter starts at -1 so that
			// the root, which is incremented first, gets 0.
			int lastAttachmentIndex = 0;
			int nextContainerIndex = -1;
			StoreMimeEntity(gid, mid, mimeEntity, attachments, ref lastAttachmentIndex, ref nextContainerIndex);

			// Only the first message/rfc822 attachment is examined; StoreMimeEntity lowercased its
			// content type, so the exact comparison works.
			IMailAttachment containerAttachment = attachments.Find(x => x.ContentType == "message/rfc822");
			if (containerAttachment?.References != null)
			{
				MimeEntityReference mimeEntityRef = Array.Find(containerAttachment.References, y => y is MimeEntityReference) as MimeEntityReference;
				if (mimeEntityRef?.MimeEntity != null && mimeEntityRef.MimeEntity.Data != null)
				{
					try
					{
						List<Rfc2822FileContainerEntry> entries = new List<Rfc2822FileContainerEntry>();
						Rfc2822FileContainerReader reader = new Rfc2822FileContainerReader(entries);
						// Rewinds the part's data before reading it, since earlier readers may
						// have moved its position.
						mimeEntityRef.MimeEntity.Data.Seek(0, SeekOrigin.Begin);
						reader.Read(mimeEntityRef.MimeEntity.Data);
						for (int i = 0; i < entries.Count; i++)
						{
							Rfc2822FileContainerEntry entry = entries[i];
							// Each entry is referenced by "ec:" plus its position in the
							// container, so the first entry is "ec:0".
							MailAttachmentRef[] embeddedRefs = new MailAttachmentRef[]
							{
								new NameReference(gid, mid, "ec:" + i, entry.Content),
							};
							attachments.Add(new SimpleMailAttachment(entry.FileName, null, null, embeddedRefs));
						}
					}
					catch (Exception ex)
					{
						// A container that cannot be read is only logged; the attachments already
						// collected stay.
						DebugLog.WriteError("[MailMessage::.ctor] Error while parsing message from embedded file container.", ex);
					}
				}
			}

			// Attachments stays null, not an empty array, when nothing was found.
			if (attachments.Count != 0)
			{
				m_Attachments = attachments.ToArray();
			}
		}

		public MailMessageOnMimeEntity(EmailValidator mimeEntity) : this(-1, -1, mimeEntity)
		{
		}



		/// <summary>
		/// Gives null for a missing or empty address list, never an empty array.
		/// </summary>
		private static IMailAddress[] GetArray(List<IMailAddress> entity)
		{
			if (entity == null || entity.Count == 0)
			{
				return null;
			}

			IMailAddress[] array = new IMailAddress[entity.Count];
			for (int i = 0; i < entity.Count; i++)
			{
				array[i] = entity[i];
			}
			return array;
		}

		/// <summary>
		/// Searches depth-first, parent before children, and returns the first part whose content
		/// type equals the given text exactly and that is neither marked as an attachment nor
		/// named.
		/// </summary>
		private static EmailValidator FindMimeEntity(EmailValidator entity, string contentType)
		{
			if (entity.ContentType == contentType && entity.ContentDispositionIsAttachment == false && entity.FileName == null)
			{
				return entity;
			}

			foreach (EmailValidator subEntity in entity.ChildEntities)
			{
				EmailValidator searchedEntity = FindMimeEntity(subEntity, contentType);
				if (searchedEntity != null)
				{
					return searchedEntity;
				}
			}

			return null;
		}

		/// <summary>
		/// lastMimeEntityId is increased for every part visited, whether stored or not, so each
		/// IndexReference carries the part's position in depth-first order,
		/// with the root first.
		/// </summary>
		private static void StoreMimeEntity(int gid, long mid, EmailValidator e, List<IMailAttachment> attachments, ref int lastAttachmentIndex, ref int lastMimeEntityId)
		{
			lastMimeEntityId++;

			string fileName = e.FileName.ImapDecode();
			string contentId = e.ContentID.ImapDecode();
			string contentType = e.ContentType.ImapDecode();

			// Lowercasing makes the message/rfc822 tests here and in the constructor independent
			// of case.
			if (contentType != null)
			{
				contentType = contentType.ToLowerInvariant();
			}

			if (ShouldImportAsAttachment(e, contentType))
			{
				// Message parts always end in .eml; an unnamed one becomes "unnamed.eml".
				if (contentType == "message/rfc822")
				{
					if (fileName != null)
					{
						if (fileName.EndsWith(".eml") == false)
						{
							fileName += ".eml";
						}
					}
					else
					{
						fileName = "unnamed.eml";
					}
				}
				else if (fileName == null)
				{
					string extension = MimeContentTypes.GetExtensionFromContentType(e.ContentType);
					if (extension == null)
					{
						extension = ".dat";
					}
					// Only unnamed attachments that are not messages use up a number. Example: the
					// seventh such part, with no known extension, becomes "attachment-007.dat";
					// the thousandth gets "attachment-1000" plus its extension.
					lastAttachmentIndex++;
					fileName = "attachment-" + lastAttachmentIndex.ToString().PadLeft(3, '0') + extension;
				}
				else
				{
					// A generic name matching s_GarbageFileNameRegex gets the content type's
					// extension appended when one is known and the name does not already end in it;
					// any other name is kept as it is.
					if (s_GarbageFileNameRegex.IsMatch(fileName) == true)
					{
						string extension = MimeContentTypes.GetExtensionFromContentType(e.ContentType);
						if (extension != null && fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase) == false)
						{
							fileName += extension;
						}
					}
				}
			}

			// Parts with none of the three values are not recorded, but their children are still
			// visited. Multipart containers and inline bodies also have a content type, so they
			// are recorded too, possibly with a null file name.
			if (fileName != null || contentId != null || contentType != null)
			{
				List<MailAttachmentRef> references = new List<MailAttachmentRef>();
				// Refers to the in-memory part, then to its archive ID when it has one, and always
				// to its position in the walk.
				references.Add(new MimeEntityReference(e));
				if (e.MimeEntityID != null)
				{
					references.Add(new EidReference(gid, mid, e.MimeEntityID.Value));
				}
				references.Add(new IndexReference(gid, mid, lastMimeEntityId));

				MailAttachmentRef[] refs = null;
				if (references.Count > 0)
				{
					refs = references.ToArray();
				}

				attachments.Add(new SimpleMailAttachment(fileName, contentId, contentType, refs));
			}

			foreach (EmailValidator childEntity in e.ChildEntities)
			{
				StoreMimeEntity(gid, mid, childEntity, attachments, ref lastAttachmentIndex, ref lastMimeEntityId);
			}
		}

		/// <summary>
		/// Checked in order: an attachment disposition, a file name or a message/rfc822 type always
		/// count; multipart containers, a missing type and types without a known extension never
		/// do; any other type counts.
		/// </summary>
		private static bool ShouldImportAsAttachment(EmailValidator e, string contentType)
		{
			if (e.ContentDispositionIsAttachment == true)
			{
				return true;
			}

			if (e.FileName != null)
			{
				return true;
			}

			if (contentType == "message/rfc822")
			{
				return true;
			}

			if (contentType == null)
			{
				return false;
			}

			if (contentType.StartsWith("multipart/", StringComparison.Ordinal) == true)
			{
				return false;
			}

			if (MimeContentTypes.GetExtensionFromContentType(contentType) == null)
			{
				return false;
			}

			return true;
		}



		DateTime? IMailMessage.SupposedDateUtc => m_MimeEntity.SupposedDate;

		private IMailAddress[] m_Sender;

		IMailAddress[] IMailMessage.Sender => m_Sender;

		private IMailAddress[] m_From;

		IMailAddress[] IMailMessage.From => m_From;

		private IMailAddress[] m_To;

		IMailAddress[] IMailMessage.To => m_To;

		private IMailAddress[] m_Cc;

		IMailAddress[] IMailMessage.Cc => m_Cc;

		private IMailAddress[] m_Bcc;

		IMailAddress[] IMailMessage.Bcc => m_Bcc;

		private string m_Subject;

		string IMailMessage.Subject => m_Subject;

		private int m_Priority;

		int IMailMessage.Priority => m_Priority;

		private MailMessageFormat m_BodyFormat;

		MailMessageFormat IMailMessage.BodyFormat => m_BodyFormat;

		/// <summary>
		/// For a plain-text message this returns the text converted to HTML; any failure is logged
		/// and gives null.
		/// </summary>
		CoreStream IMailMessage.GetHtmlBody()
		{
			try
			{
				if (m_BodyFormat == MailMessageFormat.Html)
				{
					return GetHtmlBody();
				}
				else
				{
					return GetPlainTextBody();
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteError("[MailMessageOnMimeEntity::GetHtmlBody]", ex);
				return null;
			}
		}

		/// <summary>
		/// Reads the plain text through the interface method, converts it with HtmlHelper and
		/// passes the HTML line by line through WriteBody. Gives null when there is no plain text
		/// or the conversion yields nothing.
		/// </summary>
		private CoreStream GetPlainTextBody()
		{
			using (CoreStream src = ((IMailMessage)this).GetPlainTextBody())
			{
				if (src == null)
				{
					return null;
				}

				using (TextReader innerReader = src.GetTextReader())
				using (CoreStream inner = new CoreStream(JsonHelper.ConvertPlainTextToHtml(innerReader.ReadToEnd())))
				{
					if (inner == null)
					{
						return null;
					}

					using (TextReader reader = inner.GetTextReader())
					{
						return CoreStream.CreateFromTextReader(htmlWriter => WriteBody(reader, htmlWriter));
					}
				}
			}
		}

		/// <summary>
		/// Trims every line, drops blank lines at the start and collapses each run of blank lines
		/// into one. Example: "", " a ", "", "", "b" become "a", "", "b".
		/// </summary>
		private static void WriteBody(TextReader reader, TextWriter writer)
		{
			bool previousLineWasEmpty = true;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				if (line == string.Empty)
				{
					if (previousLineWasEmpty == false)
					{
						writer.WriteLine();
					}
					previousLineWasEmpty = true;
				}
				else
				{
					writer.WriteLine(line);
					previousLineWasEmpty = false;
				}
			}
		}

		private CoreStream GetHtmlBody()
		{
			CoreStream stream = null;

			// A root part with no declared content type is tried as the body first.
			if (m_MimeEntity.ContentTypeIsNotSpecified == true)
			{
				stream = GetCoreStream(m_MimeEntity);
			}

			if (stream == null)
			{
				EmailValidator textEntity = FindMimeEntity(m_MimeEntity, "text/html");
				if (textEntity != null)
				{
					stream = GetCoreStream(textEntity);
				}
			}

			// A stream that cannot give a TextReader is replaced by a UTF-8 text copy, and the
			// original is disposed.
			if (stream != null && !stream.SupportsTextReader())
			{
				CoreStream newStream = stream.CreateUtf8TextCoreStream();
				DisposeHelper.DisposeAndNull(ref stream);
				stream = newStream;
			}

			// An empty body is disposed and reported as null.
			if (stream != null && stream.Length == 0)
			{
				DisposeHelper.DisposeAndNull(ref stream);
			}

			return stream;
		}

		/// <summary>
		/// Returns the part's own Data when it is already decoded or the transfer encoding is
		/// unknown; otherwise decodes into a new stream sized like the encoded data. Callers
		/// compare the result with Data to know which stream they own.
		/// </summary>
		private static Stream GetDecodedDataStream(EmailValidator mimeEntity)
		{
			if (mimeEntity.ContentIsDecoded || mimeEntity.ContentTransferEncoding == TransferEncoding.Unknown)
			{
				return mimeEntity.Data;
			}

			MSMemoryStream decoded = new MSMemoryStream(mimeEntity.Data.Length);
			mimeEntity.GetDecodedData(decoded);
			return decoded;
		}

		private static CoreStream GetCoreStream(EmailValidator mimeEntity)
		{
			// A null part throws before the try, so the catch below does not turn it into null.
			if (mimeEntity == null)
			{
				throw new ArgumentNullException(nameof(mimeEntity));
			}

			if (mimeEntity.Data == null)
			{
				return null;
			}

			try
			{
				Stream input = GetDecodedDataStream(mimeEntity);
				try
				{
					// A missing charset or an ASCII one is read as UTF-8 without BOM, which covers
					// all ASCII text.
					Encoding encoding = mimeEntity.ContentTypeCharSetAsEncoding;
					if (encoding == null || encoding is ASCIIEncoding)
					{
						encoding = Constants.DefaultEncodingUtf8NoBom;
					}
					input.Seek(0, SeekOrigin.Begin);
					try
					{
						return new CoreStream(input, encoding);
					}
					catch (Exception ex)
					{
						// If the declared encoding cannot be used, the stream is rewound and read
						// as UTF-8 instead.
						DebugLog.WriteError("[MailMessageOnMimeEntity::GetHtmlBody] Unexpected exception (2). Fallback without exact encoding.", ex);
						input.Seek(0, SeekOrigin.Begin);
						return new CoreStream(input, Constants.DefaultEncodingUtf8NoBom);
					}
				}
				finally
				{
					// Disposes only the decoded copy made here, never the part's own Data.
					if (input != null && input != mimeEntity.Data)
					{
						input.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteError("[MailMessageOnMimeEntity::GetHtmlBody] Unexpected exception.", ex);
				return null;
			}
		}

        CoreStream IMailMessage.GetPlainTextBody()
		{
			try
			{
				// Plain text is only offered when the constructor chose PlainText, so an Html
				// message always gets null here.
				if (m_BodyFormat != MailMessageFormat.PlainText)
				{
					return null;
				}

				EmailValidator e = FindMimeEntity(m_MimeEntity, "text/plain");
				if (e == null || e.Data == null)
				{
					return null;
				}

				Stream input = GetDecodedDataStream(e);
				try
				{
					// Same charset rule as GetCoreStream: a missing or ASCII charset means UTF-8
					// without BOM.
					Encoding encoding = e.ContentTypeCharSetAsEncoding ?? Constants.DefaultEncodingUtf8NoBom;
					if (encoding is ASCIIEncoding)
					{
						encoding = Constants.DefaultEncodingUtf8NoBom;
					}
					input.Seek(0, SeekOrigin.Begin);
					try
					{
						return new CoreStream(input, encoding);
					}
					catch (Exception ex)
					{
						DebugLog.WriteError("[MailMessageOnMimeEntity::GetPlainTextBody] Unexpected exception (2). Fallback without exact encoding.", ex);
						input.Seek(0, SeekOrigin.Begin);
						return new CoreStream(input, Constants.DefaultEncodingUtf8NoBom);
					}
				}
				finally
				{
					if (input != null && input != e.Data)
					{
						input.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.WriteError("[MailMessageOnMimeEntity::GetHtmlBody] Unexpected exception.", ex);
				return null;
			}
		}



		private IMailAttachment[] m_Attachments;

		IMailAttachment[] IMailMessage.Attachments => m_Attachments;

		/// <summary>
		/// Fixed holder for one attachment's name, content ID, content type and references; any of
		/// these may be null.
		/// </summary>
		private sealed class SimpleMailAttachment : IMailAttachment
		{
			private readonly string m_FileName;

			private readonly string m_ContentId;

			private readonly string m_ContentType;

			private readonly MailAttachmentRef[] m_References;

			public SimpleMailAttachment(string filename, string contentId, string contentType, MailAttachmentRef[] references)
			{
				m_FileName = filename;
				m_ContentId = contentId;
				m_ContentType = contentType;
				m_References = references;
			}



            string IMailAttachment.FileName => m_FileName;

            string IMailAttachment.ContentID => m_ContentId;

            string IMailAttachment.ContentType => m_ContentType;

            MailAttachmentRef[] IMailAttachment.References => m_References;
        }



        /// <summary>
        /// The raw header text as the entity holds it.
        /// </summary>
        string IMailMessage.InternetMessageHeaders => m_MimeEntity.HeaderString;
	}
}
