/*
 * One archived message opened for display: what the archive knows of it (folder, dates, IDs), the
 * message itself as a mail model, and the parsed MIME entities the model reads from, which it owns
 * and disposes.
 */
using System;
using System.Text;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;

public sealed class ArchivedMessage : IDisposable
{
    private EmailValidator _messageData;

    public ArchivedMessage(MessageArchiveInfo archiveInfo, IMailMessage mail, EmailValidator messageData)
    {
        ArchiveInfo = archiveInfo;
        Mail = mail;
        _messageData = messageData;
    }

    public MessageArchiveInfo ArchiveInfo { get; }

    public IMailMessage Mail { get; }

    /// <summary>
    /// Whether a part of the message could not be read back from the archive (header or content missing).
    /// </summary>
    public bool HasErrors
    {
        get { return _messageData != null && _messageData.RecursiveHasErrors(); }
    }

    /// <summary>
    /// The message's internet headers as text, after the archive's dates of it in the given time zone.
    /// </summary>
    public string Dump(TimeZoneInfo timeZoneInfo)
    {
        var text = new StringBuilder();
        if (ArchiveInfo != null)
        {
            text.Append("Sent: ").Append(TimeZoneInfo.ConvertTimeFromUtc(ArchiveInfo.DateUtc, timeZoneInfo)).Append("\r\n");
            text.Append("Archived: ").Append(TimeZoneInfo.ConvertTimeFromUtc(ArchiveInfo.ArcDateUtc, timeZoneInfo)).Append("\r\n");
            text.Append("\r\n");
        }
        text.Append(Mail != null ? Mail.InternetMessageHeaders : null);
        return text.ToString();
    }

    public void Dispose()
    {
        DisposeHelper.DisposeAndNull(ref _messageData);
    }
}
