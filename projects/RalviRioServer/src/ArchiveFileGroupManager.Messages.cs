/*
 * Sends plain-text notification mail. Every overload goes through InternalMessageSendPlainText,
 * which sends to the administrators when the recipient address is null or normalizes to null. The
 * bulk form loads each archived message as a MIME stream and attaches them all to one mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// Plain-text notification mail of ArchiveFileGroupManager: the members its callers use that only the other version
/// (ArchiveStore.cs) writes, and the bulk form that sends archived messages as attachments.
/// </summary>
internal sealed partial class ArchiveFileGroupManager : IDisposable, IInstanceInfo {

    public void MessageSendPlainText( string recipientEmailAddress, string subject, string bodyPlain ) {
        MessageSendPlainText( recipientEmailAddress, subject, bodyPlain, null, null, null );
    }

    public void MessageSendPlainTextErrorNotification( string bodyPlain ) {
        MessageSendPlainText( null, SR.RalviRio_ErrorNotificationSubject, bodyPlain );
    }

    public void MessageSendPlainText( string recipientEmailAddress, string subject, string bodyPlain, string attachmentFileName, string attachmentMimeType, Stream attachmentStream ) {
        MailAttachment[] attachments = null;

        // An attachment is built only when the stream, the file name and the MIME type are all
        // non-null; otherwise the mail is sent without one.
        if ( attachmentStream != null && attachmentFileName != null && attachmentMimeType != null ) {
            attachments = new MailAttachment[] { new MailAttachment( attachmentStream, attachmentFileName, attachmentMimeType ) };
        }

        InternalMessageSendPlainText( recipientEmailAddress, subject, bodyPlain, attachments );
    }

    /// <summary>
    /// Sends one mail with each of the archived messages attached as an RFC822 file ("1.eml", "2.eml", …).
    /// </summary>
    public void MessageSendPlainTextBulk( string recipientEmailAddress, string subject, string bodyPlain, MessageIdentifier[] messageIdentifiers ) {
        var attachments = new List<MailAttachment>();
        var streams = new List<MSMemoryStream>();
        try {
            // A null identifier array is treated as empty, and then the mail goes out with null
            // attachments. The streams are disposed in finally, even when retrieval or sending
            // throws.
            foreach ( MessageIdentifier message in messageIdentifiers ?? new MessageIdentifier[0] ) {
                MSMemoryStream stream = MessageRetrieveMimeStream( message.FileGroupID, message.StorageID, false, true );
                streams.Add( stream );
                attachments.Add( new MailAttachment( stream, ( attachments.Count + 1 ) + ".eml", "message/rfc822" ) );
            }
            InternalMessageSendPlainText( recipientEmailAddress, subject, bodyPlain, attachments.Count == 0 ? null : attachments.ToArray() );
        } finally {
            foreach ( MSMemoryStream stream in streams ) {
                stream.Dispose();
            }
        }
    }

    void InternalMessageSendPlainText( string recipientEmailAddress, string subject, string bodyPlain, MailAttachment[] attachments ) {
        if ( StringNormalizer.Normalize( recipientEmailAddress ) == null )
            MessageSendToAdmins( subject, bodyPlain, null, attachments, null );
        else
            MessageSend( recipientEmailAddress, subject, bodyPlain, null, attachments, null );
    }
}
