/*
 * Turns the arguments of an IMAP SEARCH command into an ImapSearchParameter tree. An optional
 * leading SEARCH token and an optional CHARSET name are consumed first; the charset, ISO-8859-1
 * unless given, decodes every string argument. Next reads the remaining keys left to right,
 * advancing a shared index and recursing into parenthesized lists and into NOT and OR operands,
 * while And combines the keys at one level. Malformed or unsupported input is reported as a
 * CommandException of warning severity.
 */
using System;

using Rebex;
using Rebex.Net;

using Rebex.Mime;
using Rebex.Mime.Headers;

/// <summary>
/// Parses ImapSearchParameter instances.
/// </summary>
internal sealed class SearchQueryParser
{
    /// <summary>
    /// Folder UID validity, applied when UID sets are converted.
    /// </summary>
    private int _validity;
    private ImapResponseList _args;
    /// <summary>
    /// Decodes string arguments; the CHARSET argument replaces it when present.
    /// </summary>
    private System.Text.Encoding _encoding;

    /// <summary>
    /// Parses search parameter.
    /// </summary>
    /// <param name="args">Argument list of the <c>SEARCH</c> command.</param>
    /// <param name="validity">Current folder's UID validity.</param>
    /// <returns>A <see cref="ImapSearchParameter"/> instance.</returns>
    /// <exception cref="CommandException">Invalid search parameters.</exception>
    public static ImapSearchParameter Parse(ImapResponseList args, int validity)
    {
        if (args == null)
            throw new ArgumentNullException("args");
        if (args.Count == 0)
            throw new CommandException(LogSeverity.Warning, "Invalid search query (no parameters).");

        return new SearchQueryParser(args, validity).Parse();
    }


    private SearchQueryParser(ImapResponseList args, int validity)
    {
        _validity = validity;
        _args = args;
        _encoding = System.Text.Encoding.GetEncoding("iso-8859-1");
    }

    private ImapSearchParameter Parse()
    {
        int idx = 0;

        string kw = _args.GetStringNode(idx);
        // SEARCH and CHARSET are matched case-insensitively, and each consumed token must leave at
        // least one more argument.
        if (kw != null && kw.ToUpperInvariant() == "SEARCH")
        {
            idx++;
            if (idx == _args.Count)
                throw new CommandException(LogSeverity.Warning, "Invalid search query (no parameters).");

            kw = _args.GetStringNode(idx);
        }

        if (kw != null && kw.ToUpperInvariant() == "CHARSET")
        {
            idx++;
            if (idx == _args.Count)
                throw new CommandException(LogSeverity.Warning, "Invalid search query (no CHARSET parameter).");

            // Any charset name that Encoding.GetEncoding rejects becomes a CommandException naming
            // that charset.
            string charsetName = _args.GetStringNode(idx++);
            try
            {
                _encoding = System.Text.Encoding.GetEncoding(charsetName);
            }
            catch
            {
                throw new CommandException(LogSeverity.Warning, "Invalid search query (unsupported charset '{0}').", charsetName);
            }
        }

        if (idx == _args.Count)
            throw new CommandException(LogSeverity.Warning, "Invalid search query (no parameters).");

        return And(_args, idx);
    }

    /// <summary>
    /// Reads keys from idx to the end of the list. A single key is returned as is, and two or more
    /// are wrapped in one AND, so SEEN FROM x gives And(seen, from).
    /// </summary>
    private ImapSearchParameter And(ImapResponseList args, int idx)
    {
        System.Collections.Generic.List<ImapSearchParameter> list = new System.Collections.Generic.List<ImapSearchParameter>();

        while (idx < args.Count)
            list.Add(Next(args, ref idx));

        if (list.Count == 0)
            throw new CommandException(LogSeverity.Warning, "Invalid search AND query (no parameters).");
        if (list.Count == 1)
            return list[0];

        return ImapSearchParameter.And(list.ToArray());
    }

    private ImapSearchParameter Next(ImapResponseList args, ref int idx)
    {
        // A parenthesized list is a nested group parsed from its own first element, after which
        // idx moves past the whole list.
        if (args.GetNode(idx) is ImapResponseList)
            return And((args.GetNode(idx++) as ImapResponseList), 0);

        string kw = args.GetStringNode(idx++).ToUpperInvariant();

        // A key starting with a digit is a sequence set such as 1:5 and becomes a sequence-number
        // parameter.
        if (kw.Length > 0 && char.IsDigit(kw[0]))
            return ImapSearchParameter.MessageSet(CommandReader.ParseMessageSet(kw).ToSequenceNumberMessageSet());

        switch (kw)
        {
            case "ALL":
                return ImapSearchParameter.All;

            case "ANSWERED":
                return ImapSearchParameter.HasFlagsAllOf(ImapMessageFlags.Answered);

            case "BCC":
                return ImapSearchParameter.Bcc(GetString("BCC", args, ref idx));

            case "BEFORE":
                // BEFORE and SENTBEFORE become ranges from DateTime.MinValue, and SINCE and
                // SENTSINCE ranges up to DateTime.MaxValue.
                return ImapSearchParameter.Arrived(DateTime.MinValue, GetDate("BEFORE", args, ref idx));

            case "BODY":
                return ImapSearchParameter.Body(GetString("BODY", args, ref idx));

            case "CC":
                return ImapSearchParameter.CC(GetString("CC", args, ref idx));

            case "DELETED":
                return ImapSearchParameter.Deleted;

            case "DRAFT":
                return ImapSearchParameter.HasFlagsAllOf(ImapMessageFlags.Draft);

            case "FLAGGED":
                return ImapSearchParameter.HasFlagsAllOf(ImapMessageFlags.Flagged);

            case "FROM":
                return ImapSearchParameter.From(GetString("FROM", args, ref idx));

            case "HEADER":
                // C# evaluates arguments left to right, so the first GetString reads the header
                // name and the second the text.
                return ImapSearchParameter.Header(GetString("HEADER", args, ref idx), GetString("HEADER", args, ref idx));

            case "KEYWORD":
                return ImapSearchParameter.Keyword(GetString("KEYWORD", args, ref idx));

            case "LARGER":
                return ImapSearchParameter.Size(GetLong("LARGER", args, ref idx), long.MaxValue);

            case "NEW":
                return ImapSearchParameter.New;

            case "NOT":
                if (idx == args.Count)
                    throw new CommandException(LogSeverity.Warning, "Invalid search NOT query (not enough parameters).");
                return ImapSearchParameter.Not(Next(args, ref idx));

            case "OLD":
                return ImapSearchParameter.NotRecent;

            case "ON":
                return ImapSearchParameter.Arrived(GetDate("ON", args, ref idx));

            case "OR":
                // Checks only that two arguments remain; each operand may consume several, and
                // they are read in order.
                if (idx + 2 > args.Count)
                    throw new CommandException(LogSeverity.Warning, "Invalid search OR query (not enough parameters).");
                return ImapSearchParameter.Or(new ImapSearchParameter[] { Next(args, ref idx), Next(args, ref idx) });

            case "RECENT":
                return ImapSearchParameter.Recent;

            case "SEEN":
                return ImapSearchParameter.HasFlagsAllOf(ImapMessageFlags.Seen);

            case "SENTBEFORE":
                return ImapSearchParameter.Sent(DateTime.MinValue, GetDate("SENTBEFORE", args, ref idx));

            case "SENTON":
                return ImapSearchParameter.Sent(GetDate("SENTON", args, ref idx));

            case "SENTSINCE":
                return ImapSearchParameter.Sent(GetDate("SENTSINCE", args, ref idx), DateTime.MaxValue);

            case "SINCE":
                return ImapSearchParameter.Arrived(GetDate("SINCE", args, ref idx), DateTime.MaxValue);

            case "SMALLER":
                return ImapSearchParameter.Size(0, GetLong("SMALLER", args, ref idx));

            case "SUBJECT":
                return ImapSearchParameter.Subject(GetString("SUBJECT", args, ref idx));

            case "TEXT":
                return ImapSearchParameter.FullText(GetString("TEXT", args, ref idx));

            case "TO":
                return ImapSearchParameter.To(GetString("TO", args, ref idx));

            case "UID":
                // UID sets are tied to the folder's UID validity given to the parser.
                return ImapSearchParameter.MessageSet(CommandReader.ParseMessageSet(GetString("UID", args, ref idx)).ToUniqueIdMessageSet(_validity));

            case "UNANSWERED":
                return ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Answered);

            case "UNDELETED":
                return ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Deleted);

            case "UNDRAFT":
                return ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Draft);

            case "UNFLAGGED":
                return ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Flagged);

            case "UNKEYWORD":
                return ImapSearchParameter.NotKeyword(GetString("UNKEYWORD", args, ref idx));

            case "UNSEEN":
                return ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Seen);

            default:
                throw new CommandException(LogSeverity.Warning, "Invalid search query (usupported token '{0}').", kw);
        }
    }

    /// <summary>
    /// Decodes the argument at idx with the current charset and advances past it; running out of
    /// arguments is reported with the keyword's name.
    /// </summary>
    private string GetString(string queryName, ImapResponseList args, ref int idx)
    {
        if (idx == args.Count)
            throw new CommandException(LogSeverity.Warning, "Invalid search {0} query (not enough parameters).", queryName);

        return ImapResponseList.ToString(args.GetNode(idx++), _encoding);
    }

    private long GetLong(string queryName, ImapResponseList args, ref int idx)
    {
        // Values below zero, -1 included, are rejected, so the result can serve directly as a size
        // bound for LARGER or SMALLER.
        long num = ImapUtility.ToInt64(GetString(queryName, args, ref idx), -1);

        if (num < 0)
            throw new CommandException(LogSeverity.Warning, "Invalid search {0} query (size smaller than zero).", queryName);
        return num;
    }

    /// <summary>
    /// Parses the argument as a Date header value, so any form the MIME date parser accepts works.
    /// Any failure, including a value that does not parse to a date, becomes the same invalid-date
    /// error. The local time is returned.
    /// </summary>
    private DateTime GetDate(string queryName, ImapResponseList args, ref int idx)
    {
        string str = GetString(queryName, args, ref idx);

        try
        {
            MailDateTime date = new MimeHeader("Date", str).Value as MailDateTime;
            if (date == null)
            {
                throw new CommandException(LogSeverity.Warning, "Invalid search {0} query (invalid date format).", queryName);
            }
            return date.LocalTime;
        }
        catch
        {
            throw new CommandException(LogSeverity.Warning, "Invalid search {0} query (invalid date format).", queryName);
        }
    }
}
