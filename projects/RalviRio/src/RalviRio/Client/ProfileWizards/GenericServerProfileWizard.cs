/*
 * Starts a generic-server profile by showing its dialog, and always asks for the profile editor
 * afterwards. The image key comes from an ImapConnector created once for each wizard instance.
 */
using System.Windows.Forms;

namespace RalviRio.Client.ProfileWizards
{
    public class GenericServerProfileWizard : ProfileWizardBase
    {
        #region Overrides
        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            showEditor = true;

            return GenericServerProfileWizardDialog.ShowDialogEx(owner);
        }

        public override string GetImageKey()
        {
            return _connector.GetImageKey();
        }

        public override string GetDisplayName()
        {
            return StringResources.WizardGenericServer;
        }
        #endregion

        #region Private Fields

        private Connector _connector = new ImapConnector();

        #endregion
    }
}
