/*
 * Every operation addresses a message by an int folderId and a long messageId. It returns the
 * message whole, with its HTML or plain-text body, or as archive or header information, and it
 * also downloads, deletes, moves or resends the message.
 */
using System.IO;
using RalviRio.RestApi.Models;

namespace RalviRio.RestApi.Services.Interfaces
{
  public interface IMessageService
  {
    Message GetMessageBySeekPath(int folderId, long messageId);
    MessageWithHtmlBody GetMessageBySeekPathWithHtmlBody(int folderId, long messageId);
    MessageWithPlainTextBody GetMessageBySeekPathWithPlainTextBody(int folderId, long messageId);
    MessageArchiveInformation GetMessageArchiveInfo(int folderId, long messageId);
    MessageHeaderInformation GetMessageHeaderInformation(int folderId, long messageId);
    MessageHtmlBody GetMessageHtmlBodyBySeekPath(int folderId, long messageId);
    MessagePlainTextBody GetMessagePlainTextBodyBySeekPath(int folderId, long messageId);
    Stream DownloadMessage(int folderId, long messageId, string exportLocation);
    void DeleteMessage(int folderId, long messageId, string exportLocation);
    /// <summary>
    /// attachmentIndex picks the attachment and fileName travels alongside; the download and delete
    /// calls also carry an exportLocation.
    /// </summary>
    Stream DownloadAttachment(int folderId, long messageId, string exportLocation, long attachmentIndex, string fileName);
    void MoveMessage(int folderId, long messageId, string destinationFolderPath);
    void SendMessageViaSmtp(int folderId, long messageId, string destinationEmailAddress, string sendFromEmailAddress, string subject);
  }
}
