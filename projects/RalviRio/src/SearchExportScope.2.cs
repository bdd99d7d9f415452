/*
 * An export scope over the results of a saved search, stored as "search:" plus the search name.
 * Building the message list loads the user's saved criteria under that name, resolves its date
 * ranges in the local time zone and runs a message search. Each hit becomes a message item with
 * its ids, date and folder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;

internal sealed class SearchExportScope : VirtualFolderExportScope
{
	private string name;

	public SearchExportScope(IServerContext host)
		: base(host)
	{
	}

	public SearchExportScope(IServerContext host, String name)
		: base(host)
	{
		this.name = name;
	}

	public String Name
	{
		get {
			return name; }
		set {
			name = value; }
	}

	public override String Serialize()
	{
		// A null name throws, but an empty name serializes as "search:".
		if (name == null) {
			throw new InvalidOperationException("Can't serialize a null SearchExportScope.");
		}
		return "search:" + name;
	}

	public override String GetDisplayText()
	{
		String name = this.name ?? String.Empty;
		// A null or empty name is shown as "?", so the name passed to BuildDisplayText is never
		// empty.
		if (name == String.Empty) {
			name = "?";
		}
		return BuildDisplayText(name);
	}

	protected override MessageList2 BuildMessageList()
	{
		MessageSearchCriteria criteria = MessageSearchCriteria.Deserialize(Host.Service.UserDataLoad(Host.UserName, "SearchCriteria", name));
		criteria.EvaluateDateRange(TimeZoneInfo.Local);
		criteria.EvaluateArchiveDateRange(TimeZoneInfo.Local);
		SearchResults results = Host.Service.MessageSearch(Guid.Empty, criteria, false);
		MessageList2 list = new MessageList2();
		foreach (SearchResultItem item in results) {
			MessageItem temp = new MessageItem();
			temp.Gid = item.Gid;
			temp.Mid = item.Mid;
			temp.Date = item.Date;
			temp.Folder = item.Folder;
			list.Add(temp);
		}
		return list;
	}
}
