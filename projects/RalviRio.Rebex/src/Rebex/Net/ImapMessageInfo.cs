/*
 * Collects one message's FETCH response items into a single summary object. An instance is created
 * with a sequence number and the requested fields. It is then fed one response item at a time
 * through SetParameter, which updates the matching field. Header and envelope data end up in a
 * MimeMessage that most public getters read. The body structure tree is walked recursively by
 * SetBody, which turns each leaf into an ImapMessagePart with a section path and a kind. MIME and
 * IMAP parse errors are caught, recorded, and clear bits of ValidFields; ApplyFields then drops
 * values the caller did not ask for.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Net.Security;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Net
{
	/// <summary>
	/// Represents general information about single <see cref="ImapClient"/>
	/// message. The class encapsulates the information retrieved via
	/// <see cref="ImapClient.List(ImapListFields, ImapMessageSet, bool, ImapMessageInfoCollection, MoveToMethod)"/> and <see cref="ImapClient.List(ImapListFields, ImapMessagePart, ImapMessageSet, bool, ImapMessagePartCollection, MoveToMethod)"/> methods. See <see cref="ImapListFields"/>
	/// for more information on obtaining message information from the server.
	/// </summary>
	/// <remarks>
	/// <para>Message can have both text (<see cref="BodyText"/>) and HTML (<see cref="BodyHtml"/>)
	/// body. Check for their presence with <see cref="HasBodyText"/> and <see cref="HasBodyHtml"/> 
	/// to retrieve the desired part using <see cref="ImapMessagePart.GetString"/> method.
	/// </para>
	/// <para>
	/// Various message fields, depending on their type, can be accessed with different qualifiers.
	/// Use <c>Date</c> to access <b>Date</b> header field, use <c>ReceivedDate</c> to access 
	/// <b>InternalDate</b> field etc.
	/// </para>
	/// </remarks>
	/// <seealso cref="ImapMessagePart" />
	/// <seealso cref="ImapListFields" />
	/// <seealso cref="ImapMessageFlags" />
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ImapMessageInfo
	{
		/// <summary>
		/// Message sequence number as given at construction; ApplyFields resets it to 0 when
		/// SequenceNumber was not requested.
		/// </summary>
		private int					_number;
		/// <summary>
		/// Taken from the UID item as a string; null when the item was absent or was cleared by
		/// ApplyFields.
		/// </summary>
		private string				_uid;
		/// <summary>
		/// Standard flags from the FLAGS item, plus the Keywords bit, which is kept in step with
		/// _keywords.
		/// </summary>
		private ImapMessageFlags	_flags;
		/// <summary>
		/// Null when the FLAGS item carried no keywords; GetKeywords turns null into an empty
		/// array.
		/// </summary>
		private string[]			_keywords;
		/// <summary>
		/// Backs Date, From, To, Subject, Headers and the other header getters. SetHeaders and
		/// SetEnvelope each replace it wholesale, so whichever of them runs last decides what the
		/// getters see.
		/// </summary>
		private MimeMessage			_headers;
		/// <summary>
		/// Starts as the requested fields; parse failures and ApplyFields remove bits, so it ends
		/// up describing only the data that is actually usable.
		/// </summary>
		private ImapListFields		_fields;
		/// <summary>
		/// Filled from RFC822.SIZE; stays 0 when that item is not received.
		/// </summary>
		private long				_length;
		/// <summary>
		/// Server receive date from INTERNALDATE, which is separate from the Date header read
		/// through _headers.
		/// </summary>
		private MailDateTime		_date;
		/// <summary>
		/// Exception from the last failed header or envelope parse; null when parsing succeeded.
		/// </summary>
		private Exception			_headersError;
		/// <summary>
		/// Exception from a failed body-text parse; null otherwise.
		/// </summary>
		private Exception			_bodyError;
		/// <summary>
		/// Raw header bytes stored as received, without a copy; GetRawHeaders hands out a clone.
		/// </summary>
		private byte[]				_rawHeaders;
		/// <summary>
		/// Whole raw message, kept only when SetParameter is called with keepRawMessage set.
		/// </summary>
		private byte[]              _rawMessage;
		/// <summary>
		/// Null means no plain-text body item arrived; BodyText maps null to an empty string, and
		/// HasBodyText tells the two cases apart.
		/// </summary>
		private string				_bodyText;
		private string				_bodyHtml;
		/// <summary>
		/// This flag and the next two are set only by SetBody while it walks the body structure.
		/// </summary>
		private bool				_hasAttachment;
		private bool				_hasResources;
		private bool				_signedOrEncrypted;
		/// <summary>
		/// One entry per item of the X-GM-LABELS list; stays null until that item is seen.
		/// </summary>
		private string[]			_diGoogleMailLabels;

		/// <summary>
		/// Gets value indicating which message information is valid.
		/// </summary>
		/// <value>Valid message information fields.</value>
		public ImapListFields ValidFields {
			get { return _fields; }
		}

		/// <summary>
		/// Gets information about message header parsing error.
		/// </summary>
		/// <value><b>null</b> or <see cref="Exception"/> thrown 
		/// during headers parsing.</value>
		public Exception HeadersParsingError {
			get { return _headersError; }
		}

		/// <summary>
		/// Gets information about message body parsing error.
		/// </summary>
		/// <value><b>null</b> or <see cref="Exception"/> thrown
		/// during body parsing.</value>
		public Exception BodyParsingError {
			get { return _bodyError; }
		}

		/// <summary>
		/// Returns the stored buffer itself, unlike GetRawHeaders, which returns a copy.
		/// </summary>
		internal byte[] RawMessage { get { return _rawMessage; } }
		internal byte[] RawHeaders { get { return _rawHeaders; } }

		/// <summary>
		/// Gets <see cref="MimeMessage"/> headers retrieved from the
		/// server.
		/// </summary>
		/// <returns>
		/// <see cref="ImapMessageInfo"/> headers wrapped in an
		/// array as <b>byte[]</b>; <b>null</b> if the headers
		/// were not retrieved.
		/// </returns>
		public byte[] GetRawHeaders()
		{
			if (_rawHeaders == null)
				return null;

			// Cloned so that callers cannot alter the stored header bytes.
			return (byte[])_rawHeaders.Clone();
		}

		// Clears unretrieved fields based on ValidFields property.
		internal void ApplyFields(ImapListFields fields)
		{
			// A server may send UID even when it was not requested (responses to UID FETCH always
			// include it), so the value is dropped to match the request.
			if ((fields & ImapListFields.UniqueId) != ImapListFields.UniqueId)
				_uid = null;

			if ((fields & ImapListFields.SequenceNumber) != ImapListFields.SequenceNumber)
				_number = 0;

			// no bodies were retrieved
			if (_bodyText == null && _bodyHtml == null)
				_fields &= ~ImapListFields.Body;
		}

		/// <summary>
		/// Leaf parts in the depth-first order in which SetBody visits them; GetParts copies them
		/// out.
		/// </summary>
		private ArrayList _parts = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the <c>MailInfo</c> class with
		/// specific sequence number, server-specific unique identifier
		/// (as defined by rfc-3501) and message size, specific listed message
		/// fields and with <see cref="MimeMessage"/> headers.
		/// </summary>
		/// <param name="number">The current message sequence number.</param>
		/// <param name="fields">Valid message fields - what attributes the information encapsulate.</param>
		internal ImapMessageInfo(int number, ImapListFields fields)
		{
			_number = number;
			_flags = ImapMessageFlags.None;
            // An empty message is created up front, so the header getters have an object to read
            // even if no header or envelope item ever arrives.
            _headers = new MimeMessage();
			_fields = fields;
		}

		/// <summary>
		/// Initializes a new instance of the <c>MailInfo</c> class with
		/// specific sequence number, server-specific unique identifier
		/// (as defined by rfc-3501) and message size and with MimeMessage
		/// headers.
		/// </summary>
		/// <param name="number">The current message sequence number.</param>
		/// <param name="uniqueId">Server-specific permanent unique identifier (as defined in rfc-3501).</param>
		/// <param name="length">Message length (in bytes).</param>
		/// <param name="fields">Valid message fields - what attributes the information encapsulate.</param>
		/// <param name="receivedDate">Date when the message was received by the server.</param>
		/// <param name="headers">Message headers.</param>
		internal ImapMessageInfo(int number, ImapListFields fields, string uniqueId, long length, DateTime receivedDate, MimeMessage headers)
			: this(number, fields)
		{
			_uid = uniqueId;
			_length = length;
			// The receive date is wrapped directly here, whereas the other constructor leaves
			// _date null until an INTERNALDATE item parses.
			_date = new MailDateTime(receivedDate);
			_headers = headers;
		}

		// set parameter
		internal void SetParameter(string name, object val)
		{
			// Defaults: full message content is discarded, and raw header bytes are stored but not
			// parsed.
			SetParameter(name, val, false, false);
		}

		// set parameter
		internal void SetParameter(string name, object val, bool keepRawMessage, bool parseHeaders)
		{
			// The value may be a node list, a byte array, a string or a stream. Both casts yield
			// null on a mismatch, so each case checks only the form it needs.
			ImapNode list = val as ImapNode;
			byte[] buffer = val as byte[];

			switch (name)
			{
                case "X-GM-LABELS":
                    DiSetGoogleMailLabels((ImapNode)val);
					break;
				case "BODY[]":
				case "RFC822":
				case "BODY.PEEK[]":
					// Without keepRawMessage the full content is not stored anywhere.
					if (buffer != null && keepRawMessage)
                        _rawMessage = buffer;
					break;

				case "RFC822.SIZE":
					// The size is read through its ASCII text form and stored as a 64-bit length.
					_length = ImapTools.ToInt64(ImapNode.ToString(val, EncodingTools.ASCII), 0);
					break;

				case "UID":
					// Only a string value is accepted; any other type leaves the UID null.
					_uid = val as string;
					break;

				case "INTERNALDATE":
					// The date text is parsed by wrapping it in a MimeHeader named Date, so the
					// MIME date parser handles it. If the header value is not a MailDateTime,
					// _date becomes null.
					string iso = ImapNode.ToString(val, EncodingTools.ASCII);
					if (iso != null)
						_date = new MimeHeader("Date", iso).Value as MailDateTime;
					break;

				case "FLAGS":
					if (list != null)
					{
						// Flags and keywords are parsed from the same list. The Keywords bit is
						// then forced to match, so Flags reports keywords exactly when GetKeywords
						// has any to return.
						_flags = ImapTools.ParseFlags(list);
						_keywords = ImapTools.ParseKeywords(list);
						if (_keywords != null)
							_flags |= ImapMessageFlags.Keywords;
						else
							_flags &= ~ImapMessageFlags.Keywords;
					}
					break;

				case "BODY[HEADER]":
				case "BODY.PEEK[HEADER]":
				case "RFC822.HEADER":
					if (buffer != null)
					{
						// Raw bytes are kept even when parsing is not requested, so RawHeaders and
						// GetRawHeaders still work.
						_rawHeaders = buffer;

						// load raw headers into the message
						if (parseHeaders)
							SetHeaders(buffer);
					}
					break;

				case "ENVELOPE":
					// A non-list envelope value is ignored and leaves _headers untouched.
					if (list != null)
						SetEnvelope(list);
					break;

				case "BODY":
					// The root starts with an empty section prefix and the Text kind; a
					// single-part root becomes section TEXT.
					if (list != null)
						SetBody(list, "", ImapMessagePartKind.Text);
					break;

				// part can be empty and thus stored
				// as empty strin const
				case "BODY.PLAIN":
				case "BODY.HTML":
					// SetBodyText always closes this stream, including when parsing fails.
					Stream stream = val as Stream;
					SetBodyText(name, stream);
					break;
			}
		}

		/// <summary>
		/// Each body item is loaded as a small MIME entity (headers plus content), so ContentString
		/// yields text already decoded from its transfer encoding and charset.
		/// </summary>
		private void SetBodyText(string name, Stream input)
		{
			try
			{
				MimeMessage headers = new MimeMessage();
				// Unparsable header lines are skipped instead of aborting the load.
				headers.Options = MimeOptions.IgnoreUnparsableHeaders;
				headers.Load(input);
				string textParam = headers.ContentString;

				switch (name)
				{
					case "BODY.HTML":
						_bodyHtml = textParam;
						break;

					case "BODY.PLAIN":
						_bodyText = textParam;
						break;
				}
			}
			catch (MimeException e)
			{
				// Only this body's parse failed, but the whole Body bit is cleared. Any text
				// already stored from the other body item remains readable.
				_fields &= ~ImapListFields.Body;
				_bodyError = e;
			}
			finally
			{
				input.Close();
			}
		}

		/// <summary>
		/// Parses raw header bytes from a read-only memory stream. On success the result replaces
		/// _headers entirely, including data that SetEnvelope may have stored earlier.
		/// </summary>
		private void SetHeaders(byte[] headers)
		{
			try
			{
				MemoryStream output = new MemoryStream(headers, false);
				MimeMessage message = new MimeMessage();
				message.Options = MimeOptions.IgnoreUnparsableHeaders;
				message.Load(output);
				_headers = message;
			}
			catch (MimeException e)
			{
				// Masking with Fast keeps only the bits that Fast contains and removes every
				// header-derived bit.
				_fields &= ImapListFields.Fast;
				_headersError = e;

				// fallback message with warning subject
				_headers = new MimeMessage();
				// A placeholder subject lets callers see that the headers failed, while getters
				// still return values instead of failing on a missing message.
				_headers.Subject = "Unparsable headers.";
			}
		}

		/// <summary>
		/// Per RFC 3501 the envelope is a ten-item list in fixed order: date, subject, from,
		/// sender, reply-to, to, cc, bcc, in-reply-to and message-id. Text fields are added as raw
		/// header text, so the MIME layer parses them.
		/// </summary>
		private void SetEnvelope(ImapNode env)
		{
			try
			{
				// A short list is reported as a parsing error, which the catch below turns into a
				// placeholder message.
				if (env.Count < 10)
				{
					// we have sufficient right to report error about
					// corrupted message
					throw new ImapException("Unable to parse server response.",
						ImapExceptionStatus.ParsingError);
				}

				// Everything is built into a fresh message that is assigned only at the end. A
				// failure midway therefore never leaves a half-filled _headers.
				MimeMessage msg = new MimeMessage();

				// date
				string date = env.GetStringNode(0);
				if (date != null)
					msg.Headers.Add("Date", date);

				// subject
				string subject = env.GetStringNode(1, true);
				if (subject != null)
					msg.Headers.Add("Subject", subject);

				// from
				msg.Headers.Add(new MimeHeader("From", ParseAddressList(env.GetNode(2))));

				// sender
				MailAddressCollection senders = ParseAddressList(env.GetNode(3));
				// The Sender header holds a single address, so only the first parsed sender is
				// kept. With none, the Sender getter falls back to From.
				if (senders.Count > 0)
					msg.Headers.Add(new MimeHeader("Sender", senders[0]));

				// reply-to
				msg.Headers.Add(new MimeHeader("Reply-To", ParseAddressList(env.GetNode(4))));

				// to
				msg.Headers.Add(new MimeHeader("To", ParseAddressList(env.GetNode(5))));

				// cc
				msg.Headers.Add(new MimeHeader("Cc", ParseAddressList(env.GetNode(6))));

				// bcc
				msg.Headers.Add(new MimeHeader("Bcc", ParseAddressList(env.GetNode(7))));

				// in-reply-to
				string replyTo = env.GetStringNode(8);
				if (replyTo != null)
					msg.Headers.Add("In-Reply-To", replyTo);

				// message-id
				string messageID = env.GetStringNode(9);
				if (messageID != null)
					msg.Headers.Add("Message-ID", messageID);

				_headers = msg;
			}
			catch (ImapException e)
			{
				// Date and the address headers now come from the placeholder, so their bits no
				// longer describe real data.
				_fields &= ~(ImapListFields.DateTime | ImapListFields.MailHeaders);
				_headersError = e;

				// fallback message with warning subject
				_headers = new MimeMessage();
				_headers.Subject = "Unparsable envelope.";
			}
			catch (MimeException e)
			{
				_fields &= ~(ImapListFields.DateTime | ImapListFields.MailHeaders);
				_headersError = e;

				// fallback message with warning subject
				_headers = new MimeMessage();
				_headers.Subject = "Unparsable envelope.";
			}
		}

		/// <summary>
		/// Reports whether a multipart/mixed child counts as the message body: a text leaf, or a
		/// multipart/alternative or multipart/related container. SetBody uses it to treat the later
		/// siblings as attachments.
		/// </summary>
		private static bool IsTextOrAlternative(ImapNode node)
		{
			bool multipart;
			string type, subtype;
			int nodeCount;
			if (!GetNodeInfo(node, out multipart, out type, out subtype, out nodeCount))
				return false;

			if (multipart)
			{
				if (string.Compare(subtype, "alternative", StringComparison.OrdinalIgnoreCase) == 0)
					return true;

				if (string.Compare(subtype, "related", StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			else
			{
				if (string.Compare(type, "text", StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Classifies one body structure node. A multipart node starts with one or more nested
		/// lists (its children), followed by the subtype string; a single part starts with type and
		/// subtype strings. Example: ((...)(...) "MIXED" ...) gives multipart true, subtype MIXED
		/// and nodeCount 2. It returns false for nodes with fewer than two items, multiparts with
		/// no subtype string, and single parts with fewer than six items.
		/// </summary>
		private static bool GetNodeInfo(ImapNode node, out bool multipart, out string type, out string subtype, out int nodeCount)
		{
			if (node.Count < 2)
			{
				multipart = false;
				type = null;
				subtype = null;
				nodeCount = 0;
				return false;
			}

			type = node.GetStringNode(0);
			// A first item that is not a string means the node begins with a child list, so it is
			// a multipart.
			if (type == null)
			{
				// multipart/*
				type = "multipart";
				multipart = true;

				subtype = null;
				nodeCount = 0;

				// multiple multipart sections
				for (int i = 0; i < node.Count; i++)
				{
					// Leading child lists are counted until the first non-list item, which is read
					// as the subtype.
					if (node.GetNode(i) is ImapNode)
					{
						nodeCount = i + 1;
					}
					else
					{
						subtype = node.GetStringNode(i);
						break;
					}
				}

				if (subtype == null)
				{
					subtype = null;
					return false;
				}
			}
			else
			{
				multipart = false;
				nodeCount = 0;

				if (node.Count < 6)
				{
					subtype = null;
					return false;
				}

				subtype = node.GetStringNode(1);
			}

			// Callers rely on a true result meaning subtype is non-null for multiparts and type is
			// non-null for single parts.
			return true;
		}

		/// <summary>
		/// Walks the structure recursively. The section is a prefix ending in a dot: "" for the
		/// root, "2." for its second child, "2.1." below that. At a leaf the dot is stripped to
		/// give "2.1", or TEXT for a single-part root. The kind is passed down and changed by the
		/// mixed and related rules.
		/// </summary>
		private void SetBody(ImapNode node, string section, ImapMessagePartKind kind)
		{
			bool multipart;
			string type, subtype;
			int nodeCount;

			if (!GetNodeInfo(node, out multipart, out type, out subtype, out nodeCount))
				return;

			if (multipart)
			{
				// For multipart/signed only the first child, the signed content, is walked, so the
				// signature part never becomes a listed part.
				if (string.Compare(subtype, "signed", StringComparison.OrdinalIgnoreCase) == 0)
				{
					_signedOrEncrypted = true;
					ImapNode inner = node.GetNode(0) as ImapNode;
					if (inner != null)
						SetBody(inner, section + "1.", kind);
				}
				else if (string.Compare(subtype, "alternative", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// set the same kind to all nested nodes
					for (int i = 0; i < nodeCount; i++)
					{
						ImapNode inner = node.GetNode(i) as ImapNode;
						if (inner != null)
							SetBody(inner, section + (i + 1) + ".", kind);
					}
				}
				else if (string.Compare(subtype, "mixed", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// any subpart following the text body should be considered attachment
					for (int i = 0; i < nodeCount; i++)
					{
						ImapNode inner = node.GetNode(i) as ImapNode;
						if (inner != null)
						{
							SetBody(inner, section + (i + 1) + ".", kind);

							if (IsTextOrAlternative(inner))
								kind = ImapMessagePartKind.Attachment;
						}
					}
				}
				else
				{
					// related or unknown type
					ImapNode body = node.GetNode(0) as ImapNode;
					if (body != null)
						SetBody(body, section + "1.", kind);

					if (string.Compare(subtype, "related", StringComparison.OrdinalIgnoreCase) == 0)
						kind = ImapMessagePartKind.LinkedResource;
					else
						kind = ImapMessagePartKind.Attachment;

					for (int i = 1; i < nodeCount; i++)
					{
						body = node.GetNode(i) as ImapNode;
						if (body != null)
							SetBody(body, section + (i + 1) + ".", kind);
					}
				}

				// Multipart containers never create a part of their own; only leaves reach the
				// code below.
				return;
			}

			// signatures aren't considered attachments
			if (string.Compare(type, "application", StringComparison.OrdinalIgnoreCase) == 0 && subtype != null)
			{
				// An encrypted or signed pkcs7 leaf sets the flag and returns without adding a
				// part, so it is not counted as an attachment.
				if (string.Compare(subtype, "pkcs7-mime", StringComparison.OrdinalIgnoreCase) == 0)
				{
					_signedOrEncrypted = true;
					return;
				}
				if (string.Compare(subtype, "x-pkcs7-mime", StringComparison.OrdinalIgnoreCase) == 0)
				{
					_signedOrEncrypted = true;
					return;
				}
			}

			// This handles a leaf whose type string is multipart; it creates no part.
			if (string.Compare(type, "multipart", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (subtype != null && string.Compare(subtype, "signed", StringComparison.OrdinalIgnoreCase) == 0)
				{
					_signedOrEncrypted = true;
				}
				return;
			}

			// Only an Unknown kind is changed here; inherited Text, Attachment and LinkedResource
			// kinds stay as passed.
			if (kind == ImapMessagePartKind.Unknown && string.Compare(type, "text", StringComparison.OrdinalIgnoreCase) != 0)
				kind = ImapMessagePartKind.Attachment;

			// sometimes subtypes are committed, can't do much with it
			if (subtype == null)
				subtype = "unknown";
			else
				subtype = subtype.ToLower(CultureInfo.InvariantCulture);

			// sub-part should be a regular message if it's not multipart
			// section 4.3.1 says that content-id should be retrieved too
			string content_id		= node.GetStringNode(3);
			string content_name		= node.GetStringNode(4);
			string encoding			= node.GetStringNode(5);
			if (encoding == null)
				encoding = "7bit";
			else
				encoding = encoding.ToLower(CultureInfo.InvariantCulture);

            uint length = ImapTools.ToUInt32(node.GetStringNode(6), 0);

			// parse content-type and content-disposition parameters
			ImapNode parameters = node.GetNode(2) as ImapNode;
			string charset = null;
			string name = null;

			if (parameters != null)
			{
				// The parameter list is flat key/value pairs; stopping at Count - 1 ignores an
				// unpaired trailing key. On duplicates the first charset and the first name win.
				// Example: ("CHARSET" "utf-8" "NAME" "a.txt") gives charset utf-8 and name a.txt.
				for (int i = 0; i < parameters.Count - 1; i += 2)
				{
					string key = parameters.GetStringNode(i);
					string val = parameters.GetStringNode(i + 1, true);

					if (string.Compare(key, "charset", StringComparison.OrdinalIgnoreCase) == 0)
					{
						if (charset == null)
							charset = val;
					}
					else if (string.Compare(key, "name", StringComparison.OrdinalIgnoreCase) == 0 && name == null)
					{
						name = val;
					}
				}
			}

			// attachment without name - use content-name as its name
			if (name == null)
				name = content_name;

			// Strips the trailing dot from the prefix, so "2.1." becomes "2.1".
			if (section.Length == 0)
				section = "TEXT";
			else
				section = section.Substring(0, section.Length - 1);

			ImapMessagePart part = new ImapMessagePart(type,
				subtype, content_id, charset, encoding, name,
				length, section, kind);

			_parts.Add(part);

			// The flags follow the kind of the constructed part; Text and Unknown parts leave both
			// flags unchanged.
			switch (part.Kind)
			{
				case ImapMessagePartKind.LinkedResource:
					_hasResources = true;
					break;

				case ImapMessagePartKind.Attachment:
					_hasAttachment = true;
					break;
			}
		}

		/// <summary>
		/// Each RFC 3501 address is a list (name, route, mailbox, host). Entries with fewer than
		/// four items are skipped, and a non-list input yields an empty collection. Cases: mailbox
		/// and host give "mailbox@host" with the display name; mailbox alone gives an address built
		/// from the mailbox text only; no mailbox gives one built from the display name. RFC 3501
		/// group markers have a NIL host or mailbox, so they take the last two paths.
		/// </summary>
		private static MailAddressCollection ParseAddressList(object node)
		{
			MailAddressCollection col = new MailAddressCollection();

			ImapNode list = node as ImapNode;
			if (list == null)
				return col;

			for (int i = 0; i < list.Count; i++)
			{
				ImapNode address = list.GetNode(i) as ImapNode;
				if (address != null && address.Count >= 4)
				{
					string displayName  = address.GetStringNode(0, true);
					string user			= address.GetStringNode(2);
					string host			= address.GetStringNode(3);

					if (displayName != null)
						displayName = new MimeHeader("Subject", displayName).Value.ToString();
					MailAddress parsedAddress;
					if (user != null && user.Length > 0)
					{
						if (host != null && host.Length > 0)
							parsedAddress = new MailAddress(user + "@" + host, displayName);
						else
							parsedAddress = new MailAddress(null, user);
					}
					else
						parsedAddress = new MailAddress(null, displayName);

					col.Add(parsedAddress);
				}
			}

			return col;
		}

		/// <summary>
		/// Gets the current mail sequence number.
		/// </summary>
		/// <value>Mail message sequence number.</value>
		/// <remarks>
		/// Sequence number is a session-specific unique identifier of the message
		/// within the mailbox and can be used to work with mailbox messages.
		/// <para>Note that the number identifies message within the <b>current</b> session only,
		/// further commands with sequence sets may refer to different messages then even though
		/// the number is yet the same.</para>
		/// <para>If you need to commit an id to the server, use <see cref="UniqueId"/>
		/// property instead.</para>
		/// </remarks>
		/// <seealso cref="UniqueId"/>
		public int SequenceNumber {
			get { return _number; }
		}

		/// <summary>
		/// Gets mailbox-specific unique message identifier.
		/// </summary>
		/// <value>Message unique identifier.</value>
		/// <remarks>
		/// <para>UID is a permanent, mailbox specific message id, meaning the UID persists among sessions
		/// disconnects and message moving within the mailbox.</para>
		/// <para>The property should be used to
		/// work with messages between multiple sessions to refer to one single message.</para>
		/// <para>Before accessing the property, it should be checked whether
		/// the UID is present using <see cref="ValidFields"/> property.</para>
		/// </remarks>
		/// <seealso cref="SequenceNumber"/>
		/// <seealso cref="ValidFields"/>
		public string UniqueId {
			get { return _uid; }
		}

		/// <summary>
		/// Gets current message flags.
		/// </summary>
		/// <value>Valid flags.</value>
		public ImapMessageFlags Flags {
			get { return _flags; }
		}


		/// <summary>
		/// Gets all keywords that are set to message.
		/// </summary>
		/// <returns>Keyword string array; empty if the message has no keywords.</returns>
		/// <remarks>
		/// <para>Use <see cref="ImapClient.GetServerCapabilities"/> method to query server
		/// capabilities and check whether user defined messages flags are supported via
		/// <see cref="ImapCapability.UserDefinedFlags"/> flag.</para>
		/// <para><see cref="Flags"/> should be checked for <see cref="ImapMessageFlags.Keywords"/>
		/// flag to determine whether the message has any keywords before calling <see cref="GetKeywords()"/>.</para>
		/// </remarks>
		/// <seealso cref="ImapMessageFlags"/>
		/// <seealso cref="ImapCapability"/>
		public string[] GetKeywords()
		{
			// Returns an empty array instead of null; the clone keeps callers from changing the
			// stored keywords.
			if (_keywords == null)
                return new string[0];

			return (string[])_keywords.Clone();
		}

		/// <summary>
		/// Gets boolean value that indicates whether the message
		/// should be considered Answered and to be handled.
		/// </summary>
		/// <value>Value indicating whether the message should be
		/// considered Answered and to be handled.</value>
		public bool IsAnswered {
			// Each Is* property tests one bit of _flags, so all of them are false until a FLAGS
			// item has been parsed.
			get { return (_flags & ImapMessageFlags.Answered) != 0; }
		}

		/// <summary>
		/// Gets value indicating whether the message should be
		/// considered deleted and destroyed.
		/// </summary>
		/// <value>Value indicating whether the message should be
		/// considered deleted and destroyed.</value>
		public bool IsDeleted {
			get { return (_flags & ImapMessageFlags.Deleted) != 0; }
		}

		/// <summary>
		/// Gets boolean value that indicates whether the message
		/// is Draft and is still in progress.
		/// </summary>
		/// <value>Value indicating whether the message is Draft and is still in progress.</value>
		public bool IsDraft {
			get { return (_flags & ImapMessageFlags.Draft) != 0; }
		}

		/// <summary>
		/// Gets value indicating whether the message should
		/// be considered Flagged out.
		/// </summary>
		/// <value>Value indicating whether the message should be considered Flagged out.</value>
		public bool IsFlagged {
			get { return (_flags & ImapMessageFlags.Flagged) != 0; }
		}

		/// <summary>
		/// Gets value indicating whether the message was recently
		/// received.
		/// </summary>
		/// <value>Value determining whether the message was recently
		/// received.</value>
		public bool IsRecent {
			get { return (_flags & ImapMessageFlags.Recent) != 0; }
		}

		/// <summary>
		/// Gets value indicating whether the message was previously
		/// retrieved.
		/// </summary>
		/// <value>Value indicating whether the message was previously
		/// retrieved.</value>
		public bool IsSeen {
			get { return (_flags & ImapMessageFlags.Seen) != 0; }
		}

		/// <summary>
		/// Gets a value indicating the length of the message (in bytes).
		/// </summary>
		/// <value>Mail message length (in bytes).</value>
		public long Length {
			get { return _length; }
		}

		/// <summary>
		/// Gets mail message origination date. The <b>origination date</b> 
		/// specifies when the sender of the message claims to have dispatched 
		/// the message.
		/// </summary>
		/// <value>Mail message origination date. Default value when message
		/// doesn't come with the information like draft messages is 
		/// <see cref="DateTime.MinValue"/>.</value>
		public MailDateTime Date {
			// Read from the Date header, which comes from the header bytes or the envelope, not
			// from INTERNALDATE.
			get { return _headers.Date; }
		}

		/// <summary>
		/// Gets mail message date of receiving. The <b>receiving date</b> 
		/// specifies when the message was received by the
		/// server.
		/// </summary>
		/// <value>Mail message receiving date. Default value <see cref="DateTime.MinValue"/>.</value>
		public MailDateTime ReceivedDate {
			// Null when this instance came from the two-argument constructor and no INTERNALDATE
			// value parsed.
			get { return _date; }
		}

		/// <summary>
		/// Gets mail message addresses of mailboxes of the people responsible for sending
		/// the message. The value of the <b>From</b> field specifies
		/// the author(s) of the message.
		/// </summary>
		/// <value>Mail message <b>From</b> field. Default value <see cref="MailAddressCollection.Empty"/>.</value>
		public MailAddressCollection From {
			get { return _headers.From; }
		}

		/// <summary>
		/// Gets mail address of a mailbox that specifies a person who actually sent 
		/// the message, i.e. the actual agent which <b>originated</b> the message. 
		/// <para>If the message doesn't come with the information, indicating that it's
		///  in a draft state or it's not saved yet or internally, it contains the first
		/// <see cref="From"/> address.</para>
		/// </summary>
		/// <value>Mail message <b>Sender</b> field. Default value is <b>null</b>, in case
		/// the message doesn't manifest with any address in <c>From</c> field as well. Otherwise
		/// first from address from the <c>From</c> collection.</value>
		public MailAddress Sender {
            get {
				// Falls back in order: the Sender header, then the first From address, then null.
				MailAddress a =  _headers.Sender;
				if (a != null)
					return a;
				if (_headers.From.Count > 0)
					return _headers.From[0];
				return null;
			}
		}

		/// <summary>
		/// Gets mail message address of a mailbox to which the author of the message suggests 
		/// replies to be sent. In the absence of the corresponding field, replies SHOULD 
		/// be sent to value of the <see cref="From"/> field.
		/// </summary>
		/// <value>Mail message <b>Reply-To</b> field. Default value is <see cref="MailAddressCollection.Empty"/>.</value>
		public MailAddressCollection ReplyTo {
			get { return _headers.ReplyTo; }
		}

		/// <summary>
		/// Gets primary mail message recipients. 
		/// <para>Mail message <b>To</b> field specifies the primary recipient(s) of the message. </para>
		/// </summary>
		/// <value>Mail message <b>To</b> field. Default value is <see cref="MailAddressCollection.Empty"/>.</value>
		public MailAddressCollection To {
			get { return _headers.To; }
		}

		/// <summary>
		/// Gets mail message addresses of secondary mail message recipients. 
		/// <para>Mail message <b>Cc</b> field (Carbon Copy) specifies the addresses of the mailboxes
		/// for which a copy of the mail message is being posted for informational purposes.
		/// The <b>Cc</b> recipients are secondary recipients who are not expected to take action 
		/// on the message. The message provides these people with a courtesy copy of
		/// the message.</para>
		/// </summary>
		/// <value>Mail message <b>Cc</b> field. Default value is <see cref="MailAddressCollection.Empty"/>.</value>
		public MailAddressCollection CC {
			get { return _headers.CC; }
		}

		/// <summary>
		/// Gets mail message addresses of additional recipients of the mail message 
		/// who are not shown with the other recipients. 
		/// <para>Mail message <b>Bcc</b> field (Blind Carbon Copy). The semantics of the <b>Bcc</b> 
		/// recipients are equivalent to <b>Cc</b> recipients, except as provided below.
		/// If a recipient appears in a <b>Bcc</b> block in a group address, that recipient
		/// should receive a copy of the message without any of the other destinations
		/// in the <b>Bcc</b> block being disclosed and without the other recipients being
		/// disclosed.</para>
		/// <para>If the recipient also appears outside of the context of the <b>Bcc</b> 
		/// block (i.e. within a <b>To</b> or <b>Cc</b> field), information about
		/// the <b>Bcc</b> recipients will be disclosed to those recipients.</para>
		/// </summary>
		/// <value>Mail message <b>Bcc</b> field. Default value is <see cref="MailAddressCollection.Empty"/>.</value>
		public MailAddressCollection Bcc {
			get { return _headers.Bcc; }
		}

		/// <summary>
		/// A Message-ID is an unstructured field that can be added by a sender to uniquely identify a message. 
		/// </summary>
		/// <remarks>
		/// <para>
		/// A unique message identifier is composed of a constant string, optionally domain name and message id.
		/// </para>
		/// </remarks>
		public MessageId MessageId {
			get { return _headers.MessageId; }
		}

		/// <summary>
		/// Gets the list of message ids of referenced messages. 
		/// <para>The value of the <b>InReplyTo</b> and/or <b>References</b> field can be used 
		/// when creating a reply to a message to complete the "threading" information 
		/// from the parent message.</para>
		/// </summary>
		/// <value>Mail message <b>In-Reply-To</b> field. Default value is <see cref="MessageIdCollection.Empty"/>.</value>
		public MessageIdCollection InReplyTo {
			get { return _headers.InReplyTo; }
		}

		/// <summary>
		/// Gets mail message subject.
		/// </summary>
		/// <value>Mail message subject.</value>
		public string Subject {
			get { return _headers.Subject; }
		}

		/// <summary>
		/// Gets ordered collection of mail message headers and provides methods 
		/// to access and manipulate these headers.
		/// </summary>
		/// <value>Collection of message headers.</value>
		/// <remarks>
		/// <para>
		/// Headers contain additional information about the message and not only
		/// those particular headers that are present in <see cref="ImapMessageInfo"/> 
		/// properties as defined. Custom headers, like <b>X-</b> someting, can be
		/// defined and used as well.
		/// </para>
		/// </remarks>
		public MimeHeaderCollection Headers {
			get { return _headers.Headers; }
		}

		/// <summary>
		/// Gets boolean value that indicates whether the message
		/// body is available as html document.
		/// </summary>
		/// <value>Value indicating whether the message
		/// body is available as html document. The document can be
		/// retrieved with <see cref="BodyHtml"/> property.</value>
		public bool HasBodyHtml
		{
			// Tests for null rather than emptiness: an empty body that was received gives true,
			// while BodyHtml returns an empty string in both cases.
			get { return _bodyHtml != null; }
		}

		/// <summary>
		/// Gets boolean value that indicates whether the message
		/// body is available as text document.
		/// </summary>
		/// <value>Value indicating whether the message
		/// body is available as text document. The document can
		/// be retrieved with <see cref="BodyText"/> property.</value>
		public bool HasBodyText
		{
			get { return _bodyText != null; }
		}

		/// <summary>
		/// Gets message body as html document.
		/// </summary>
		/// <value>Message body as html document.</value>
		/// <note>
		/// <para>Beware of using message body as in 
		/// <see cref="ImapMessagePart.GetString"/>, as possible
		/// transfer decoding may be applied.</para>
		/// </note>
		public string BodyHtml
		{
			get
			{
				if (_bodyHtml == null)
					return "";

				return _bodyHtml;
			}
		}

		/// <summary>
		/// Gets message body as text document.
		/// </summary>
		/// <value>Message body as text document.</value>
		/// <note>
		/// <para>Beware of using message body as in 
		/// <see cref="ImapMessagePart.GetString"/>, as possible
		/// transfer decoding may be applied.</para>
		/// </note>
		public string BodyText
		{
			get
			{
				if (_bodyText == null)
					return "";

				return _bodyText;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="ImapMessage"/>
		/// contain attachments.
		/// </summary>
		/// <value>Value indicating whether the <c>MailInfo</c>
		/// contains at least one attachment.</value>
		public bool HasAttachment
		{
			get { return _hasAttachment; }
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="ImapMessage"/>
		/// contain linked resources.
		/// </summary>
		/// <value>Value indicating whether the <c>MailInfo</c>
		/// contains at least one linked resource.</value>
		public bool HasResources
		{
			get { return _hasResources; }
		}

		/// <summary>
		/// Gets all message parts of the message.
		/// </summary>
		/// <returns>Array of <see cref="ImapMessagePart"/> objects or empty array, if the message has no parts.</returns>
		public ImapMessagePart[] GetParts()
		{
			// Copies into a new array, so callers cannot add or remove entries in the internal
			// list.
			ImapMessagePart[] parts = new ImapMessagePart[_parts.Count];
			for (int i = 0; i < _parts.Count; i++)
				parts[i] = (ImapMessagePart)_parts[i];
			return parts;
		}

		/// <summary>
		/// Gets a value indicating whether message is cryptographically signed or encrypted according RFC1847.
		/// </summary>
		/// <value>Value indicating whether the message is cryptographically signed or encrypted according RFC1847.</value>
		public bool IsSignedOrEncrypted
		{
			get { return _signedOrEncrypted; }
		}

        /// <summary>
        /// Each call replaces the whole label array; a label item that is not a string becomes a
        /// null entry.
        /// </summary>
        private void DiSetGoogleMailLabels(ImapNode labels)
        {
            _diGoogleMailLabels = new string[labels.Count];
            for (int i = 0; i < labels.Count; i++)
            {
                _diGoogleMailLabels[i] = labels.GetStringNode(i);
            }
        }

        public string [] DiGoogleMailLabels
        {
            // Returns the stored array itself, which is null until an X-GM-LABELS item has been
            // processed.
            get { return _diGoogleMailLabels; }
        }
    }
}
