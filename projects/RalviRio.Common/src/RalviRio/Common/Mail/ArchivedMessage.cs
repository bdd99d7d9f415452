/*
 * One archived message opened for display: what the archive knows of it (folder, dates, IDs), the
 * message itself as a mail model, and the parsed MIME entities the model reads from, which it owns
 * and disposes.
 */
using System;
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

    public void Dispose()
    {
        DisposeHelper.DisposeAndNull(ref _messageData);
    }
}
