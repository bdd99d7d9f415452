using System;
using System.Collections.Generic;

/// <summary>
/// A kind of mail source or target the server can run profiles for. The connector's internal name
/// is what a stored profile names (Profile2.Connector); the connector creates the profile object for
/// the profile's type: 'I' import, 'B' batch import, 'E' export.
/// </summary>
internal abstract class ConnectorBase
{
    public abstract string GetInternalName();

    public abstract string GetDisplayName();

    public abstract string GetImageKey();

    public virtual ImportProfileBase CreateImportProfile(ProfileHost2 host)
    {
        return null;
    }

    public virtual BatchImportProfileBase CreateBatchImportProfile(ProfileHost2 host)
    {
        return null;
    }

    public virtual ExportProfileBase CreateExportProfile(ProfileHost2 host)
    {
        return null;
    }

    /// <summary>
    /// Creates the profile of the given type for this connector, or null when the connector has none.
    /// </summary>
    public ProfileRunner CreateProfile(ProfileHost2 host, char type)
    {
        switch (type)
        {
            case 'B':
                return this.CreateBatchImportProfile(host);
            case 'E':
                return this.CreateExportProfile(host);
            case 'I':
                return this.CreateImportProfile(host);
            default:
                return null;
        }
    }
}

/// <summary>
/// The connectors of the server, found by their internal names.
/// </summary>
internal static class ConnectorFactory
{
    // the connectors whose stored profiles the server reads (GroupConnector's batch profile is made in code only)
    public static readonly List<ConnectorBase> List = new List<ConnectorBase>
    {
        new OutlookConnector(),
        new EwsConnector(),
        new ExchangeJournalConnector(),
        new OutlookComConnector(),
        new ThunderbirdConnector(),
        new SeaMonkeyConnector(),
        new WindowsLiveMailConnector(),
        new ImapConnector(),
        new Pop3Connector(),
        new FileSystemConnector(),
        new OutlookMsgConnector(),
        new ExchangeProxyConnector(),
        new GenericEmlConnector(),
        new MultidropConnector(),
        new FileSystemMultidropConnector(),
        new NoSpamProxyConnector(),
        new GatewayConnector(),
        new GoogleMailConnector(),
        new Microsoft365Connector(),
        new Microsoft365ChinaConnector(),
    };

    public static ConnectorBase GetConnector(string internalName, bool throwOnError)
    {
        ConnectorBase result = List.Find(
            delegate (ConnectorBase match)
            {
                return string.Compare(match.GetInternalName(), internalName, StringComparison.OrdinalIgnoreCase) == 0;
            });
        if (result == null && throwOnError)
        {
            throw new Exception("Connector not found.");
        }
        return result;
    }
}
