/*
 * What a long operation tells the terminal that watches it (ProgressReporter, TerminalReadMessages):
 * a line of text, the progress in percent, the status text, or the end of the operation. ToString
 * gives the line to show, or null for messages that are not shown as lines. Written with a leading
 * kind byte, so a reader gets the same kind back.
 */
using System.IO;

public abstract class TerminalMessage
{
    private const byte KindText = 0;
    private const byte KindProgress = 1;
    private const byte KindStatus = 2;
    private const byte KindEnd = 3;

    public override string ToString()
    {
        return null;
    }

    public void Serialize(BinaryWriter writer)
    {
        if (this is TextTerminalMessage text)
        {
            writer.Write(KindText);
            SerializationHelper.WriteString(writer, text.Text);
        }
        else if (this is ProgressTerminalMessage progress)
        {
            writer.Write(KindProgress);
            writer.Write(progress.ProgressPercentage.HasValue);
            writer.Write(progress.ProgressPercentage.GetValueOrDefault());
        }
        else if (this is StatusTerminalMessage status)
        {
            writer.Write(KindStatus);
            SerializationHelper.WriteString(writer, status.StatusText);
        }
        else
        {
            writer.Write(KindEnd);
        }
    }

    public static TerminalMessage Deserialize(BinaryReader reader)
    {
        switch (reader.ReadByte())
        {
            case KindText:
                return new TextTerminalMessage(SerializationHelper.ReadString(reader));
            case KindProgress:
                bool hasValue = reader.ReadBoolean();
                int value = reader.ReadInt32();
                return new ProgressTerminalMessage(hasValue ? value : (int?)null);
            case KindStatus:
                return new StatusTerminalMessage(SerializationHelper.ReadString(reader));
            default:
                return new TerminalEndMessage();
        }
    }
}

public sealed class TextTerminalMessage : TerminalMessage
{
    public TextTerminalMessage(string text)
    {
        Text = text;
    }

    public string Text { get; }

    public override string ToString()
    {
        return Text;
    }
}

public sealed class ProgressTerminalMessage : TerminalMessage
{
    public ProgressTerminalMessage(int? progressPercentage)
    {
        ProgressPercentage = progressPercentage;
    }

    public int? ProgressPercentage { get; }
}

public sealed class StatusTerminalMessage : TerminalMessage
{
    public StatusTerminalMessage(string statusText)
    {
        StatusText = statusText;
    }

    public string StatusText { get; }
}

/// <summary>
/// Written when the operation has finished (ProgressReporter.WriteFinished); nothing follows it.
/// </summary>
public sealed class TerminalEndMessage : TerminalMessage
{
}
