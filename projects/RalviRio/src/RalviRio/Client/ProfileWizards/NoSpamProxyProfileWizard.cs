/*
 * NoSpamProxy profile wizard: it checks the user e-mail configuration, then has the connector
 * create a profile and asks for the editor; name and icon come from the connector.
 */
using System.Windows.Forms;
using RalviRio.Client.Profiles;

namespace RalviRio.Client.ProfileWizards
{
    public class NoSpamProxyProfileWizard : ProfileWizardBase
    {
        public override string GetDisplayName()
        {
            return this.connector.GetDisplayName();
        }

        public override string GetImageKey()
        {
            return this.connector.GetImageKey();
        }

        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            // The display name doubles as the option text in the prompt; declining, or addresses
            // still missing, returns null with no editor.
            if (!UsersAndEmailAddressesConfiguration.CheckConfig(owner, this.GetDisplayName()))
            {
                showEditor = false;
                return null;
            }

            showEditor = true;

            RpcProfileAdapter profileContext = new RpcProfileAdapter(ClientContext.Current);

            // Created against the current client context through the RPC adapter.
            return this.connector.CreateProfile(profileContext, 'I');
        }

        readonly Connector connector = new NoSpamProxyConnector();

    }
}
