/*
 * Gateway profile wizard that delegates to the gateway dialog and takes its icon from a
 * GatewayConnector.
 */
using System.Windows.Forms;

namespace RalviRio.Client.ProfileWizards
{
    public class GatewayProfileWizard : ProfileWizardBase
    {
        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            // The editor is requested even when the dialog is cancelled and returns null.
            showEditor = true;

            return GatewayProfileWizardDialog.ShowDialogEx(owner);
        }

        public override string GetImageKey()
        {
            return this._connector.GetImageKey();
        }

        public override string GetDisplayName()
        {
            return StringResources.WizardGatewayMenuText(ProductInfo.GetGatewayName());
        }

        Connector _connector = new GatewayConnector();
    }
}
