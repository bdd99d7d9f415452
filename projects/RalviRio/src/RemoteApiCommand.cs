/*
 * Runs a named remote API method as a console command. Every command argument is copied by name
 * into a property bag, the call goes through the console's terminal, and a non-empty string result
 * is printed.
 */
using System;

internal sealed class RemoteApiCommand
{
    private string _methodName;

    public RemoteApiCommand(string methodName)
    {
        if (methodName == null) { throw new ArgumentNullException("methodName"); }
        this._methodName = methodName;
    }

    public void Invoke(IConsole console, CommandArguments args)
    {
        PropertyBag props = new PropertyBag();

        foreach (var argName in args.ArgumentNames)
        {
            props[argName] = args[argName];
        }

        string retValue = (string)console.RunWithTerminal(new TerminalRunDelegate((terminalID) =>
        {
            return ClientContext.Current.Intf.ApiInvoke(terminalID, _methodName, props);
        }));

        if (!string.IsNullOrEmpty(retValue))
        {
            console.WriteLine(retValue);
        }
    }
}
