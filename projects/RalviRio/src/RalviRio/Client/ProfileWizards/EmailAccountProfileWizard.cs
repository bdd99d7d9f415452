/*
 * Builds an e-mail account profile, optionally starting from an address. With an address, it first
 * fetches the server settings through the client context's autoconfig call under a progress
 * dialog. A Google or Outlook.com host then yields an OAuth profile whose password is the token,
 * and the editor is not shown. Any other outcome opens the generic e-mail account dialog with
 * whatever settings were found. Cancelling detection or authorization returns null.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalviRio.Client.Profiles;
using RalviRio.Common.Progress;

namespace RalviRio.Client.ProfileWizards
{
    public class EmailAccountProfileWizard : ProfileWizardBase
    {
        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            // No address means detection is skipped and the dialog opens with a null
            // configuration.
            return Run(owner, null, out showEditor);
        }

        public Profile2 Run(IWin32Window owner, string emailAddress, out bool showEditor)
        {
            // Stays false on every early return; only the dialog path can set it.
            showEditor = false;

            ThunderbirdAutoConfig thunderbirdServerConfig = null;

            if (!string.IsNullOrEmpty(emailAddress))
            {
                try
                {
                    // Check Thunderbird 
                    void Method(ProgressContext p)
                    {
                        // The callback writes the captured outer variable, so the detected
                        // settings are visible after Show returns.
                        thunderbirdServerConfig = ClientContext.Current.Intf.ProfileThunderbirdAutoConfig(emailAddress);
                    }

                    // Check Thunderbird / Mozilla Servers
                    Common.Progress.ProgressDialog.Show(owner, StringResources.EmailAccountDetecting, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, Method);
                }
                catch (Common.Interfaces.ServerCancelledException)
                {
                    // Cancelling detection aborts the whole wizard rather than falling through to
                    // the dialog.
                    return null;
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex); // the dialog detects again and falls back to the manual settings
                }
            }

            if (thunderbirdServerConfig != null)
            {
                // Only the host name decides the path, and Google is tested before Outlook.com.
                if (GoogleHostDetector.IsGoogleServer(thunderbirdServerConfig.HostName))
                {
                    // It's a Gmail account.

                    GoogleAppsImportProfile gmailArchivingConnector = new GoogleAppsImportProfile(new RpcProfileAdapter(ClientContext.Current), OAuthClientType.OAuthInstalledApp);
                    // A null token means the consent was not given.
                    string oAuthToken = GoogleMailConsentDialog.AuthorizeGoogleMailAccess(owner, emailAddress);
                    if (oAuthToken == null)
                    {
                        // Authorization cancelled.
                        return null;
                    }

                    gmailArchivingConnector.Name = emailAddress;
                    gmailArchivingConnector.EmailAddress = emailAddress;
                    // The OAuth token is stored in the Password property of the profile.
                    gmailArchivingConnector.Password = oAuthToken;

                    return gmailArchivingConnector;
                }
                else if (OutlookComAuthorization.IsOutlookComServer(thunderbirdServerConfig.HostName))
                {
                    // It's an Outlook.com account.

                    OutlookComImportProfile exchangeConnector = new OutlookComImportProfile(new RpcProfileAdapter(ClientContext.Current));
                    // Runs the async authorization on a pool thread and blocks until it finishes;
                    // no owner window is passed.
                    string oAuthToken = Task.Run(async () => await OutlookComAuthorization.AuthorizeOutlookComAccess(null, emailAddress)).Result;
                    if (oAuthToken == null)
                    {
                        // Authorization cancelled
                        return null;
                    }

                    exchangeConnector.Name = emailAddress;
                    exchangeConnector.EmailAddress = emailAddress;
                    exchangeConnector.Password = oAuthToken;

                    return exchangeConnector;
                }
            }

            // Reached when there is no address, detection failed, or the host is neither Google
            // nor Outlook.com; showEditor comes from the dialog.
            return EmailAccountProfileWizardDialog.ShowDialog_(owner, thunderbirdServerConfig, emailAddress, out showEditor);
        }

        public override string GetImageKey()
        {
            // The icon key comes from an IMAP connector instance.
            return this._connector.GetImageKey();
        }

        public override string GetDisplayName()
        {
            return "E-mail Account";
        }

        Connector _connector = new ImapConnector();
    }
}
