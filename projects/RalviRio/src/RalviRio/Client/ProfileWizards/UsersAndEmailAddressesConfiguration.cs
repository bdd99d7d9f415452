using RalviRio.Client.AdminTools;
using RalviRio.Client.MasterTree;
using System.Windows.Forms;
using MasterTreeSR = RalviRio.Client.MasterTree.SR;

namespace RalviRio.Client.ProfileWizards
{
    /// <summary>
    /// Helper class designed to detect missing E-Mail addresses for users
    /// and to display the PageDirectoryServices-dialog if needed.
    /// </summary>
    public class UsersAndEmailAddressesConfiguration
    {
        /// <returns>
        /// true, if you can continue. false otherwise, because something critically is missing, for which
        /// continuing would not make much sense.
        /// </returns>
        public static bool CheckConfig(IWin32Window owner, string option)
        {
            // Check if user-primary-SMTP-addresses are not configured at all
            if (!UsersAndEmailAddressesConfigured())
            {
                // Show a dialog to ask if the user wants to configure them ...
                bool continueConnectorCreation = MessageDisplay.ConfirmYesNo(owner, StringResources.ExchangeArchivingNeedsSmtpAddresses(option));

                if (!continueConnectorCreation)
                {
                    return false;
                }

                // .. otherwise, display Page Directory Services
                PageHostDialog.ShowDialog(owner, null, typeof(PageDirectoryServices), MasterTreeSR.NodeDirectoryServices);

                // .. and check for required User email addresses again
                if (!UsersAndEmailAddressesConfigured())
                {
                    // ok. something is still not configured correctly, so
                    // don't start this  wizard.
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Checks if user email addresses are configured (non-empty).
        /// </summary>
        static bool UsersAndEmailAddressesConfigured()
        {
            var userDict = ClientContext.Current.UserPrimarySmtpMappingDictBySmtpAddress();

            return userDict.Count > 0;
        }
    }
}
