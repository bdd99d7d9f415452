/*
 * Implements IMessageStore as a write-only target that packs each message into a signed envelope
 * inside a zip export. Connect must run first: it saves the credential's certificate as a DER .cer
 * file in the target folder and opens a ZipExportWriter, using one shared timestamp for both.
 * CreateFolder builds ExportFolder keys whose first level under the root gives the archive name
 * and whose deeper levels give the folder path. SelectFolder picks one of these keys.
 * CreateMessage then hashes the message, reads its RalviRio headers, signs the metadata and writes
 * an envelope mail carrying the original as an attachment and the metadata as JSON. Reading,
 * enumeration, deletion and purge throw NotSupportedException.
 */
using RalviRio.Common.Types;
using Rebex.Mail;
using Rebex.Security.Certificates;
using System;
using System.IO;
using System.Security.Cryptography;

internal sealed class CloudExportMailbox : IMessageStore, IDisposable
{
    private readonly ExportProfile2 profile;
    private readonly UserInfoList users;

    /// <summary>
    /// Null until Connect runs; CreateMessage refuses to work while it is null.
    /// </summary>
    private ZipExportWriter targetZip;
    private const string ralviRioSignedEnvelopeHeader = "X-RalviRio-SignedEnvelope";
    /// <summary>
    /// Created on first use by GetHasher, reused for every message, and released in Dispose.
    /// </summary>
    private HashAlgorithm hashAlgorithm;

    public CloudExportMailbox(ExportProfile2 profile, UserInfoList users)
    {
        this.users = users;
        this.profile = profile;
    }

    public StoreCapabilities SupportMask
    {
        get { return StoreCapabilities.None; }
    }


    public void Connect()
    {
        // One UtcNow value feeds both the 14-digit yyyyMMddHHmmss part of the certificate file
        // name and the zip writer, so the .cer file and the zip files carry the same timestamp.
        DateTime dt = DateTime.UtcNow;
        var exportDateString = dt.ToString("yyyyMMddHHmmss");
        var credential = profile.ProfileHost.Service.CredentialGet(profile.CredentialId.Value).SettingAs<CredentialSettings2>();
        string fileNamePrefix = GetFilenamePrefixFromScope(profile.Scope);
        string certificateFileName = Path.Combine(profile.TargetFolder, fileNamePrefix + "-" + exportDateString + ".cer");

        credential.Certificate.Save(certificateFileName, CertificateFormat.Der);
        targetZip = new ZipExportWriter(profile.TargetFolder, dt, fileNamePrefix, profile.MaxZipFileSizeMB, profile.Password);
    }

    public void Dispose()
    {
        // Nulling the field after disposal makes a second Dispose call skip this block.
        if (hashAlgorithm != null)
        {
            hashAlgorithm.Dispose();
            hashAlgorithm = null;
        }
        DisposeHelper.DisposeAndNull(ref targetZip);
    }

    public bool IsReady
    {
        get { return true; }
    }

    public FolderNode GetFolders()
    {
        throw new NotSupportedException();
    }

    public object CreateFolder(object parentKey, string name)
    {
        // A null parent creates the root, which has an empty archive name and an empty path; all
        // other folders are created from an existing ExportFolder key.
        if (parentKey == null)
        {
            return new ExportFolder() { ArchiveName = String.Empty, FolderPath = Array.Empty<string>(), IsRoot = true };
        }
        else
        {
            var parent = parentKey as ExportFolder;
            return parent.AddFolder(name);
        }
    }

    private ExportFolder currentFolder;

    public void SelectFolder(object key)
    {
        if (key == null)
        {
            throw new ArgumentNullException("key");
        }

        ExportFolder f = key as ExportFolder;

        if (f == null)
        {
            throw new InvalidOperationException(String.Format("{0} is of wrong type {1}", "key", key.GetType()));
        }

        currentFolder = f;
    }

    public bool IsReadOnlyFolder
    {
        get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Example: root.AddFolder("arch") gives ArchiveName "arch" and FolderPath []; calling
    /// AddFolder("Inbox") on that gives "arch" and ["Inbox"]; then AddFolder("Sub") gives "arch"
    /// and ["Inbox","Sub"].
    /// </summary>
    private class ExportFolder
    {
        public string ArchiveName { get; set; }

        public string[] FolderPath { get; set; }

        public bool IsRoot { get; set; }

        public ExportFolder AddFolder(string folderName)
        {
            ExportFolder newFolder = new ExportFolder() { IsRoot = false };
            if (IsRoot)
            {
                newFolder.ArchiveName = folderName;
                newFolder.FolderPath = Array.Empty<string>();
            }
            else
            {
                newFolder.ArchiveName = ArchiveName;
                // A new array is built each time, so the child's path never shares storage with
                // the parent's.
                newFolder.FolderPath = new string[FolderPath.Length + 1];
                Array.Copy(FolderPath, newFolder.FolderPath, FolderPath.Length);
                newFolder.FolderPath[FolderPath.Length] = folderName;
            }

            return newFolder;
        }
    }

    public void CreateMessage(Stream stream, DateTime? internalDate)
    {
        // The stream is read several times (hash, header parse, attachment) and rewound between
        // reads, which needs seeking.
        if (!stream.CanSeek)
        {
            throw new InvalidOperationException("Stream must be seekable.");
        }

        if (targetZip == null)
        {
            throw new InvalidOperationException("Mailbox needs to be connected first.");
        }

        // The record name is the file name of the underlying FileStream, so any other stream type
        // is rejected here, before any reading.
        string recordName = GetNameFromStream(stream);
        stream.Seek(0, SeekOrigin.Begin);

        // SHA-256 of the whole message; its 32 bytes become a 44-character Base64 string.
        string contentHash = Convert.ToBase64String(this.GetHasher().ComputeHash(stream));
        stream.Seek(0, SeekOrigin.Begin);

        MessageHeader headers = MessageHeader.ParseFromStream(stream);
        if (!headers.XRalviRioArcDate.HasValue)
        {
            throw new InvalidOperationException("Message must be retrieved with the X-RalviRio-ArcDate header.");
        }

        if (!headers.XRalviRioDate.HasValue)
        {
            throw new InvalidOperationException("Message must be retrieved with the X-RalviRio-Date header.");
        }

        if (!headers.XRalviRioFlags.HasValue)
        {
            throw new InvalidOperationException("Message must be retrieved with the X-RalviRio-Flags header.");
        }

        // Rewind again so the attachment embeds the full message, not what the header parse left
        // behind.
        stream.Seek(0, SeekOrigin.Begin);

        // Reads currentFolder, so SelectFolder must have been called first.
        var metadata = new MessageMetadata()
        {
            ArchiveName = currentFolder.ArchiveName,
            ArchiveDate = headers.XRalviRioArcDate.Value,
            MessageDate = headers.XRalviRioDate.Value,
            Folder = currentFolder.FolderPath,
            Sent = FlagsHelper.IsSet(headers.XRalviRioFlags.Value, MessageFlags.Outgoing),
            ContentHash = contentHash
        };

        // The archive name is looked up as a user name; with no matching user, PrimaryMailAddress
        // stays unset.
        UserInfo user = users.FindByUserName(currentFolder.ArchiveName);
        if (user != null)
        {
            //There could be multiple mailaddresses available
            metadata.PrimaryMailAddress = user.GetPrimaryEmailAddress(false);
        }

        //sign
        metadata.Signature = profile.SignData(metadata.GetSignedData());

        MailMessage metadataTargetMessage = new MailMessage()
        {
            Subject = "RalviRio Import Message - " + recordName
        };

        metadataTargetMessage.Headers.Add(ralviRioSignedEnvelopeHeader, "true");

        metadataTargetMessage.Attachments.Add(new Attachment(stream, "Embedded RalviRio Mail", "application/octet-stream"));
        metadataTargetMessage.BodyText = Newtonsoft.Json.JsonConvert.SerializeObject(metadata);

        using (var targetMessageStream = new MemoryStream())
        {
            metadataTargetMessage.Save(targetMessageStream);
            // Rewound so AddToExport reads the envelope from its start; the memory stream is
            // disposed as soon as AddToExport returns.
            targetMessageStream.Position = 0;

            targetZip.AddToExport(targetMessageStream, recordName);
        }
    }

    private string GetNameFromStream(Stream stream)
    {
        FileStream fs = stream as FileStream;
        if (fs != null)
        {
            return Path.GetFileName(fs.Name);
        }

        throw new InvalidOperationException("Unexpected Stream Type " + stream.GetType().Name + " detected");
    }

    /// <summary>
    /// The store only accepts writes, so every read, enumeration, deletion and purge member throws.
    /// </summary>
    public int EnumMessages(MessageEnumProgressCallback callback)
    {
        throw new NotSupportedException();
    }

    public MailboxMessageInfo NextMessage()
    {
        throw new NotSupportedException();
    }

    public void GetMessage(object key, Stream stream)
    {
        throw new NotSupportedException();
    }

    public void DeleteMessage(object key)
    {
        throw new NotSupportedException();
    }

    public void Purge()
    {
        throw new NotSupportedException();
    }

    public void SetMessageStoreHint(object key, string storeHint)
    {
        throw new NotSupportedException();
    }

    public void CancelAsync()
    {
        //nothing to do
    }

    private HashAlgorithm GetHasher()
    {
        if (hashAlgorithm == null)
        {
            hashAlgorithm = SHA256.Create();
        }
        return hashAlgorithm;
    }

    /// <summary>
    /// Examples: null or blank gives "cloudexport" directly; "search:abc" gives "abc"; "folder:/"
    /// gives "all"; "folder:/x" gives "/x"; any other prefix gives "cloudexport". All results
    /// except the blank case pass through CreateSafeFileName.
    /// </summary>
    private static string GetFilenamePrefixFromScope(string scope)
    {
        string defaultResult = "cloudexport";

        if (String.IsNullOrWhiteSpace(scope))
        {
            return defaultResult;
        }

        //remove property info
        if (scope.StartsWith("search:"))
        {
            scope = scope.Substring("search:".Length);
        }
        else if (scope.StartsWith("folder:"))
        {
            scope = scope.Substring("folder:".Length);

            if (scope == "/")
            {
                scope = "all";
            }
        }
        else
        {
            //none stored don't use for filename
            scope = defaultResult;
        }

        return PathHelper.CreateSafeFileName(scope);
    }
}
