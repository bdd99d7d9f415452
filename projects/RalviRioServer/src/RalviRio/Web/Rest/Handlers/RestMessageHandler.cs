/*
 * Serves one archived message under a path whose segments 1 and 2 are a mailbox id and a message
 * id, both of which must be at least 1. GET loads the message, applies the trial age check, then
 * routes on segment 3. With no segment 3, the "action" query value chooses between the message
 * JSON and a file download. With "attachments", one attachment is found by index, content-id
 * reference or name, and SerializeSpecificAttachment streams it whole or, for "thumb", only as a
 * recognised image. OPTIONS reports the allowed verbs for each path shape, and PATCH calls
 * SetMessageProperties and answers 204.
 */
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using RalviRio.Core;
using RalviRio.Coremail;
using RalviRio.MailServer;
using RalviRio.Web.Rest.Types;
using RalviRio.WebContract;
using System;
using System.IO;

namespace RalviRio.Web.Rest.Handlers
{
	public sealed class RestMessageHandler : RestMailboxHandler
	{
		public RestMessageHandler( WebClient serviceClient, IRalviRioService service )
			: base( serviceClient, service )
		{
		}

		/// <summary>
		/// Three segments address the message itself and allow PATCH. A deeper path is accepted
		/// only when segment 3 is "attachments", and then allows only OPTIONS and GET. Fewer than
		/// three segments is a 400.
		/// </summary>
		protected override WebResource SerializeOptions( WebRequest request )
		{
			var webResource = new WebResource();

			if( request.ResourcePath.Length < 3 )
			{
				throw new WebException(400, Language.IncompleteRequest);
			}

			if( request.ResourcePath.Length >= 4 )
			{
				var segment3 = request.ResourcePath.Length >= 4 ? request.ResourcePath[3].UrlDecode() : null;

				if( segment3 == "attachments" || segment3 == null )
				{
					webResource.Headers.Add( "Access-Control-Allow-Methods", "OPTIONS, GET" );
				}
				else
				{
					throw new WebException( 400, Language.InvalidRequest );
				}
			}
			else
			{
				webResource.Headers.Add( "Access-Control-Allow-Methods", "OPTIONS, GET, PATCH" );
			}

			return webResource;
		}

		protected override WebResource SerializeGet( WebRequest request )
		{
			ValidateResourcePath( request.ResourcePath.Length, 3, 7 );

			// Unparsable ids become -1, so they fail the same "less than 1" check as zero or
			// negative ids and give a 400 before any lookup.
			var mailboxId = Utilities.TryParseInt( request.ResourcePath[1] ).GetValueOrDefault( -1 );
			var messageId = Utilities.TryParseLong( request.ResourcePath[2] ).GetValueOrDefault( -1L );

			if( mailboxId < 1 || messageId < 1 )
			{
				throw new WebException( 400, Language.InvalidRequest );
			}

			using( var message = GetMessage( mailboxId, messageId ) )
			{
				// On trial, a message archived before UTC midnight thirty days ago is refused.
				// Because this check runs before routing, it also covers the attachment paths.
				if( Service.IsOnTrial() )
				{
					if( message.ArchiveInfo.ArchiveDate < DateTime.UtcNow.Date.AddDays( -30.0 ) )
					{
						throw new UserErrorException( Language.MsgArchivedOutsideTrial );
					}
				}

				var segment3 = request.ResourcePath.Length >= 4 ? request.ResourcePath[3].UrlDecode() : null;

				if( segment3 == "attachments" )
				{
					return SerializeMessageAttachments( request, mailboxId, messageId );
				}
				else if( segment3 == null )
				{
					return SerializeMessageData( request, message, mailboxId, messageId );
				}

				throw new WebException( 404, Language.ResourceNotFound );
			}
		}

		/// <summary>
		/// PATCH accepts exactly three segments; both shorter and longer paths give a 400. Success
		/// returns 204 with no body.
		/// </summary>
		protected override WebResource SerializeUpdate( WebRequest request )
		{
			if( request.ResourcePath.Length < 3 )
			{
				throw new WebException( 400, Language.IncompleteRequest );
			}

			if( request.ResourcePath.Length > 3 )
			{
				throw new WebException( 400, Language.InvalidRequest );
			}

			var mailboxId = Utilities.TryParseInt( request.ResourcePath[1] ).GetValueOrDefault( -1 );
			var messageId = Utilities.TryParseLong( request.ResourcePath[2] ).GetValueOrDefault( -1L );

			if( mailboxId < 1 || messageId < 1 )
			{
				throw new WebException( 400, Language.InvalidRequest );
			}

			Service.SetMessageProperties( mailboxId, messageId, null );

			return new WebResource { HttpReturnCode = 204 };
		}

		private IMessage GetMessage( int mailboxId, long messageId )
		{
			return EntityUtilities.GetMessage( Service, mailboxId, messageId );
		}

		private WebResource SerializeMessageData( WebRequest request, IMessage message, int mailboxId, long messageId )
		{
			// Narrows the earlier (3, 7) bounds to exactly three segments for message-level
			// requests.
			ValidateResourcePath( request.ResourcePath.Length, 3, 3 );

			// A missing action and "view" both return the message JSON with its URL; any other
			// unknown value is a 400.
			var action = request.QueryParameters["action"];

			if( action == "download" )
			{
				return SerializeMessage( request, mailboxId, messageId );
			}
			else if( action == "open" )
			{
				return SerializeMessageOpen( request, mailboxId, messageId );
			}
			else if( action == null || action == "view" )
			{
				var uri = string.Format( RestWebService.MessageUrlTemplate, mailboxId, messageId );

				return WebResource.Serialize( new MailMessage( message, uri ) );
			}

			throw new WebException( 400, Language.InvalidRequest );
		}

		private WebResource SerializeMessage( WebRequest request, int mailboxId, long messageId )
		{
			// The download name is derived from the ids, so mailbox 5 and message 42 give
			// "5-42.eml".
			var fileName = string.Format( "{0}-{1}.eml", mailboxId, messageId );

			using( var s = Service.GetMessageMimeEntityAsStream( mailboxId, messageId, false ) )
			{
				// Rewinds before copying so the whole MIME entity is sent, and the copy finishes
				// before the using block disposes the source stream.
				s.Seek( 0L, SeekOrigin.Begin );

				var webResource = new WebResource();

				s.CopyTo( (Stream)webResource.BodyStream );

				webResource.FileDownload = true;
				webResource.FileName = fileName;

				return webResource;
			}
		}

		private WebResource SerializeMessageOpen( WebRequest request, int mailboxId, long messageId )
		{
			var webResource = new WebResource();

			webResource.FileDownload = true;
			webResource.FileName = string.Format( "{0}-{1}.html", mailboxId, messageId );

			using( var s = Service.GetMessageMimeEntityAsStream( mailboxId, messageId, false ) )
			{
				s.Seek( 0L, SeekOrigin.Begin );

				s.CopyTo( (Stream)webResource.BodyStream );
			}

			return webResource;
		}

		private WebResource SerializeMessageAttachments( WebRequest request, int mailboxId, long messageId )
		{
			// Attachment paths need exactly seven segments. Segment 4 picks the lookup kind and
			// segment 5 holds its key; segment 6 is not read here.
			ValidateResourcePath( request.ResourcePath.Length, 7, 7 );

			var findClass = request.ResourcePath[4];
			// An unparsable key becomes 0 rather than an error, so "index" and "ref" lookups
			// proceed with 0.
			var findIndex = Utilities.TryParseLong( request.ResourcePath[5] ).GetValueOrDefault();
			// The decoded action is passed on unchanged; only null and "thumb" can produce a
			// response.
			var findAction = request.QueryParameters[RestWebService.UrlArgAction].UrlDecode();

			if( findClass == "index" )
			{
				using( var mimeEntity = Service.GetMessageMimeEntityAsStream( mailboxId, messageId, findIndex ) )
				{
					return SerializeSpecificAttachment( request, mimeEntity, findAction );
				}
			}
			else if( findClass == "ref" )
			{
				using( var message2 = GetMessage( mailboxId, messageId ) )
				{
					var attachments = message2.Mail.Attachments;

					if( attachments != null )
					{
						foreach( var attachment in attachments )
						{
							if( attachment.References != null )
							{
								// Only the first content-id reference of each attachment is
								// compared. The first attachment whose index equals the key and
								// whose MIME entity has data wins.
								var attachmentRefIndex = Array.Find( attachment.References, a => a is MailAttachmentRefContentId ) as MailAttachmentRefContentId;

								if( attachmentRefIndex != null && attachmentRefIndex.Index == findIndex )
								{
									var attachmentRefMimeEntity = Array.Find( attachment.References, a => a is MailAttachmentRefMimeEntity ) as MailAttachmentRefMimeEntity;

									if( attachmentRefMimeEntity != null && attachmentRefMimeEntity.MimeEntity.Data != null )
									{
										// The entity is saved into a fresh stream, which
										// SerializeSpecificAttachment rewinds and copies before
										// this stream is disposed.
										using( var memoryStream = new MSMemoryStream() )
										{
											attachmentRefMimeEntity.MimeEntity.Save( memoryStream );

											return SerializeSpecificAttachment( request, memoryStream, findAction );
										}
									}
								}
							}
						}
					}
				}
			}
			else if( findClass == "name" )
			{
				// Unlike the kind segment, the name key is URL-decoded before the exact string
				// comparison.
				var findName = request.ResourcePath[5].UrlDecode();

				using( var message2 = GetMessage( mailboxId, messageId ) )
				{
					var attachments = message2.Mail.Attachments;

					if( attachments != null )
					{
						foreach( var attachment in attachments )
						{
							if( attachment.References != null )
							{
								var attachmentRefName = Array.Find( attachment.References, a => a is MailAttachmentRefName ) as MailAttachmentRefName;

								if( attachmentRefName != null && attachmentRefName.Name == findName && attachmentRefName.MemoryStream != null )
								{
									return SerializeSpecificAttachment( request, attachmentRefName.MemoryStream, findAction );
								}
							}
						}
					}
				}
			}
			else
			{
				// An unknown lookup kind is reported as a missing resource. A known kind that
				// matches nothing falls through to the attachment-not-found error below.
				throw new WebException( 404, Language.ResourceNotFound );
			}

			throw new WebException( 404, Language.AttachmentNotFound );
		}

		private WebResource SerializeSpecificAttachment( WebRequest request, MSMemoryStream s, string item )
		{
			var webResource = new WebResource();
			webResource.FileDownload = true;

			// With no action, the full attachment is sent as generic binary. The body stream is
			// rewound after copying so it is read from the start.
			if( item == null )
			{
				webResource.ResourceIsCacheable = true;
				webResource.ContentType = "application/octet-stream";

				s.Seek( 0L, SeekOrigin.Begin );

				s.CopyTo( (Stream)webResource.BodyStream );

				webResource.BodyStream.Seek( 0L, SeekOrigin.Begin );

				return webResource;
			}
			else if( item == "thumb" )
			{
				s.Seek( 0L, SeekOrigin.Begin );

				// An attachment shorter than eight bytes is never served as a thumbnail, even if
				// its first bytes match one of the checks below.
				var buffer = new byte[8];

				if( s.Read( buffer, 0, buffer.Length ) == buffer.Length )
				{
					string contentType;

					if( buffer[0] == 0xFF && buffer[1] == 0xD8 )
					{
						contentType = "image/jpeg";

					}
					else if( buffer[0] == 'B' && buffer[1] == 'M' )
					{
						contentType = "image/bmp";
					}
					else if( buffer[0] == 'G' && buffer[1] == 'I' && buffer[2] == 'F' )
					{
						contentType = "image/gif";
					}
					else if( buffer[0] == 0x89 && buffer[1] == 'P' && buffer[2] == 'N' && buffer[3] == 'G' && buffer[4] == 0x0D && buffer[5] == 0x0A && buffer[6] == 0x1A && buffer[7] == 0x0A )
					{
						contentType = "image/png";
					}
					else
					{
						contentType = null;
					}

					// Unrecognised formats give a 404 rather than a fallback type, so only these
					// four image types are served as thumbnails.
					if( contentType != null )
					{
						webResource.ResourceIsCacheable = true;
						webResource.ContentType = contentType;

						s.Seek( 0L, SeekOrigin.Begin );

						s.CopyTo( (Stream)webResource.BodyStream );

						webResource.BodyStream.Seek( 0L, SeekOrigin.Begin );

						return webResource;
					}
				}

				throw new WebException( 404, Language.AttachmentNotFound );
			}

			// Any other action value is also a 404.
			throw new WebException( 404, Language.AttachmentNotFound );
		}
	}
}
