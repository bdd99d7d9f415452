/*
 * Messages for the administrator that the dashboard and the service status collect (DashboardInfo,
 * ServiceStatus): each of a kind (information, warning, error) with its text and an optional tag
 * naming the help topic or issue it belongs to. The client calls them UserMessageList and
 * DashboardMessage2.
 */
using System.Collections.Generic;
using RalviRio.Common.Types;

public sealed class DashboardMessage
{
	public DashboardMessage()
	{
	}

	public DashboardMessage(UserMessageType type, string text)
	{
		Type = type;
		Text = text;
	}

	public UserMessageType Type { get; set; }

	public string Text { get; set; }

	public string Tag { get; set; }
}

public sealed class MessageList2 : List<DashboardMessage>
{
	public DashboardMessage Information(string text)
	{
		return AddMessage(UserMessageType.Information, text);
	}

	public DashboardMessage Warning(string text)
	{
		return AddMessage(UserMessageType.Warning, text);
	}

	public DashboardMessage Error(string text)
	{
		return AddMessage(UserMessageType.Error, text);
	}

	private DashboardMessage AddMessage(UserMessageType type, string text)
	{
		var message = new DashboardMessage(type, text);
		Add(message);
		return message;
	}
}
