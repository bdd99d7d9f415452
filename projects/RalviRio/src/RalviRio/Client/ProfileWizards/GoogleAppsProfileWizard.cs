/*
 * Registers Google Workspace as a profile type with its image key and display name. Run decides
 * whether to show the type-choice dialog or create a single-mailbox profile directly, and it
 * always asks for the editor to open next.
 */
using System.Windows.Forms;
using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards
{
  public class GoogleAppsProfileWizard : ProfileWizardBase
  {
    private Connector _connector = new GoogleAppsConnector();

    public override Profile2 Run(IWin32Window owner, out bool showEditor)
    {
      showEditor = true;
      // Non-admins and Home editions skip the dialog and get an installed-app OAuth profile;
      // admins get the dialog, whose single option uses a service account.
      if (!ClientContext.Current.UserInfo.IsAdmin || (ProductInfo.ProductType == ProductType.Home))
      {
        return new GoogleAppsImportProfile(new RpcProfileAdapter(ClientContext.Current), OAuthClientType.OAuthInstalledApp);
      }
      return GoogleAppsProfileWizardDialog.ShowDialogEx(owner);
    }

    public override string GetImageKey()
    {
      return "GoogleMail";
    }

    public override string GetDisplayName()
    {
      return "Google Workspace";
    }
  }
}
