/*
 * Defines the abstract base for mail connectors and the static registry that holds one instance of
 * each. A connector supplies its internal, display and image names and acts as a factory for
 * import, export and batch-import profiles, and CreateProfile picks the factory by a one-letter
 * type code. ConnectorRegistry resolves stored internal names back to connector instances, which
 * both ProfileCount and profile loading in Profile2 rely on.
 */
#nullable enable
using System.Collections.Generic;

public abstract class Connector
{
    public abstract string GetInternalName();
    public abstract string GetDisplayName();
    public abstract string GetImageKey();

    /// <summary>
    /// Each factory returns null by default, meaning the connector does not offer that profile
    /// kind; CreateProfile passes that null on to its caller.
    /// </summary>
    public virtual ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return null;
    }

    public virtual ExportProfile CreateExportProfile(IServerContext host)
    {
        return null;
    }

    public virtual ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return null;
    }

    public virtual int HomeImportProfileLimitation
    {
        get { return 3; }
    }

    /// <summary>
    /// Creates the profile for this connector.
    /// </summary>
    /// <param name="type">The type.</param>
    public Profile2 CreateProfile(IServerContext host, char type)
    {
        // The codes match Profile2.Type: 'I' for ImportProfile2, 'B' for ImportProfileBase and 'E'
        // for ExportProfile, so a code saved from a profile selects the same factory when it is
        // read back. Any other code, including '?', yields null.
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
    /// <summary>
    /// Counts the number of profiles using this connector (useful for connectors
    /// which have a limitation on the number of import profiles)
    /// </summary>
    /// <param name="profileList">The list of profiles.</param>
    /// <returns>Number of profiles in the list that use this connector</returns>
    public int ProfileCount(ProfileList profileList)
    {
        if (profileList == null)
        {
            throw new System.ArgumentNullException(nameof(profileList));
        }

        int count = 0;
        foreach (ProfileInfo profileInfo in profileList)
        {
            // Each stored connector name is resolved through the registry without throwing, and
            // unknown names are skipped. The exact runtime type must match, so a profile of a
            // subclass of this connector is not counted.
            Connector connector = ConnectorRegistry.GetConnector(profileInfo.Connector, false);
            if (connector != null && connector.GetType() == GetType())
            {
                count++;
            }
        }
        return count;
    }
}

internal static class ConnectorRegistry
{
    /// <summary>
    /// Order matters: lookups return the first entry whose internal name matches, and AddConnector
    /// can insert a connector ahead of an existing type.
    /// </summary>
    public static List<Connector> List = new List<Connector>
            {
                new OutlookConnector(),
                new ExchangeServerConnector(),
                new ExchangeProfileResources(),
                new ExchangeJournalConnector(),
                new OutlookComConnector(),
                new MDaemonConnector(),
                new LocalMailClientConnector(),
                new WebMailConnector(),
                new ImapConnector(),
                new Pop3Connector(),
                new FileSystemConnector(),
                new MailFileConnector(),
                new MboxConnector(),
                new ProxyConnector(),
                new GenericEmlConnector(),
                new MultiMailboxConnector(),
                new MailArchiveConnector(),
                new NoSpamProxyConnector(),
                new GatewayConnector(),
                new EmailGeneratorConnector(),
                new GoogleAppsConnector(),
                new GoogleMailConnector(),
                new Microsoft365GlobalConnector(),
                new Microsoft365ChinaConnector(),
                new Microsoft365GlobalConnector2(),
                new Microsoft365ChinaConnector2(),
                new ExportBundleConnector()
            };

    public static Connector? GetConnector(string? internalName, bool throwOnError)
    {
        Connector? result = List.Find(
            delegate (Connector match)
            {
                // Names are compared ordinally with case ignored, so "Imap" and "IMAP" would find
                // the same connector.
                return string.Compare(match.GetInternalName(), internalName, System.StringComparison.OrdinalIgnoreCase) == 0;
            }
        );
        if (result == null && throwOnError) throw new System.Exception("Connector not found.");
        return result;
    }

    public static void AddConnector(Connector connector, System.Type? insertBefore)
    {
        int insert = -1;
        if (insertBefore != null)
            insert = List.FindIndex(delegate (Connector m) { return (m.GetType().Equals(insertBefore)); });
        if (insert == -1) List.Add(connector);
        else List.Insert(insert, connector);
    }
}
