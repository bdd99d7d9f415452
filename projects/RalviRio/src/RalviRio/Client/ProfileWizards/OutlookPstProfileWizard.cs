/*
 * Offers Outlook PST files as a profile source. Users who are not admins, and the Home product,
 * get Outlook profile settings directly with OutlookProfile set to a single backslash. Everyone
 * else goes through the PST wizard dialog.
 */
using System.Windows.Forms;
using RalviRio;
using RalviRio.Controls;
using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards {
    /// <summary>
    /// Profilassistent für Outlook PST-Dateien.
    /// </summary>
    public class OutlookPstProfileWizard : ProfileWizardBase {

        /// <summary>
        /// showEditor is set to true on both paths.
        /// </summary>
        public override Profile2 Run(IWin32Window owner, out bool showEditor) {
            showEditor = true;
            if (!ClientContext.Current.UserInfo.IsAdmin || ProductInfo.ProductType == ProductType.Home) {
                return new OutlookProfileSettings(new RpcProfileAdapter(ClientContext.Current)) {
                    OutlookProfile = "\\"
                };
            }
            return OutlookPstProfileWizardDialog.ShowDialogEx(owner);
        }

        public override string GetImageKey() {
            return "Outlook";
        }

        public override string GetDisplayName() {
            return StringResources.WizardOutlookPSTFile;
        }

        private Connector _connector = new ExchangeProfileResources();

    }

}
