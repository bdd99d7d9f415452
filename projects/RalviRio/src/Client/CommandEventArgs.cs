using System;

/// <summary>
/// The command the user entered in a console control.
/// </summary>
internal sealed class CommandEventArgs : EventArgs
{
    public CommandEventArgs(string command)
    {
        Command = command;
    }

    public string Command { get; }
}
