/*
 * Converts folder paths between the store's form and IMAP names, with '/' as the IMAP separator. A
 * path part is rewritten if it contains a listed special character, or if it is a top-level part
 * equal to INBOX in any case. Each special character becomes '_', and the replaced characters are
 * appended as UTF-8 hex in a trailing ' {..}' group. ImapFolderToRalviRioFolder reverses this by
 * filling each '_' of an encoded part, in order, from the decoded characters.
 */
using System;
using System.Text;
using RalviRio.Common.Types;
using RalviRio.Core;

internal static class ImapFolderNames
{
    /// <summary>
    /// The first set includes '/', the separator of the IMAP names built here. The second set holds
    /// the escape format's own placeholder and brackets, so literal ones must also be escaped to
    /// survive the round trip.
    /// </summary>
    private static readonly char[] ImapFolderInvalidChars = new[] { '/', '\\', '<', '>' };
    private static readonly char[] ImapFolderSystemChars = new[] { '_', '{', '}' };

    public static string RalviRioFolderToImapFolder(string folder)
    {
        if (folder == null) { throw new ArgumentNullException("folder"); }
        var parts = FolderPath.ToPath(folder);
        // An empty path has no IMAP name and yields null.
        if (parts.Length == 0) { return null; }
        var sb = new StringBuilder();
        for (int partIndex = 0; partIndex < parts.Length; partIndex++)
        {
            string part = parts[partIndex];
            if (sb.Length != 0) { sb.Append('/'); }
            // A top-level INBOX is encoded even without special characters, so its IMAP name
            // differs from the reserved INBOX. For example, 'Inbox' becomes 'Inbox {}'.
            if (part.IndexOfAny(ImapFolderInvalidChars) != -1 ||
                part.IndexOfAny(ImapFolderSystemChars) != -1 ||
                partIndex == 0 && string.Compare(part, "INBOX", StringComparison.OrdinalIgnoreCase) == 0)
            {
                //encode part
                var escapedOriginal = string.Empty;
                foreach (char c in part)
                {
                    // Worked example: the part 'a/b' becomes 'a_b {2F}'. The '/' is replaced by
                    // '_', and its UTF-8 byte is recorded. A literal '_' is handled the same way
                    // and is recorded as 5F.
                    if (Array.IndexOf(ImapFolderInvalidChars, c) != -1 || Array.IndexOf(ImapFolderSystemChars, c) != -1)
                    {
                        sb.Append('_');
                        escapedOriginal += c;
                    }
                    else { sb.Append(c); }
                }

                sb.Append(" {");
                // Each byte is written as two uppercase hex digits, so multi-byte characters
                // round-trip through UTF-8.
                foreach (var b in Encoding.UTF8.GetBytes(escapedOriginal))
                {
                    sb.Append(b.ToString("X2"));
                }
                sb.Append("}");
            }
            else
            {
                //use directly
                sb.Append(part);
            }
        }
        return sb.ToString();
    }

    public static string ImapFolderToRalviRioFolder(string imapFolder)
    {
        if (imapFolder == null) { throw new ArgumentNullException("imapFolder"); }
        var sb = new StringBuilder();
        // Splitting on '/' mirrors the separator written by the forward conversion.
        var parts = imapFolder.Split(new[] { '/' });
        foreach (var imapPart in parts)
        {
            if (sb.Length != 0) { sb.Append('/'); }
            var p2 = imapPart.Trim();
            // An empty or whitespace-only part, as produced by '//', makes the whole name invalid.
            if (p2.Length == 0) { return null; }
            // Only a part ending in '}' is treated as encoded; any other part is copied as it is
            // after trimming.
            if (p2[p2.Length - 1] == '}')
            {
                var i = p2.LastIndexOf(" {");
                // The ' {' must exist and must not start the part; otherwise the name is rejected
                // with null.
                if (i == -1 || i == 0) { return null; }
                var originalPattern = p2.Substring(0, i).ToCharArray();
                var originalString = new StringBuilder();
                // The text between ' {' and the final '}' holds the bytes of the replaced
                // characters.
                var encoded = new MSBinaryString(p2.Substring(i + 2, p2.Length - i - 3));
                var originalChars = Encoding.UTF8.GetChars(encoded.ToByteArray());
                int originalCharIndex = -1;
                for (int j = 0; j < originalPattern.Length; j++)
                {
                    char c = originalPattern[j];
                    if (c == '_')
                    {
                        // Each '_' takes the next decoded character in order. This matches the
                        // forward pass, which recorded one character for every '_' it wrote,
                        // including literal underscores.
                        originalCharIndex++;
                        originalString.Append(originalChars[originalCharIndex]);
                    }
                    else { originalString.Append(c); }
                }
                sb.Append(FolderPath.EncodePart(originalString.ToString()));
            }
            else
            {
                sb.Append(p2);
            }
        }
        return sb.ToString();
    }
}
