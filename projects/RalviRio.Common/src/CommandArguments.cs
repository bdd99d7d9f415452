// (Common: the client and the server (ApiCallArguments) read command lines with it.)
using System.Linq;
using System;
using System.Collections.Generic;

/// <summary>
/// The named arguments of a command line: --name=value, -name=value, /name=value, /name:value, or a name
/// followed by its value (--name value); a name without a value is present with the empty value.
/// </summary>
public sealed class CommandArguments
{
    /// <summary>
    /// The argument naming a Windows credential store entry (user@store) to take user name and password from.
    /// </summary>
    public const string WindowsCredentialStoreIdentifier = "wcs";

    private readonly Dictionary<string, string> _arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> _names = new List<string>();

    /// <summary>
    /// The arguments of a command line (split as Windows programs split theirs).
    /// </summary>
    public CommandArguments(string commandLine)
        : this(CommandLineParser.Split(commandLine).ToArray())
    {
    }

    public CommandArguments(string[] args)
    {
        args = args ?? new string[0];
        for (int i = 0; i < args.Length; ++i)
        {
            string name = GetName(args[i]);
            if (name == null)
            {
                continue;
            }

            string value;
            int separator = name.IndexOfAny(new[] { '=', ':' });
            if (separator >= 0)
            {
                value = name.Substring(separator + 1);
                name = name.Substring(0, separator);
            }
            else if (i + 1 < args.Length && GetName(args[i + 1]) == null)
            {
                value = args[++i];
            }
            else
            {
                value = string.Empty;
            }

            if (!_arguments.ContainsKey(name))
            {
                _names.Add(name);
            }

            _arguments[name] = value;
        }
    }

    private static string GetName(string arg)
    {
        if (string.IsNullOrEmpty(arg))
        {
            return null;
        }

        if (arg.StartsWith("--", StringComparison.Ordinal))
        {
            return arg.Length > 2 ? arg.Substring(2) : null;
        }

        if (arg[0] == '-' || arg[0] == '/')
        {
            return arg.Length > 1 ? arg.Substring(1) : null;
        }

        return null;
    }

    /// <summary>
    /// The value of the argument, or null when it is not given.
    /// </summary>
    public string this[string name]
    {
        get { return _arguments.TryGetValue(name, out var value) ? value : null; }
    }

    public IEnumerable<string> ArgumentNames
    {
        get { return _names; }
    }

    public bool ArgumentSpecified(string name)
    {
        return _arguments.ContainsKey(name);
    }

    public string RequireArgument(string name)
    {
        string value = this[name];
        if (value == null)
        {
            throw new ArgumentException("The argument '" + name + "' is missing.", name);
        }

        return value;
    }
}
