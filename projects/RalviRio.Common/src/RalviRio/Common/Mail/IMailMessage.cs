/*
 * Exposes a mail message as read-only addresses, subject, priority and body format, with the text
 * and HTML bodies fetched through separate methods.
 */
using System;

namespace RalviRio.Common.Mail
{
  public interface IMailMessage
  {
    DateTime? SupposedDateUtc { get; }
    IMailAddress[] Sender { get; }
    IMailAddress[] From { get; }
    IMailAddress[] To { get; }
    IMailAddress[] Cc { get; }
    IMailAddress[] Bcc { get; }
    string Subject { get; }
    int Priority { get; }
    MailBodyFormat BodyFormat { get; }

    MailBody GetPlainTextBody();
    MailBody GetHtmlBody();

    IMailAttachment[] Attachments { get; }
    string InternetMessageHeaders { get; }
  }
}
