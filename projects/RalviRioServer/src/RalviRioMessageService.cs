/*
 * Serves the REST layer's message operations by calling the archive server reached through an
 * IServerHandle and shaping the results with AutoMapper's static Mapper. Most reads open an
 * ArchivedMessage through GetMessageContainer and map from its Mail inside a using block, so the
 * container is disposed before the mapped result is returned. Archive-info and header reads call
 * MessageRetrieve directly instead. Downloads return streams rewound to position zero and do not
 * dispose them. Delete, move and bulk send go straight to the server after argument checks or
 * identifier mapping.
 */
using AutoMapper;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.RestApi.Models;
using System;
using System.IO;
using System.Linq;

/// <summary>
/// Provides access to archived messages and their attachments.
/// </summary>
internal sealed class RalviRioMessageService : IRestMessageService
{
    /// <summary>
    /// Every server call goes through this handle's Server property; the handle is stored as given
    /// and never replaced.
    /// </summary>
    private readonly IServerHandle ralviRioServiceManager;

    public RalviRioMessageService(IServerHandle ralviRioServiceManager)
    {
        this.ralviRioServiceManager = ralviRioServiceManager;
    }

    /// <summary>
    /// Maps the mail first and then overwrites Date with the archive's UTC date, so the archive
    /// timestamp always wins over any date the mapping set.
    /// </summary>
    private T MapFromContainer<T>(ArchivedMessage container) where T : IMessageHeaderInformation
    {
        T message = Mapper.Map<T>(container.Mail);
        message.Date = container.ArchiveInfo.DateUtc;
        return message;
    }

    /// <summary>
    /// Mapping has to finish inside the using block, because the container is disposed as soon as
    /// the method returns.
    /// </summary>
    private T GetMessage<T>(int gid, long mid) where T : IMessageHeaderInformation
    {
        using (ArchivedMessage container = GetMessageContainer(gid, mid))
        {
            return this.MapFromContainer<T>(container);
        }
    }

    public Message GetMessage(int gid, long mid)
    {
        return this.GetMessage<Message>(gid, mid);
    }

    public MessageWithHtmlBody GetMessageWithHtmlBody(int gid, long mid)
    {
        return this.GetMessage<MessageWithHtmlBody>(gid, mid);
    }

    public MessageWithPlainTextBody GetMessageWithPlainTextBody(int gid, long mid)
    {
        return this.GetMessage<MessageWithPlainTextBody>(gid, mid);
    }

    public MessageArchiveInformation GetMessageArchiveInfo(int gid, long mid)
    {
        // Only archiveInfo is mapped; messageData is received but never used.
        RalviRio.Common.Types.MessageArchiveInfo archiveInfo;
        EmailValidator messageData;
        ralviRioServiceManager.Server.MessageRetrieve(gid, mid, false, false, out archiveInfo, out messageData);
        return Mapper.Map<MessageArchiveInformation>(archiveInfo);
    }

    public MessageHeaderInformation GetMessageHeaderInformation(int gid, long mid)
    {
        RalviRio.Common.Types.MessageArchiveInfo archiveInfo;
        EmailValidator messageData;
        // Unlike GetMessageArchiveInfo, this passes true as the third argument, and then builds
        // the container by hand from the returned data instead of using GetMessageContainer.
        ralviRioServiceManager.Server.MessageRetrieve(gid, mid, true, false, out archiveInfo, out messageData);
        MailMessage2 mail = new MessageReferenceImpl(gid, mid, messageData);
        ArchivedMessage container = new ArchivedMessage(archiveInfo, mail, messageData);
        return this.MapFromContainer<MessageHeaderInformation>(container);
    }

    public MessageHtmlBody GetMessageBodyAsHtml(int gid, long mid)
    {
        using (ArchivedMessage container = GetMessageContainer(gid, mid))
        {
            return Mapper.Map<MessageHtmlBody>(container.Mail);
        }
    }

    public MessagePlainTextBody GetMessageBodyAsPlainText(int gid, long mid)
    {
        using (ArchivedMessage container = GetMessageContainer(gid, mid))
        {
            return Mapper.Map<MessagePlainTextBody>(container.Mail);
        }
    }

    public void DeleteMessage(int gid, long mid, string reason)
    {
        // A reason is required only when auditing is enabled for MessageDelete; with auditing off,
        // an empty or whitespace reason is passed on to the server.
        if (string.IsNullOrWhiteSpace(reason) && ralviRioServiceManager.Server.AuditEnabled(RalviRio.Common.Types.AuditEventType.MessageDelete))
        {
            throw new ApiException(RalviRio.RestApi.DataAccess.SR.ParameterNotNullOrEmpty("reason"), ApiErrorCode.BadRequest);
        }

        ralviRioServiceManager.Server.MessageDelete(gid, mid, reason);
    }

    public Stream DownloadMessage(int gid, long mid, string fileFormat)
    {
        // The format check is exact and case-sensitive, so "EML" or "Msg" is rejected with
        // ArgumentOutOfRangeException before the server is contacted.
        if (fileFormat != "eml" && fileFormat != "msg")
        {
            throw new ArgumentOutOfRangeException("fileFormat", RalviRio.RestApi.DataAccess.SR.InvalidParameterValue2Options("fileFormat", "eml", "msg"));
        }

        MSMemoryStream mimeStream = ralviRioServiceManager.Server.MessageRetrieveMimeStream(gid, mid, false);
        mimeStream.Seek(0L, SeekOrigin.Begin);

        // For "eml" the rewound MIME stream is returned as is. For "msg" it is converted into a
        // new MemoryStream, and the finally block disposes the MIME stream even if conversion
        // throws.
        if (fileFormat != "msg")
        {
            return mimeStream;
        }

        Stream msgStream = new MemoryStream();
        try
        {
            MsgConverter.ToOutlookMsg(mimeStream, 0, msgStream);
            msgStream.Seek(0L, SeekOrigin.Begin);
        }
        finally
        {
            mimeStream.Dispose();
        }

        return msgStream;
    }

    public Stream DownloadAttachment(int gid, long mid, string attachmentType, long attachmentId, string attachmentName)
    {
        Stream stream = null;

        // Three lookup modes: byid asks the server directly, byix matches the attachment's
        // IndexReference against attachmentId, and byns compares the normalized name. Any other
        // value throws.
        switch (attachmentType)
        {
            case "byid":
                stream = ralviRioServiceManager.Server.MessageRetrieveAttachment(gid, mid, attachmentId);
                break;

            case "byix":
                using (ArchivedMessage container = GetMessageContainer(gid, mid))
                {
                    MailAttachment3[] attachments = container.Mail.Attachments;
                    if (attachments != null)
                    {
                        // The loop does not stop at the first match, so if several attachments
                        // match, the stream from the last one is kept.
                        foreach (MailAttachment3 attachment in attachments)
                        {
                            IndexReference indexReference = attachment.References?.OfType<IndexReference>().FirstOrDefault();
                            if (indexReference != null && indexReference.Index == attachmentId)
                            {
                                MimeEntityReference mimeReference = attachment.References.OfType<MimeEntityReference>().FirstOrDefault();
                                // A matching index whose MIME entity has no Data leaves stream
                                // null, and the method then returns null.
                                if (mimeReference?.MimeEntity.Data != null)
                                {
                                    stream = new MSMemoryStream();
                                    mimeReference.MimeEntity.GetDecodedData(stream);
                                }
                            }
                        }
                    }
                }
                break;

            case "byns":
                // The requested name is normalized before the comparison; the stored
                // NameReference.Name is compared with == as it is.
                string normalizedName = StringNormalizer.Normalize(attachmentName);
                using (ArchivedMessage container = GetMessageContainer(gid, mid))
                {
                    MailAttachment3[] attachments = container.Mail.Attachments;
                    if (attachments != null)
                    {
                        foreach (MailAttachment3 attachment in attachments)
                        {
                            NameReference nameReference = attachment.References?.OfType<NameReference>().FirstOrDefault();
                            if (nameReference?.Name == normalizedName && nameReference?.MemoryStream != null)
                            {
                                stream = nameReference.MemoryStream;
                            }
                        }
                    }
                }
                break;

            default:
                throw new ArgumentOutOfRangeException("attachmentType", RalviRio.RestApi.DataAccess.SR.InvalidParameterValue3Options("attachmentType", "byid", "byix", "byns"));
        }

        // Null means no attachment matched in byix or byns mode; only a non-null stream is
        // rewound.
        if (stream != null)
        {
            stream.Seek(0L, SeekOrigin.Begin);
        }

        return stream;
    }

    public void MoveMessage(int gid, long mid, string folder)
    {
        ralviRioServiceManager.Server.MessageMove(gid, mid, folder);
    }

    public void SendMessagesViaSmtp(RalviRio.RestApi.Models.MessageIdentifier[] messageIdentifiers, string recipient, string subject, string body)
    {
        // Each REST identifier is mapped to the common MessageIdentifier type one by one before a
        // single bulk send.
        RalviRio.Common.Types.MessageIdentifier[] identifiers = messageIdentifiers
            .Select(x => Mapper.Map<RalviRio.Common.Types.MessageIdentifier>(x))
            .ToArray();

        ralviRioServiceManager.Server.MessageSendBulk(recipient, subject, body, identifiers);
    }

    /// <summary>
    /// Shared opener for the reads that need a full message; callers own the returned container and
    /// dispose it.
    /// </summary>
    private ArchivedMessage GetMessageContainer(int gid, long mid)
    {
        return MessageOpener.OpenMessageForDisplay(ralviRioServiceManager.Server, gid, mid);
    }
}
