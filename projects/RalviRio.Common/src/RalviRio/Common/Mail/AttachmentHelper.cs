/*
 * The attachments of a message that have a file name (the ones a reader can open or save), in the
 * message's order; an empty array where there are none.
 */
using System;
using RalviRio.Common.Mail;

public static class AttachmentHelper
{
    public static IMailAttachment[] GetAttachmentsWithFileName(IMailMessage mail)
    {
        if (mail == null || mail.Attachments == null)
        {
            return new IMailAttachment[0];
        }
        return Array.FindAll(mail.Attachments, attachment => attachment.FileName != null);
    }
}
