/*
 * Export scope backed by a saved search. The name selects stored search criteria for the host's
 * user, and building the message list reruns that search. Each hit is turned into a message key
 * for FullScopeFolder to lay out. The name is also the scope's serialized form.
 */
using System;
using RalviRio;
using RalviRio.Common.Types;

internal sealed class SearchExportScope : FullScopeFolder
{
    // Fields

    private string name;

    // Methods

    public SearchExportScope(IServerContext host)
        : base(host)
    { }

    public SearchExportScope(IServerContext host, string name)
        : base(host)
    { this.name = name; }

    public string Name { get { return name; } set { name = value; } }

    public override string Serialize()
    {
        // A null name can't be serialized; the text form is "search:" followed by the name, e.g.
        // "search:Invoices".
        if (name == null)
            throw new InvalidOperationException("Can't serialize a null SearchExportScope.");
        return "search:" + name;
    }

    public override string GetDisplayText()
    {
        // Null and empty names both display as "?".
        string typeDisplayText = this.name ?? String.Empty;
        if (typeDisplayText == String.Empty)
            typeDisplayText = "?";
        return this.BuildDisplayText(typeDisplayText);
    }

    protected override MessageKeyList BuildMessageList()
    {
        // LOAD SEARCH CRITERIA

        MessageSearchCriteria criteria = MessageSearchCriteria.Deserialize(
            this.Host.Service.UserDataLoad(Host.UserName, "SearchCriteria", name));

        // UPDATE DATE RANGES USING LOCAL TIME ZONE

        criteria.EvaluateDateRange(TimeZoneInfo.Local);
        // The archive date range is resolved against local time as well, just like the message
        // date range above.
        criteria.EvaluateArchiveDateRange(TimeZoneInfo.Local);

        // SEARCH MESSAGES

        MessageSearchResult progress = this.Host.Service.MessageSearch(
            Guid.Empty, criteria, false);

        MessageKeyList messageList = new MessageKeyList();
        // Only Gid, Mid, Date and Folder are copied: Folder decides the subfolder layout, and Gid
        // and Mid give the file names and are used to retrieve the message later.
        foreach(RalviRio.Common.Types.SearchResultItem foundMessage in progress)
        {
            ItemProviderData exportMessage = new ItemProviderData();
            exportMessage.Gid = foundMessage.Gid;
            exportMessage.Mid = foundMessage.Mid;
            exportMessage.Date = foundMessage.Date;
            exportMessage.Folder = foundMessage.Folder;
            messageList.Add(exportMessage);
        }
        return messageList;
    }
}
