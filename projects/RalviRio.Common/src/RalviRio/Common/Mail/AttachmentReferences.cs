/*
 * The ways an attachment of an archived message can be found again: the parsed MIME entity itself
 * (MimeEntityReference), its ID in the archive (EidReference), its position in the message's
 * entity tree, root = 0 (IndexReference), and an entry of an embedded file container by its name,
 * with the entry's content (NameReference). The web access builds its attachment URLs from them
 * (byid, byix, byns).
 */
using System.IO;
using RalviRio.Common.Mail;

public sealed class MimeEntityReference : MailAttachmentRef
{
    public MimeEntityReference(EmailValidator mimeEntity)
    {
        MimeEntity = mimeEntity;
    }

    public EmailValidator MimeEntity { get; }
}

public sealed class EidReference : MailAttachmentRef
{
    public EidReference(int gid, long mid, long eid)
    {
        Gid = gid;
        Mid = mid;
        Eid = eid;
    }

    public int Gid { get; }

    public long Mid { get; }

    public long Eid { get; }
}

public sealed class IndexReference : MailAttachmentRef
{
    public IndexReference(int gid, long mid, int index)
    {
        Gid = gid;
        Mid = mid;
        Index = index;
    }

    public int Gid { get; }

    public long Mid { get; }

    public int Index { get; }
}

public sealed class NameReference : MailAttachmentRef
{
    public NameReference(int gid, long mid, string name, RalviRio.Core.MSMemoryStream memoryStream)
    {
        Gid = gid;
        Mid = mid;
        Name = name;
        MemoryStream = memoryStream;
    }

    public int Gid { get; }

    public long Mid { get; }

    public string Name { get; }

    public RalviRio.Core.MSMemoryStream MemoryStream { get; }
}
