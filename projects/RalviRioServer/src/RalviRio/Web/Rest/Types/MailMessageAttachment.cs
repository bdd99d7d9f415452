/*
 * Wraps one archived attachment for JSON output. It copies the file name, content type and
 * references at construction and serializes only the id, file name and content type. The id is
 * rebuilt on every read from the stored message identifier and the current References, so
 * replacing References later changes the id.
 */
using RalviRio.Common.Mail;
using Newtonsoft.Json;
using System;

namespace RalviRio.Web.Rest.Types
{
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class MailMessageAttachment
	{
		public MailMessageAttachment( string messageIdentifier, IMailAttachment attachment )
		{
			_messageIdentifier = messageIdentifier;

			FileName = attachment.FileName;
			ContentType = attachment.ContentType;

			References = attachment.References;
		}

		[JsonProperty("id_attachment")]
		public string Identifier
		{
			get { return GetIdentifier(); }
		}

		[JsonProperty("filename")]
		public string FileName
		{
			get { return _filename; }
			set { _filename = value; }
		}

		[JsonProperty("contentType")]
		public string ContentType
		{
			get { return _contentType; }
			set { _contentType = value; }
		}

		[JsonIgnore]
		public MailAttachmentRef[] References
		{
			get { return _references; }
			set { _references = value; }
		}

		/// <summary>
		/// The first reference of each kind is used, with eid taking precedence over content-id
		/// index, and index over name. For example, message "7" with an eid of 3 yields "7-eid-3-"
		/// followed by the encoded file name. The result is null when References is null or holds
		/// none of these kinds.
		/// </summary>
		private string GetIdentifier()
		{
			if( References != null )
			{
				var eid = Array.Find( References, a => a is MailAttachmentRefEid ) as MailAttachmentRefEid;
				var index = Array.Find( References, a => a is MailAttachmentRefContentId ) as MailAttachmentRefContentId;
				var name = Array.Find( References, a => a is MailAttachmentRefName ) as MailAttachmentRefName;

				var fileName = StringUtilities.UrlEncode( FileName );

				if( eid != null )
				{
					return string.Format( "{0}-eid-{1}-{2}", _messageIdentifier, eid.Eid, fileName );
				}
				else if( index != null )
				{
					return string.Format( "{0}-index-{1}-{2}", _messageIdentifier, index.Index, fileName );
				}
				else if( name != null )
				{
					return string.Format( "{0}-name-{1}-{2}", _messageIdentifier, name.Name, fileName );
				}
			}

			return null;
		}

		private readonly string _messageIdentifier;

		private string _filename;
		private string _contentType;

		private MailAttachmentRef[] _references;
	}
}
