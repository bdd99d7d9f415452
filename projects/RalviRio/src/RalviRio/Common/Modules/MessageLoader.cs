using System;
using System.IO;
using System.Windows.Forms;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;

/// <summary>
/// Opens an archived message for the message inspector: the archive's information and the whole MIME entity tree
/// (with content), as the shared mail model (the server's web access does the same in its MessageOpener).
/// </summary>
internal static class MessageLoader
{
    public static ArchivedMessage OpenMessageForDisplay(SessionContext service, int gid, long mid)
    {
        MessageArchiveInfo archiveInfo;
        EmailValidator mimeEntity;
        service.MessageRetrieve(gid, mid, true, true, out archiveInfo, out mimeEntity);
        try
        {
            return new ArchivedMessage(archiveInfo, new MailMessageOnMimeEntity(gid, mid, mimeEntity), mimeEntity);
        }
        catch
        {
            DisposeHelper.DisposeAndNull(ref mimeEntity);
            throw;
        }
    }

    /// <summary>
    /// Reads the message's archive information again (it may have been moved to another folder meanwhile); true when
    /// its folder changed.
    /// </summary>
    public static bool RefreshFolderInformation(SessionContext service, ArchivedMessage message)
    {
        MessageArchiveInfo archiveInfo;
        EmailValidator mimeEntity;
        service.MessageRetrieve(message.ArchiveInfo.Gid, message.ArchiveInfo.Mid, false, false, out archiveInfo, out mimeEntity);
        DisposeHelper.DisposeAndNull(ref mimeEntity);
        if (archiveInfo == null || archiveInfo.Folder == message.ArchiveInfo.Folder)
            return false;
        message.ArchiveInfo.Folder = archiveInfo.Folder;
        return true;
    }
}

/// <summary>
/// The content of an attachment of an archived message: from its parsed MIME entity when the message was read with its
/// content, from an embedded file container's entry, else from the server by the attachment's ID.
/// </summary>
internal static class AttachmentReader
{
    public static void GetAttachmentContents(SessionContext service, MessageAttachment attachment, Stream destination)
    {
        MailAttachmentRef[] references = attachment.References ?? new MailAttachmentRef[0];
        var mimeEntity = Array.Find(references, r => r is MimeEntityReference) as MimeEntityReference;
        if (mimeEntity != null && mimeEntity.MimeEntity.Data != null)
        {
            mimeEntity.MimeEntity.GetDecodedData(destination);
            return;
        }
        var byName = Array.Find(references, r => r is NameReference) as NameReference;
        if (byName != null && byName.MemoryStream != null)
        {
            byName.MemoryStream.Position = 0;
            byName.MemoryStream.CopyTo(destination);
            return;
        }
        var byId = Array.Find(references, r => r is EidReference) as EidReference;
        if (byId != null)
        {
            using (var data = service.MessageRetrieveAttachment(byId.Gid, byId.Mid, byId.Eid))
            {
                data.Position = 0;
                data.CopyTo(destination);
            }
            return;
        }
        throw new InvalidOperationException("The attachment's content cannot be found.");
    }
}

/// <summary>
/// A file dragged out of the client: written to a temporary folder by the given writer when the drop target asks
/// for it, and handed over as a dropped file.
/// </summary>
internal sealed class FileDragData : DataObject
{
    private readonly string _fileName;
    private readonly Action<Stream> _writeContents;
    private string _path;

    public FileDragData(string fileName, Action<Stream> writeContents)
    {
        _fileName = string.IsNullOrEmpty(fileName) ? "attachment" : fileName;
        _writeContents = writeContents;
        SetData(DataFormats.FileDrop, true, new string[0]);
    }

    public override object GetData(string format, bool autoConvert)
    {
        if (format == DataFormats.FileDrop)
        {
            if (_path == null)
            {
                string directory = Path.Combine(Path.GetTempPath(), "RalviRio-Drag-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(directory);
                string path = Path.Combine(directory, PathHelper.CreateSafeFileName(_fileName));
                using (Stream stream = File.Create(path))
                    _writeContents(stream);
                _path = path;
            }
            return new[] { _path };
        }
        return base.GetData(format, autoConvert);
    }
}
