/*
 * MessageAttachmentProvider copies an attachment's bytes into a caller's stream. It tries the
 * attachment's references in a fixed priority and uses the first kind that can supply data. It
 * throws if no reference yields anything.
 */
using System;
using System.IO;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using RalviRio.Core;

using dm = PortableInterfaces;
using dy = PortableUtility;


namespace RalviRio.Common.ClientLogic
{
	public static class MessageAttachmentProvider
	{
		public static void GetAttachment( IRalviRioService service, IMailAttachment attachment, Stream stream )
		{
			if ( attachment == null )
			{
				throw new ArgumentNullException( "attachment" );
			}
			if ( stream == null )
			{
				throw new ArgumentNullException( "stream" );
			}

			if ( attachment.References != null )
			{
				// Each lookup takes the first reference of that type, so only one reference of
				// each kind is ever considered.
				RalviRioAttachmentRef mssmtpattachref = Array.Find( attachment.References, ( o ) => o is RalviRioAttachmentRef ) as RalviRioAttachmentRef;
				MSArchiveAttachmentRef archattachref = Array.Find( attachment.References, ( o ) => o is MSArchiveAttachmentRef ) as MSArchiveAttachmentRef;
				MIMEAttachmentRef attref = Array.Find( attachment.References, ( o ) => o is MIMEAttachmentRef ) as MIMEAttachmentRef;

				// A RalviRioAttachmentRef takes precedence over all others and fetches the MIME
				// data from the service using its Gid, Mid and Eid. The stream returned is
				// disposed after copying.
				if ( mssmtpattachref != null )
				{
					using ( MSMemoryStream ms = service.GetMimeMessageForEntry( mssmtpattachref.Gid, mssmtpattachref.Mid, mssmtpattachref.Eid ) )
					{
						// The stream is rewound before copying so the whole content is sent,
						// whatever its position was.
						ms.Seek( 0, SeekOrigin.Begin );
						IO.Utility.CopyStreamToStream( ms, stream );
					}
					return;
				}
				if ( archattachref != null && archattachref.MimeEntity != null && archattachref.MimeEntity.Data != null )
				{
					archattachref.MimeEntity.WriteToStream( stream );
					return;
				}
				if ( attref != null && attref.MemoryStream != null )
				{
					// The attachment's own memory stream is rewound, so its position changes as a
					// side effect.
					attref.MemoryStream.Seek( 0, SeekOrigin.Begin );
					IO.Utility.CopyStreamToStream( attref.MemoryStream, stream );
					return;
				}
			}

			// This is reached both when References is null and when no reference has usable data.
			throw new Exception( "Attachment reference could not be processed or no attachment data returned" );
		}

	}
}
