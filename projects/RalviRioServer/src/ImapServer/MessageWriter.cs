/*
 * Builds one per-message response that lists configured fields as name/value pairs and hands it to
 * an activity monitor. ExpandHeaderNames and AddHeader fill a deduplicated, ordered entry list
 * once. WriteMessage then walks that list for each message and picks a value writer from each
 * entry's kind. Security details, recursive body structure and body-section content each have
 * their own helper. Body sections are located through FindPart and can be narrowed by
 * FilterHeaderFields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebex.Mime.Headers;

namespace ImapServer
{
    internal class MessageWriter
    {
        /// <summary>
        /// Ordered set of entries that WriteMessage emits for every message; insertion order is
        /// output order, and names are unique.
        /// </summary>
        private List<HeaderEntry> _headers;
        public MessageWriter()
        {
            _headers = new List<HeaderEntry>();
        }
        /// <summary>
        /// Walks names in index order and expands the group keywords into fixed entry lists; any
        /// other name is added as given. A null name throws partway through, and entries added for
        /// earlier names stay in _headers. Example: "attachments" becomes "ATTACHMENTS" and adds
        /// five entries.
        /// </summary>
        public void ExpandHeaderNames(HeaderNameSource names)
        {
            for (int  index = 0; index < names.Count; index++)
            {
                string  name = names.GetName(index);
                if (null == name)
                {
                    throw new SessionException(ErrorCode.InvalidArgument, "GetCustomizedMessageContext - Headers collection contains an entry name with no value");
                }
                // Invariant upper-casing makes the group keywords match case-insensitively; the
                // default branch adds this upper-cased form, not the caller's spelling.
                name = name.ToUpperInvariant();
                switch (name)
                {
                    case "HEADERS_OUTER":
                        AddHeader("Headers_Outer_From");
                        AddHeader("Headers_Outer_To");
                        AddHeader("Headers_Outer_CC");
                        AddHeader("Headers_Outer_Subject");
                        break;
                    case "HEADERS_INNER":
                        AddHeader("Headers_Inner_From");
                        AddHeader("Headers_Inner_To");
                        AddHeader("Headers_Inner_Subject");
                        break;
                    case "ATTACHMENTS":
                        AddHeader("Attachments_Filename");
                        AddHeader("Attachments_ContentTypeMediaType");
                        AddHeader("Attachments_ContentTypeParameter_Name");
                        AddHeader("Attachments_SizeLength");
                        AddHeader("Attachments_IsText");
                        break;
                    default:
                        AddHeader(name);
                        break;
                }
            }
        }
        /// <summary>
        /// Duplicates are detected by comparing the new entry's Name with each existing one, so a
        /// repeated name is ignored and its first position wins.
        /// </summary>
        public void AddHeader(string headerName)
        {
            HeaderEntry  entry = new HeaderEntry(headerName);
            foreach (HeaderEntry existing in _headers)
                if (existing.Name == entry.Name)
                    return;
            _headers.Add(entry);
        }
        public void WriteMessage(IActivityMonitor monitor, DirectoryStore.IMessageSource source, int index, int uid)
        {
            // Sequence numbers are 1-based while index is 0-based; for example index 4 is written
            // as 5.
            int sequenceNumber = index + 1;
            // The whole response is buffered in writer and sent to monitor only after the list is
            // closed; the writer is disposed after sending.
            using (MailTextWriter writer = new MailTextWriter())
            {
                writer.Write(sequenceNumber);
                writer.WriteAtom("EmailClient_ContextData");
                writer.BeginList();
                foreach (HeaderEntry entry in _headers)
                {
                    // Each case writes the entry's name atom followed by its value, keeping the
                    // list in strict name/value pairs; a kind not handled here writes nothing, not
                    // even its name.
                    switch (entry.Kind)
                    {
                        case FieldKind.Uid:
                            writer.WriteAtom(entry.Name);
                            writer.Write(uid);
                            break;
                        case FieldKind.Size:
                            writer.WriteAtom(entry.Name);
                            writer.Write(source.GetSize(index));
                            break;
                        case FieldKind.InternalDate:
                            writer.WriteAtom(entry.Name);
                            // The stored internal date is converted to local time before it is
                            // formatted.
                            writer.WriteDate(source.GetInternalDate(index).ToLocalTime());
                            break;
                        case FieldKind.Unsupported:
                            writer.WriteAtom(entry.Name);
                            writer.WriteAtom("Unknown");
                            break;
                        case FieldKind.Security:
                            // The inner part is opened for this entry and disposed by the using
                            // block; if it is null, a placeholder atom stands in for the value
                            // list so pairing is preserved.
                            using (DirectoryStore.MimePart innerPart = source.OpenPart(index, DirectoryStore.PartKind.Inner))
                            {
                                writer.WriteAtom(entry.Name);
                                if (innerPart != null)
                                {
                                    WriteSecurityInfo(writer, innerPart);
                                }
                                else
                                {
                                    writer.WriteAtom("<No Inner Header Data>");
                                }
                            }
                            break;
                        // Body and BodyStructure produce the same output, built from the outer
                        // part.
                        case FieldKind.Body:
                        case FieldKind.BodyStructure:
                            using (DirectoryStore.MimePart outerPart = source.OpenPart(index, DirectoryStore.PartKind.Outer))
                            {
                                writer.WriteAtom(entry.Name);
                                if (outerPart != null)
                                {
                                    WriteBodyStructure(writer, outerPart);
                                }
                                else
                                {
                                    writer.WriteAtom("<No Headers>");
                                }
                            }
                            break;
                        case FieldKind.BodySection:
                            writer.WriteAtom(entry.Name);
                            WriteBodySection(writer, source, index, entry);
                            break;
                    }
                }
                writer.EndList();
                monitor.Send(writer);
            }
        }
        /// <summary>
        /// Emits a fixed-position list of ten values: two header values, six flags, then two more
        /// header values; consumers rely on these positions, so the order must not change.
        /// </summary>
        private void WriteSecurityInfo(MailTextWriter writer, DirectoryStore.MimePart part)
        {
            writer.BeginList();
            writer.Write(part.GetHeaderValue("KeySize"));
            writer.Write(part.GetHeaderValue("Alorithm"));
            writer.WriteBoolean(part.GetFlag("isEncrypted"));
            writer.WriteBoolean(part.GetFlag("SignedByAgent"));
            writer.WriteBoolean(part.GetFlag("SignedButInvalid"));
            writer.WriteBoolean(part.GetFlag("Signed"));
            writer.WriteBoolean(part.GetFlag("Encrypted"));
            writer.WriteBoolean(part.GetFlag("isSigned"));
            writer.Write(part.GetHeaderValue("Certificates"));
            writer.Write(part.GetHeaderValue("EncryptionType"));
            writer.EndList();
        }
        /// <summary>
        /// An empty part path reads whole-message streams, and a non-empty path resolves a MIME
        /// sub-part first. Every failure writes an empty string so the entry still has a value.
        /// Offset and Length pass through to the writer for partial content.
        /// </summary>
        private void WriteBodySection(MailTextWriter writer, DirectoryStore.IMessageSource source, int index, HeaderEntry entry)
        {
            int [ ] partPath = entry.PartPath;
            if (partPath.Length == 0)
            {
                // At top level only Content, HeaderFields and Text are handled; any other source,
                // such as Mime, falls through to the empty string.
                switch (entry.Source)
                {
                    case BodySource.Content:
                    {
                        Stream stream = source.OpenStream(index, DirectoryStore.ContentSource.Full);
                        if (stream != null)
                        {
                            writer.Write(stream, entry.Offset, entry.Length);
                            return;
                        }
                    }
                    break;
                    case BodySource.HeaderFields:
                    {
                        Stream stream = source.OpenStream(index, DirectoryStore.ContentSource.Header);
                        if (stream != null)
                        {
                            // Filtering runs even when HeaderFields is null, in which case
                            // FilterHeaderFields keeps all lines or none depending on
                            // ExcludeFields.
                            stream = FilterHeaderFields(stream, entry.HeaderFields, entry.ExcludeFields);
                            writer.Write(stream, entry.Offset, entry.Length);
                            return;
                        }
                    }
                    break;
                    case BodySource.Text:
                    {
                        Stream stream = source.OpenStream(index, DirectoryStore.ContentSource.Body);
                        if (stream != null)
                        {
                            writer.Write(stream, entry.Offset, entry.Length);
                            return;
                        }
                    }
                    break;
                }
                writer.Write("");
                return;
            }
            // outerPart is kept because FindPart may return a nested part; every exit from here on
            // disposes through outerPart.
            DirectoryStore.MimePart part = source.OpenPart(index, DirectoryStore.PartKind.Outer);
            if (part == null)
            {
                writer.Write("");
                return;
            }
            DirectoryStore.MimePart outerPart = part;
            DirectoryStore.MimePart embeddedMessage;
            part = FindPart(part, partPath, out embeddedMessage);
            if (part == null)
            {
                writer.Write("");
                outerPart.Dispose();
                return;
            }
            Stream content = null;
            switch (entry.Source)
            {
                case BodySource.Mime:
                    content = part.OpenStream(DirectoryStore.ContentSource.Header);
                    break;
                case BodySource.Content:
                    content = part.OpenStream(DirectoryStore.ContentSource.Body);
                    break;
                case BodySource.HeaderFields:
                    // HeaderFields and Text on a sub-part draw only from an embedded message, so
                    // on an ordinary part content stays null and an empty string is written.
                    // Unlike the top level, filtering here is skipped when HeaderFields is null.
                    if (embeddedMessage != null)
                    {
                        content = embeddedMessage.OpenStream(DirectoryStore.ContentSource.Header);
                        if (entry.HeaderFields != null)
                        {
                            content = FilterHeaderFields(content, entry.HeaderFields, entry.ExcludeFields);
                        }
                    }
                    break;
                case BodySource.Text:
                    if (embeddedMessage != null)
                    {
                        content = embeddedMessage.OpenStream(DirectoryStore.ContentSource.Body);
                    }
                    break;
            }
            if (content == null)
            {
                writer.Write("");
                outerPart.Dispose();
                return;
            }
            writer.Write(content, entry.Offset, entry.Length);
            outerPart.Dispose();
        }
        private void WriteBodyStructure(MailTextWriter writer, DirectoryStore.MimePart part)
        {
            ContentType contentType = part.GetContentType();
            // Requires MediaType in type/subtype form, since both halves are indexed for leaves.
            string [ ] mediaTypeParts = contentType.MediaType.Split(new char[] {'/'});
            writer.BeginList();
            DirectoryStore.MimePart [ ] children = part.GetChildren();
            if (children == null)
            {
                writer.Write(mediaTypeParts[0]);
                writer.Write(mediaTypeParts[1]);
                writer.BeginList();
                // Parameters are written as flat name, value pairs inside their own list, which is
                // empty when there are none.
                if (0 < contentType.Parameters.Count)
                {
                    foreach (string  parameterName in contentType.Parameters.Names)
                    {
                        writer.Write(parameterName);
                        writer.Write(contentType.Parameters[parameterName]);
                    }
                }
                writer.EndList();
                writer.Write(part.GetHeaderValue("ContentDescription"));
                writer.Write(part.GetHeaderValue("ContentDisposition"));
                writer.Write(part.GetEncoding());
                writer.Write(part.GetSize());
                if (contentType.MediaType.StartsWith("text/"))
                {
                    writer.Write(part.GetLineCount());
                }
                DirectoryStore.MimePart embeddedMessage = part.GetEmbeddedMessage();
                if (embeddedMessage != null)
                {
                    WriteSecurityInfo(writer, embeddedMessage);
                    WriteBodyStructure(writer, embeddedMessage);
                    writer.Write(embeddedMessage.GetLineCount());
                }
            }
            else
            {
                foreach (DirectoryStore.MimePart child in children)
                {
                    WriteBodyStructure(writer, child);
                }
                writer.Write(mediaTypeParts[1]);
            }
            writer.EndList();
        }
        /// <summary>
        /// Path numbers are 1-based. A 1 on a part carrying an embedded message steps into that
        /// message rather than the first child; any other number picks child number-1. Example: for
        /// path [2,1], step one takes children[1], and if it carries an embedded message, step two
        /// enters it. On return, embeddedMessage belongs to the resolved part.
        /// </summary>
        private static DirectoryStore.MimePart FindPart(DirectoryStore.MimePart part, int [ ] partPath, out DirectoryStore.MimePart embeddedMessage)
        {
            embeddedMessage = part.GetEmbeddedMessage();
            bool enterEmbedded = false;
            for (int i = 0; i < partPath.Length; i++)
            {
                int childIndex = partPath[i] - 1;
                if (childIndex == 0 && embeddedMessage != null)
                {
                    part = embeddedMessage;
                    embeddedMessage = part.GetEmbeddedMessage();
                    enterEmbedded = null != embeddedMessage;
                    continue;
                }
                DirectoryStore.MimePart [ ] children = part.GetChildren();
                if (null != children && 0 <= childIndex && childIndex < children.Length)
                {
                    part = children[childIndex];
                    embeddedMessage = part.GetEmbeddedMessage();
                    enterEmbedded = false;
                    continue;
                }
                // When no matching child exists, a 1 resolves to the current part itself and any
                // other number fails; the walk stops here, so the remaining path elements are
                // ignored. For example, [1,3] on a single part with no embedded message returns
                // that part.
                return 0 == childIndex ? part : null;
            }
            // Set only when the last step entered an embedded message that itself carries one,
            // which makes the walk descend one level further.
            if (enterEmbedded)
            {
                part = embeddedMessage;
                embeddedMessage = part.GetEmbeddedMessage();
            }
            return part;
        }
        /// <summary>
        /// Copies header lines into memory, keeping a field when its match status differs from
        /// exclude. Continuation lines starting with a space or tab inherit the decision made for
        /// the preceding field. Empty input lines are dropped, and a single CRLF blank line is
        /// appended as the terminator. The result is rewound so the caller reads from the start.
        /// </summary>
        private static Stream FilterHeaderFields(Stream input, string [ ] fieldNames, bool exclude)
        {
            MemoryStream  output = new MemoryStream();
            StreamReader  reader = new StreamReader(input, Encoding.Default);
            StreamWriter  writer = new StreamWriter(output, Encoding.Default);
            writer.NewLine = "\r\n";
            // Starts false so continuation lines that appear before any field line are dropped.
            bool keep = false;
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (0 < line.Length)
                {
                    if (' ' != line[0] && '\t' != line[0])
                    {
                        if (null != fieldNames)
                        {
                            keep = false;
                            int colon = line.IndexOf(':');
                            // A line with no colon, or with the colon first, leaves keep false
                            // regardless of exclude.
                            if (0 < colon)
                            {
                                bool matched = false;
                                for (int i = 0; i < fieldNames.Length; i++)
                                {
                                    string  fieldName = fieldNames[i];
                                    // The name must match case-insensitively and end exactly at
                                    // the colon: "Subject" matches "subject: hi" but not
                                    // "Subject-X: y" or "Subject : y", where the colon is at 8 and
                                    // the name length is 7.
                                    matched = line.StartsWith(fieldName, StringComparison.InvariantCultureIgnoreCase) && (fieldName.Length == colon);
                                    if (matched)
                                        break;
                                }
                                keep = (matched != exclude);
                            }
                        }
                        else
                        {
                            // With no field list, every field is kept or every field is dropped,
                            // depending on exclude.
                            keep = !exclude;
                        }
                    }
                    if (keep)
                    {
                        writer.WriteLine(line);
                    }
                }
            }
            // Disposing the reader also closes the input stream; the writer is only flushed, not
            // disposed, because disposing it would close the returned output.
            reader.Dispose();
            writer.WriteLine();
            writer.Flush();
            output.Seek(0L, SeekOrigin.Begin);
            return output;
        }
    }
}
