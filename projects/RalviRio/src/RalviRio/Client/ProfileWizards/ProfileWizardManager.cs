/*
 * Builds the static catalogues of profile wizards for archiving and for export or backup. Each
 * catalogue is a list of titled groups for servers, mail user agents and files, and the wizard
 * order within a group is the order of the Add calls. Which wizards appear depends on the current
 * client context: administrator rights, the Home product type and the service provider edition
 * each add or drop entries. Initialize must run before the static lists are read, because they
 * stay null until then.
 */
using System.Collections.Generic;
using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards
{
    /// <summary>
    /// A named bucket of wizards; Wizards hands out the live list, so callers fill it by adding to
    /// it directly.
    /// </summary>
    public class ProfileWizardGroup
    {
        private string _title;
        private List<ProfileWizardBase> _wizards = new List<ProfileWizardBase>();

        public ProfileWizardGroup(string title)
        {
            this._title = title;
        }

        public string Title
        {
            get { return this._title; }
        }

        public List<ProfileWizardBase> Wizards
        {
            get { return this._wizards; }
        }
    }

    public class ProfileWizardManager
    {
        /// <summary>
        /// Both lists stay null until Initialize runs, and its early return tests both of them.
        /// </summary>
        public static List<ProfileWizardGroup> ArchiveProfileWizardGroups;
        public static List<ProfileWizardGroup> ExportBackupProfileWizardGroups;

        /// <summary>
        /// Also the first entry of ArchiveProfileWizardGroups, exposed separately so it can be
        /// reached without searching that list.
        /// </summary>
        public static ProfileWizardGroup ArchiveProfileWizardGroup_Servers;

        public static void Initialize()
        {
            // Rebuilds only if either list is missing, so repeat calls keep the first result.
            if (ArchiveProfileWizardGroups != null && ExportBackupProfileWizardGroups != null)
            {
                return;
            }

            // Read only on the building call; because of the early return, later changes to the
            // user or product type leave the lists as they are.
            var isAdministrator = ClientContext.Current.UserInfo.IsAdmin;
            var isHome = ClientContext.Current.ProductType == ProductType.Home;

            // Archive profile wizards

            ArchiveProfileWizardGroups = new List<ProfileWizardGroup>();

            ArchiveProfileWizardGroup_Servers = new ProfileWizardGroup(SR.GroupArchiveServers);
            // Example: an administrator outside Home and the service provider edition gets 12
            // server wizards. Other users of that edition get 8: Exchange, Outlook COM, Google
            // Mail, MDaemon, Kerio, IceWarp, IMAP and POP3.
            if (isAdministrator && !isHome)
            {
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new ImapServerProfileWizard());
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new LegacyServerProfileWizard());
            }
            ArchiveProfileWizardGroup_Servers.Wizards.Add(new ExchangeProfileWizard());
            // Every archive ProfileWizard here passes 'I' as the connector's type character, while
            // every export one passes 'E'.
            ArchiveProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new OutlookComConnector(), 'I'));
            if (isAdministrator && !isHome)
            {
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new GoogleAppsProfileWizard());
            }
            if (ClientContext.Current.ProductType != ProductType.ServiceProviderEdition)
            {
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new GoogleMailConnector(), 'I'));
            }
            ArchiveProfileWizardGroup_Servers.Wizards.Add(new MDaemonProfileWizard());
            ArchiveProfileWizardGroup_Servers.Wizards.Add(new KerioProfileWizard());
            ArchiveProfileWizardGroup_Servers.Wizards.Add(new IceWarpProfileWizard());
            if (isAdministrator && !isHome)
            {
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new NoSpamProxyProfileWizard());
            }
            if (isAdministrator && !isHome)
            {
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new GatewayProfileWizard());
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new GenericServerProfileWizard());
            }
            else
            {
                // The else covers both non-administrators and Home, so anyone without the full
                // server set still gets plain IMAP and POP3 entries.
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new ImapConnector(), 'I'));
                ArchiveProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new Pop3Connector(), 'I'));
            }
            ArchiveProfileWizardGroups.Add(ArchiveProfileWizardGroup_Servers);

            var archiveProfileWizardGroup_MailUserAgents = new ProfileWizardGroup(SR.GroupArchiveMailUserAgents);
            archiveProfileWizardGroup_MailUserAgents.Wizards.Add(new OutlookProfileWizard());
            archiveProfileWizardGroup_MailUserAgents.Wizards.Add(new ProfileWizard(new LocalMailClientConnector(), 'I'));
            archiveProfileWizardGroup_MailUserAgents.Wizards.Add(new ProfileWizard(new WebMailConnector(), 'I'));
            ArchiveProfileWizardGroups.Add(archiveProfileWizardGroup_MailUserAgents);

            var archiveProfileWizardGroup_Files = new ProfileWizardGroup(SR.GroupArchiveFiles);
            archiveProfileWizardGroup_Files.Wizards.Add(new EmailFilesProfileWizard());
            archiveProfileWizardGroup_Files.Wizards.Add(new OutlookPstProfileWizard());
            archiveProfileWizardGroup_Files.Wizards.Add(new ProfileWizard(new MboxConnector(), 'I'));
            ArchiveProfileWizardGroups.Add(archiveProfileWizardGroup_Files);

            // Export/Backup profile wizards

            var exportProfileWizardGroup_Servers = new ProfileWizardGroup(SR.GroupArchiveServers);
            if (isAdministrator && !isHome)
            {
                // Example: an administrator outside Home and the service provider edition gets six
                // export server wizards; a non-administrator there gets three: Exchange, Google
                // Mail and IMAP.
                exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new Microsoft365GlobalConnector2(), 'E'));
                exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new Microsoft365ChinaConnector2(), 'E'));
            }
            exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new ExchangeProfileResources(), 'E'));
            if (isAdministrator && !isHome)
            {
                exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new GoogleAppsConnector(), 'E'));
            }
            if (ClientContext.Current.ProductType != ProductType.ServiceProviderEdition)
            {
                exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new GoogleMailConnector(), 'E'));
            }
            exportProfileWizardGroup_Servers.Wizards.Add(new ProfileWizard(new ImapConnector(), 'E'));

            var exportprofileWizardGroup_MailUserAgents = new ProfileWizardGroup(SR.GroupArchiveMailUserAgents);

            exportprofileWizardGroup_MailUserAgents.Wizards.Add(new ProfileWizard(new OutlookConnector(), 'E'));
            exportprofileWizardGroup_MailUserAgents.Wizards.Add(new ProfileWizard(new LocalMailClientConnector(), 'E'));
            exportprofileWizardGroup_MailUserAgents.Wizards.Add(new ProfileWizard(new WebMailConnector(), 'E'));

            var exportprofileWizardGroup_Files = new ProfileWizardGroup(SR.GroupArchiveFiles);
            exportprofileWizardGroup_Files.Wizards.Add(new ProfileWizard(new FileSystemConnector(), 'E'));
            // Same connector type as the Outlook mail-user-agent entry, given its own display name
            // so the two entries differ.
            exportprofileWizardGroup_Files.Wizards.Add(new ProfileWizard(new OutlookConnector(), 'E', SR.WizardOutlookPSTFile));
            // Unlike the other checks this one uses or: Home users get the bundle even without
            // administrator rights, and only non-administrators outside Home go without it.
            if (isAdministrator || isHome)
            {
                exportprofileWizardGroup_Files.Wizards.Add(new ProfileWizard(new ExportBundleConnector(), 'E'));
            }

            // Assigned last, so the early-return test passes only once every group is complete.
            ExportBackupProfileWizardGroups = new List<ProfileWizardGroup>();
            ExportBackupProfileWizardGroups.Add(exportProfileWizardGroup_Servers);
            ExportBackupProfileWizardGroups.Add(exportprofileWizardGroup_MailUserAgents);
            ExportBackupProfileWizardGroups.Add(exportprofileWizardGroup_Files);
        }
    }
}
