using System;
using System.Net.Security;
using System.Windows.Forms;

using RalviRio.Common.Dialogs;
using RalviRio.Common.MailUserAgents;
using RalviRio.Common.Progress;
using Microsoft.Win32;
using Rebex.Net;



/// <summary>
/// Provides generic access to a mailbox via IMAP.
/// </summary>
internal sealed class ImapUserAgent : MailUserAgentBase, IConnectionSettings {

    private const string RKImapSettings = @"Software\zaldatix\RalviRio\MUA\IMAP\default";

    private string host;
    private string protocol = "IMAP-TLS";
    private bool ignoreSSLPolicyErrors;
    private string userName;
    private string password;

    /// <summary>
    /// Initializes a new instance of the <see cref="ImapUserAgent"/> class.
    /// </summary>
    public ImapUserAgent()
        : base(new ImapConnector()) {
    }

    bool IConnectionSettings.WriteConnectionDebugLog {
        get {
            return DebugLog.Enabled;
        }
    }

    /// <summary>
    /// Returns the internal name of this instance.
    /// </summary>
    /// <returns>
    /// A name that is being used as "key" in persisted data
    /// </returns>
    public override string GetInternalName() {
        return "IMAP/default";
    }

    /// <summary>
    /// Gets a value indicating whether this instance can restore archive items
    /// back into the mail user agent's storage.
    /// </summary>
    /// <value>
    ///   <c>true</c> if restores are available; otherwise, <c>false</c>.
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
    public override void Restore(IWin32Window owner, string path, DateTime ?internalDate) {
        ReadSettings();
        if (!Validate()) {
            ConfigUI(owner);
            ReadSettings();
            if (!Validate()) {
                return;
            }
        }
        using (var mailbox = MailboxFactory.OpenMailbox(this)) {
            var rootFolder = mailbox.GetFolders();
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
    /// Gets a value indicating whether configuration dialogs can be shown to the user.
    /// </summary>
    /// <value>
    ///   <c>true</c> if configuration dialogs are available; otherwise, <c>false</c>.
    /// </value>
    public override bool CanConfigUI {
        get {
            return true;
        }
    }

    /// <summary>
    /// Shows a mailbox configuration dialog to the user.
    /// </summary>
    /// <param name="owner">Owning window, used for positioning child dialogs</param>
    public override void ConfigUI(IWin32Window owner) {
        using (ImapMailboxMuaConfigDialog dialog = new ImapMailboxMuaConfigDialog()) {
            ReadSettings();
            dialog.Host = Host;
            dialog.Protocol = Protocol;
            dialog.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
            dialog.UserName = UserName;
            dialog.Password = Password;
            if (dialog.ShowDialog() == DialogResult.OK) {
                Host = dialog.Host;
                Protocol = dialog.Protocol;
                IgnoreSSLPolicyErrors = dialog.IgnoreSSLPolicyErrors;
                UserName = dialog.UserName;
                Password = dialog.Password;
                WriteSettings();
            }
        }
    }

    /// <summary>
    /// The hostname and optional port of the mailbox to connect to.
    /// </summary>
    public string Host {
        get {
            return host;
        }
        set {
            host = value;
        }
    }

    /// <summary>
    /// The protocol that shall be used for connectivity to the mailbox.
    /// </summary>
    public string Protocol {
        get {
            return protocol;
        }
        set {
            protocol = value;
        }
    }

    /// <summary>
    /// Whether SSL policy errors (simple and complex) shall be ignored.
    /// </summary>
    public bool IgnoreSSLPolicyErrors {
        get {
            return ignoreSSLPolicyErrors;
        }
        set {
            ignoreSSLPolicyErrors = value;
        }
    }

    /// <summary>
    /// The mailbox login user name.
    /// </summary>
    public string UserName {
        get {
            return userName;
        }
        set {
            userName = value;
        }
    }

    /// <summary>
    /// The mailbox login password.
    /// </summary>
    public string Password {
        get {
            return password;
        }
        set {
            password = value;
        }
    }

    private bool Validate() {
        return HostValidation.HostAndPort.IsMatch(Host ?? "") &&
            UserName != null &&
            Password != null;
    }

    private void ReadSettings() {
        using (RegistryValues rk = new RegistryValues(Registry.CurrentUser, RKImapSettings)) {
            Host = rk["Host"];
            Protocol = rk["Protocol"] ?? "IMAP-TLS";
            IgnoreSSLPolicyErrors = (rk["IgnoreSSLPolicyErrors"] == "1");
        }
        CredentialStore credentials = new CredentialStore(CredentialStore.LicenseEdition.Enterprise);
        UserName = credentials[CredentialStore.MUAImapDefaultUsernameKey, true];
        Password = credentials[CredentialStore.MUAImapDefaultPasswordKey, true];
    }

    private void WriteSettings() {
        using (RegistryValues rk = new RegistryValues(Registry.CurrentUser, RKImapSettings)) {
            rk["Host"] = Host;
            rk["Protocol"] = Protocol;
            rk["IgnoreSSLPolicyErrors"] = IgnoreSSLPolicyErrors ? "1" : "0";
        }
        CredentialStore credentials = new CredentialStore(CredentialStore.LicenseEdition.Enterprise);
        credentials[CredentialStore.MUAImapDefaultUsernameKey, true] = TextNormalizer.Normalize(UserName);
        credentials[CredentialStore.MUAImapDefaultPasswordKey, true] = Password;
    }

    int IConnectionSettings.Timeout {
        get {
            return 0;
        }
        set {
        }
    }

    public RemoteCertificateValidationCallback RemoteCertificateValidationCallback {
        get {
            return CertificateHelper2.GetExternalRemoteCertificateValidationCallback(ignoreSSLPolicyErrors);
        }
    }

    public ICertificateVerifier CertificateVerifier {
        get {
            return CertificateHelper2.GetCertificateVerifier(ignoreSSLPolicyErrors);
        }
    }

    public MailboxCache MailboxCache {
        get {
            return null;
        }
    }
}
