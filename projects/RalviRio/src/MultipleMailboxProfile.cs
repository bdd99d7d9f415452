/*
 * Configures an import from a file-system path. The path opens as a PST store when it names an
 * existing .pst file, and otherwise as a folder tree of eml and msg files. Received, sent and
 * catch-all mail get target folder patterns, with defaults built from the {u-email} placeholder
 * and localized names. These are copied into the job context with the target user name cleared and
 * no single target archive. Settings live in the base profile's string-keyed store, and
 * delete-flagged options are reported as unsupported.
 */
using System;
using System.IO;

using RalviRio.Common;
using RalviRio.Common.Types;
using SR = RalviRio.Connectors.FileSystemMultidrop.SR;

internal sealed class MultipleMailboxProfile : ImportProfile2, IDirectorySyncOption, IDeleteFlaggedOptions, ITestable {

    #region constructor

    public MultipleMailboxProfile(IServerContext host) : base(host) {
        InboxRelativeTargetFolder = "{u-email}/" + SR.DefaultInboxRelativeTargetFolder;
        SentRelativeTargetFolder = "{u-email}/" + SR.DefaultSentRelativeTargetFolder;
        // Catch-all mail goes under the catch-all archive rather than under a per-user {u-email}
        // prefix.
        CatchallTargetFolder = ArchiveNames.CatchAllArchiveName + "/" + SR.DefaultCatchallRelativeTargetFolder;
    }

    #endregion

    #region static properties

    public static string DefaultCatchallRelativeTargetFolder => SR.DefaultCatchallRelativeTargetFolder;

    #endregion
    #region overrides

    protected override Connector CreateConnector() {
        return new FileSystemMultidropConnector();
    }

    public override ImportWorker CreateImportWorker() {
        return new MailboxImportWorker(this);
    }
 
    #endregion
    #region generic connector settings

    public string Path { get { return this["path"]; } set { this["path"] = value; } }

    #endregion
    #region profile-specific connector settings

    public string InboxRelativeTargetFolder {
        get { return this["inboxRelativeTargetFolder"]; }
        set { this["inboxRelativeTargetFolder"] = value; }
    }

    public string SentRelativeTargetFolder {
        get { return this["sentRelativeTargetFolder"]; }
        set { this["sentRelativeTargetFolder"] = value; }
    }

    public string CatchallTargetFolder {
        get { return this["catchallTargetFolder"]; }
        set { this["catchallTargetFolder"] = value; }
    }

    public bool PerformDirectorySync {
        get { return this["performDirectorySync"] == "1"; }
        // True is stored as "1" and false as "0". The getter treats anything other than "1",
        // including an unset value, as false.
        set { this["performDirectorySync"] = Convert.ToInt32(value).ToString(); }
    }

    #endregion
    #region basic operations

    private IMessageStore InternalOpenMailbox() {
        string path = Path;
        // Example: an existing file "archive.PST" opens as PST, since the extension check ignores
        // case. A missing "archive.pst", or a directory, goes to the file-system mailbox instead.
        if ( File.Exists( path ) && path.EndsWith( ".pst", StringComparison.OrdinalIgnoreCase ) ) {
            return new MapiMailbox( path, null );
        } else {
            return new FileSystemMailbox(path, true, new string[] {"eml", "msg"}, false, false );
        }
    }

    public override FolderNode GetSourceFolders( bool withkeys ) {
        FolderNode folders = new FolderNode();
        IMessageStore mailbox = InternalOpenMailbox();
        try {
            folders = mailbox.GetFolders();
            // With keys, the open mailbox goes to the caller through folders.Key and stays open,
            // so the caller owns its disposal. Without keys, it is closed right away.
            if( withkeys ) {
                folders.Key = mailbox;
            } else {
                DisposeHelper.DisposeAndNull( ref mailbox );
            }
        }
        catch {
            // On any failure the mailbox is disposed before rethrowing, whether or not keys were
            // requested.
            DisposeHelper.DisposeAndNull( ref mailbox );
            throw;
        }
        folders.Sort( true );
        return folders;
    }

    public void Test() {
        // Passes only if the store can be opened; the store is closed again at once.
        InternalOpenMailbox().Dispose();
    }

    #endregion

    #region overrides

    public override string EffectiveTargetUserFolder => null;
    public override bool ProfileHasSingleTargetArchive => false;

    protected override void PostProcessContext( ArchiveJobConfig context ) {
        context.SourceFoldersInboxAndSubfoldersOnly = false;
        context.SourceProcessExchangeJournalReports = true;

        context.TargetUserName                        = null;
        context.TargetFolderPatternReceived         = InboxRelativeTargetFolder;
        context.TargetFolderPatternSent             = SentRelativeTargetFolder;
        context.TargetFolderCatchall = CatchallTargetFolder;
    }
    #endregion

    #region IDeleteFlaggedOptions Members
    string IDeleteFlaggedOptions.DeleteCondition { get { return this["deleteCondition"]; } set { this["deleteCondition"] = value; } }
    bool IDeleteFlaggedOptions.DeleteFlaggedMailsSupported => false;
    bool IDeleteFlaggedOptions.DeleteFlaggedMails { get { return false; } set { } }
    string IDeleteFlaggedOptions.DeleteFlaggedMailsCheckboxText => null;
    string IDeleteFlaggedOptions.DeleteFlaggedMailsSummaryText => null;
    #endregion
}
