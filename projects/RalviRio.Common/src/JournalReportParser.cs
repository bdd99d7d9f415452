using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using MessageHeader = RalviRio.Common.Mime.Header;

/// <summary>
/// Microsoft Exchange's journal reports (envelope journaling): a message whose first text part lists the original
/// message's envelope as "Name: value" lines (Sender, Subject, Message-Id, To/Cc/Bcc/Recipient …) and that carries the
/// original message as an attached message/rfc822 part. Reports carry the header X-MS-Journal-Report.
/// </summary>
internal sealed class JournalReportParser
{
    public enum ExchangeJournalReportType
    {
        None,
        Envelope,
        Simple,
    }

    public string MessageID { get; private set; }

    public string[] Senders { get; private set; }

    public string[] Recipients { get; private set; }

    public string[] Bcc { get; private set; }

    /// <summary>
    /// Envelope when the message is an Exchange journal report with envelope (X-MS-Journal-Report), None otherwise.
    /// Simple (non-envelope) journaling copies the message itself, so it is never reported as such a report here.
    /// </summary>
    public static ExchangeJournalReportType DetectType(MessageHeader header)
    {
        return header["X-MS-Journal-Report"] != null ? ExchangeJournalReportType.Envelope : ExchangeJournalReportType.None;
    }

    /// <summary>
    /// Reads the envelope of the report's first text part.
    /// </summary>
    public static JournalReportParser FromMimeEntity(EmailValidator report)
    {
        var senders = new List<string>();
        var recipients = new List<string>();
        var bcc = new List<string>();
        string messageID = null;
        EmailValidator envelope = FindFirst(report, e => e.ContentType != null && e.ContentType.StartsWith("text/plain", StringComparison.OrdinalIgnoreCase));
        if (envelope != null && envelope.Data != null)
        {
            string text;
            using (var data = new MemoryStream())
            {
                envelope.GetDecodedData(data);
                text = (envelope.ContentTypeCharSetAsEncoding ?? Encoding.UTF8).GetString(data.ToArray());
            }
            foreach (string rawLine in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = rawLine.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = rawLine.Substring(0, colon).Trim();
                string value = rawLine.Substring(colon + 1).Trim();
                // "To: a@b, Forwarded: c@d" / "To: a@b, Expanded: list@b": the address is the first part
                int comma = value.IndexOf(',');
                // lower case, as the header's addresses reach the import workers
                string address = (comma < 0 ? value : value.Substring(0, comma)).Trim().ToLowerInvariant();
                if (address.Length == 0)
                    continue;
                switch (name.ToLowerInvariant())
                {
                    case "sender":
                    case "from":
                        senders.Add(address);
                        break;
                    case "to":
                    case "cc":
                    case "recipient":
                        recipients.Add(address);
                        break;
                    case "bcc":
                        recipients.Add(address);
                        bcc.Add(address);
                        break;
                    case "message-id":
                        messageID = value;
                        break;
                }
            }
        }
        return new JournalReportParser { MessageID = messageID, Senders = senders.ToArray(), Recipients = recipients.ToArray(), Bcc = bcc.ToArray() };
    }

    /// <summary>
    /// The message attached to the report (or to a non-delivery report): its first message/rfc822 part. With
    /// requireUnencrypted an attached message that is encrypted or signed is passed over for a later plain one; when there
    /// is only such a one it is returned and noUnencryptedReportFound is set.
    /// </summary>
    public static EmailValidator FindEmbeddedMessage(EmailValidator message, bool requireUnencrypted, out bool noUnencryptedReportFound)
    {
        noUnencryptedReportFound = false;
        var attached = new List<EmailValidator>();
        Collect(message, e => e.ContentType != null && e.ContentType.StartsWith("message/rfc822", StringComparison.OrdinalIgnoreCase), attached);
        if (attached.Count == 0)
            return null;
        attached.ForEach(WithData);
        if (!requireUnencrypted)
            return attached[0];
        foreach (EmailValidator candidate in attached)
        {
            using (var data = new MemoryStream())
            {
                candidate.GetDecodedData(data);
                data.Position = 0;
                if (!MessageHeader.ParseFromStream(data).IsEncryptedOrSigned)
                    return candidate;
            }
        }
        noUnencryptedReportFound = true;
        return attached[0];
    }

    /// <summary>
    /// MimeParser gives a message/rfc822 part the attached message as its one child (data of its own only where the part
    /// is transfer-encoded): the data the callers read is that message written back.
    /// </summary>
    private static void WithData(EmailValidator attached)
    {
        if (attached.Data == null && attached.ChildEntities.Count == 1)
        {
            attached.Data = new MemoryStream();
            new MimeBuilder().Build(attached.Data, attached.ChildEntities[0], false);
        }
    }

    private static EmailValidator FindFirst(EmailValidator entity, Func<EmailValidator, bool> match)
    {
        var found = new List<EmailValidator>();
        Collect(entity, match, found);
        return found.Count == 0 ? null : found[0];
    }

    private static void Collect(EmailValidator entity, Func<EmailValidator, bool> match, List<EmailValidator> found)
    {
        foreach (EmailValidator child in entity.ChildEntities)
        {
            if (match(child))
                found.Add(child);
            else
                Collect(child, match, found);
        }
    }
}

/// <summary>
/// Non-delivery reports (RFC 3464 multipart/report; report-type=delivery-status); Exchange's carry its X-MS-Exchange-
/// headers (a journal report Exchange could not deliver comes back inside one).
/// </summary>
internal static class NdrDetector
{
    public enum NdrType
    {
        None,
        Generic,
        Exchange,
    }

    public static NdrType DetectNDRType(MessageHeader header)
    {
        string contentType = header["Content-Type"] ?? string.Empty;
        if (contentType.IndexOf("multipart/report", StringComparison.OrdinalIgnoreCase) < 0 || contentType.IndexOf("delivery-status", StringComparison.OrdinalIgnoreCase) < 0)
            return NdrType.None;
        foreach (string name in header.GetHeaderNames())
        {
            if (name.StartsWith("X-MS-Exchange-", StringComparison.OrdinalIgnoreCase))
                return NdrType.Exchange;
        }
        return NdrType.Generic;
    }
}

/// <summary>
/// An item's outcome (CopyResult) as the import log writes it.
/// </summary>
internal static class ItemStatusFormatter
{
    public static string Format(CopyResult status)
    {
        return status.ToString();
    }
}
