using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using RalviRio.Common.Dialogs;
using RalviRio.Common.MailUserAgents;
using RalviRio.Common.Progress;
using RalviRio.Core;


/// <summary>
/// Provides access to Microsoft Outlook 2000+.
/// </summary>
internal sealed class OutlookUserAgent : MailUserAgentBase {

    private string profile;
    // whether the profile name is appended to the display name (non-default profiles)
    private bool includeProfileInDisplayName;

    /// <summary>
    /// Gets the user agents, one per Outlook profile with the default profile first.
    /// </summary>
    public static IEnumerable<MailUserAgentBase> GetUserAgents() {

        List<MailUserAgentBase> retList = new List<MailUserAgentBase>();
        try {
            string defaultProfile;
            AddressList availableProfiles = new AddressList(OutlookInstallation.GetOutlookProfiles(out defaultProfile));
            availableProfiles.Sort(StringComparison.CurrentCultureIgnoreCase);
            if (defaultProfile != null) {
                int index = availableProfiles.IndexOf(defaultProfile, StringComparison.OrdinalIgnoreCase);
                if (index > 0) {
                    availableProfiles.RemoveAt(index);
                    availableProfiles.Insert(0, defaultProfile);
                }
            }
            foreach (string profile in availableProfiles) {
                retList.Add(new OutlookUserAgent(profile, (String.Compare(profile, defaultProfile, StringComparison.OrdinalIgnoreCase) != 0)));
            }
        } catch (Exception ex) {
            Logger.Exception("OutlookMailUserAgent.GetUserAgents", ex);
        }

        return retList;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutlookUserAgent"/> class.
    /// </summary>
    /// <param name="profileName">Name of the profile, NULL if no profile is used.</param>
    /// <param name="includeProfileInDisplayName">if set to <c>true</c>, the profile name is included in the display name (only necessary if more than one profile is used</param>
    public OutlookUserAgent(string profileName, bool includeProfileInDisplayName)
        : base(new OutlookConnector()) {
        this.profile = profileName;
        this.includeProfileInDisplayName = includeProfileInDisplayName;
    }

    /// <summary>
    /// Gets the MUA's user-visible name suitable for UI display.
    /// </summary>
    /// <returns>Gets a user-visible name (no shortcut support!)</returns>
    public override string GetDisplayName() {

        string name = base.GetDisplayName();
        if (includeProfileInDisplayName && !string.IsNullOrEmpty(profile))
        {
            name += " " + profile;
        }

        return name;

    }

    /// <summary>
    /// Gets the MUA's user visible short name suitable for accessibility, context menus.
    /// </summary>
    /// <returns>Gets a user-visible name that can be used for special purposes where display name is too long or not fit</returns>
    public override string GetShortDisplayName() {
        return "Outlook";
    }

    /// <summary>
    /// Returns the internal name of this instance.
    /// </summary>
    /// <returns>
    /// A name that is being used as "key" in persisted data
    /// </returns>
    public override string GetInternalName() {
        return "Outlook/" + profile;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// open a certain archive item based on file path.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the open path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public override bool CanOpen {
        get {
            return true;
        }
    }

    /// <summary>
    /// Opens and displays the archive item at the specify path.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    public override void Open(IWin32Window owner, string path, DateTime? internalDate) {

        Version ver = OutlookInstallation.GetOutlookVersion();
        OutlookInstallation.RequireOutlook2000OrHigher();

        string ex = GetClientExecutablePath();
        string args = "";
        if ((!string.IsNullOrEmpty(profile)) && ver.Major >= OutlookInstallation.OutlookXP) {
            // /profile is supported in 2002, not in the original 2000 version!
            args += $"/profile \"{profile.Replace("\"", "\\\"")}\" ";
        }

        // remove archived flag so Outlook can update message flags
        File.SetAttributes(path, FileAttributes.Normal);
        // convert the file in place to Outlook's MSG format
        using (FileStream fs = FileOpener.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) {
            using (var msmsg = OutlookMsgConverter.ToOutlookMsg(fs, OutlookInstallation.GetOutlookVersion().Major)) {
                fs.SetLength(msmsg.Length);
                fs.Seek(0, SeekOrigin.Begin);
                msmsg.Seek(0, SeekOrigin.Begin);
                StreamCopier.CopyToEnd(msmsg, fs);
            }
        }

        args += $"/f \"{path}\" ";

        ProcessStartInfo psi = new ProcessStartInfo(ex, args.Trim());
        Process.Start(psi);
    }

    /// <summary>
    /// Prints the specified in the MUA.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    /// <param name="unblock">If <c>true</c>, blocked status shall be removed after restore</param>
    public static void Print(IWin32Window owner, string path, DateTime? internalDate, bool unblock) {
        string tmpFilename = MSTemp.GetTempFileName();
        try {
            File.Copy(path, tmpFilename);
            OutlookInstallation.RequireOutlook2000OrHigher();
            OutlookMsgConverter.ToOutlookMsg(tmpFilename, path, OutlookInstallation.GetOutlookVersion().Major);
            string ex = OutlookInstallation.GetOutlookExecutablePath();
            string args = "/p";
            ProcessStartInfo psi = new ProcessStartInfo(ex, args + " \"" + path + "\"");
            Process.Start(psi);
        } finally {
            File.Delete(tmpFilename);
        }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is able to
    /// restore a certain archive item back into the mail user agent's storage.
    /// </summary>
    /// <value>
    ///   <c>true</c> if the restore path based calls are available; otherwise, <c>false</c>.
    /// </value>
    public override bool CanRestore {
        get {
            return true;
        }
    }

    /// <summary>
    /// Restores an archive item back into the mail user agent's storage, asking the user for a target mailbox folder.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    /// <param name="path">The path on disk where the archive item data can be found.</param>
    /// <param name="internalDate">When available, the archive item's internal date used for restore.</param>
    public override void Restore(IWin32Window owner, string path, DateTime? internalDate) {
        using (var mailbox = new MapiMailbox(profile, null)) {
            var rootFolder = mailbox.GetFolders();
            foreach (var y in rootFolder.Folders) {
                y.Key = null;
            }
            var destination = GenericFolderBrowserDialog.ShowDialog(owner, rootFolder, SR.RestoreTitle, false);
            if (destination != null && destination.Key != null) {
                mailbox.SelectFolder(destination.Key);
                using (var fs = FileOpener.OpenRead(path)) {
                    ProgressDialog.Show(owner, SR.RestoreProgress, delegate (ProgressContext pp) {
                        mailbox.CreateMessage(fs, internalDate);
                    });
                }
                MessageDisplay.Information(owner, SR.RestoreSuccessful);
            }
        }
    }

    /// <summary>
    /// Gets the path to the CLIENT executable, if available.
    /// </summary>
    /// <returns>
    /// Value is NULL if the path does no exist or is not available.
    /// </returns>
    public override string GetClientExecutablePath() {
        return OutlookInstallation.GetOutlookExecutablePath();
    }
}
