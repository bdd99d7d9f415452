// Stands in for the MIME classes of the Rebex mail library (Rebex.Mime: MimeMessage, MimeEntity, MimeHeader,
// MimeHeaderCollection, MimeOptions, MimeException) and its encoding helpers. Parsing and writing are handed to
// MimeKit: each object here is a view on a MimeKit object. Only the members the project uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Rebex.Mime.Headers;

namespace Rebex
{
	internal static class EncodingTools
	{
		public static Encoding ASCII { get { return ASCII8bit.Instance; } }
	}

	internal static class StringUtil
	{
		public static string Format(string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}
	}
}

namespace Rebex.Mime
{
	internal static class MimeUtil2
	{
		/// <summary>MimeKit's writing options with CRLF line ends, as mail is written on the wire and in files.</summary>
		public static readonly MimeKit.FormatOptions Format = CreateFormat();

		private static MimeKit.FormatOptions CreateFormat()
		{
			MimeKit.FormatOptions format = MimeKit.FormatOptions.Default.Clone();
			format.NewLineFormat = MimeKit.NewLineFormat.Dos;
			return format;
		}
	}

	internal static class MailUtil
	{
		/// <summary>The date of the newest Received header (the text after its last ';'), or null.</summary>
		public static MailDateTime GetReceivedDate(MimeHeaderCollection headers)
		{
			foreach (MimeHeader header in headers)
			{
				if (!string.Equals(header.Name, "Received", StringComparison.OrdinalIgnoreCase))
					continue;
				int semicolon = header.Raw.LastIndexOf(';');
				MailDateTime date;
				if (semicolon >= 0 && MailDateTime.TryParse(header.Raw.Substring(semicolon + 1).Trim(), out date))
					return date;
			}
			return null;
		}
	}

	[Flags]
	public enum MimeOptions
	{
		None = 0,
		IgnoreUnparsableHeaders = 1,
		IgnoreUnparsableSignatures = 2,
		DoNotParseMimeTree = 4,
		DoNotCloseStreamAfterLoad = 8,
		AlwaysWriteMimeVersion = 16,
		SkipBogusHeaderLines = 32,
		SkipGarbageAfterEncodedPart = 64,
		SkipBogusMessageStructure = 128,
		ReadOnly = 256,
		AutoDecodeHeaders = 512,
		UseBinaryParsers = 1024,
	}

	public enum MimeExceptionStatus
	{
		UnclassifiableError = 0,
		HeaderParserError = 1,
		MessageParserError = 2,
		SignatureError = 3,
		EncryptionError = 4,
		OperationError = 5,
	}

	[Serializable]
	public class MimeException : Exception
	{
		public MimeException(string message) : this(message, MimeExceptionStatus.UnclassifiableError, null) { }

		public MimeException(string message, MimeExceptionStatus status) : this(message, status, null) { }

		public MimeException(string message, MimeExceptionStatus status, Exception innerException) : base(message, innerException)
		{
			Status = status;
		}

		protected MimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }

		public MimeExceptionStatus Status { get; private set; }
	}

	/// <summary>
	/// One header: its name and its value, typed by the header's name (MailDateTime for dates, MailAddressCollection
	/// for address lists, MessageId, ContentType, … and the decoded text for the others).
	/// </summary>
	public class MimeHeader
	{
		private readonly string _raw;
		private object _value;

		public MimeHeader(string name, object value)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			Name = name;
			string s = value as string;
			if (value == null)
				_raw = "";
			else if (s != null)
				_raw = s;
			else
			{
				_value = value;
				_raw = FormatValue(value);
			}
		}

		internal MimeHeader(MimeKit.Header header)
		{
			Name = header.Field;
			_raw = Unfold(header.RawValue);
		}

		public string Name { get; private set; }

		/// <summary>The header's value as it stands in the message (encoded, unfolded).</summary>
		public string Raw { get { return _raw; } }

		public object Value
		{
			get
			{
				if (_value == null)
					_value = ParseValue(Name, _raw);
				return _value;
			}
		}

		public override string ToString()
		{
			return Name + ": " + _raw;
		}

		/// <summary>Decodes RFC 2047 encoded words of a header text.</summary>
		public static string DecodeMimeHeader(string value)
		{
			if (value == null)
				return null;
			return MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(value));
		}

		private static string Unfold(byte[] raw)
		{
			string s = Encoding.UTF8.GetString(raw);
			return System.Text.RegularExpressions.Regex.Replace(s, "\r?\n(?=[ \t])", "").Trim();
		}

		internal static string FormatValue(object value)
		{
			MailAddressCollection list = value as MailAddressCollection;
			if (list != null)
				return list.ToMimeKit().ToString(MimeKit.FormatOptions.Default, true);
			MailAddress address = value as MailAddress;
			if (address != null)
				return address.ToMimeKit().ToString(MimeKit.FormatOptions.Default, true);
			string s = value as string;
			if (s != null)
				return s;
			return value.ToString();
		}

		private static object ParseValue(string name, string raw)
		{
			switch (name.ToLowerInvariant())
			{
				case "date":
				case "resent-date":
					MailDateTime date;
					if (MailDateTime.TryParse(raw, out date))
						return date;
					DateTimeOffset d;
					if (DateTimeOffset.TryParseExact(raw.Trim(), new string[] { "d-MMM-yyyy HH:mm:ss zzz", "dd-MMM-yyyy HH:mm:ss zzz" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
						return new MailDateTime(d);
					return DecodeMimeHeader(raw);
				case "from":
				case "to":
				case "cc":
				case "bcc":
				case "reply-to":
				case "resent-from":
				case "resent-to":
				case "resent-cc":
				case "resent-bcc":
				case "disposition-notification-to":
					return new MailAddressCollection(raw);
				case "sender":
				case "resent-sender":
					MailAddressCollection senders = new MailAddressCollection(raw);
					return senders.Count > 0 ? senders[0] : (object)DecodeMimeHeader(raw);
				case "message-id":
				case "content-id":
				case "resent-message-id":
					return raw.Length == 0 ? (object)raw : new MessageId(raw);
				case "references":
				case "in-reply-to":
					return new MessageIdCollection(raw);
				case "content-type":
					return new ContentType(raw);
				case "content-disposition":
					return new ContentDisposition(raw);
				case "content-transfer-encoding":
					return new ContentTransferEncoding(raw);
				case "keywords":
					return new PhraseCollection(raw);
				default:
					return DecodeMimeHeader(raw);
			}
		}
	}

	/// <summary>
	/// The headers of a message or entity: a view on MimeKit's header list. For a message the Content-* headers,
	/// which MimeKit keeps on the body, are part of the view too.
	/// </summary>
	public class MimeHeaderCollection : IEnumerable
	{
		private readonly MimeKit.HeaderList _list;
		private readonly MimeKit.HeaderList _content;

		internal MimeHeaderCollection(MimeKit.HeaderList list) : this(list, null)
		{
		}

		internal MimeHeaderCollection(MimeKit.HeaderList list, MimeKit.HeaderList content)
		{
			_list = list;
			_content = content;
		}

		public MimeHeaderCollection() : this(new MimeKit.HeaderList())
		{
		}

		private List<MimeKit.Header> All()
		{
			List<MimeKit.Header> all = new List<MimeKit.Header>(_list);
			if (_content != null)
			{
				foreach (MimeKit.Header h in _content)
				{
					if (h.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && !_list.Contains(h.Field))
						all.Add(h);
				}
			}
			return all;
		}

		private MimeKit.HeaderList ListFor(string name)
		{
			return _content != null && name.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) ? _content : _list;
		}

		public int Count { get { return All().Count; } }

		public MimeHeader this[int index] { get { return new MimeHeader(All()[index]); } }

		/// <summary>The first header of that name, or null.</summary>
		public MimeHeader this[string name]
		{
			get
			{
				foreach (MimeKit.Header h in All())
				{
					if (string.Equals(h.Field, name, StringComparison.OrdinalIgnoreCase))
						return new MimeHeader(h);
				}
				return null;
			}
		}

		public void Add(MimeHeader header)
		{
			if (header == null)
				throw new ArgumentNullException("header");
			ListFor(header.Name).Add(CreateHeader(header.Name, header.Raw));
		}

		public void Add(string name, object value)
		{
			Add(new MimeHeader(name, value));
		}

		/// <summary>Sets the header of that name, replacing the ones there are.</summary>
		public void Set(string name, object value)
		{
			Remove(name);
			if (value != null)
				Add(name, value);
		}

		public void Remove(string name)
		{
			while (_list.Remove(name))
			{
			}
			if (_content != null)
			{
				while (_content.Remove(name))
				{
				}
			}
		}

		public void Clear()
		{
			// Only the main list is cleared. For a message, the Content-* headers kept on the
			// MimeKit body still show in Count and in enumeration afterwards, whereas a Rebex
			// header collection is empty after Clear.
			_list.Clear();
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}

		public IEnumerator GetEnumerator()
		{
			foreach (MimeKit.Header h in All())
				yield return new MimeHeader(h);
		}

		internal static MimeKit.Header CreateHeader(string name, string raw)
		{
			MimeKit.Header h = new MimeKit.Header(name, "");
			h.SetRawValue(Encoding.UTF8.GetBytes(" " + raw + "\r\n"));
			return h;
		}
	}

	public enum MimeEntityKind
	{
		Data = 0,
		Message = 1,
		Multipart = 2,
		Signed = 3,
		Enveloped = 4,
	}

	/// <summary>
	/// One MIME entity: a leaf with content, a multipart with parts, or an embedded message.
	/// </summary>
	public class MimeEntity
	{
		internal MimeKit.MimeEntity Entity;
		private MimeOptions _options;

		public MimeEntity()
		{
			Entity = new MimeKit.MimePart("text", "plain");
		}

		internal MimeEntity(MimeKit.MimeEntity entity)
		{
			Entity = entity;
		}

		/// <summary>
		/// This stub only stores these flags and passes them on in Clone. Its Load and Save never
		/// read them, whereas Rebex applies them when it parses and writes a message.
		/// </summary>
		public virtual MimeOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

		public virtual MimeHeaderCollection Headers { get { return new MimeHeaderCollection(Entity.Headers); } }

		public MimeEntityKind Kind
		{
			get
			{
				MimeKit.MimeEntity e = Body;
				if (e is MimeKit.Cryptography.MultipartSigned || e is MimeKit.Cryptography.ApplicationPkcs7Signature)
					return MimeEntityKind.Signed;
				if (e is MimeKit.Cryptography.MultipartEncrypted || e is MimeKit.Cryptography.ApplicationPkcs7Mime)
					return MimeEntityKind.Enveloped;
				if (e is MimeKit.Multipart)
					return MimeEntityKind.Multipart;
				if (e is MimeKit.MessagePart)
					return MimeEntityKind.Message;
				return MimeEntityKind.Data;
			}
		}

		/// <summary>The MimeKit entity that carries the content (for a message, its body).</summary>
		internal virtual MimeKit.MimeEntity Body { get { return Entity; } }

		public ContentType ContentType
		{
			get { return Body == null ? new ContentType("text/plain") : new ContentType(Body.ContentType); }
			// The stub copies only the media type and subtype. The new value's parameters
			// (charset, boundary, name) are dropped and the old ones stay, whereas Rebex replaces
			// the whole Content-Type value.
			set { if (Body != null) Body.ContentType.MediaType = value.Inner.MediaType; if (Body != null) Body.ContentType.MediaSubtype = value.Inner.MediaSubtype; }
		}

		public ContentDisposition ContentDisposition
		{
			get { return Body == null || Body.ContentDisposition == null ? null : new ContentDisposition(Body.ContentDisposition); }
		}

		public ContentTransferEncoding ContentTransferEncoding
		{
			get
			{
				MimeKit.MimePart part = Body as MimeKit.MimePart;
				return new ContentTransferEncoding(part == null ? TransferEncoding.SevenBit : FromMimeKit(part.ContentTransferEncoding));
			}
			set
			{
				MimeKit.MimePart part = Body as MimeKit.MimePart;
				if (part != null)
					part.ContentTransferEncoding = value.ToMimeKit();
			}
		}

		public MessageId ContentId
		{
			get { return Body == null || Body.ContentId == null ? null : new MessageId(Body.ContentId); }
			set { if (Body != null) Body.ContentId = value == null ? null : value.Id; }
		}

		public string Name
		{
			get
			{
				MimeKit.MimePart part = Body as MimeKit.MimePart;
				return part != null ? part.FileName : Body == null ? null : Body.ContentType.Name;
			}
			set
			{
				MimeKit.MimePart part = Body as MimeKit.MimePart;
				if (part != null)
					part.FileName = value;
			}
		}

		public string Charset
		{
			get { return Body == null ? null : Body.ContentType.Charset; }
			set { if (Body != null) Body.ContentType.Charset = value; }
		}

		/// <summary>The parts of a multipart entity (empty for others).</summary>
		public IList<MimeEntity> Parts
		{
			// The list is built anew on each read, so adding or removing parts on it leaves the
			// entity unchanged. In Rebex, the Parts collection edits the entity itself.
			get
			{
				List<MimeEntity> list = new List<MimeEntity>();
				MimeKit.Multipart multipart = Body as MimeKit.Multipart;
				if (multipart != null)
				{
					foreach (MimeKit.MimeEntity e in multipart)
						list.Add(new MimeEntity(e));
				}
				return list;
			}
		}

		/// <summary>The embedded message of a message/rfc822 entity, or null.</summary>
		public MimeMessage ContentMessage
		{
			get
			{
				MimeKit.MessagePart part = Body as MimeKit.MessagePart;
				return part == null || part.Message == null ? null : new MimeMessage(part.Message);
			}
		}

		/// <summary>The decoded text content of a leaf entity (null for a multipart or an embedded message).</summary>
		public string ContentString
		{
			get
			{
				if (Body is MimeKit.Multipart || Body is MimeKit.MessagePart)
					return null;
				MimeKit.TextPart text = Body as MimeKit.TextPart;
				if (text != null)
					return text.Text;
				MimeKit.MimePart part = Body as MimeKit.MimePart;
				if (part == null || part.Content == null)
					return "";
				using (MemoryStream m = new MemoryStream())
				{
					part.Content.DecodeTo(m);
					return GetEncoding().GetString(m.ToArray());
				}
			}
			set
			{
				MimeKit.TextPart text = Body as MimeKit.TextPart;
				if (text != null)
				{
					text.SetText(text.ContentType.Charset ?? "utf-8", value ?? "");
					return;
				}
				SetContent(new MemoryStream(GetEncoding().GetBytes(value ?? "")));
			}
		}

		private Encoding GetEncoding()
		{
			string charset = Charset;
			if (charset != null)
			{
				try
				{
					return Encoding.GetEncoding(charset);
				}
				catch (ArgumentException)
				{
				}
			}
			return Encoding.UTF8;
		}

		/// <summary>A stream with the decoded content of a leaf entity.</summary>
		public Stream GetContentStream()
		{
			MemoryStream m = new MemoryStream();
			MimeKit.MimePart part = Body as MimeKit.MimePart;
			if (part != null && part.Content != null)
				part.Content.DecodeTo(m);
			m.Position = 0;
			return m;
		}

		/// <summary>Sets the text content of a leaf entity.</summary>
		public void SetContent(string text)
		{
			MimeKit.TextPart part = Body as MimeKit.TextPart;
			if (part == null)
			{
				part = new MimeKit.TextPart("plain");
				SetBody(part);
			}
			part.SetText(part.ContentType.Charset ?? "utf-8", text ?? "");
		}

		internal virtual void SetBody(MimeKit.MimeEntity body)
		{
			Entity = body;
		}

		/// <summary>Sets the (decoded) content of a leaf entity.</summary>
		public void SetContent(Stream content)
		{
			MimeKit.MimePart part = Body as MimeKit.MimePart;
			if (part == null)
				throw new InvalidOperationException("The entity cannot hold data.");
			MemoryStream m = new MemoryStream();
			content.CopyTo(m);
			m.Position = 0;
			part.Content = new MimeKit.MimeContent(m);
		}

		public virtual void Load(Stream input)
		{
			try
			{
				Entity = MimeKit.MimeEntity.Load(input);
			}
			catch (FormatException ex)
			{
				throw new MimeException(ex.Message, MimeExceptionStatus.MessageParserError, ex);
			}
		}

		public virtual void Save(Stream output)
		{
			Entity.WriteTo(MimeUtil2.Format, output);
		}

		public void Load(byte[] data)
		{
			using (MemoryStream m = new MemoryStream(data, false))
				Load(m);
		}

		public void Load(string fileName)
		{
			using (FileStream f = File.OpenRead(fileName))
				Load(f);
		}

		public void Save(string fileName)
		{
			using (FileStream f = File.Create(fileName))
				Save(f);
		}

		public byte[] ToByteArray()
		{
			using (MemoryStream m = new MemoryStream())
			{
				Save(m);
				return m.ToArray();
			}
		}

		internal static TransferEncoding FromMimeKit(MimeKit.ContentEncoding e)
		{
			switch (e)
			{
				case MimeKit.ContentEncoding.Default:
				case MimeKit.ContentEncoding.SevenBit: return TransferEncoding.SevenBit;
				case MimeKit.ContentEncoding.EightBit: return TransferEncoding.EightBit;
				case MimeKit.ContentEncoding.QuotedPrintable: return TransferEncoding.QuotedPrintable;
				case MimeKit.ContentEncoding.Base64: return TransferEncoding.Base64;
				case MimeKit.ContentEncoding.UUEncode: return TransferEncoding.UUEncode;
				default: return TransferEncoding.Binary;
			}
		}
	}

	/// <summary>
	/// A MIME message: the top-level entity with the message headers.
	/// </summary>
	public class MimeMessage : MimeEntity
	{
		internal MimeKit.MimeMessage Message;

		public MimeMessage() : this(CreateEmpty())
		{
		}

		/// <summary>A message with no headers at all (MimeKit's constructor adds some).</summary>
		internal static MimeKit.MimeMessage CreateEmpty()
		{
			MimeKit.MimeMessage message = new MimeKit.MimeMessage();
			message.Headers.Clear();
			return message;
		}

		internal MimeMessage(MimeKit.MimeMessage message) : base(message.Body)
		{
			Message = message;
		}

		internal override MimeKit.MimeEntity Body { get { return Message.Body; } }

		internal override void SetBody(MimeKit.MimeEntity body)
		{
			Message.Body = body;
			Entity = body;
		}

		public override MimeHeaderCollection Headers { get { return new MimeHeaderCollection(Message.Headers, Message.Body == null ? null : Message.Body.Headers); } }

		public string Subject
		{
			get { return Message.Headers.Contains(MimeKit.HeaderId.Subject) ? Message.Subject : null; }
			set { if (value == null) Message.Headers.Remove(MimeKit.HeaderId.Subject); else Message.Subject = value; }
		}

		public MailAddressCollection From
		{
			// Each address getter returns a fresh copy, so calling Add on message.To or the like
			// changes nothing in the message. Only assigning the property writes addresses here,
			// whereas in Rebex such an Add goes into the message.
			get { return MailAddressCollection.FromMimeKit(Message.From); }
			set { SetAddresses(Message.From, value); }
		}

		public MailAddressCollection To
		{
			get { return MailAddressCollection.FromMimeKit(Message.To); }
			set { SetAddresses(Message.To, value); }
		}

		public MailAddressCollection CC
		{
			get { return MailAddressCollection.FromMimeKit(Message.Cc); }
			set { SetAddresses(Message.Cc, value); }
		}

		public MailAddressCollection Bcc
		{
			get { return MailAddressCollection.FromMimeKit(Message.Bcc); }
			set { SetAddresses(Message.Bcc, value); }
		}

		public MailAddressCollection ReplyTo
		{
			get { return MailAddressCollection.FromMimeKit(Message.ReplyTo); }
			set { SetAddresses(Message.ReplyTo, value); }
		}

		public MailAddress Sender
		{
			get { return Message.Sender == null ? null : MailAddress.FromMimeKit(Message.Sender); }
			set { Message.Sender = value == null ? null : value.ToMimeKit(); }
		}

		public MailDateTime Date
		{
			get { return Message.Headers.Contains(MimeKit.HeaderId.Date) ? new MailDateTime(Message.Date) : null; }
			set { if (value == null) Message.Headers.Remove(MimeKit.HeaderId.Date); else Message.Date = value.DateTimeOffset; }
		}

		public MessageId MessageId
		{
			get { return string.IsNullOrEmpty(Message.MessageId) ? null : new MessageId(Message.MessageId); }
			set { if (value == null) Message.Headers.Remove(MimeKit.HeaderId.MessageId); else Message.MessageId = value.Id; }
		}

		public MessageIdCollection InReplyTo
		{
			get { return new MessageIdCollection(Message.Headers[MimeKit.HeaderId.InReplyTo]); }
		}

		public MessageIdCollection References
		{
			get { return new MessageIdCollection(Message.Headers[MimeKit.HeaderId.References]); }
		}

		private static void SetAddresses(MimeKit.InternetAddressList target, MailAddressCollection value)
		{
			target.Clear();
			if (value != null)
				target.AddRange(value.ToMimeKit());
		}

		public override void Load(Stream input)
		{
			try
			{
				Message = MimeKit.MimeMessage.Load(input);
			}
			catch (FormatException ex)
			{
				throw new MimeException(ex.Message, MimeExceptionStatus.MessageParserError, ex);
			}
			Entity = Message.Body;
		}

		public override void Save(Stream output)
		{
			Message.WriteTo(MimeUtil2.Format, output);
		}

		public MimeMessage Clone()
		{
			using (MemoryStream m = new MemoryStream())
			{
				Save(m);
				m.Position = 0;
				MimeMessage copy = new MimeMessage();
				copy.Options = Options;
				copy.Load(m);
				return copy;
			}
		}
	}
}
