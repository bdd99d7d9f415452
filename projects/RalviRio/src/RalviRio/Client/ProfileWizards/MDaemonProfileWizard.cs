/*
 * Creates an MDaemon profile and always requests the editor afterwards. Non-admin users, and any
 * user of the Home product type, get a preset IMAP import profile without a dialog. Everyone else
 * goes through the MDaemon dialog, which may return its own profile.
 */
using System.Windows.Forms;

using RalviRio.Client;
using RalviRio.Client.ProfileWizards;
using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards
{
    public class MDaemonProfileWizard : ProfileWizardBase
    {
        #region Overrides
        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            showEditor = true;

            // Example: an admin on the Home product still takes this branch, because either
            // condition alone skips the dialog.
            if (!ClientContext.Current.UserInfo.IsAdmin || ProductInfo.ProductType == ProductType.Home)
                return new ImapImportProfile(new RpcProfileAdapter(ClientContext.Current)) { SubType = ImapImportProfile.ImapServerType.MDaemon };

            return MDaemonProfileWizardDialog.ShowDialogEx(owner);
        }

        public override string GetImageKey()
        {
            return "MDaemon";
        }

        public override string GetDisplayName()
        {
            return "MDaemon Email Server";
        }
        #endregion
    }
}
