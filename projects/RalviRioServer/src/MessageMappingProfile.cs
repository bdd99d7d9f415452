/*
 * AutoMapper profile that converts mail-domain objects (addresses, attachments, messages and
 * archive records) into the REST API models. Configure registers every map on the static Mapper.
 * ApplyHeaderMappings supplies the header members shared by four message model types, which then
 * add their body members. GetAttachmentUrl builds each attachment's download identifier.
 */
using AutoMapper;
using RalviRio.RestApi.Models;
using System;
using System.Linq;
using System.Web;

internal sealed class MessageMappingProfile : Profile
{
    /// <summary>
    /// Gives this profile a fixed name that AutoMapper uses in place of the class name.
    /// </summary>
    public override string ProfileName
    {
        get { return "MessageProfile"; }
    }

    /// <summary>
    /// Picks the first reference of the highest-priority kind: Eid, then Index, then Name. For
    /// example, an attachment with IndexReference 3 and a NameReference yields "byix-3". Returns
    /// null when References is null or holds none of these kinds.
    /// </summary>
    private static string GetAttachmentUrl(MailAttachment3 attachment)
    {
        if (attachment.References != null)
        {
            var reference = attachment.References.OfType<EidReference>().FirstOrDefault();
            if (reference != null)
            {
                return $"byid-{reference.Eid}";
            }
            else
            {
                var indexReference = attachment.References.OfType<IndexReference>().FirstOrDefault();
                if (indexReference != null)
                {
                    return $"byix-{indexReference.Index}";
                }
                else
                {
                    var nameReference = attachment.References.OfType<NameReference>().FirstOrDefault();
                    if (nameReference != null)
                    {
                        // Names are URL-encoded so they fit in a URL, so "a b.pdf" becomes
                        // "byns-a+b.pdf".
                        var mappedName = HttpUtility.UrlEncode(nameReference.Name);
                        return $"byns-{mappedName}";
                    }
                }
            }
        }
        return null;
    }

    protected override void Configure()
    {
        Mapper.CreateMap<RalviRio.Common.Mail.IMailAddress, RalviRio.RestApi.Models.MailAddress>()
            .ForMember(m => m.DisplayName, map => map.MapFrom(m => m.DisplayName))
            .ForMember(m => m.EmailAddress, map => map.MapFrom(m => m.EmailAddress));

        Mapper.CreateMap<MailAttachment3, RalviRio.RestApi.Models.MailAttachment>()
            .ForMember(m => m.ContentID, map => map.MapFrom(m => m.ContentID))
            .ForMember(m => m.ContentType, map => map.MapFrom(m => m.ContentType))
            .ForMember(m => m.FileName, map => map.MapFrom(m => m.FileName))
            .ForMember(m => m.DownloadIdentifier, map => map.MapFrom(m => GetAttachmentUrl(m)));

        // Header-only model; it gets no body members.
        ApplyHeaderMappings(Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.MessageHeaderInformation>());

        ApplyHeaderMappings(Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.Message>())
            .ForMember(m => m.HtmlBody, map => map.MapFrom(m => m.GetHtmlBody()))
            .ForMember(m => m.PlainTextBody, map => map.MapFrom(m => m.GetPlainTextBody()));

        ApplyHeaderMappings(Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.MessageWithHtmlBody>())
            .ForMember(m => m.HtmlBody, map => map.MapFrom(m => m.GetHtmlBody()));

        ApplyHeaderMappings(Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.MessageWithPlainTextBody>())
            .ForMember(m => m.PlainTextBody, map => map.MapFrom(m => m.GetPlainTextBody()));

        // These models carry just one body, converted to a string with ToString, unlike the full
        // Message maps above.
        Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.MessageHtmlBody>()
            .ForMember(m => m.HtmlBody, map => map.MapFrom(m => m.GetHtmlBody().ToString()));

        Mapper.CreateMap<MailMessage2, RalviRio.RestApi.Models.MessagePlainTextBody>()
            .ForMember(m => m.PlainTextBody, map => map.MapFrom(m => m.GetPlainTextBody().ToString()));

        Mapper.CreateMap<RalviRio.Common.Types.MessageArchiveInfo, RalviRio.RestApi.Models.MessageArchiveInformation>()
            .ForMember(m => m.ArchiveDateUtc, map => map.MapFrom(m => m.ArcDateUtc))
            .ForMember(m => m.Gid, map => map.MapFrom(m => m.Gid))
            .ForMember(m => m.Mid, map => map.MapFrom(m => m.Mid))
            .ForMember(m => m.Folder, map => map.MapFrom(m => m.Folder))
            .ForMember(m => m.IsOutgoing, map => map.MapFrom(m => ((MessageFlags)m.Flags & MessageFlags.Outgoing) == MessageFlags.Outgoing));
    }

    /// <summary>
    /// Returns the same expression so callers can chain body members onto it. The constraint
    /// ensures that every target type has these header members.
    /// </summary>
    internal static IMappingExpression<MailMessage2, T> ApplyHeaderMappings<T>(IMappingExpression<MailMessage2, T> mapping)
        where T : IMessageHeaderInformation
    {
        return mapping.ForMember(m => m.Bcc, map => map.MapFrom(m => m.Bcc))
            .ForMember(m => m.Cc, map => map.MapFrom(m => m.Cc))
            .ForMember(m => m.From, map => map.MapFrom(m => m.From))
            .ForMember(m => m.Priority, map => map.MapFrom(m => m.Priority))
            .ForMember(m => m.Senders, map => map.MapFrom(m => m.Sender))
            .ForMember(m => m.Subject, map => map.MapFrom(m => m.Subject))
            .ForMember(m => m.To, map => map.MapFrom(m => m.To))
            .ForMember(m => m.Date, map => map.Ignore())
            .ForMember(m => m.Attachments, map => map.MapFrom(m => m.Attachments.Where(a => a.ContentID != null || a.FileName != null)));
    }
}
