using System.Globalization;
using RalviRio.Connectors;
using RalviRio.Common;

internal sealed class EmailGeneratorImportProfile : ImportProfile2
{
    /// <summary>
    /// Constructor for EmailGeneratorImportProfile
    /// </summary>
    /// <param name="host">The IServerContext.</param>
    public EmailGeneratorImportProfile(IServerContext host)
        : base(host)
    {
        this.FolderCountLevel1 = 4;
        this.FolderCountLevel2 = 3;
        this.FolderCountLevel3 = 2;
    }

    /// <summary>
    /// Creates the connector.
    /// </summary>
    protected override Connector CreateConnector()
    {
        return new EmailGeneratorConnector();
    }

    /// <summary>
    /// Creates an ImportWorker.
    /// </summary>
    /// <returns>The ImportWorker.</returns>
    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    /// <summary>
    /// Gets a value indicating whether [run on server side].
    /// </summary>
    /// <value><c>true</c> if [run on server side]; otherwise, <c>false</c>.</value>
    public override bool RunOnServerSide
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets or sets the URL.
    /// </summary>
    /// <value>The URL.</value>
    public string Url
    {
        get
        {
            return this["url"];
        }
        set
        {
            this["url"] = value;
        }
    }

    /// <summary>
    /// Gets or sets the folder count level1.
    /// </summary>
    /// <value>The folder count level1.</value>
    public int FolderCountLevel1
    {
        get
        {
            return this.GetInt32("folderCountLevel1") ?? default(int);
        }
        set
        {
            this["folderCountLevel1"] = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Gets or sets the folder count level2.
    /// </summary>
    /// <value>The folder count level2.</value>
    public int FolderCountLevel2
    {
        get
        {
            return this.GetInt32("folderCountLevel2") ?? default(int);
        }
        set
        {
            this["folderCountLevel2"] = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Gets or sets the folder count level3.
    /// </summary>
    /// <value>The folder count level3.</value>
    public int FolderCountLevel3
    {
        get
        {
            return this.GetInt32("folderCountLevel3") ?? default(int);
        }
        set
        {
            this["folderCountLevel3"] = value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Gets the source folders.
    /// </summary>
    public override FolderNode GetSourceFolders(bool withkeys)
    {
        UserInfoList users = this.ProfileHost.Service.UserList(false, false);
        string[] addresses = new string[users.Count];
        for (int i = 0; i < users.Count; i++)
        {
            addresses[i] = users[i].UserName;
        }

        IMessageStore store = new GeneratedMailbox(this.Url, addresses, this.FolderCountLevel1, this.FolderCountLevel2, this.FolderCountLevel3);
        try
        {
            FolderNode folders = store.GetFolders();
            if (withkeys)
            {
                folders.Key = store;
            }
            else
            {
                DisposeHelper.DisposeAndNull(ref store);
            }
            return folders;
        }
        catch
        {
            DisposeHelper.DisposeAndNull(ref store);
            throw;
        }
    }

    /// <summary>
    /// Posts the process context.
    /// </summary>
    /// <param name="context">The context.</param>
    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.TargetFolderPatternReceived = "RANDOM/{folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }
}
