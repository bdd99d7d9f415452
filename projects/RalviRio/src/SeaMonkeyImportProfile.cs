/*
 * Import settings for a SeaMonkey mail profile. The profile name, defaulting to "default", selects
 * the MozillaMailbox that supplies source folders, and GetSeaMonkeyProfiles lists the names to
 * choose from. Cut-off dates are stored as properties, while unread filtering is reported as
 * unsupported. Targets are named after the source folder with a "SeaMonkey" prefix.
 */
using System;
using System.Collections.Generic;
using RalviRio.Common.Types;

internal sealed class SeaMonkeyImportProfile : ImportProfile2, ICutOffMailFilter, ISourceFolderFilter
{
    public SeaMonkeyImportProfile(IServerContext host) : base(host)
    {
        this.SeaMonkeyProfile = "default";
    }

    protected override Connector CreateConnector()
    {
        // WebMailConnector is the connector registered under the "SeaMonkey" name.
        return new WebMailConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    public String SeaMonkeyProfile
    {
        get
        {
            return this["seaMonkeyProfile"];
        }
        set
        {
            this["seaMonkeyProfile"] = value;
        }
    }

    /// <summary>
    /// This is fixed at false, and writes to it are dropped.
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

    public List<String> GetSeaMonkeyProfiles()
    {
        List<String> profiles = new List<String>();
        // Only the keys of the returned map are used, and a null map yields an empty list.
        Dictionary<String, String> sm = ThunderbirdProfiles.GetSeaMonkeyProfiles();
        if (sm != null)
        {
            foreach (String s in sm.Keys)
            {
                profiles.Add(s);
            }
        }

        // The names are sorted with the default string comparer, so the order shown does not
        // depend on the map's order.
        profiles.Sort();
        return profiles;
    }

    public override String AutoExcludedSourceFolders
    {
        get
        {
            return RalviRio.Connectors.Mozilla.SR.AutoExcludedSourceFolders;
        }
    }

    public override FolderNode GetSourceFolders(Boolean withkeys)
    {
        IMessageStore mb = new MozillaMailbox(MailClientType.SeaMonkey, this.SeaMonkeyProfile);
        try
        {
            FolderNode ret = mb.GetFolders();
            // With keys, the open mailbox stays in the root's Key for the caller to dispose.
            // Otherwise it is disposed here.
            if (withkeys)
            {
                ret.Key = mb;
            }
            else 
            {
                DisposeHelper.DisposeAndNull(ref mb);
            }
            return ret;
        }
        catch
        {
            // A failure disposes the mailbox and rethrows the exception.
            DisposeHelper.DisposeAndNull(ref mb);
            throw;
        }
    }

    public override Boolean CanRunAsAnyWindowsUser
    {
        get
        {
            // This is true only when the name contains a backslash. A plain profile name or null
            // gives false.
            return this.SeaMonkeyProfile != null && this.SeaMonkeyProfile.Contains(@"\");
        }
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        // Both received and sent mail go to "SeaMonkey {folder}".
        context.TargetFolderPatternReceived = "SeaMonkey {folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

    public override ArchiveSettings GetSummary()
    {
        var summary = base.GetSummary();
        summary.Mailbox = this.SeaMonkeyProfile;

        return summary;
    }
}
