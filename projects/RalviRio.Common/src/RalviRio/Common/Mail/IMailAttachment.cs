/*
 * Describes a mail attachment by file name, content ID, content type and references.
 */
namespace RalviRio.Common.Mail
{
  public interface IMailAttachment
  {
    string FileName { get; }
    string ContentID { get; }
    string ContentType { get; }
    MailAttachmentRef[] References { get; }
  }
}
