using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Types;

/// <summary>
/// Messages for the user (errors, warnings, information) that a run or the server's dashboard collects.
/// Current is the list of the run on this thread.
/// </summary>
public class UserMessageList : List<DashboardMessage2>
{
    [ThreadStatic]
    private static UserMessageList _current;

    /// <summary>
    /// The list the code running on this thread adds its messages to (null when none).
    /// </summary>
    public static UserMessageList Current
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

    public void Information(string text, bool isHtml)
    {
        Add(new DashboardMessage2(UserMessageType.Information, text, isHtml));
    }

    public void Warning(string text, bool isHtml)
    {
        Add(new DashboardMessage2(UserMessageType.Warning, text, isHtml));
    }

    public void Error(string text, bool isHtml)
    {
        Add(new DashboardMessage2(UserMessageType.Error, text, isHtml));
    }

    /// <summary>
    /// Adds the message unless the list has one of the same kind and text.
    /// </summary>
    public void AddOnce(DashboardMessage2 message)
    {
        if (!this.Any(m => m.Type == message.Type && m.Text == message.Text && m.Tag == message.Tag))
        {
            Add(message);
        }
    }
}
