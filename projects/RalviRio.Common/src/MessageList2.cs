/*
 * Messages for the administrator that the dashboard and the service status collect (DashboardInfo,
 * ServiceStatus): each of a kind (information, warning, error) with its text and an optional tag
 * naming the help topic or issue it belongs to. The client calls them UserMessageList and
 * DashboardMessage2; a worker's run collects its messages in the thread's Current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Types;

public sealed class DashboardMessage : ReportMessage
{
	public DashboardMessage()
	{
	}

	public DashboardMessage(UserMessageType type, string text)
	{
		Type = type;
		Text = text;
	}

	public DashboardMessage(UserMessageType type, string text, bool isHtml)
		: this(type, text)
	{
		IsHtml = isHtml;
	}

	public string Tag { get; set; }

	public bool IsHtml { get; set; }

	/// <summary>
	/// Marks naming where the message belongs (e.g. "BatchImportWorkerBase.TopLevelMessage").
	/// </summary>
	public string[] Flags { get; set; }

	public bool ContainsFlag(string flag)
	{
		return Flags != null && System.Array.IndexOf(Flags, flag) != -1;
	}
}

public sealed class MessageList2 : List<DashboardMessage>
{
	[ThreadStatic]
	private static MessageList2 _current;

	/// <summary>
	/// The list the run on this thread adds its messages to (null when none).
	/// </summary>
	public static MessageList2 Current
	{
		get { return _current; }
		set { _current = value; }
	}

	public bool HasErrors
	{
		get { return this.Any(m => m.Type == UserMessageType.Error); }
	}

	public bool HasWarnings
	{
		get { return this.Any(m => m.Type == UserMessageType.Warning); }
	}

	public DashboardMessage Information(string text, bool logToSysLogWriter)
	{
		if (logToSysLogWriter)
			Logger.Info(text);
		return Information(text);
	}

	public DashboardMessage Warning(string text, bool logToSysLogWriter)
	{
		if (logToSysLogWriter)
			Logger.Warn(text);
		return Warning(text);
	}

	public DashboardMessage Error(string text, bool logToSysLogWriter)
	{
		if (logToSysLogWriter)
			Logger.Error(text);
		return Error(text);
	}

	/// <summary>
	/// Adds the message unless the list has one of the same kind, text and tag.
	/// </summary>
	public void AddOnce(DashboardMessage message)
	{
		if (!this.Any(m => m.Type == message.Type && m.Text == message.Text && m.Tag == message.Tag))
			Add(message);
	}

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
