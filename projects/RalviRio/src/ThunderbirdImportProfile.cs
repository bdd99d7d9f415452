/*
 * Holds the settings of a Thunderbird import: the profile name, which defaults to "default", and
 * cut-off dates kept in the profile's property store. Folders are read by opening a Mozilla
 * mailbox for that profile. Jobs target "Thunderbird {folder}" for both received and sent mail.
 * Filtering on unread mail is not supported.
 */
using System;
using System.Collections.Generic;

sealed class ThunderbirdImportProfile : ImportProfile2, ICutOffMailFilter, ISourceFolderFilter
{
    public ThunderbirdImportProfile(IServerContext host)
    : base(host)
    {
        ThunderbirdProfile = "default";
    }

    protected override Connector CreateConnector()
    {
        return new LocalMailClientConnector();
    }

    public override ImportWorker CreateImportWorker()
    {
        return new MailboxImportWorker(this);
    }

    public string ThunderbirdProfile
    {
        get { return this["thunderbirdProfile"]; }
        set { this["thunderbirdProfile"] = value; }
    }

    /// <summary>
    /// Always reads false, and the setter discards its value, in line with ExcludeUnReadSupported
    /// being false.
    /// </summary>
    public bool ExcludeUnRead
    {
        get { return false; }
        set { }
    }

    bool ICutOffMailFilter.ExcludeUnReadSupported
    {
        get { return false; }
    }

    public DateTime? CutOffDate
    {
        get { return GetDate("cutOffDate"); }
        set { SetDate("cutOffDate", value); }
    }

    public string CutOffDateVariable
    {
        get { return this["cutOffDateVariable"]; }
        set { this["cutOffDateVariable"] = value; }
    }

    public DateTime? CutOffBeforeDate
    {
        get { return GetDate("cutOffBeforeDate"); }
        set { SetDate("cutOffBeforeDate", value); }
    }

    public string CutOffBeforeDateVariable
    {
        get { return this["cutOffBeforeDateVariable"]; }
        set { this["cutOffBeforeDateVariable"] = value; }
    }

    public List<string> GetThunderbirdProfiles()
    {
        var profileNames = new List<string>();
        // A null result from the profile lookup gives an empty list, and the names are sorted with
        // the default string ordering.
        Dictionary<string, string> profiles = ThunderbirdProfiles.GetThunderbirdProfiles();
        if (profiles != null)
        {
            foreach (string profileName in profiles.Keys)
                profileNames.Add(profileName);
        }
        profileNames.Sort();
        return profileNames;
    }

    public override string AutoExcludedSourceFolders
    {
        get { return RalviRio.Connectors.Mozilla.SR.AutoExcludedSourceFolders; }
    }

    public override FolderNode GetSourceFolders(bool withkeys)
    {
        // The mailbox is created outside the try, so if the constructor fails there is nothing to
        // dispose.
        IMessageStore mailbox = new MozillaMailbox(MailClientType.Thunderbird, ThunderbirdProfile);
        try
        {
            FolderNode root = mailbox.GetFolders();
            // With withkeys the mailbox stays on the root node for later use; otherwise it is
            // disposed before the tree is returned.
            if (withkeys)
                root.Key = mailbox;
            else
                DisposeHelper.DisposeAndNull(ref mailbox);
            return root;
        }
        catch
        {
            DisposeHelper.DisposeAndNull(ref mailbox);
            throw;
        }
    }

    public override bool CanRunAsAnyWindowsUser
    {
        // Only a profile value that contains a backslash allows any Windows user; the default
        // "default" does not, and neither does null.
        get { return ThunderbirdProfile != null && ThunderbirdProfile.Contains("\\"); }
    }

    protected override void PostProcessContext(ArchiveJobConfig context)
    {
        context.TargetFolderPatternReceived = "Thunderbird {folder}";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

    public override ArchiveSettings GetSummary()
    {
        ArchiveSettings summary = base.GetSummary();
        summary.Mailbox = ThunderbirdProfile;
        return summary;
    }
}
