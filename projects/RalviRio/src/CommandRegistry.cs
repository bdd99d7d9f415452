using System.Collections.Generic;

internal static class CommandRegistry
{
    private static Dictionary<string, ConsoleEventHandler> list = new Dictionary<string, ConsoleEventHandler>();

    public static void Register(string name, ConsoleEventHandler command)
    {
        list.Add(name, command);
    }

    public static ConsoleEventHandler GetCommand(string name)
    {
        ConsoleEventHandler command;

        if (list.TryGetValue(name, out command))
        {
            return command;
        }
        else
        {
            return new RemoteApiCommand(name).Invoke;
        }
    }
}
