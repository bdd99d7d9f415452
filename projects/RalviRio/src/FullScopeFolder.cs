/*
 * Base export scope that turns a subclass's message list into a tree of virtual folders and files,
 * then writes each file out as MIME (.eml) or Outlook MSG content. CreateVirtualFolder calls
 * BuildMessageList and mirrors each message's folder path under a root named by GetDisplayText. It
 * attaches the message key to each file so that CopyVirtualFile can later fetch the message from
 * the host service. The Format value picks the file extension, the display wording and the copy
 * path. Flat, EscapeFolderNames and MailSigner control folder layout, name escaping and optional
 * detached signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalviRio;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;

internal abstract class FullScopeFolder : ExportScope
{
    // Fields

    private bool flat;
    private bool escapeFolderNames;
    private MailSigner mailSigner;

    // Methods

    protected abstract MessageKeyList BuildMessageList();

    public FullScopeFolder(IServerContext host)
        : base(host)
    {
        // Escaping is on by default, so folder names lose any characters listed in
        // PathHelper2.InvalidChars unless a caller turns it off.
        this.EscapeFolderNames = true;
    }

    public bool Flat { get { return flat; } set { flat = value; } }

    public bool EscapeFolderNames { get { return escapeFolderNames; } set { escapeFolderNames = value; } }

    public MailSigner MailSigner { get { return mailSigner; } set { mailSigner = value; } }

    public override void Initialize()
    {
        base.Initialize();
    }

    public override void Uninitialize()
    {
        base.Uninitialize();
    }

    public override VirtualFolder CreateVirtualFolder()
    {
        MessageKeyList messageList = this.BuildMessageList();
        if (messageList == null)
            throw new InvalidOperationException("messageList is null");

        VirtualFolder rootFolder = new VirtualFolder();
        rootFolder.Name = this.GetDisplayText();

        // Maps a message's folder key to its resolved leaf folder, so each distinct folder path is
        // split and walked only once. In flat mode nothing is cached and every message goes to the
        // root.
        Dictionary<string, VirtualFolder> folderCache = new Dictionary<string, VirtualFolder>();
        foreach (ItemProviderData message in messageList)
        {
            VirtualFolder targetFolder;
            // Messages with a null folder skip the cache and land in the root.
            if (message.Folder != null && folderCache.ContainsKey(message.Folder))
            {
                targetFolder = folderCache[message.Folder];
            }
            else
            {
                targetFolder = rootFolder;
                if (!this.flat && message.Folder != null)
                {
                    string[] pathSegments = FolderPathHelper.ToPath(message.Folder);
                    // For the Home product type the first path segment is dropped: a path [a, b,
                    // c] yields folders b/c there, and a/b/c otherwise.
                    int firstSegment = ProductInfo.ProductType == ProductType.Home ? 1 : 0;
                    for (int index = firstSegment; index < pathSegments.Length; index++)
                    {
                        string folderName;
                        if (this.EscapeFolderNames)
                        {
                            StringBuilder escapedName = new StringBuilder();
                            foreach (char character in pathSegments[index])
                            {
                                // Each listed character is replaced by an underscore; for example,
                                // "a:b" becomes "a_b" if ':' is in the list.
                                if (Array.IndexOf(PathHelper2.InvalidChars, character) == -1)
                                    escapedName.Append(character);
                                else
                                    escapedName.Append('_');
                            }
                            folderName = escapedName.ToString();
                        }
                        else
                            folderName = pathSegments[index];

                        // An existing child with that name is reused, so folder keys that escape
                        // to the same name share one virtual folder.
                        VirtualFolder subFolder = targetFolder.FindFolder(folderName);
                        if (subFolder == null)
                        {
                            subFolder = new VirtualFolder();
                            subFolder.Name = folderName;
                            targetFolder.Folders.Add(subFolder);
                            subFolder.ParentFolder = targetFolder;
                        }
                        targetFolder = subFolder;
                    }
                    // Cached after the walk; if every segment was skipped, the root itself is
                    // cached for that key.
                    folderCache[message.Folder] = targetFolder;
                }
            }

            VirtualFile file = new VirtualFile();
            // Any format other than "MSG" gives .eml. For example, Gid 3 and Mid 17 in MSG format
            // produce message-3-17.msg.
            string extension = this.Format == "MSG" ? ".msg" : ".eml";
            file.Name = String.Format("message-{0}-{1}{2}", message.Gid, message.Mid, extension);
            // The message key is kept on the file; CopyVirtualFile casts it back to
            // ItemProviderData.
            file.ProviderData = message;
            file.Type = "message/rfc822";
            targetFolder.Files.Add(file);
        }
        return rootFolder;
    }

    public override void CopyVirtualFile(VirtualFile source, string destination)
    {
        ItemProviderData message = (ItemProviderData)source.ProviderData;

        // Non-MSG formats copy the retrieved MIME stream as it is; the MSG path below converts it
        // first.
        if (this.Format != "MSG")
        {
            using (MSMemoryStream mimeStream = this.Host.Service.MessageRetrieveMimeStream(message.Gid, message.Mid, true))
            {
                // Rewind before reading; signing consumes the whole stream, so it is rewound again
                // before the file copy.
                mimeStream.Seek(0L, SeekOrigin.Begin);
                if (this.MailSigner != null)
                {
                    // The signature is written to a sibling file whose path is the destination
                    // with .sig appended.
                    this.MailSigner.SignAndSaveSignature(StreamCopier.ToByteArray(mimeStream), destination + ".sig");
                    mimeStream.Seek(0L, SeekOrigin.Begin);
                    Logger.Info("Saved signature for message $:$ at $", new object[] { message.Gid, message.Mid, destination + ".sig" });
                }
                using (FileStream fileStream = FileOpener.OpenCreate(destination))
                    StreamCopier.CopyToEnd(mimeStream, fileStream);
            }
            Logger.Info("Materialized message $:$ as RFC822 file at $", new object[] { message.Gid, message.Mid, destination });
            return;
        }

        using (MSMemoryStream mimeStream = this.Host.Service.MessageRetrieveMimeStream(message.Gid, message.Mid, false))
        {
            mimeStream.Seek(0L, SeekOrigin.Begin);
            // The converter receives the major version reported for the installed Outlook.
            using (MSMemoryStream msgStream = OutlookMsgConverter.ToOutlookMsg((Stream)mimeStream, OutlookInstallation.GetOutlookVersion().Major))
            {
                msgStream.Seek(0L, SeekOrigin.Begin);
                if (this.MailSigner != null)
                {
                    this.MailSigner.SignAndSaveSignature(StreamCopier.ToByteArray(msgStream), destination + ".sig");
                    msgStream.Seek(0L, SeekOrigin.Begin);
                    Logger.Info("Saved signature for message $:$ at $", new object[] { message.Gid, message.Mid, destination + ".sig" });
                }
                using (Stream fileStream = FileOpener.OpenCreate(destination))
                    StreamCopier.CopyToEnd(msgStream, fileStream);
            }
            Logger.Info("Materialized message $:$ as Outlook MSG file at $", new object[] { message.Gid, message.Mid, destination });
        }
    }

    protected string BuildDisplayText(string name)
    {
        // MSG gets its own wording; every other format is described as EML files.
        if (this.Format == "MSG")
            return SR.ScopeDisplayMsgFiles(name);
        return SR.ScopeDisplayEmlFiles(name);
    }
}
