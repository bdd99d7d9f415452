/*
 * Expands one CSV file of IMAP mailbox credentials into a separate ImapImportProfile per row,
 * creating a target user on the server for each new user name. Every setting is kept as a string
 * through the base indexer, and the shared options (cut-off dates, delete rules, sent and source
 * folder lists, timeout, SSL policy) are copied from this batch profile into each generated
 * profile. The constructor rejects Service Provider Edition hosts and sessions without admin
 * rights. Work runs on the server side through ImapBatchWorker, and connections use ImapConnector.
 */
using RalviRio.Common.Types;
using System;
using System.Collections.Generic;
using System.Text;

sealed class ImapBatchImportProfile : ImportProfileBase, IDeleteFlaggedOptions, ICutOffMailFilter, ISourceFolderFilter, ISentFolderDetection, ITimeoutSettings, IThreadLimit, IOutboundSecurity
{
    public ImapBatchImportProfile(IServerContext host)
    : base (host)
    {
        // The edition check comes before the admin check, so a non-admin on Service Provider
        // Edition gets NotSupportedException rather than an access-denied error.
        if (host.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition)
            throw new NotSupportedException("The IMAP batch archiver based on CSV files is not available in RalviRio Service Provider Edition.");
        if (!host.Service.SessionGetUserIsAdmin())
            throw new RalviRio.Common.Interfaces.ServerAccessDeniedException("The IMAP batch archiver can only be run by administrators.");
        // Protocol starts as IMAP-TLS. It is stored in the same settings store as the other
        // properties, so a later assignment replaces it.
        Protocol = "IMAP-TLS";
    }

    protected override Connector CreateConnector()
    {
        return new ImapConnector();
    }

    public override ProfileWorker CreateWorker()
    {
        return new ImapBatchWorker(this);
    }

    public override bool RunOnServerSide
    {
        get { return true; }
    }

    public string Host
    {
        get { return this["host"]; }
        set { this["host"] = value; }
    }

    public string Protocol
    {
        get { return this["protocol"]; }
        set { this["protocol"] = value; }
    }

    public string Path
    {
        get { return this["path"]; }
        set { this["path"] = value; }
    }

    public bool ExcludeUnRead
    {
        // Stored as "1" or "0" through Convert.ToInt32. Any other stored value, including a
        // missing one, reads as false.
        get { return this["excludeUnRead"] == "1"; }
        set { this["excludeUnRead"] = Convert.ToInt32(value).ToString(); }
    }

    bool ICutOffMailFilter.ExcludeUnReadSupported
    {
        get { return true; }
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

    public string DeleteCondition
    {
        get { return this["deleteCondition"]; }
        set { this["deleteCondition"] = value; }
    }

    public bool DeleteFlaggedMailsSupported
    {
        get { return true; }
    }

    public bool DeleteFlaggedMails
    {
        get { return GetBool("deleteFlaggedMails"); }
        set { SetBool("deleteFlaggedMails", value); }
    }

    public string DeleteFlaggedMailsCheckboxText
    {
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_CheckboxText; }
    }

    public string DeleteFlaggedMailsSummaryText
    {
        get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFlaggedMails_SummaryText; }
    }

    public int Timeout
    {
        // A missing timeout setting reads as 0, because GetInt32 yields null and GetValueOrDefault
        // turns that into 0.
        get { return GetInt32("timeout").GetValueOrDefault(); }
        set { this["timeout"] = value.ToString(); }
    }

    public override List<ImportProfile2> CreateImportProfiles()
    {
        var normalizedPath = TextNormalizer.Normalize(Path);
        // A path that normalizes to null is reported the same way as a file that does not exist.
        if (normalizedPath == null || System.IO.File.Exists(normalizedPath) == false)
            throw new System.IO.FileNotFoundException();
        // Existing user names are fetched once before the CSV is read. Names created during the
        // loop are added to this list, so a user who appears in several rows is created only once.
        var userNames = new List<string>();
        foreach (var userInfo in this.ProfileHost.Service.UserList(false, false))
            userNames.Add(userInfo.UserName);
        // The whole file is read into memory as UTF-8, and the first row is treated as a header.
        using (var reader = new CsvReader(System.IO.File.ReadAllText(normalizedPath, Encoding.UTF8)))
        {
            // skip header line
            reader.Read();
            var profiles = new List<ImportProfile2>();
            while (reader.Read())
            {
                // Column 0 is the IMAP login and column 1 its password. Columns 2 and 3 are an
                // optional e-mail address and an optional target user name.
                var userNameOfTheEmailAddressToImport = TextNormalizer.Normalize(reader[0]);
                var passwordOfTheEmailAddressToImport = TextNormalizer.Normalize(reader[1]);
                // skip empty lines
                if (userNameOfTheEmailAddressToImport == null || passwordOfTheEmailAddressToImport == null)
                    continue;
                string emailAddress = null;
                string userName = null;
                emailAddress = TextNormalizer.Normalize(reader[2]);
                userName = TextNormalizer.Normalize(reader[3]);
                if (emailAddress == null)
                    emailAddress = userNameOfTheEmailAddressToImport;
                emailAddress = emailAddress.ToLowerInvariant();
                // One invalid address stops the whole batch. No profiles are returned, but users
                // already created for earlier rows stay on the server.
                if (!EmailValidator.IsEmailAddress(emailAddress))
                    throw new Exception(emailAddress + " is not a valid e-mail address.");
                if (userName == null)
                    userName = userNameOfTheEmailAddressToImport;
                userName = userName.ToLowerInvariant();
                if (!userNames.Contains(userName))
                {
                    // A new user gets a generated password, integrated authentication, and rights
                    // to log in, change the password, import and edit import profiles. The next
                    // call gives that user read and write access to a folder with the same name.
                    this.ProfileHost.Service.UserAdd(userName, PasswordGenerator.Generate(userName), null, userName, false, UserRights.Login | UserRights.ChangePassword | UserRights.Import | UserRights.ModifyImportProfiles, LoginPrivilege.All, AuthenticationMode.Integrated);
                    this.ProfileHost.Service.UserSetFolderAccess(userName, userName, FolderAccess.Read | FolderAccess.Write);
                    userNames.Add(userName);
                }
                // Each generated profile takes the batch settings. The folder lists are cleared
                // before AddRange so that they hold exactly the batch profile's entries.
                var profile = new ImapImportProfile(this.ProfileHost);
                profile.Name = emailAddress; // use email address as profile name
                profile.EmailAddress = emailAddress;
                profile.Protocol = this.Protocol;
                profile.Host = this.Host;
                profile.UserName = userNameOfTheEmailAddressToImport;
                profile.Password = passwordOfTheEmailAddressToImport;
                profile.ExcludeUnRead = this.ExcludeUnRead;
                profile.CutOffBeforeDate = this.CutOffBeforeDate;
                profile.CutOffBeforeDateVariable = this.CutOffBeforeDateVariable;
                profile.CutOffDate = this.CutOffDate;
                profile.CutOffDateVariable = this.CutOffDateVariable;
                profile.DeleteInMailbox = DeleteCondition;
                profile.DeleteFlaggedMails = DeleteFlaggedMails;
                profile.Timeout = Timeout;
                profile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
                profile.SentFolders.Clear();
                profile.SentFolders.AddRange(SentFolders);
                profile.DisableAutomaticDetectionOfSentFolders = DisableAutomaticDetectionOfSentFolders;
                profile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
                profile.IncludeSourceFolders.Clear();
                profile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
                profile.ExcludeSourceFolders.Clear();
                profile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
                profile.Owner = Owner;
                // Mail for this row is archived into the folder that belongs to the resolved user
                // name.
                profile.TargetUserFolder = userName;
                profile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;
                profiles.Add(profile);
            }
            return profiles;
        }
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.Imap.SR.DisplayNameMulti;
    }

    public bool OutboundConnectionSecure
    {
        get
        {
            // The connection counts as secure only if the protocol is a secure one and SSL policy
            // errors are not being ignored.
            return MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !IgnoreSSLPolicyErrors;
        }
    }
}
