using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using MimeKit;
using MimeKit.Encodings;
using MimeKit.Utils;

using RalviRio.Common.Mail;
using RalviRio.Common.Mime;

/// <summary>
/// One MIME entity of an archived message as the archive stores and hands it out: its header (as text, or where the
/// content store keeps it), its content (as stored, decoded or still transfer-encoded), its child entities, and what
/// the header says (subject, addresses, date, content type, file name).
/// </summary>
public sealed class EmailValidator : IDisposable, IComparable<EmailValidator>
{
    private static readonly Regex EmailAddressRegex = new Regex(
        @"^[^@\s""<>(),;:\\\[\]]+@[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?(?:\.[A-Za-z0-9](?:[A-Za-z0-9-]*[A-Za-z0-9])?)*$",
        RegexOptions.CultureInvariant);

    private string _headerString;
    private HeaderList _headers;

    public EmailValidator()
    {
        ChildEntities = new List<EmailValidator>();
    }

    public long? MimeEntityID { get; set; }

    public int __Position { get; set; }

    public int CompareTo(EmailValidator other)
    {
        return __Position.CompareTo(other.__Position);
    }

    public string HeaderString
    {
        get { return _headerString; }
        set
        {
            _headerString = value;
            _headers = null;
        }
    }

    public long? HeaderContainer { get; set; }

    public int? HeaderEntry { get; set; }

    public string HeaderHash { get; set; }

    public long? ContentContainer { get; set; }

    public int? ContentEntry { get; set; }

    public string ContentHash { get; set; }

    /// <summary>
    /// True when Data holds the content already decoded, false when it is still in its transfer encoding.
    /// </summary>
    public bool ContentIsDecoded { get; set; }

    public Stream Data { get; set; }

    public List<EmailValidator> ChildEntities { get; }

    public MimeEntityErrors Errors { get; set; }

    public string Subject
    {
        get { return GetFieldValue("Subject"); }
    }

    public List<IMailAddress> From
    {
        get { return GetAddresses("From"); }
    }

    public List<IMailAddress> Sender
    {
        get { return GetAddresses("Sender"); }
    }

    public List<IMailAddress> To
    {
        get { return GetAddresses("To"); }
    }

    public List<IMailAddress> Cc
    {
        get { return GetAddresses("Cc"); }
    }

    public List<IMailAddress> Bcc
    {
        get { return GetAddresses("Bcc"); }
    }

    /// <summary>
    /// 1 (highest) to 5 (lowest) from X-Priority, else from Importance (high 1, low 5); 3 where neither says.
    /// </summary>
    public int Priority
    {
        get
        {
            string xPriority = GetRawFieldValue("X-Priority");
            if (xPriority != null)
            {
                Match match = Regex.Match(xPriority, @"^[1-5]");
                if (match.Success)
                {
                    return match.Value[0] - '0';
                }
            }
            switch ((GetRawFieldValue("Importance") ?? string.Empty).ToLowerInvariant())
            {
                case "high":
                    return 1;
                case "low":
                    return 5;
                default:
                    return 3;
            }
        }
    }

    /// <summary>
    /// The Content-ID without its angle brackets, or null.
    /// </summary>
    public string ContentID
    {
        get
        {
            string value = GetRawFieldValue("Content-ID");
            return string.IsNullOrEmpty(value) ? null : value.Trim('<', '>', ' ');
        }
    }

    public bool ContentDispositionIsAttachment
    {
        get
        {
            string disposition = GetRawFieldValue("Content-Disposition");
            return disposition != null && disposition.StartsWith("attachment", StringComparison.OrdinalIgnoreCase);
        }
    }

    public bool ContentTypeIsNotSpecified
    {
        get { return GetContentType() == null; }
    }

    /// <summary>
    /// The encoding the Content-Type's charset names; null where it names none or one unknown here.
    /// </summary>
    public Encoding ContentTypeCharSetAsEncoding
    {
        get
        {
            MimeKit.ContentType contentType = GetContentType();
            if (contentType == null || string.IsNullOrEmpty(contentType.Charset))
            {
                return null;
            }
            try
            {
                return Encoding.GetEncoding(contentType.Charset);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The media type ("type/subtype", lower case); text/plain where the header names none (RFC 2045 5.2).
    /// </summary>
    public string ContentType
    {
        get
        {
            MimeKit.ContentType contentType = GetContentType();
            return contentType != null ? contentType.MimeType.ToLowerInvariant() : "text/plain";
        }
    }

    public bool ContentTypeIsMultipart
    {
        get { return ContentType.StartsWith("multipart/", StringComparison.Ordinal); }
    }

    /// <summary>
    /// The Content-Transfer-Encoding; Unknown where the header names none or another one.
    /// </summary>
    public System.Net.Mime.TransferEncoding ContentTransferEncoding
    {
        get
        {
            switch ((GetRawFieldValue("Content-Transfer-Encoding") ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "base64":
                    return System.Net.Mime.TransferEncoding.Base64;
                case "quoted-printable":
                    return System.Net.Mime.TransferEncoding.QuotedPrintable;
                case "7bit":
                    return System.Net.Mime.TransferEncoding.SevenBit;
                case "8bit":
                    return System.Net.Mime.TransferEncoding.EightBit;
                default:
                    return System.Net.Mime.TransferEncoding.Unknown;
            }
        }
    }

    /// <summary>
    /// The file name from Content-Disposition, else the name parameter of Content-Type; null without either.
    /// </summary>
    public string FileName
    {
        get
        {
            HeaderList headers = GetHeaders();
            int index = headers.IndexOf("Content-Disposition");
            if (index >= 0 && ContentDisposition.TryParse(headers[index].RawValue, out ContentDisposition disposition) && !string.IsNullOrEmpty(disposition.FileName))
            {
                return disposition.FileName;
            }
            MimeKit.ContentType contentType = GetContentType();
            return contentType != null && !string.IsNullOrEmpty(contentType.Name) ? contentType.Name : null;
        }
    }

    /// <summary>
    /// When the message was written, in UTC: its Date field, else the date of the latest Received field; null
    /// where the header has neither in a readable form.
    /// </summary>
    public DateTime? SupposedDate
    {
        get
        {
            HeaderList headers = GetHeaders();
            int index = headers.IndexOf("Date");
            if (index >= 0 && DateUtils.TryParse(headers[index].RawValue, out DateTimeOffset date))
            {
                return date.UtcDateTime;
            }
            foreach (MimeKit.Header received in headers.Where(h => h.Id == HeaderId.Received))
            {
                string value = Encoding.ASCII.GetString(received.RawValue);
                int semicolon = value.LastIndexOf(';');
                if (semicolon >= 0 && DateUtils.TryParse(value.Substring(semicolon + 1), out date))
                {
                    return date.UtcDateTime;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The value of the first header field of the given name (unfolded, not decoded), or null.
    /// </summary>
    public string GetRawFieldValue(string name)
    {
        HeaderList headers = GetHeaders();
        int index = headers.IndexOf(name);
        if (index < 0)
        {
            return null;
        }
        string value = Encoding.UTF8.GetString(headers[index].RawValue);
        return Regex.Replace(value, @"\r?\n(?=[ \t])", string.Empty).Trim();
    }

    /// <summary>
    /// Writes the content to the stream without its transfer encoding (base64, quoted-printable).
    /// </summary>
    public void GetDecodedData(Stream output)
    {
        if (Data == null)
        {
            throw new InvalidOperationException("Data not available.");
        }
        Data.Seek(0, SeekOrigin.Begin);
        System.Net.Mime.TransferEncoding encoding = ContentTransferEncoding;
        if (ContentIsDecoded || (encoding != System.Net.Mime.TransferEncoding.Base64 && encoding != System.Net.Mime.TransferEncoding.QuotedPrintable))
        {
            Data.CopyTo(output);
            return;
        }
        using (var filtered = new MimeKit.IO.FilteredStream(output))
        {
            IMimeDecoder decoder = encoding == System.Net.Mime.TransferEncoding.Base64 ? (IMimeDecoder)new Base64Decoder() : new QuotedPrintableDecoder();
            filtered.Add(new MimeKit.IO.Filters.DecoderFilter(decoder));
            Data.CopyTo(filtered);
            filtered.Flush();
        }
    }

    /// <summary>
    /// Whether the entity is (part of) the message text: a text/plain or text/html part that is no attachment, or
    /// a message whose root is a single part.
    /// </summary>
    public bool IsBody(bool isRoot)
    {
        string contentType = ContentType;
        if (isRoot && !contentType.StartsWith("multipart/", StringComparison.Ordinal))
        {
            return true;
        }
        if (contentType != "text/plain" && contentType != "text/html")
        {
            return false;
        }
        string disposition = GetRawFieldValue("Content-Disposition");
        bool attachment = disposition != null && disposition.StartsWith("attachment", StringComparison.OrdinalIgnoreCase);
        return !attachment && FileName == null;
    }

    public bool RecursiveHasErrors()
    {
        return Errors != MimeEntityErrors.None || ChildEntities.Any(child => child.RecursiveHasErrors());
    }

    /// <summary>
    /// The distinct addresses (lower case) of the sender fields From and Sender.
    /// </summary>
    public string[] PragmaGetAllSenderEmailAddresses()
    {
        return GetAllEmailAddresses("From", "Sender");
    }

    /// <summary>
    /// The distinct addresses (lower case) of the recipient fields To, Cc and Bcc.
    /// </summary>
    public string[] PragmaGetAllRecipientEmailAddresses()
    {
        return GetAllEmailAddresses("To", "Cc", "Bcc");
    }

    /// <summary>
    /// How Outlook is to store the MIME message in the stream (read from its position): S/MIME-signed or -encrypted messages
    /// (multipart/signed, application/pkcs7-mime) are not converted, as MAPI's MIME conversion breaks their signature.
    /// </summary>
    internal static Encodings.MimeConversionFlags CalculateMimeToMapiConversionFlags(Stream stream)
    {
        long position = stream.Position;
        try
        {
            HeaderList headers = HeaderList.Load(stream);
            string value = headers[HeaderId.ContentType];
            if (value != null && MimeKit.ContentType.TryParse(value, out MimeKit.ContentType contentType)
                && (contentType.IsMimeType("multipart", "signed") || contentType.IsMimeType("application", "pkcs7-mime") || contentType.IsMimeType("application", "x-pkcs7-mime")))
            {
                return Encodings.MimeConversionFlags.MIMECONV_FORCE_NOCONVERSION;
            }
            return Encodings.MimeConversionFlags.None;
        }
        catch (FormatException)
        {
            return Encodings.MimeConversionFlags.None;
        }
        finally
        {
            stream.Position = position;
        }
    }

    public static bool IsEmailAddress(string emailAddress)
    {
        return emailAddress != null && EmailAddressRegex.IsMatch(emailAddress);
    }

    public void Dispose()
    {
        foreach (EmailValidator child in ChildEntities)
        {
            child.Dispose();
        }
        Data?.Dispose();
        Data = null;
    }

    private HeaderList GetHeaders()
    {
        if (_headers == null)
        {
            var headers = new HeaderList();
            if (!string.IsNullOrEmpty(_headerString))
            {
                string text = _headerString.EndsWith("\r\n\r\n", StringComparison.Ordinal) || _headerString.EndsWith("\n\n", StringComparison.Ordinal)
                    ? _headerString
                    : _headerString.TrimEnd('\r', '\n') + "\r\n\r\n";
                try
                {
                    headers = HeaderList.Load(new MemoryStream(Encoding.UTF8.GetBytes(text)));
                }
                catch (FormatException)
                {
                    // an unreadable header leaves the fields empty
                }
            }
            _headers = headers;
        }
        return _headers;
    }

    private string GetFieldValue(string name)
    {
        HeaderList headers = GetHeaders();
        int index = headers.IndexOf(name);
        return index >= 0 ? headers[index].Value.Trim() : null;
    }

    private MimeKit.ContentType GetContentType()
    {
        HeaderList headers = GetHeaders();
        int index = headers.IndexOf("Content-Type");
        if (index >= 0 && MimeKit.ContentType.TryParse(headers[index].RawValue, out MimeKit.ContentType contentType))
        {
            return contentType;
        }
        return null;
    }

    private List<IMailAddress> GetAddresses(string name)
    {
        var result = new List<IMailAddress>();
        foreach (MimeKit.Header header in GetHeaders().Where(h => string.Equals(h.Field, name, StringComparison.OrdinalIgnoreCase)))
        {
            if (InternetAddressList.TryParse(header.RawValue, out InternetAddressList list))
            {
                foreach (MailboxAddress mailbox in list.Mailboxes)
                {
                    result.Add(new Address(mailbox.Name, mailbox.Address));
                }
            }
        }
        return result;
    }

    private string[] GetAllEmailAddresses(params string[] names)
    {
        var result = new List<string>();
        foreach (string name in names)
        {
            foreach (IMailAddress address in GetAddresses(name))
            {
                string emailAddress = address.EmailAddress?.ToLowerInvariant();
                if (!string.IsNullOrEmpty(emailAddress) && !result.Contains(emailAddress))
                {
                    result.Add(emailAddress);
                }
            }
        }
        return result.ToArray();
    }

    private sealed class Address : IMailAddress
    {
        public Address(string displayName, string emailAddress)
        {
            DisplayName = string.IsNullOrEmpty(displayName) ? null : displayName;
            EmailAddress = emailAddress;
        }

        public string DisplayName { get; }

        public string EmailAddress { get; }
    }
}
