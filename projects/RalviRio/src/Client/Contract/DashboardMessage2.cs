using RalviRio.Common.Types;

/// <summary>
/// A message for the user: its kind, text (HTML when IsHtml) and the tag naming what it is about (e.g.
/// "DashboardFileGroupIssue"), which the client turns into a link to the page that deals with it.
/// </summary>
public class DashboardMessage2 : ReportMessage
{
    public DashboardMessage2()
    {
    }

    public DashboardMessage2(UserMessageType type, string text, bool isHtml)
    {
        Type = type;
        Text = text;
        IsHtml = isHtml;
    }

    public bool IsHtml { get; set; }

    public string Tag { get; set; }
}
