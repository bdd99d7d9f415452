/*
 * Profile wizard for the global Microsoft 365 endpoint, named from the endpoint registry. Run
 * either builds an import profile straight from the connector or shows the wizard dialog. Both
 * paths tell the caller to open the profile editor afterwards.
 */
using RalviRio.Client.Profiles;
using RalviRio.Client.ProfileWizards;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

sealed class Microsoft365ProfileWizard : ProfileWizardBase
{
    public override string GetDisplayName()
    {
        return EndpointRegistry.GlobalEndpoints.Name;
    }

    public override string GetImageKey()
    {
        return "Microsoft365";
    }

    public override Profile2 Run(System.Windows.Forms.IWin32Window owner, out bool showEditor)
    {
        showEditor = true;

        // Non-admins and RalviRio Home users get the import profile directly, without the dialog.
        if (!ClientContext.Current.UserInfo.IsAdmin || ProductInfo.ProductType == ProductType.Home)
        {
            return connector.CreateImportProfile(new RpcProfileAdapter(ClientContext.Current));
        }

        return Microsoft365ProfileWizardDialog.ShowDialogGlobal(owner);
    }

    /// <summary>
    /// Created once per wizard instance, and used only on the direct-import path in Run.
    /// </summary>
    readonly Microsoft365GlobalConnector connector = new Microsoft365GlobalConnector();
}
