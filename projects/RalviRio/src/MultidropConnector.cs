/*
 * A connector named "Multidrop" that creates MultidropMailboxProfile imports. A protocol can be
 * given at construction, and each profile it creates then starts with that protocol.
 */
using System;
using System.Xml.XPath;
using RalviRio.Connectors.Multidrop;


internal sealed class MultidropConnector : Connector
{
    /// <summary>
    /// This is null when the connector is built with the parameterless constructor, as
    /// MultidropMailboxProfile.CreateConnector does, and the profile then keeps its own default.
    /// </summary>
    private String defaultProtocol;

    public MultidropConnector()
    {
    }

    public MultidropConnector(String defaultProtocol) : this()
    {
        this.defaultProtocol = defaultProtocol;
    }

    public override String GetInternalName()
    {
        return "Multidrop";
    }

    public override String GetDisplayName()
    {
        return SR.DisplayName;
    }

    public override String GetImageKey()
    {
        return "GlobeDown";
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        MultidropMailboxProfile profile = new MultidropMailboxProfile(host);
        // Only a non-null default replaces the "IMAP-TLS" that the profile constructor sets.
        if (this.defaultProtocol != null)
        {
            profile.Protocol = this.defaultProtocol;
        }

        return profile;
    }
}
