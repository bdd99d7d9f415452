/*
 * Describes one leaf of a message's body structure as a value fixed at construction: content type
 * with charset, transfer encoding, section path, kind, length, content ID and file name.
 * ImapMessageInfo creates parts while walking the body structure. FromSectionId rebuilds a minimal
 * part from an Id string. BuildMessage wraps fetched raw bytes in Content-Type and
 * Content-Transfer-Encoding headers, so the MIME layer can decode them.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Security;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
	/// <summary>
	/// Represents the message body section of the messsage. 
	/// </summary>
	/// <remarks>
	/// <para>A message body section can be <see cref="ImapMessagePartKind.Text"/> kind as a retrieved, 
	/// a static part of message body, as a written text message
	/// sent from one user to another. A message body section can be also represented
	/// by a <see cref="ImapMessagePartKind.LinkedResource"/> kind as URL images and such 
	/// as presented in HTML documents, or as an <see cref="ImapMessagePartKind.Attachment"/> 
	/// kind as an external file message attached to the message, seen usually next to message 
	/// body namely with extension icons and filenames.</para>
	/// </remarks>
	/// <seealso cref="ImapMessageInfo.GetParts" />
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ImapMessagePart
	{
		private readonly string					_subtype;
		private readonly MessageId			    _contentId;
		private readonly string					_filename;
		/// <summary>
		/// Assigned only in the constructor, even though it is not readonly.
		/// </summary>
		private long						    _length;
		private readonly ContentType			_contentType;
		private readonly ContentTransferEncoding	_transferEncoding;
		/// <summary>
		/// Dot-separated body section path such as "2.1", or TEXT for a single-part message.
		/// </summary>
		private readonly string					_section;
		private readonly ImapMessagePartKind		_kind;

		internal string Subtype {
			get { return _subtype; }
		}

		/// <summary>
		/// Gets attached message <b>Content-ID</b>.
		/// </summary>
		/// <value>Message <b>Content-ID</b>.</value>
		/// <remarks>
		/// <para>If the message is an attachment, Content-id can have
		/// null value, in case the header is not present. <b>Content-ID</b> value should be
		/// unique among attachments in the message.
		/// </para>
		/// <notetodev>
		/// <para>If <see cref="ImapMessagePart.ContentId"/> value
		/// is null, it means that the BODYSTRUCTURE don't contain content-id.
		/// </para>
		/// </notetodev>
		/// </remarks>
		public MessageId ContentId
		{
			get { return _contentId; }
		}

		/// <summary>
		/// Gets attachment/linked resource <b>Filename</b>.
		/// </summary>
		/// <value>Linked resource/attachment name or <b>null</b> as an unknown filename.</value>
		public string FileName
		{
			get { return _filename; }
		}

		/// <summary>
		/// Gets attachment/linked resource length.
		/// </summary>
		/// <value>Sub-part length (scaled for transfer encoding).</value>
		public long Length
		{
			get { return _length; }
		}

		internal string Section
		{
			get { return _section; }
		}

		/// <summary>
		/// Gets the kind of mailmessage body section.
		/// </summary>
		/// <value>Mail message body section kind.</value>
		/// <seealso cref="ImapMessagePartKind"/>
		public ImapMessagePartKind Kind
		{
			get { return _kind; }
		}

		/// <summary>
		/// Gets the <see cref="ContentType"/> value of message part.
		/// </summary>
		/// <value><see cref="ContentType"/> value of <c>ImapMessagePart</c>.</value>
		/// <seealso cref="ImapMessageInfo.GetParts" />
		public ContentType ContentType
		{
			get { return _contentType; }
		}

		internal ContentTransferEncoding ContentTransferEncoding
		{
			get { return _transferEncoding; }
		}

		/// <summary>
		/// Gets mail message body section identifier. Normally the <c>ID</c> is made up of 
		/// section id and transfer encoding value.
		/// </summary>
		/// <value>Mail message body section identifier.</value>
		/// <remarks>
		/// <para>Property is useful for checking whether the <see cref="ImapMessagePart"/>
		/// are equal or not and in cases where you need read the part from a seekable stream.</para>
		/// </remarks>
		/// <seealso cref="ImapClient.FetchMessagePart(ImapMessagePart)"/>
		public string Id
		{
			// Joins the section and the numeric transfer encoding value with a slash;
			// FromSectionId parses this form back.
			get { return _section + "/" + (int)_transferEncoding.Encoding; }
		}

		// construct attachment from its id (section/transfer encoding)
		private ImapMessagePart(string sectionId)
		{
			// Parses an Id string. With no slash Base64 is assumed, more than one slash is
			// rejected, and encoding numbers that are not known also throw.
			if (sectionId == null)
				throw new ArgumentNullException("sectionId");

			// split
			string[] parts = sectionId.Split('/');
			if (parts.Length < 1 || parts.Length > 2)
				throw new ArgumentException("Specified section ID is invalid.", "sectionId");

			_section = parts[0];
			int encoding;
			if (parts.Length == 2)
				encoding = ImapTools.ToInt32(parts[1], 0);
			else
				encoding = (int)TransferEncoding.Base64;

			_transferEncoding = new ContentTransferEncoding((TransferEncoding)encoding);
			if (!_transferEncoding.IsKnown)
				throw new ArgumentException("Specified section ID is invalid.", "sectionId");

			// make up content type
			_contentType = new ContentType("application/octet-stream");
		}

		internal static ImapMessagePart FromSectionId(string sectionId)
		{
			return new ImapMessagePart(sectionId);
		}

		internal ImapMessagePart(string type, string subtype, string contentId, string charset, string encoding, string filename, long length,
			string section, ImapMessagePartKind kind)
		{
			// have to be handled as us-ascii
			if (kind == ImapMessagePartKind.Unknown && charset == null)
				charset = "us-ascii";

			string ctvalue;
			// Builds the header text and lets the MIME parser produce the ContentType. Example:
			// text, plain and utf-8 give "text/plain; charset=utf-8". If parsing gives no
			// ContentType, application/octet-stream is used.
			if (charset != null)
				ctvalue = StringUtil.Format("{0}/{1}; charset={2}", type, subtype, charset);
			else
				ctvalue = StringUtil.Format("{0}/{1}", type, subtype);

			// content-type
			MimeHeader header = new MimeHeader("Content-Type", ctvalue);
			_contentType = header.Value as ContentType;
			if (_contentType == null)
				_contentType = new ContentType("application/octet-stream");

			// content-transfer-encoding
			header = new MimeHeader("Content-Transfer-Encoding", encoding);
			_transferEncoding = header.Value as ContentTransferEncoding;
			// An unparsable or unknown encoding falls back to Binary, so the Id and BuildMessage
			// always have a known encoding.
			if (_transferEncoding == null || !_transferEncoding.IsKnown)
				_transferEncoding = new ContentTransferEncoding(TransferEncoding.Binary);

			// save additional values
			_subtype = subtype;
			// An empty or missing content ID is stored as null, not as an empty MessageId.
			_contentId = (contentId == null || contentId.Length == 0) ?
				null : new MessageId(contentId);
			_filename = filename;
			_length = length;
			_section = section;
			_kind = kind;
		}

		// Builds message for MIME layer.
		internal MemoryStream BuildMessage(object val)
		{
			byte[] data = val as byte[];
			// Any value other than a byte array yields null instead of a stream.
			if (data == null)
				return null;

			// build headers
			StringWriter output = new StringWriter();
			output.Write("Content-Type: ");
			_contentType.Encode(output);
			output.Write("\r\n");
			output.Write("Content-Transfer-Encoding: ");
			_transferEncoding.Encode(output);
			output.Write("\r\n");
			// The blank line ends the header block, so the bytes written after it are read as the
			// part's content.
			output.Write("\r\n");

			// build message
			MemoryStream res = new MemoryStream();
			byte[] headers = EncodingTools.ASCII.GetBytes(output.ToString());
			res.Write(headers, 0, headers.Length);
			res.Write(data, 0, data.Length);
			// Rewound so the caller reads from the start of the headers.
			res.Position = 0;
			return res;
		}
	}
}
