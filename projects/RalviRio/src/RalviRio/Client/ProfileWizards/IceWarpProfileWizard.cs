/*
 * Offers the IceWarp mail server as a profile wizard that returns a profile definition and always
 * asks for the editor to be shown.
 */
using System.Windows.Forms;
using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards
{
  public class IceWarpProfileWizard : ProfileWizardBase
  {

    public override Profile2 Run(IWin32Window owner, out bool showEditor)
    {
      showEditor = true;
      // Non-admins and the Home product get a single-mailbox IMAP profile with no dialog.
      // Otherwise a cancelled dialog yields null.
      if (!ClientContext.Current.UserInfo.IsAdmin || (ProductInfo.ProductType == ProductType.Home))
      {
        return new ImapImportProfile(new RpcProfileAdapter(ClientContext.Current)) { SubType = ImapImportProfile.ImapServerType.IceWarp };
      }
      return IceWarpProfileWizardDialog.ShowDialogEx(owner);
    }

    public override string GetImageKey()
    {
      return "IceWarp";
    }

    public override string GetDisplayName()
    {
      return "IceWarp Mail Server";
    }
  }
}
