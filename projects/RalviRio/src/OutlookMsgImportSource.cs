/*
 * Import settings for .msg files read from a path on disk. Source folders come from a
 * FileSystemMailbox over that path, with recursion on by default and the "msg" extension. Cut-off
 * dates and the delete condition are stored as properties, while unread filtering and deleting
 * flagged mails are reported as unsupported. PostProcessContext names the target folders according
 * to whether the path is a directory.
 */
using RalviRio.Connectors.Outlook;
using System;
using System.IO;
using System.Windows.Forms;

internal sealed class OutlookMsgImportSource : ImportProfile2, ISourceFolderFilter, IDeleteFlaggedOptions, ICutOffMailFilter
{
    public OutlookMsgImportSource(IServerContext host) : base(host)
    {
        // Recursion is on unless the user turns it off, and it is stored as "1".
        this.Recurse = true;
    }

    protected override Connector CreateConnector()
    {
        return new MsgFileConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    public String Path
    {
        get
        {
            return this["path"];
        }
        set
        {
            this["path"] = value;
        }
    }

    public Boolean Recurse
    {
        get
        {
            // Any stored text other than "1", or none at all, reads as false.
            return this["recurse"] == "1";
        }
        set
        {
            this["recurse"] = Convert.ToInt32(value).ToString();
        }
    }

    /// <summary>
    /// Unread filtering is fixed off, ExcludeUnReadSupported reports the same, and assigned values
    /// are dropped.
    /// </summary>
    public Boolean ExcludeUnRead
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    Boolean ICutOffMailFilter.ExcludeUnReadSupported
    {
        get
        {
            return false;
        }
    }

    public DateTime? CutOffDate
    {
        get
        {
            return this.GetDate("cutOffDate");
        }
        set
        {
            this.SetDate("cutOffDate", value);
        }
    }

    public String CutOffDateVariable
    {
        get
        {
            return this["cutOffDateVariable"];
        }
        set
        {
            this["cutOffDateVariable"] = value;
        }
    }

    public DateTime? CutOffBeforeDate
    {
        get
        {
            return this.GetDate("cutOffBeforeDate");
        }
        set
        {
            this.SetDate("cutOffBeforeDate", value);
        }
    }

    public String CutOffBeforeDateVariable
    {
        get
        {
            return this["cutOffBeforeDateVariable"];
        }
        set
        {
            this["cutOffBeforeDateVariable"] = value;
        }
    }

    public String DeleteCondition
    {
        get
        {
            return this["deleteCondition"];
        }
        set
        {
            this["deleteCondition"] = value;
        }
    }

    /// <summary>
    /// Deleting flagged mails is not offered here. The flag reads false, writes to it are ignored,
    /// and both texts are null.
    /// </summary>
    public Boolean DeleteFlaggedMailsSupported
    {
        get
        {
            return false;
        }
    }

    public Boolean DeleteFlaggedMails
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    public String DeleteFlaggedMailsCheckboxText
    {
        get
        {
            return null;
        }
    }

    public String DeleteFlaggedMailsSummaryText
    {
        get
        {
            return null;
        }
    }

    public override FolderNode GetSourceFolders(Boolean withkeys)
    {
        // Path, the Recurse flag and the "msg" extension are passed on to FileSystemMailbox.
        IMessageStore mb = new FileSystemMailbox(this.Path, this.Recurse, new String[] { "msg" }, false, false);
        try
        {
            FolderNode ret = mb.GetFolders();
            // With keys, the open mailbox is handed to the caller through the root's Key.
            // Otherwise it is disposed before sorting and returning.
            if (withkeys)
            {
                ret.Key = mb;
            }
            else
            {
                DisposeHelper.DisposeAndNull(ref mb);
            }
            ret.Sort(true);
            return ret;
        }
        catch
        {
            // Any failure disposes the mailbox and rethrows the exception.
            DisposeHelper.DisposeAndNull(ref mb);
            throw;
        }
    }

    public override String GetDisplayName()
    {
        return SR.DisplayNameMsg;
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        // A directory gives one target per source folder, "File System {folder}". Any other path,
        // such as a single file, a missing path or null, maps to the fixed "File System" folder.
        if (System.IO.Directory.Exists(this.Path))
        {
            context.TargetFolderPatternReceived = "File System {folder}";
        }
        else
        {
            context.TargetFolderPatternReceived = "File System";
        }

        // Sent mail shares the received pattern.
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }
}
