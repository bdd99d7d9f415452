using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// Command lines as Windows programs read them (arguments separated by spaces; quotes around an argument with spaces,
/// a quote inside escaped by a backslash, backslashes before a quote doubled), and the "--name=value" parameters
/// of a job's command (CommandLineBuilder writes them).
/// </summary>
internal static class CommandLineParser
{
	/// <summary>
	/// The arguments, each quoted and escaped, separated by spaces.
	/// </summary>
	public static string EscapeAndQuoteArguments(string[] arguments)
	{
		return string.Join(" ", arguments.Select(a => Quote(a ?? string.Empty)));
	}

	/// <summary>
	/// The arguments separated by spaces, quoted and escaped only where they are empty or hold spaces or quotes.
	/// </summary>
	public static string EscapeAndQuoteArgumentsIfRequired(string[] arguments)
	{
		return string.Join(" ", arguments.Select(a => a == null || a.Length == 0 || a.Any(c => char.IsWhiteSpace(c) || c == '"') ? Quote(a ?? string.Empty) : a));
	}

	/// <summary>
	/// The "--name[=value]" parameters of the command line (a parameter without a value has the value ""); the
	/// command and other arguments are left out.
	/// </summary>
	public static Dictionary<string, string> ExtractParameterValues(string commandLine)
	{
		var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		foreach (string argument in Split(commandLine))
		{
			if (!argument.StartsWith("--", StringComparison.Ordinal) || argument.Length == 2)
			{
				continue;
			}
			int equals = argument.IndexOf('=');
			if (equals < 0)
			{
				result[argument.Substring(2)] = string.Empty;
			}
			else
			{
				result[argument.Substring(2, equals - 2)] = argument.Substring(equals + 1);
			}
		}
		return result;
	}

	/// <summary>
	/// The value of the parameter "--name", or null when the command line has none.
	/// </summary>
	public static string ExtractParameterValue(string commandLine, string name)
	{
		return ExtractParameterValues(commandLine).TryGetValue(name, out string value) ? value : null;
	}

	public static string ExtractOptionalParameterValue(string commandLine, string name, string defaultValue)
	{
		return ExtractParameterValue(commandLine, name) ?? defaultValue;
	}

	/// <summary>
	/// A yes/no parameter: "true"/"false" (any case), defaultValue when missing or not such a value.
	/// </summary>
	public static bool ExtractOptionalParameterValue(string commandLine, string name, bool defaultValue)
	{
		return bool.TryParse(ExtractParameterValue(commandLine, name), out bool value) ? value : defaultValue;
	}

	/// <summary>
	/// The arguments of a command line (quotes removed, escapes undone).
	/// </summary>
	public static List<string> Split(string commandLine)
	{
		var result = new List<string>();
		if (commandLine == null)
		{
			return result;
		}
		var current = new StringBuilder();
		bool inArgument = false, quoted = false;
		for (int i = 0; i < commandLine.Length; i++)
		{
			char c = commandLine[i];
			if (c == '\\')
			{
				int backslashes = 0;
				while (i < commandLine.Length && commandLine[i] == '\\')
				{
					backslashes++;
					i++;
				}
				if (i < commandLine.Length && commandLine[i] == '"')
				{
					current.Append('\\', backslashes / 2);
					if (backslashes % 2 == 1)
					{
						current.Append('"');
					}
					else
					{
						quoted = !quoted;
					}
				}
				else
				{
					current.Append('\\', backslashes);
					i--;
				}
				inArgument = true;
			}
			else if (c == '"')
			{
				quoted = !quoted;
				inArgument = true;
			}
			else if (char.IsWhiteSpace(c) && !quoted)
			{
				if (inArgument)
				{
					result.Add(current.ToString());
					current.Clear();
					inArgument = false;
				}
			}
			else
			{
				current.Append(c);
				inArgument = true;
			}
		}
		if (inArgument)
		{
			result.Add(current.ToString());
		}
		return result;
	}

	private static string Quote(string argument)
	{
		var sb = new StringBuilder("\"");
		int backslashes = 0;
		foreach (char c in argument)
		{
			if (c == '\\')
			{
				backslashes++;
				continue;
			}
			if (c == '"')
			{
				sb.Append('\\', backslashes * 2 + 1);
			}
			else
			{
				sb.Append('\\', backslashes);
			}
			backslashes = 0;
			sb.Append(c);
		}
		sb.Append('\\', backslashes * 2);
		return sb.Append('"').ToString();
	}
}
