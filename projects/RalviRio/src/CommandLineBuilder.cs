/*
 * Builds a command-line string of "--name" or "--name=value" options, optionally led by a
 * sub-command word. Each typed Add turns its value into text and escapes it through
 * CommandLineParser. It then funnels into InternalAdd, which appends the option to one shared
 * StringBuilder. ToString returns the accumulated text, so the builder can be concatenated
 * directly onto a process name.
 */
using System;
using System.Text;

internal sealed class CommandLineBuilder
{
    // Building is implemented as an asymmetrical non-explicit fluent interface:
    //
    // static process option:
    // CommandLineBuilder.ParameterList().Add(...).Add(...)
    // 
    // sub-command option:
    // CommandLineBuilder.Command("subcommand").Add(...).Add(...)
    //
    // When natural str conversion is used, the asymmetry is not visible:
    // "process.exe " + CommandLineBuilder.ParameterList().Add(...).Add(...);
    // 
    // "subprocess.exe " + CommandLineBuilder.Command("subcommand").Add(...).Add(...);

    // Null command for the "main" process, non-null for the sub process
    private CommandLineBuilder(string command)
    {
        // Field initializers run before this body, so sb already exists here. Appending null adds
        // nothing, which leaves ParameterList's builder empty.
        sb.Append(command);
    }

    public static CommandLineBuilder ParameterList()
    {
        return new CommandLineBuilder(null);
    }

    public static CommandLineBuilder Command(string command)
    {
        if (string.IsNullOrWhiteSpace(command))
        {
            throw new ArgumentException(command);
        }

        return new CommandLineBuilder(command);
    }

    private StringBuilder sb = new StringBuilder();

    #region Value-specific Add forms

    public CommandLineBuilder Add(string name, string value)
    {
        if (value != null)
        {
            // The value is escaped and quoted only when CommandLineParser deems it necessary. A
            // null value skips this step and produces a bare "--name" flag.
            value = CommandLineParser.EscapeAndQuoteArgumentsIfRequired(new string[] { value });
        }

        return InternalAdd(name, value);
    }

    public CommandLineBuilder AddQuoted(string name, string value)
    {
        if (value != null)
        {
            // Always escaped and quoted; the timestamp and time zone overloads route through here.
            value = CommandLineParser.EscapeAndQuoteArguments(new string[] { value });
        }

        return InternalAdd(name, value);
    }

    public CommandLineBuilder Add(string name, bool value)
    {
        return Add(name, (value) ? "true" : "false");
    }

    public CommandLineBuilder Add(string name, long value)
    {
        return Add(name, Convert.ToString(value));
    }

    public CommandLineBuilder Add(string name, DateTime value)
    {
        // Invariant culture keeps the year-month-day, literal T, 24-hour time shape the same on
        // every machine.
        return AddQuoted(name, value.ToString(FormatSettings.DateTimeFormat, System.Globalization.CultureInfo.InvariantCulture));
    }

    public CommandLineBuilder Add(string name, TimeZoneInfo value)
    {
        return AddQuoted(name, value.Id);
    }

    #endregion

    #region Single method implementation for all Add's

    private CommandLineBuilder InternalAdd(string name, string value = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException(name);
        }

        // A space separates this option from a preceding command or option. The first option of a
        // ParameterList gets none, so ParameterList().Add("a", (string)null).Add("b",
        // (string)null) yields "--a --b".
        if (sb.Length > 0)
        {
            sb.Append(' ');
        }

        sb.Append("--").Append(name);

        if (value != null)
        {
            sb.Append('=').Append(value);
        }

        return this;
    }

    #endregion

    public override string ToString()
    {
        return sb.ToString();
    }
}
