using RalviRio.Common.Types;

/// <summary>
/// A message of a worker's report: its kind and text.
/// </summary>
public class ReportMessage
{
    public UserMessageType Type { get; set; }

    public string Text { get; set; }
}
