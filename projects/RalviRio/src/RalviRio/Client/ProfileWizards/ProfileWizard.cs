/*
 * Turns a Connector into a profile wizard that shows no dialog of its own. Run asks the connector
 * to create a profile of the given type character over an RPC adapter for the current client
 * context. The image key and display name come from the connector, unless a display name was
 * passed in, which then wins.
 */
using System;
using System.Windows.Forms;

namespace RalviRio.Client.ProfileWizards
{
    public class ProfileWizard : ProfileWizardBase
    {
        private Connector _connector;
        private char _type;
        private string _displayName;

        public ProfileWizard(Connector connector, char type, string displayName)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }
            _connector = connector;
            _type = type;
            _displayName = displayName;
        }

        public ProfileWizard(Connector connector, char type)
            : this(connector, type, null)
        {
        }

        public override Profile2 Run(IWin32Window owner, out bool showEditor)
        {
            // Always asks the caller to open the profile editor afterwards.
            showEditor = true;
            return this._connector.CreateProfile(new RpcProfileAdapter(ClientContext.Current), this._type);
        }

        public override string GetImageKey()
        {
            return this._connector.GetImageKey();
        }

        public override string GetDisplayName()
        {
            return this._displayName ?? this._connector.GetDisplayName();
        }
    }
}
