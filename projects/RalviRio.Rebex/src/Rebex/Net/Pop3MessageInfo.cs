/*
 * Holds what a POP3 listing reports about one message: its sequence number, size and unique ID.
 * When headers were fetched, it also holds header fields taken from a parsed MIME message. Every
 * header property reads through a lazily created MimeMessage, so a message listed without headers
 * answers with the values of a fresh MimeMessage instead of null. ApplyFields lets the lister
 * clear whichever of the three listing values were not requested, and the header-parse outcome is
 * recorded once by the constructor.
 */
using System;
using System.Runtime.InteropServices;
using Rebex.Mime;
using Rebex.Mime.Headers;


namespace Rebex.Net
{
	/// <summary>
	/// Represents headers of mail message stored on POP3 server - length, UID and some of the most common fields.
	/// </summary>
	[ComVisible(false), Serializable()]
	public sealed class Pop3MessageInfo
	{
		private int _number;
		private long _length;
		private string _uid;

		/// <summary>
		/// Either the parsed headers given to the constructor or an empty message created on first
		/// access; once set, it is not replaced.
		/// </summary>
		private MimeMessage _headersProvider;
		private bool _headersParsed;
		private Exception _error;


		private MimeMessage HeadersProvider {
			get {
				// Reads the field once into a local. A new empty MimeMessage is stored only when
				// none exists, so later calls see the same object.
				var h = _headersProvider;
				if (h == null)
					_headersProvider = h = new MimeMessage();
				return h;
			}
		}


		/// <summary>
		/// Gets message sequence number.
		/// </summary>
		/// <value>The sequence number.</value>
		public int SequenceNumber {
			get {
				return _number;
			}
		}

		/// <summary>
		/// Gets message size in bytes.
		/// </summary>
		public long Length {
			get {
				return _length;
			}
		}

		/// <summary>
		/// Gets message UID.
		/// </summary>
		/// <value>The UID.</value>
		public string UniqueId {
			get {
				return _uid;
			}
		}

		/// <summary>
		/// Gets message internal date.
		/// </summary>
		/// <value>The internal date.</value>
		/// <remarks>
		/// Since this infromation is not provided by POP3 server, it is parsed from the message's Date header.
		/// </remarks>
		public MailDateTime Date {
			get {
				return HeadersProvider.Date;
			}
		}


		/// <summary>
		/// Gets message sender(s).
		/// </summary>
		public MailAddressCollection From {
			get {
				return HeadersProvider.From;
			}
		}


		/// <summary>
		/// Gets the single MailAddress of the agent that actually sent the mail.
		/// </summary>
        public MailAddress Sender {
			get {
				return HeadersProvider.Sender;
			}
		}


		/// <summary>
		/// Gets a collection of addresses to which responses to the message should be sent.
		/// </summary>
        public MailAddressCollection ReplyTo {
			get {
				return HeadersProvider.ReplyTo;
			}
		}


		/// <summary>
		/// Gets message recipient(s).
		/// </summary>
		public MailAddressCollection To {
			get {
				return HeadersProvider.To;
			}
		}


		/// <summary>
		/// Gets addresses of recipients who should receive this message.
		/// </summary>
		public MailAddressCollection CC {
			get {
				return HeadersProvider.CC;
			}
		}

		/// <summary>
		/// Gets message identifier (the Message-Id header).
		/// </summary>
		/// <value>The message identifier.</value>
		/// <remarks>
		/// If message identifiers are used, a message identifier MUST be the single mailbox 
		/// enclosed within angle brackets ("&lt;" and "&gt;").
		/// </remarks>
        public MessageId MessageId {
			get {
				return HeadersProvider.MessageId;
			}
		}


		/// <summary>
		/// Gets the collection of message identifiers of messages to which this is a reply.
		/// </summary>
		/// <remarks>The In-Reply-To header.</remarks>
		public MessageIdCollection InReplyTo {
			get {
				return HeadersProvider.InReplyTo;
			}
		}

		/// <summary>
		/// Gets the Subject header's value.
		/// </summary>
		public string Subject {
			get {
				return HeadersProvider.Subject;
			}
		}


		/// <summary>
		/// Gets all headers of the message.
		/// </summary>
		/// <value>The headers.</value>
		public MimeHeaderCollection Headers {
			get {
				return HeadersProvider.Headers;
			}
		}



		/// <summary>
		/// Gets the value of <see cref="ReceivedDate"/> header.
		/// </summary>
		/// <remarks>
		/// <b>ReceivedDate</b> returns time of last transfer from one ESTMP agent to another - it is very
		/// reliable mechanism to get exact time of message delivery.
		/// </remarks>
        public MailDateTime ReceivedDate {
			get {
				// Computed on every read from the header collection through MailUtil; nothing is
				// cached.
				return MailUtil.GetReceivedDate(HeadersProvider.Headers);
			}
		}




		/// <summary>
		/// True if header has been parsed.
		/// </summary>
		public bool HeadersParsed {
			// True only when the constructor received a non-null MimeMessage; the lazily created
			// empty message does not set it.
			get { return _headersParsed; }
		}

		/// <summary>
		/// Gets exception caused in parsing headers.
		/// </summary>
		/// <value>The exception caused in header parsing or <b>null</b> if no error occured in parsing or headers were not parsed at all.</value>
		public Exception HeadersParsingError {
			// Set only by the constructor. It can be non-null even when HeadersParsed is true,
			// since the two arguments are stored independently.
			get { return _error; }
		}


		internal void ApplyFields(Pop3ListFields fields)
		{
			// Each flag absent from fields resets its value to the not-listed marker: null for the
			// UID, and 0 for the number and the length. Example: fields with only UniqueId keep
			// the UID and zero the other two, which also keeps the message out of the collection's
			// number table.
			if ((fields & Pop3ListFields.UniqueId) != Pop3ListFields.UniqueId)
				_uid = null;
			if ((fields & Pop3ListFields.SequenceNumber) != Pop3ListFields.SequenceNumber)
				_number = 0;
			if ((fields & Pop3ListFields.Length) != Pop3ListFields.Length)
				_length = 0;
		}


		/// <summary>
		/// Used when only the listing values are known; headers stay unparsed and the error stays
		/// null.
		/// </summary>
		internal Pop3MessageInfo(int number, string uniqueId, long length)
		{
			this._number = number;
			this._length = length;
			this._uid = uniqueId;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="Pop3MessageInfo"/> class.
		/// </summary>
		/// <param name="number">The sequence number.</param>
		/// <param name="uniqueId">The message UID.</param>
		/// <param name="length">The message size in octets.</param>
		/// <param name="headers">The message headers.</param>
		/// <param name="error">The error while parsing <paramref name="headers"/>.</param>
		internal Pop3MessageInfo(int number, string uniqueId, long length, MimeMessage headers, Exception error)
		{
			this._number = number;
			this._length = length;
			this._uid = uniqueId;
			// A null headers argument leaves HeadersParsed false, and the header properties then
			// fall back to the lazily created empty message.
			if (headers != null) {
				_headersProvider = headers;
				_headersParsed = true;
			}
			_error = error;
		}
	}

}
