/*
 * A wizard entry for the Microsoft 365 China profile. Non-admin users, and any user of the Home
 * product type, get an import profile straight from ChinaImportProfileFactory. Admins on other
 * product types get the China wizard dialog. showEditor is always set to true.
 */
#region Using
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Client.ProfileWizards;
#endregion

sealed class Microsoft365ChinaProfileWizard : ProfileWizardBase
{
  public override string GetDisplayName() { return ProfileNames.Microsoft365China.Name; }
  public override string GetImageKey() { return "Microsoft365"; }

  readonly ChinaImportProfileFactory connector = new ChinaImportProfileFactory();

  public override ExportProfile Run(IWin32Window owner, out bool showEditor)
  {
    showEditor = true;
    if (!ClientContext.Current.UserInfo.IsAdmin || (ProductInfo.ProductType == ProductType.Home))
    {
      return connector.CreateImportProfile(new ProfileImportSource(ClientContext.Current));
    }
    return Microsoft365ProfileWizardDialog.ShowDialogChina(owner);
  }
}
