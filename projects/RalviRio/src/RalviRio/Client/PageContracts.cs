/*
 * Defines the contracts between client pages and the window that hosts them. A page exposes a
 * settable Host of type IPageHost. Through that host it opens other pages by WellKnownPage id,
 * runs workers, sets status bar text and reaches shared services such as the internet cache.
 * IPage2 adds argument-based initialization, a callback after showing, a close query and
 * PageOptions flags. IPageNotify lets a page receive notifications. The remaining interfaces are
 * narrower contracts for directory-service settings, job scheduling, file group and archive
 * protection wizards, the home login wizard and profile editors.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Client.Home;

namespace RalviRio.Client
{
    public interface IPage
    {
        IPageHost Host { get; set; }
        void Initialize();
    }

    public interface IPage2 : IPage
    {
        void Initialize(object[] args);
        void InitializedAndShown();
        bool CloseQuery();
        PageOptions Options { get; }
    }

    /// <summary>
    /// Bit flags that combine with OR; for example, Recyclable | NoBorder is 0x03.
    /// </summary>
    [Flags]
    public enum PageOptions
    {
        None = 0,
        Recyclable = 0x01,
        NoBorder = 0x02,
        HostOptional = 0x04
    }

    /// <summary>
    /// Numeric ids for pages the host can open or check. None is 0, and the rest run from 1 to 29
    /// without gaps.
    /// </summary>
    public enum WellKnownPage
    {
        None = 0,

        StartPage = 1,
        Archive = 2,
        Search = 3,
        SearchResult = 4,
        ExportBackup = 5,
        WorkerResults = 6,
        ScheduledTasks = 7,
        AdminToolsRootFolder = 8,
        Users = 9,
        Privileges = 10,
        DirectoryServices = 11,
        ComplianceGeneral = 12,
        Auditing = 13,
        AuditLog = 14,
        StorageLocations = 15,
        FullTextSearch = 16,
        Statistics = 17,
        LicenseManager = 18,
        SmtpSettings = 19,
        ManagementShell = 20,
        ActiveSessions = 21,
        About = 22,
        MyArchiveRootFolder = 23,

        HomeGeneral = 24,
        Deployment = 25,

        Jobs = 26,
        JobResults = 27,

        ArchiveManagement = 28,
        ProductUpdates = 29
    }

    public interface IPageHost
    {
        void RefreshFolders();
        void Restart(string fileName, string arguments);
        void RunWorker(ProfileWorker worker, Int64? profileID);
        void RunTemporaryExportProfile(ExportProfile profile);
        void RegisterRunningServerWorker(RalviRio.Core.MSBinaryString serverWorkerID, Int64? profileID);
        /// <summary>
        /// The second overload also passes an object array of override arguments.
        /// </summary>
        Boolean OpenPage(WellKnownPage page);
        Boolean OpenPage(WellKnownPage page, object[] overrideArgs);
        Boolean ExpandAll(WellKnownPage page);
        Boolean IsPageAvailable(WellKnownPage page);
        /// <summary>
        /// The criteria are a read-write property on the host rather than on a page, so any page
        /// holding the host can read or replace them.
        /// </summary>
        Common.Types.MessageSearchCriteria SearchResultFolderCriteria { get; set; }
        void SetStatusBarText(string text);
        void SelectFolder(string folderpath);
        InternetCache2 InternetCache { get; }
        IEnumerable<IExportWizard> EnumExportWizards();
        void PostProcessProfileStatusList(ProfileStatus[] profileStatusList);
    }

    /// <summary>
    /// WorkerCompleted is the only notification besides None.
    /// </summary>
    public enum PageNotificationType
    {
        None,
        WorkerCompleted
    }

    public interface IPageNotify : IPage
    {
        /// <summary>
        /// The argument is an untyped object whose meaning depends on notificationType.
        /// </summary>
        void Notify(PageNotificationType notificationType, object argument);
    }

    public enum ProfileManagerType
    {
        Archive = 0,
        Export = 1
    }
}

namespace RalviRio.Client.AdminTools
{
    public interface IPageDirectoryServicesSubpage
    {
        void ReadSettings();
        /// <summary>
        /// Unlike ReadSettings, WriteSettings returns a Boolean result.
        /// </summary>
        bool WriteSettings();
    }

    public interface IJobSchedulerEditor
    {
        public ScheduledJob Job { get; set; }

        /// <summary>
        /// Nullable char, so an editor can hold no profile type at all.
        /// </summary>
        public char? ProfileType { get; set; }

        public bool CheckValidity();
    }

    public enum CreateAttachFileGroupDialogShowKind
    {
        Create,
        Attach,
        Edit,
        View
    }
}

namespace RalviRio.Client.CreateAttachFilegroup
{
    public interface IFileGroupPropertiesWizardPage : IPageValidation
    {
        /// <summary>
        /// Raised by a wizard page whose settings change; the page also inherits IPageValidation.
        /// </summary>
        event EventHandler<EventArgs> SettingsChanged;

        void UpdateProperties();
    }

}

namespace RalviRio.Client.Home
{
    public interface IArchiveProtectionWizard
    {
        /// <summary>
        /// Mode is read-only, while the passwords and the PasswordRemoved flag can be both read and
        /// written through the interface.
        /// </summary>
        ArchiveProtectionDialog.ArchiveProtectionWizardMode Mode { get; }
        string OldPassword { get;set; }
        string NewPassword { get;set; }
        bool PasswordRemoved { get;set; }
        void SetTitle(string title);
        void PropertiesChanged();
    }

    public interface IArchiveProtectionWizardPage
    {
        bool CanGoNext { get; }

        /// <summary>
        /// ProcessPage returns a bool, and CanGoNext is exposed separately as a read-only property.
        /// </summary>
        bool ProcessPage();
        void OnPageShow();
    }
}

namespace RalviRio.Client.Home
{
    public interface IHomeLoginWizard
    {
        KeyManager KeyManagement { get; }
        /// <summary>
        /// The master key password is held as a byte array, not a string.
        /// </summary>
        Byte[] MasterKeyPassword { get; set; }
        void SkipToNextStep();
        void PropertiesChanged();
    }

    /// <summary>
    /// The three results a login wizard page's ProcessPage can report.
    /// </summary>
    public enum HomeLoginWizardPageResult
    {
        Finished,
        Incomplete,
        GoNext
    }

    public interface IHomeLoginWizardPage
    {
        HomeLoginWizardPageResult ProcessPage();
        string NextButtonText();
        bool CanGoNext { get; }
    }
}

namespace RalviRio.Client.Profiles
{
    public interface IProfileEditorHost
    {
        Boolean InvokePageAccepting();
        /// <summary>
        /// The profile is read-only through the host, and InteractiveTestWithResult is the variant
        /// of InteractiveTest that reports a Boolean.
        /// </summary>
        Profile2 Profile { get; }
        FolderNode GetSourceFolders();
        void InteractiveTest();
        Boolean InteractiveTestWithResult();
    }
}
#nullable restore
