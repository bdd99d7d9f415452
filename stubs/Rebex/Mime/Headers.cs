// Stands in for the typed MIME header values of the Rebex mail library (Rebex.Mime.Headers: MailDateTime,
// MailAddress, MailAddressCollection, MessageId, MessageIdCollection, ContentType, ContentDisposition,
// ContentTransferEncoding, TransferEncoding). Parsing and formatting are handed to MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Rebex.Mime.Headers
{
	/// <summary>A date of a mail header with its original time zone.</summary>
	public class MailDateTime
	{
		private readonly DateTimeOffset _value;

		public MailDateTime(DateTime dateTime) : this(dateTime.Kind == DateTimeKind.Unspecified ? new DateTimeOffset(dateTime, TimeZoneInfo.Local.GetUtcOffset(dateTime)) : new DateTimeOffset(dateTime))
		{
		}

		/// <summary>A date given as the time in a zone with that offset.</summary>
		public MailDateTime(DateTime dateTime, TimeSpan timeZoneOffset) : this(new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), timeZoneOffset))
		{
		}

		public MailDateTime(DateTimeOffset value)
		{
			_value = value;
		}

		public DateTime UniversalTime { get { return _value.UtcDateTime; } }

		public DateTime LocalTime { get { return _value.LocalDateTime; } }

		public DateTime OriginalTime { get { return _value.DateTime; } }

		public TimeSpan TimeZoneOffset { get { return _value.Offset; } }

		public TimeSpan TimeZone { get { return _value.Offset; } }

		public DateTimeOffset DateTimeOffset { get { return _value; } }

		public static bool TryParse(string text, out MailDateTime value)
		{
			DateTimeOffset d;
			if (text != null && MimeKit.Utils.DateUtils.TryParse(text, out d))
			{
				value = new MailDateTime(d);
				return true;
			}
			value = null;
			return false;
		}

		public override string ToString()
		{
			return MimeKit.Utils.DateUtils.FormatDate(_value);
		}
	}

	/// <summary>One mail address with its display name.</summary>
	public class MailAddress
	{
		public MailAddress(string address) : this(Parse(address))
		{
		}

		public MailAddress(string address, string displayName)
		{
			Address = address ?? "";
			DisplayName = displayName ?? "";
		}

		private MailAddress(MailAddress parsed) : this(parsed.Address, parsed.DisplayName)
		{
		}

		public string Address { get; set; }

		public string DisplayName { get; set; }

		public string User { get { int i = Address.LastIndexOf('@'); return i < 0 ? Address : Address.Substring(0, i); } }

		public string Host { get { int i = Address.LastIndexOf('@'); return i < 0 ? "" : Address.Substring(i + 1); } }

		internal static MailAddress Parse(string text)
		{
			MimeKit.MailboxAddress mailbox;
			if (text != null && MimeKit.MailboxAddress.TryParse(text, out mailbox))
				return new MailAddress(mailbox.Address, mailbox.Name);
			return new MailAddress(text, null);
		}

		internal MimeKit.MailboxAddress ToMimeKit()
		{
			return new MimeKit.MailboxAddress(DisplayName ?? "", Address ?? "");
		}

		internal static MailAddress FromMimeKit(MimeKit.MailboxAddress a)
		{
			return new MailAddress(a.Address, a.Name);
		}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(DisplayName))
				return Address;
			return ToMimeKit().ToString();
		}
	}

	/// <summary>A list of mail addresses (From, To, Cc, …).</summary>
	public class MailAddressCollection : IEnumerable<MailAddress>
	{
		private readonly List<MailAddress> _list = new List<MailAddress>();

		public MailAddressCollection()
		{
		}

		public MailAddressCollection(string addresses)
		{
			Add(addresses);
		}

		/// <summary>A single address as a collection of one (a header whose value is one address).</summary>
		public static implicit operator MailAddressCollection(MailAddress address)
		{
			MailAddressCollection result = new MailAddressCollection();
			if (address != null)
				result.Add(address);
			return result;
		}

		public int Count { get { return _list.Count; } }

		public MailAddress this[int index] { get { return _list[index]; } }

		public void Add(MailAddress address)
		{
			if (address == null)
				throw new ArgumentNullException("address");
			_list.Add(address);
		}

		/// <summary>Adds every address of a comma-separated list.</summary>
		public void Add(string addresses)
		{
			if (string.IsNullOrEmpty(addresses))
				return;
			MimeKit.InternetAddressList list;
			if (MimeKit.InternetAddressList.TryParse(addresses, out list))
			{
				foreach (MimeKit.MailboxAddress a in list.Mailboxes)
					_list.Add(MailAddress.FromMimeKit(a));
			}
			else
			{
				_list.Add(new MailAddress(addresses, null));
			}
		}

		public void Clear()
		{
			_list.Clear();
		}

		public void Remove(MailAddress address)
		{
			_list.Remove(address);
		}

		public void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		internal MimeKit.InternetAddressList ToMimeKit()
		{
			MimeKit.InternetAddressList list = new MimeKit.InternetAddressList();
			foreach (MailAddress a in _list)
				list.Add(a.ToMimeKit());
			return list;
		}

		internal static MailAddressCollection FromMimeKit(MimeKit.InternetAddressList list)
		{
			MailAddressCollection c = new MailAddressCollection();
			foreach (MimeKit.MailboxAddress a in list.Mailboxes)
				c._list.Add(MailAddress.FromMimeKit(a));
			return c;
		}

		public IEnumerator<MailAddress> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		public override string ToString()
		{
			return string.Join(", ", _list.ConvertAll(a => a.ToString()).ToArray());
		}
	}

	/// <summary>A message or content identifier (without the angle brackets).</summary>
	public class MessageId
	{
		public MessageId()
		{
			Id = MimeKit.Utils.MimeUtils.GenerateMessageId();
		}

		public MessageId(string id)
		{
			if (id == null)
				throw new ArgumentNullException("id");
			id = id.Trim();
			if (id.StartsWith("<") && id.EndsWith(">") && id.Length >= 2)
				id = id.Substring(1, id.Length - 2);
			Id = id;
		}

		public string Id { get; private set; }

		public override string ToString()
		{
			return "<" + Id + ">";
		}

		public override bool Equals(object obj)
		{
			MessageId other = obj as MessageId;
			return other != null && other.Id == Id;
		}

		public override int GetHashCode()
		{
			return Id.GetHashCode();
		}
	}

	/// <summary>A list of message identifiers (References, In-Reply-To).</summary>
	public class MessageIdCollection : List<MessageId>
	{
		public MessageIdCollection()
		{
		}

		public MessageIdCollection(string ids)
		{
			if (ids == null)
				return;
			foreach (string id in MimeKit.Utils.MimeUtils.EnumerateReferences(ids))
				Add(new MessageId(id));
		}

		public override string ToString()
		{
			return string.Join(" ", ConvertAll(m => m.ToString()).ToArray());
		}
	}

	/// <summary>The phrases of a Keywords header (comma-separated, encoded words decoded).</summary>
	public class PhraseCollection : List<string>
	{
		public PhraseCollection()
		{
		}

		public PhraseCollection(string phrases)
		{
			if (phrases == null)
				return;
			foreach (string phrase in phrases.Split(','))
			{
				string p = MimeHeader.DecodeMimeHeader(phrase).Trim();
				if (p.Length > 0)
					Add(p);
			}
		}

		public override string ToString()
		{
			return string.Join(", ", ToArray());
		}
	}

	/// <summary>The parameters of a Content-Type or Content-Disposition header.</summary>
	public class MimeParameterList
	{
		private readonly MimeKit.ParameterList _list;

		internal MimeParameterList(MimeKit.ParameterList list)
		{
			_list = list;
		}

		public string this[string name]
		{
			get { string v; return _list.TryGetValue(name, out v) ? v : null; }
			set { if (value == null) _list.Remove(name); else _list[name] = value; }
		}

		public int Count { get { return _list.Count; } }

		/// <summary>The names of the parameters, in order.</summary>
		public string[] Names
		{
			get
			{
				string[] names = new string[_list.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = _list[i].Name;
				return names;
			}
		}

		public void Add(string name, string value)
		{
			_list[name] = value;
		}

		public void Remove(string name)
		{
			_list.Remove(name);
		}
	}

	/// <summary>The Content-Type header value.</summary>
	public class ContentType
	{
		internal readonly MimeKit.ContentType Inner;

		public ContentType(string mediaType)
		{
			MimeKit.ContentType parsed;
			if (!MimeKit.ContentType.TryParse(mediaType ?? "", out parsed))
				parsed = new MimeKit.ContentType("application", "octet-stream");
			Inner = parsed;
		}

		internal ContentType(MimeKit.ContentType inner)
		{
			Inner = inner;
		}

		public string MediaType
		{
			get { return Inner.MimeType.ToLowerInvariant(); }
		}

		public string Charset
		{
			get { return Inner.Charset; }
			set { Inner.Charset = value; }
		}

		public string Boundary
		{
			get { return Inner.Boundary; }
			set { Inner.Boundary = value; }
		}

		public string Name
		{
			get { return Inner.Name; }
			set { Inner.Name = value; }
		}

		public MimeParameterList Parameters { get { return new MimeParameterList(Inner.Parameters); } }

		public void Encode(TextWriter output)
		{
			output.Write(ToString());
		}

		public override string ToString()
		{
			string s = Inner.ToString(MimeKit.FormatOptions.Default, Encoding.UTF8, false);
			return s.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase) ? s.Substring(13).Trim() : s.Trim();
		}
	}

	/// <summary>The Content-Disposition header value.</summary>
	public class ContentDisposition
	{
		internal readonly MimeKit.ContentDisposition Inner;

		public ContentDisposition(string disposition)
		{
			MimeKit.ContentDisposition parsed;
			if (!MimeKit.ContentDisposition.TryParse(disposition ?? "", out parsed))
				parsed = new MimeKit.ContentDisposition(disposition ?? MimeKit.ContentDisposition.Attachment);
			Inner = parsed;
		}

		internal ContentDisposition(MimeKit.ContentDisposition inner)
		{
			Inner = inner;
		}

		public string DispositionType { get { return Inner.Disposition; } }

		public bool Inline { get { return Inner.IsAttachment == false; } }

		public string FileName
		{
			get { return Inner.FileName; }
			set { Inner.FileName = value; }
		}

		public MimeParameterList Parameters { get { return new MimeParameterList(Inner.Parameters); } }

		public override string ToString()
		{
			string s = Inner.ToString(MimeKit.FormatOptions.Default, Encoding.UTF8, false);
			return s.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase) ? s.Substring(20).Trim() : s.Trim();
		}
	}

	public enum TransferEncoding
	{
		Unknown = -1,
		SevenBit = 0,
		EightBit = 1,
		Binary = 2,
		QuotedPrintable = 3,
		Base64 = 4,
		UUEncode = 5,
	}

	/// <summary>The Content-Transfer-Encoding header value.</summary>
	public class ContentTransferEncoding
	{
		public ContentTransferEncoding(TransferEncoding encoding)
		{
			Encoding = encoding;
		}

		public ContentTransferEncoding(string value)
		{
			Encoding = Parse(value);
		}

		public TransferEncoding Encoding { get; private set; }

		public bool IsKnown { get { return Enum.IsDefined(typeof(TransferEncoding), Encoding) && Encoding != TransferEncoding.Unknown; } }

		internal static TransferEncoding Parse(string value)
		{
			switch ((value ?? "").Trim().ToLowerInvariant())
			{
				case "":
				case "7bit": return TransferEncoding.SevenBit;
				case "8bit": return TransferEncoding.EightBit;
				case "binary": return TransferEncoding.Binary;
				case "quoted-printable": return TransferEncoding.QuotedPrintable;
				case "base64": return TransferEncoding.Base64;
				case "x-uuencode":
				case "uuencode": return TransferEncoding.UUEncode;
				default: return TransferEncoding.Unknown;
			}
		}

		internal MimeKit.ContentEncoding ToMimeKit()
		{
			switch (Encoding)
			{
				case TransferEncoding.SevenBit: return MimeKit.ContentEncoding.SevenBit;
				case TransferEncoding.EightBit: return MimeKit.ContentEncoding.EightBit;
				case TransferEncoding.QuotedPrintable: return MimeKit.ContentEncoding.QuotedPrintable;
				case TransferEncoding.Base64: return MimeKit.ContentEncoding.Base64;
				case TransferEncoding.UUEncode: return MimeKit.ContentEncoding.UUEncode;
				default: return MimeKit.ContentEncoding.Binary;
			}
		}

		/// <summary>
		/// Gives a stream that decodes what is written to it and writes the result to <paramref name="output"/>.
		/// </summary>
		public Stream CreateDecodingStream(Stream output)
		{
			MimeKit.IO.FilteredStream filtered = new MimeKit.IO.FilteredStream(output);
			MimeKit.ContentEncoding e = ToMimeKit();
			if (e == MimeKit.ContentEncoding.Base64 || e == MimeKit.ContentEncoding.QuotedPrintable || e == MimeKit.ContentEncoding.UUEncode)
				filtered.Add(MimeKit.IO.Filters.DecoderFilter.Create(e));
			return filtered;
		}

		public void Encode(TextWriter output)
		{
			output.Write(ToString());
		}

		public override string ToString()
		{
			switch (Encoding)
			{
				case TransferEncoding.SevenBit: return "7bit";
				case TransferEncoding.EightBit: return "8bit";
				case TransferEncoding.QuotedPrintable: return "quoted-printable";
				case TransferEncoding.Base64: return "base64";
				case TransferEncoding.UUEncode: return "x-uuencode";
				default: return "binary";
			}
		}
	}
}
