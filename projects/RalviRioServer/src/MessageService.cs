/*
 * Message operations for the REST API, passed on to IRestMessageService. Reading, downloading and
 * resending are guarded by a license check first. Deleting, moving and archive-info lookups go
 * straight through. The check rejects every guarded call once the license has expired. Under a
 * trial license it also rejects messages archived before a cutoff 30 days back. The trial check
 * reads the archive date through GetMessageArchiveInfo, which is unguarded, so checking never
 * calls itself.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.RestApi.Models;
using RalviRio.RestApi.Services;

internal sealed class MessageService : IRetrieveMessageService
{
    private readonly IRestMessageService messagesRepository;
    private readonly ILicenseStatus licenseManager;

    public MessageService(IRestMessageService repository, ILicenseStatus licenseManager)
    {
        this.messagesRepository = repository;
        this.licenseManager = licenseManager;
    }

    public void DeleteMessage(int gid, long mid, string reason)
    {
        this.messagesRepository.DeleteMessage(gid, mid, reason);
    }

    public void MoveMessage(int gid, long mid, string folder)
    {
        this.messagesRepository.MoveMessage(gid, mid, folder);
    }

    public Message RetrieveMessage(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessage(gid, mid);
    }

    public MessageWithHtmlBody RetrieveMessageWithHtmlBody(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessageWithHtmlBody(gid, mid);
    }

    public MessageWithPlainTextBody RetrieveMessageWithPlainTextBody(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessageWithPlainTextBody(gid, mid);
    }

    public MessageArchiveInformation GetMessageArchiveInfo(int gid, long mid)
    {
        return this.messagesRepository.GetMessageArchiveInfo(gid, mid);
    }

    public MessageHeaderInformation GetMessageHeaderInformation(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessageHeaderInformation(gid, mid);
    }

    public MessageHtmlBody GetMessageBodyAsHtml(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessageBodyAsHtml(gid, mid);
    }

    public MessagePlainTextBody GetMessageBodyAsPlainText(int gid, long mid)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.GetMessageBodyAsPlainText(gid, mid);
    }

    public void ResendMessagesViaSmtp(ResendEnvelope resendEnvelope)
    {
        this.CheckLicenseLimitation(resendEnvelope.MessageIdentifiers);
        this.messagesRepository.SendMessagesViaSmtp(
            resendEnvelope.MessageIdentifiers,
            resendEnvelope.Recipient,
            resendEnvelope.Subject,
            resendEnvelope.Body);
    }

    public Stream DownloadMessage(int gid, long mid, string fileFormat)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.DownloadMessage(gid, mid, fileFormat);
    }

    public Stream DownloadAttachment(int gid, long mid, string attachmentType, long attachmentId, string attachmentName)
    {
        this.CheckLicenseLimitation(gid, mid);
        return this.messagesRepository.DownloadAttachment(gid, mid, attachmentType, attachmentId, attachmentName);
    }

    /// <summary>
    /// Expiry is tested before the trial limit, so an expired trial license reports LicenseExpired.
    /// </summary>
    private void CheckLicenseLimitation(int gid, long mid)
    {
        if (this.licenseManager.LicenseHasExpired())
        {
            throw new ApiException(SR.LicenseExpired, ApiErrorCode.LicenseExpired);
        }

        if (this.licenseManager.LicenseIsTrial())
        {
            this.CheckTrialLicenseLimitation(gid, mid);
        }
    }

    /// <summary>
    /// Each message is checked before anything is sent, so one message outside the trial window
    /// stops the whole resend. Under a trial license a null array throws in the loop, while other
    /// licenses pass it on unchecked.
    /// </summary>
    private void CheckLicenseLimitation(MessageIdentifier[] messages)
    {
        if (this.licenseManager.LicenseHasExpired())
        {
            throw new ApiException(SR.LicenseExpired, ApiErrorCode.LicenseExpired);
        }

        if (this.licenseManager.LicenseIsTrial())
        {
            foreach (MessageIdentifier messageIdentifier in messages)
            {
                this.CheckTrialLicenseLimitation(messageIdentifier.Gid, messageIdentifier.Mid);
            }
        }
    }

    /// <summary>
    /// With today's UTC date as D, the cutoff is midnight at the start of D−30. A message archived
    /// at 09:00 on D−30 passes, and one archived the day before is rejected. ApiExceptionHandler2
    /// reports the rejection as 403.
    /// </summary>
    private void CheckTrialLicenseLimitation(int gid, long mid)
    {
        DateTime archiveDateUtc = this.GetMessageArchiveInfo(gid, mid).ArchiveDateUtc;
        DateTime today = DateTime.UtcNow.Date;

        if (archiveDateUtc < today.AddDays(-30))
        {
            throw new ApiException(SR.MessageArchivedOutsideTrial, ApiErrorCode.MessageArchivedOutsideTrial);
        }
    }
}
