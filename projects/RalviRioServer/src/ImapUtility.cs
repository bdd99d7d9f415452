/*
 * Static helpers for IMAP text handling. They cover modified UTF-7 mailbox names as defined for
 * IMAP4rev1, the IMAP date-time format and lenient number parsing. They also validate keywords and
 * convert between flag lists and ImapMessageFlags. The parse helpers read the nodes of an
 * ImapResponseList. The ToStringBuilder overloads produce parenthesised flag lists for responses.
 */
using System;
using System.Collections;
using System.Text;
using Rebex.Net;
using Rebex.Mime.Headers;
using System.Linq;

internal sealed class ImapUtility
{
    private const string AtomSpecials = "(){%*\"\\]";

    private ImapUtility() { }

    /// <summary>
    /// Decodes "&amp;...-" runs as base64 of UTF-16BE, and "&amp;-" becomes "&amp;". For example,
    /// "&amp;AOk-" gives base64 "AOk=", which decodes to bytes 00 E9, which is "é". Malformed input
    /// returns the original string unchanged.
    /// </summary>
    public static string ConvertFromModUTF7(string data)
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] != '&')
            {
                sb.Append(data[i]);
            }
            else
            {
                int end = data.IndexOf('-', i);
                // IndexOf returns -1 when there is no '-', and that case ends up here too.
                if (end <= i)
                {
                    return data;
                }
                if (end == i + 1)
                {
                    sb.Append('&');
                }
                else
                {
                    // Modified base64 uses ',' where standard base64 uses '/'.
                    string input = data.Substring(i + 1, end - i - 1).Replace(',', '/');
                    // Pads the length up to a multiple of 4 with '='. A length of 3 gives (2|3)+1
                    // = 4, 5 gives 8, and 4 stays 4.
                    input = input.PadRight((input.Length - 1 | 3) + 1, '=');
                    try
                    {
                        byte[] bytes = Convert.FromBase64String(input);
                        sb.Append(Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length));
                    }
                    catch
                    {
                        return data;
                    }
                }
                // The loop's increment then moves past the closing '-'.
                i = end;
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Copies printable ASCII from 32 to 126 as it is and turns '&amp;' into "&amp;-". Each run of
    /// other characters becomes one "&amp;...-" block of trimmed modified base64, so "é" gives
    /// bytes 00 E9, then "AOk=", then "&amp;AOk-".
    /// </summary>
    public static string ConvertToModUTF7(string data)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i] >= 32 && data[i] < 127)
            {
                sb.Append(data[i]);
                if (data[i] == '&')
                {
                    sb.Append('-');
                }
            }
            else
            {
                int end = i + 1;
                for (; end < data.Length; end++)
                {
                    if (data[end] >= 32 && data[end] < 127)
                    {
                        break;
                    }
                }
                byte[] bytes = Encoding.BigEndianUnicode.GetBytes(data.Substring(i, end - i));
                string str = Convert.ToBase64String(bytes, 0, bytes.Length);
                // end - 1 makes the loop's increment land on the first printable character after
                // the run.
                i = end - 1;
                sb.Append('&');
                str = str.TrimEnd(new char[] { '=' }).Replace('/', ',');
                sb.Append(str);
                sb.Append('-');
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Adds the zone offset to UTC to get the local wall time. The output has the form "dd-Mon-yyyy
    /// HH:mm:ss +hhmm", so a zone of -5:30 ends in "-0530".
    /// </summary>
    public static string ToImapDateTime(MailDateTime d)
    {
        TimeSpan zone = d.TimeZone;
        DateTime time = d.UniversalTime + zone;

        char sign = '+';
        // The sign is taken from Ticks because a zone such as -0:30 has Hours equal to 0, which
        // would otherwise give '+'.
        if (zone.Ticks < 0)
        {
            sign = '-';
        }

        int zoneHH = Math.Abs(zone.Hours);
        int zoneMM = Math.Abs(zone.Minutes);
        string month = Months[time.Month - 1];

        return string.Format(
            System.Globalization.CultureInfo.InvariantCulture,
            "{0:dd}-{1}-{0:yyyy HH:mm:ss} {2}{3:00}{4:00}",
            time,
            month,
            sign,
            zoneHH,
            zoneMM);
    }
    internal static string FormatBinaryData(int length)
    {
        // Gives text such as "...42 bytes..." for a length of 42.
        return string.Format(System.Globalization.CultureInfo.InvariantCulture, "...{0} bytes...", length);
    }

    /// <summary>
    /// Returns defaultNumber for text that is not a number or is out of range. This one uses the
    /// default Integer style, so surrounding whitespace and a sign are accepted. The next two
    /// accept digits only.
    /// </summary>
    internal static int ToInt32(string number, int defaultNumber)
    {
        try
        {
            return int.Parse(number, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return defaultNumber;
        }
        catch (OverflowException)
        {
            return defaultNumber;
        }
    }

    internal static uint ToUInt32(string number, uint defaultNumber)
    {
        try
        {
            return uint.Parse(number, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return defaultNumber;
        }
        catch (OverflowException)
        {
            return defaultNumber;
        }
    }

    internal static long ToInt64(string number, long defaultNumber)
    {
        try
        {
            return long.Parse(number, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            return defaultNumber;
        }
        catch (OverflowException)
        {
            return defaultNumber;
        }
    }

    /// <summary>
    /// A null array passes. Otherwise each keyword is rejected if it contains a control character,
    /// a space or a non-ASCII character, or if it starts with a backslash, which marks system
    /// flags.
    /// </summary>
    public static void CheckKeywords(string[] keywords)
    {
        if (keywords == null)
        {
            return;
        }

        for (int i = 0; i < keywords.Length; i++)
        {
            string k = keywords[i];
            for (int j = 0; j < k.Length; j++)
            {
                if (k[j] <= ' ' || k[j] >= '\x007f' || (k[j] == '\\' && j == 0))
                {
                    throw new ArgumentException(string.Format(ImapMessages.InvalidKeyword, k), "keywords");
                }
            }
        }
    }

    /// <summary>
    /// Collects the non-null nodes that are not backslash system flags. It returns null, not an
    /// empty array, when none are found.
    /// </summary>
    internal static string[] ParseKeywords(ImapResponseList n)
    {
        ArrayList list = null;
        for (int i = 0; i < n.Count; i++)
        {
            string flag = n.GetStringNode(i);
            if (flag != null && !flag.StartsWith("\\"))
            {
                if (list == null)
                {
                    list = new ArrayList();
                }
                list.Add(flag);
            }
        }

        if (list == null)
        {
            return null;
        }

        return (string[])list.ToArray(typeof(string));
    }

    /// <summary>
    /// Matches flag names without regard to case. "\*" sets Keywords, and unknown names are
    /// ignored.
    /// </summary>
    internal static ImapMessageFlags ParseFlags(ImapResponseList n)
    {
        ImapMessageFlags flags = ImapMessageFlags.None;
        for (int i = 0; i < n.Count; i++)
        {
            string flag = n.GetStringNode(i);
            if (flag != null)
            {
                switch (flag.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "\\ANSWERED":
                        flags |= ImapMessageFlags.Replied;
                        break;

                    case "\\FLAGGED":
                        flags |= ImapMessageFlags.Important;
                        break;

                    case "\\DELETED":
                        flags |= ImapMessageFlags.Deleted;
                        break;

                    case "\\SEEN":
                        flags |= ImapMessageFlags.Read;
                        break;

                    case "\\DRAFT":
                        flags |= ImapMessageFlags.Draft;
                        break;

                    case "\\RECENT":
                        flags |= ImapMessageFlags.Recent;
                        break;

                    case "\\*":
                        flags |= ImapMessageFlags.Keywords;
                        break;
                }
            }
        }

        return flags;
    }

    /// <summary>
    /// Appends each set flag followed by a space, in a fixed order. Recent and Keywords are never
    /// written.
    /// </summary>
    private static void BuildFlagSet(StringBuilder flagSet, ImapMessageFlags flags)
    {
        if ((flags & ImapMessageFlags.Replied) != 0)
        {
            flagSet.Append("\\Answered ");
        }

        if ((flags & ImapMessageFlags.Deleted) != 0)
        {
            flagSet.Append("\\Deleted ");
        }

        if ((flags & ImapMessageFlags.Draft) != 0)
        {
            flagSet.Append("\\Draft ");
        }

        if ((flags & ImapMessageFlags.Important) != 0)
        {
            flagSet.Append("\\Flagged ");
        }

        if ((flags & ImapMessageFlags.Read) != 0)
        {
            flagSet.Append("\\Seen ");
        }
    }

    /// <summary>
    /// For example, Read|Deleted gives "(\Deleted \Seen)" and None gives "()". The length check
    /// keeps the "(" when nothing was appended.
    /// </summary>
    internal static StringBuilder ToStringBuilder(ImapMessageFlags flags)
    {
        StringBuilder flagSet = new StringBuilder("(");
        BuildFlagSet(flagSet, flags);

        if (flagSet.Length > 1)
        {
            flagSet.Length--; // trim the ending space
        }

        flagSet.Append(')');

        return flagSet;
    }

    /// <summary>
    /// Keywords follow the system flags, so Read with ["Work"] gives "(\Seen Work)".
    /// </summary>
    internal static StringBuilder ToStringBuilder(ImapMessageFlags flags, string[] keywords)
    {
        StringBuilder flagSet = new StringBuilder("(");
        BuildFlagSet(flagSet, flags);
        if (keywords != null)
        {
            for (int i = 0; i < keywords.Length; i++)
            {
                flagSet.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ", keywords[i]);
            }
        }

        if (flagSet.Length > 1)
        {
            flagSet.Length--; // trim the ending space
        }

        flagSet.Append(')');

        return flagSet;
    }

    private static readonly string[] Months = new string[]
    {
            "Jan", "Feb", "Mar", "Apr",
            "May", "Jun", "Jul", "Aug",
            "Sep", "Oct", "Nov", "Dec"
    };
}
