/*
 * Defines the AutoMapper maps that turn mail interfaces and archive records into REST models.
 * Every message shape shares one set of header members, applied through
 * AbstractInstanceMessageProfile, and the full-message variants then add HTML and/or plain-text
 * bodies. Attachments get a download identifier built by MapMailAttachmentDownloadIdentifier from
 * the first reference kind it finds. Archive records have their flag bits reduced to a single
 * IsOutgoing value.
 */
using System;
using System.Linq;

using AutoMapper;

using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Mapping.MappingProfiles
{
	public sealed class MessageProfile : Profile
	{

		#region Overrides of Profile

		protected override void Configure()
		{
			Mapper.CreateMap<IMailAddress, MailAddress>()
				.ForMember(r => r.DisplayName, cfg => cfg.MapFrom(i => i.DisplayName))
				.ForMember(r => r.EmailAddress, cfg => cfg.MapFrom(i => i.EmailAddress));

			Mapper.CreateMap<IMailAttachment, MailAttachment>()
				.ForMember(r => r.ContentID, cfg => cfg.MapFrom(i => i.ContentID))
				.ForMember(r => r.ContentType, cfg => cfg.MapFrom(i => i.ContentType))
				.ForMember(r => r.FileName, cfg => cfg.MapFrom(i => i.FileName))
				.ForMember(r => r.DownloadIdentifier, cfg => cfg.MapFrom(i => MapMailAttachmentDownloadIdentifier(i)));

			#region MessageHeaderInformation

			AbstractInstanceMessageProfile<MessageHeaderInformation>(
				Mapper.CreateMap<IMailMessage, MessageHeaderInformation>());

			#endregion

			#region Message

			// The shared helper returns the same mapping expression, so the body members are
			// chained onto the map that already carries the header members.
			AbstractInstanceMessageProfile<Message>(
				Mapper.CreateMap<IMailMessage, Message>())
				.ForMember(r => r.HtmlBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsHtml());
				})
				.ForMember(r => r.PlainTextBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsPlainText());
				});

			#endregion

			#region MessageWithHtmlBody

			AbstractInstanceMessageProfile<MessageWithHtmlBody>(
				Mapper.CreateMap<IMailMessage, MessageWithHtmlBody>())
				.ForMember(r => r.HtmlBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsHtml());
				});

			#endregion

			#region MessageWithPlainTextBody

			AbstractInstanceMessageProfile<MessageWithPlainTextBody>(
				Mapper.CreateMap<IMailMessage, MessageWithPlainTextBody>())
				.ForMember(r => r.PlainTextBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsPlainText());
				});

			#endregion

			#region MessageHtmlBody

			// Unlike Message, this body-only shape maps just the converted string and none of the
			// header members.
			Mapper.CreateMap<IMailMessage, MessageHtmlBody>()
				.ForMember(r => r.HtmlBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsHtml().ToString());
				});

			#endregion

			#region MessagePlainTextBody

			Mapper.CreateMap<IMailMessage, MessagePlainTextBody>()
				.ForMember(r => r.PlainTextBody, cfg =>
				{
					cfg.MapFrom(i => i.GetContentAsPlainText().ToString());
				});

			#endregion

			#region MessageArchiveInformation
			Mapper.CreateMap<MessageArchiveInfo, MessageArchiveInformation>()
				.ForMember(r => r.ArchiveDateUtc, cfg => cfg.MapFrom(i => i.ArchiveDateUTC))
				.ForMember(r => r.Gid, cfg => cfg.MapFrom(i => i.GID))
				.ForMember(r => r.Mid, cfg => cfg.MapFrom(i => i.MID))
				.ForMember(r => r.Folder, cfg => cfg.MapFrom(i => i.Folder))
				.ForMember(r => r.IsOutgoing, cfg => cfg.MapFrom(i => (i.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing))
				;
			#endregion

		}

		#endregion

		#region Private

		/// <summary>
		/// The IMessageHeaderInformation constraint is what lets these member lambdas compile for
		/// any destination shape. Date is ignored, so mapping never sets it.
		/// </summary>
		internal static IMappingExpression<IMailMessage, TMessageHeaderInformation>
			AbstractInstanceMessageProfile<TMessageHeaderInformation>(
			IMappingExpression<IMailMessage, TMessageHeaderInformation> mappingExpression
			)
			where TMessageHeaderInformation : IMessageHeaderInformation
		{
			return mappingExpression
				.ForMember(r => r.Bcc, cfg => cfg.MapFrom(i => i.Bcc))
				.ForMember(r => r.Cc, cfg => cfg.MapFrom(i => i.Cc))
				.ForMember(r => r.From, cfg => cfg.MapFrom(i => i.From))
				.ForMember(r => r.Priority, cfg => cfg.MapFrom(i => i.Priority))
				.ForMember(r => r.Senders, cfg => cfg.MapFrom(i => i.Senders))
				.ForMember(r => r.Subject, cfg => cfg.MapFrom(i => i.Subject))
				.ForMember(r => r.To, cfg => cfg.MapFrom(i => i.To))
				.ForMember(r => r.Date, opt => opt.Ignore())
				.ForMember(r => r.Attachments, cfg => cfg.MapFrom(i => i.Attachments));
		}

		/// <summary>
		/// Reference kinds are checked in a fixed priority: EID first, then index, then name, and
		/// only the first reference of the winning kind is used. For example, a list holding an
		/// index reference of 3 and a name reference gives "attchmentRef_idx_3". The method returns
		/// null when References is null, or when the list holds none of these three kinds.
		/// </summary>
		private static string MapMailAttachmentDownloadIdentifier(IMailAttachment arg)
		{
			if (arg.References != null)
			{
				var eidReferences = arg.References.OfType<RefAttachmentEID>().FirstOrDefault();
				if (eidReferences != null)
				{
					return string.Format(
						"attchmentRef_eid_{0}", eidReferences.Eid);
				}

				var indexReference = arg.References.OfType<RefAttachmentIndex>().FirstOrDefault();
				if (indexReference != null)
				{
					return string.Format(
						"attchmentRef_idx_{0}", indexReference.Index);
				}

				var namedReference = arg.References.OfType<RefAttachmentName>().FirstOrDefault();
				if (namedReference != null)
				{
					// UrlEncode escapes characters that are not allowed in a URL. For example, "a
					// b.pdf" yields "attchmentRef_name_a+b.pdf".
					string urlSafe = System.Web.HttpUtility.UrlEncode(namedReference.Name);
					return "attchmentRef_name_" + urlSafe;
				}
			}

			return null;
		}

		#endregion

	}
}
