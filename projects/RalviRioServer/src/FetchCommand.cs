using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Rebex.Mime.Headers;

/// <summary>
/// Item of a FETCH command.
/// </summary>
internal sealed class FetchItem
{
	public bool SetSeen { get; private set; }
	public string ReplyTag { get; private set; }
	public ImapFetchItem Kind { get; private set; }
	public int[] Sections { get; private set; }
	public MessageSection FetchSectionKind { get; private set; }
	public long PartialOffset { get; private set; }
	public long PartialLength { get; private set; }
	public string[] HeaderFields { get; private set; }
	public bool HeaderFilterNot { get; private set; }

	public FetchItem(string rawItem)
	{
		rawItem = rawItem.ToUpperInvariant();
		this.ReplyTag = rawItem;
		switch (rawItem)
		{
			case "BODY":
				this.SetSeen = false;
				this.Kind = ImapFetchItem.StructureSimple;
				return;
			case "BODYSTRUCTURE":
				this.Kind = ImapFetchItem.Structure;
				return;
			case "ENVELOPE":
				this.Kind = ImapFetchItem.Envelope;
				return;
			case "FLAGS":
				this.Kind = ImapFetchItem.Flags;
				return;
			case "INTERNALDATE":
				this.Kind = ImapFetchItem.InternalDate;
				return;
			case "RFC822":
				rawItem = "BODY[]";
				break;
			case "RFC822.HEADER":
				rawItem = "BODY.PEEK[HEADER]";
				break;
			case "RFC822.SIZE":
				this.Kind = ImapFetchItem.Size;
				return;
			case "RFC822.TEXT":
				rawItem = "BODY[TEXT]";
				break;
			case "UID":
				this.Kind = ImapFetchItem.UniqueId;
				return;
		}

		string prefix0 = "BODY[";
		string prefix1 = "BODY.PEEK[";
		if (rawItem.StartsWith(prefix0))
		{
			rawItem = rawItem.Substring(prefix0.Length);
			this.SetSeen = true;
		}
		else if (rawItem.StartsWith(prefix1))
		{
			rawItem = rawItem.Substring(prefix1.Length);
			this.SetSeen = false;
			if (this.ReplyTag.StartsWith(prefix1))
			{
				this.ReplyTag = prefix0 + this.ReplyTag.Substring(prefix1.Length);
			}
		}
		else
		{
			throw new CommandException(LogSeverity.Warning, "Unknown item.");
		}

		string[] args = rawItem.Split(']');
		if (args.Length != 2)
		{
			throw new CommandException(LogSeverity.Warning, "Invalid item.");
		}

		string section = args[0];
		string partial = args[1];

		if (partial.Length > 0)
		{
			if (partial[0] != '<' || partial[partial.Length - 1] != '>')
			{
				throw new CommandException(LogSeverity.Warning, "Invalid item.");
			}

			string[] partialArgs = partial.Substring(1, partial.Length - 2).Split('.');
			if (partialArgs.Length != 2)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid item.");
			}

			long partialOffset;
			if (!long.TryParse(partialArgs[0], out partialOffset) || partialOffset < 0)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid item.");
			}
			this.PartialOffset = partialOffset;
			long partialLength;
			if (!long.TryParse(partialArgs[1], out partialLength) || partialLength < 0)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid item.");
			}
			this.PartialLength = partialLength;

			this.ReplyTag = this.ReplyTag.Substring(0, this.ReplyTag.LastIndexOf('.')) + ">";
		}
		else
		{
			this.PartialLength = long.MaxValue;
		}

		const string sectionHeader = "HEADER";
		const string sectionHeaderFields = "HEADER.FIELDS";
		const string sectionHeaderFieldsNot = "HEADER.FIELDS.NOT";
		const string sectionMime = "MIME";
		const string sectionText = "TEXT";

		bool suffixMatches = true;
		string suffix = null;

		int index;
		if (section.EndsWith(sectionHeader))
		{
			// ........HEADER
			section = section.Substring(0, section.Length - sectionHeader.Length);
			this.FetchSectionKind = MessageSection.MessageHeader;
		}
		else if ((index = section.IndexOf(sectionHeaderFieldsNot)) >= 0)
		{
			// ........HEADER.FIELDS.NOT (xxx ... xx xxx ...)
			suffix = section.Substring(index + sectionHeaderFieldsNot.Length);
			section = section.Substring(0, index);
			this.FetchSectionKind = MessageSection.MessageHeader;
			this.HeaderFilterNot = true;
		}
		else if ((index = section.IndexOf(sectionHeaderFields)) >= 0)
		{
			// ........HEADER.FIELDS (xxx ... xx xxx ...)
			suffix = section.Substring(index + sectionHeaderFields.Length);
			section = section.Substring(0, index);
			this.FetchSectionKind = MessageSection.MessageHeader;
		}
		else if (section.EndsWith(sectionMime))
		{
			// ........MIME
			section = section.Substring(0, section.Length - sectionMime.Length);
			this.FetchSectionKind = MessageSection.EntityHeader;
		}
		else if (section.EndsWith(sectionText))
		{
			// ........TEXT
			section = section.Substring(0, section.Length - sectionText.Length);
			this.FetchSectionKind = MessageSection.MessageText;
		}
		else
		{
			suffixMatches = false;
		}

		if (suffixMatches)
		{
			if (section.EndsWith("."))
			{
				// ...... .xxxx
				section = section.Substring(0, section.Length - 1);
			}
		}

		if (section.Length == 0)
		{
			// Empty section
			this.Sections = new int[] { };
		}
		else
		{
			// X.X
			string[] indices = section.Split('.');
			this.Sections = new int[indices.Length];
			for (int i = 0; i < indices.Length; i++)
			{
				int.TryParse(indices[i], out int j);
				if (j <= 0)
				{
					throw new CommandException(LogSeverity.Warning, "Invalid section.");
				}
				this.Sections[i] = j;
			}
		}

		if (suffix != null)
		{
			// ( xxx ... xx xxx ...)
			suffix = suffix.TrimStart(' ');
			if (suffix.Length < 2 || suffix[0] != '(' || suffix[suffix.Length - 1] != ')')
			{
				throw new CommandException(LogSeverity.Warning, "Invalid header list.");
			}
			suffix = suffix.Substring(1, suffix.Length - 2);
			this.HeaderFields = suffix.Split(' ');
			if (this.HeaderFields.Length == 0 || (this.HeaderFields.Length == 1 && this.HeaderFields[0] == ""))
			{
				throw new CommandException(LogSeverity.Warning, "Empty header list.");
			}
		}

		this.Kind = ImapFetchItem.Body;
	}
}

/// <summary>
/// FETCH command.
/// </summary>
/// <remarks>
/// <para>Prerequisites:
/// <list type="bullet">
/// <item>Selected folder</item>
/// </list>
/// </para>
/// <para><c>FETCH &lt;sequence-set&gt; &lt;item-list&gt;</c></para>
/// <para>
/// <list type="bullet">
/// <item><c>ALL</c> (<c>FLAGS INTERNALDATE RFC822.SIZE ENVELOPE</c>)</item>
/// <item><c>FAST</c> (<c>FLAGS INTERNALDATE RFC822.SIZE</c>)</item>
/// <item><c>FULL</c> (<c>FLAGS INTERNALDATE RFC822.SIZE ENVELOPE BODY</c>)</item>
/// <item><c>BODY</c></item>
/// <item><c>BODYSTRUCTURE</c></item>
/// <item><c>ENVELOPE</c></item>
/// <item><c>FLAGS</c></item>
/// <item><c>INTERNALDATE</c></item>
/// <item><c>RFC822</c> (<c>BODY[]</c>)</item>
/// <item><c>RFC822.HEADER</c> (<c>BODY.PEEK[HEADER]</c>)</item>
/// <item><c>RFC822.SIZE</c></item>
/// <item><c>RFC822.TEXT</c> (<c>BODY[TEXT]</c>)</item>
/// <item><c>UID</c></item>
/// <item><c>BODY[]</c> and <c>BODY.PEEK[]</c></item>
/// <item><c>BODY[nn<c>.</c>]</c> and <c>BODY.PEEK[nn<c>.</c>]</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER]</c> and <c>BODY.PEEK[nn<c>.</c>HEADER]</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER.FIELDS (xxx ... xx xxx ...)]</c> and <c>BODY.PEEK[nn<c>.</c>HEADER.FIELDS (xxx ... xx xxx ...)]</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER.FIELDS.NOT (xxx ... xx xxx ...)]</c> and <c>BODY.PEEK[nn<c>.</c>HEADER.FIELDS.NOT (xxx ... xx xxx ...)]</c></item>
/// <item><c>BODY[nn<c>.</c>MIME]</c> and <c>BODY.PEEK[nn<c>.</c>MIME]</c></item>
/// <item><c>BODY[nn<c>.</c>TEXT]</c> and <c>BODY.PEEK[nn<c>.</c>TEXT]</c></item>
/// <item><c>BODY[]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>HEADER]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER.FIELDS (xxx ... xx xxx ...)]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>HEADER.FIELDS (xxx ... xx xxx ...)]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>HEADER.FIELDS.NOT (xxx ... xx xxx ...)]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>HEADER.FIELDS.NOT (xxx ... xx xxx ...)]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>MIME]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>MIME]&lt;xxx.xx&gt;</c></item>
/// <item><c>BODY[nn<c>.</c>TEXT]&lt;xxx.xx&gt;</c> and <c>BODY.PEEK[nn<c>.</c>TEXT]&lt;xxx.xx&gt;</c></item>
/// </list>
/// </para>
/// <para>Response to the command are untagged <c>FETCH</c> responses.</para>
/// <para><c>* n FETCH (item-list)</c></para>
/// <para>
/// <list type="bullet">
/// <item>
/// <c>FLAGS</c><br/>
/// Messages are always reported as seen:<br/>
/// <c>* 1 FETCH (FLAGS (\Seen))</c>
/// </item>
/// <item>
/// <c>INTERNALDATE</c><br/>
/// The internal date of the message, formatted as <c>date-time</c><br/>
/// <br/>
/// <c>* 1 FETCH (INTERNALDATE "08-Feb-1989 04:55:32 +0000")</c>
/// </item>
/// <item>
/// <c>RFC822.SIZE</c><br/>
/// The size of the message, in bytes.<br/>
/// <c>* 1 FETCH (RFC822.SIZE 123)</c>
/// </item>
/// <item>
/// <c>ENVELOPE</c><br/>
/// The envelope structure of the message.
/// This is computed by the server by parsing the
/// <c>[RFC-2822]</c> header into the component parts,
/// defaulting various fields as necessary.<br/>
/// When the envelope structure is empty:<br/>
/// <c>* 1 FETCH (ENVELOPE (NIL NIL NIL NIL NIL NIL NIL NIL NIL NIL))</c>
/// </item>
/// <item>
/// <c>BODY</c><br/>
/// The non-extensible form of <c>BODYSTRUCTURE</c>.<br/>
/// <c>* 1 FETCH (BODY ("TEXT" "HTML" ("CHARSET" "iso-8859-1" "NAME" "cc.diff") NIL NIL "BASE64" 4554 73))</c>
/// <br/>
/// - returns list of multiparts in a case of a multipart message.
/// </item>
/// <item>
/// <c>BODYSTRUCTURE</c><br/>
/// The body structure of the message.
/// This is computed by the server by parsing the
/// <c>[MIME]</c> body structure into
/// the component parts, defaulting various fields as necessary.<br/>
/// <c>* 2 (BODYSTRUCTURE (("TEXT" "PLAIN" ("CHARSET" "US-ASCII") NIL NIL "QUOTED-PRINTABLE" 3028 92)
/// ("TEXT" "ENRICHED" ("CHARSET" "US-ASCII") NIL NIL "QUOTED-PRINTABLE" 5381 87) "MIXED"))</c>
/// </item>
/// </list>
/// </para>
/// </remarks>
internal sealed class FetchRequest
{
	private List<FetchItem> _items;

	public FetchRequest()
	{
		_items = new List<FetchItem>();
	}

	/// <summary>
	/// Adds the requested items, expanding the <c>ALL</c>, <c>FAST</c> and <c>FULL</c> macros.
	/// </summary>
	/// <param name="items">Item list.</param>
	public void AddItems(ImapResponseList items)
	{
		for (int i = 0; i < items.Count; i++)
		{
			string rawItem = items.GetStringNode(i);
			if (rawItem == null)
			{
				throw new CommandException(LogSeverity.Warning, "Invalid item.");
			}
			rawItem = rawItem.ToUpperInvariant();
			switch (rawItem)
			{
				case "ALL":
					AddItem("FLAGS");
					AddItem("INTERNALDATE");
					AddItem("RFC822.SIZE");
					AddItem("ENVELOPE");
					continue;
				case "FAST":
					AddItem("FLAGS");
					AddItem("INTERNALDATE");
					AddItem("RFC822.SIZE");
					continue;
				case "FULL":
					AddItem("FLAGS");
					AddItem("INTERNALDATE");
					AddItem("RFC822.SIZE");
					AddItem("ENVELOPE");
					AddItem("BODY");
					continue;
			}
			AddItem(rawItem);
		}
	}

	/// <summary>
	/// Adds a single item unless an item with the same reply tag is already present.
	/// </summary>
	/// <param name="rawItem">Item.</param>
	public void AddItem(string rawItem)
	{
		FetchItem item = new FetchItem(rawItem);
		foreach (FetchItem existing in _items)
		{
			if (existing.ReplyTag == item.ReplyTag)
			{
				return;
			}
		}
		_items.Add(item);
	}

	public void Fetch(ImapResponseWriter writer, IImapFolder folder, int index, int uniqueId)
	{
		int seqn = index + 1;
		using (ResponseBuilder data = new ResponseBuilder())
		{
			// ... FETCH ...

			data.Add(seqn);
			data.AddKeyword("FETCH");
			data.AddOpen();
			foreach (FetchItem item in _items)
			{
				switch (item.Kind)
				{
					case ImapFetchItem.UniqueId:
						// UID ...
						data.AddKeyword(item.ReplyTag);
						data.Add(uniqueId);
						break;

					case ImapFetchItem.Size:
						// RFC822.SIZE ...
						data.AddKeyword(item.ReplyTag);
						data.Add(folder.GetMessageEstimatedSize(index));
						break;

					case ImapFetchItem.InternalDate:
						// INTERNALDATE ...
						data.AddKeyword(item.ReplyTag);
						data.AddDateTime(folder.GetMessageInternalDate(index).ToLocalTime());
						break;

					case ImapFetchItem.Flags:
						// FLAGS (\Seen)
						data.AddKeyword(item.ReplyTag);
						data.AddKeyword("(\\Seen)");
						break;

					case ImapFetchItem.Envelope:
						// ENVELOPE ...
						using (IMimeEntity message = folder.GetMessageMimeEntity(index, MimeEntityScope.RootHeaders))
						{
							data.AddKeyword(item.ReplyTag);
							if (message != null)
							{
								FetchEnvelope(data, message);
							}
							else
							{
								// No message available, return an empty envelope.
								data.AddKeyword("(NIL NIL NIL NIL NIL NIL NIL NIL NIL NIL)");
							}
						}
						break;

					case ImapFetchItem.Structure:
					case ImapFetchItem.StructureSimple:
						// BODYSTRUCTURE ...
						// BODY ...
						using (IMimeEntity message = folder.GetMessageMimeEntity(index, MimeEntityScope.Tree))
						{
							data.AddKeyword(item.ReplyTag);
							if (message != null)
							{
								FetchStructure(data, message);
							}
							else
							{
								// No message available, return an empty text structure.
								data.AddKeyword("(\"TEXT\" \"PLAIN\" NIL NIL NIL \"7BIT\" 0 0)");
							}
						}
						break;

					case ImapFetchItem.Body:
						// BODY[...}
						// BODY.PEEK[...]
						// BODY[...}<...>
						// BODY.PEEK[...]<...>
						data.AddKeyword(item.ReplyTag);
						FetchBody(data, folder, index, item);
						break;
				}
			}
			data.AddClose();
			writer.WriteUnsolicited(data);
		}
	}

	private void FetchEnvelope(ResponseBuilder response, IMimeEntity entity)
	{
		response.AddOpen();

		response.Add(entity.GetHeader("date"));
		response.Add(entity.GetHeader("subject"));
		response.AddAddresses(entity.GetAddressHeader("from"));
		response.AddAddresses(entity.GetAddressHeader("sender"));
		response.AddAddresses(entity.GetAddressHeader("reply-to"));
		response.AddAddresses(entity.GetAddressHeader("to"));
		response.AddAddresses(entity.GetAddressHeader("cc"));
		response.AddAddresses(entity.GetAddressHeader("bcc"));
		response.Add(entity.GetHeader("in-reply-to"));
		response.Add(entity.GetHeader("message-id"));

		response.AddClose();
	}

	private void FetchBody(ResponseBuilder response, IImapFolder folder, int index, FetchItem item)
	{
		Stream content;
		IMimeEntity tree = null;

		int[] sections = item.Sections;
		if (sections.Length == 0)
		{
			// Whole message, no sectioning.
			switch (item.FetchSectionKind)
			{
				case MessageSection.Default:
					content = folder.GetMessageStream(index, MessageParts.Full);
					if (content != null)
					{
						response.Add(content, item.PartialOffset, item.PartialLength);
						return;
					}
					break;

				case MessageSection.MessageHeader:
					content = folder.GetMessageStream(index, MessageParts.Headers);
					if (content != null)
					{
						content = FilterHeaders(content, item.HeaderFields, item.HeaderFilterNot);
						response.Add(content, item.PartialOffset, item.PartialLength);
						return;
					}
					break;

				case MessageSection.MessageText:
					content = folder.GetMessageStream(index, MessageParts.RawBody);
					if (content != null)
					{
						response.Add(content, item.PartialOffset, item.PartialLength);
						return;
					}
					break;
			}

			// Empty body.
			response.Add("");
			return;
		}
		else
		{
			// Traverse the message to the desired entity.
			IMimeEntity message = folder.GetMessageMimeEntity(index, MimeEntityScope.Tree);
			tree = message;
			if (message == null)
			{
				response.Add("");
				return;
			}

			IMimeEntity innerMessage;
			message = TraverseSections(message, sections, out innerMessage);
			if (message == null)
			{
				response.Add("");
				tree.Dispose();
				return;
			}

			content = null;

			switch (item.FetchSectionKind)
			{
				case MessageSection.EntityHeader:
					// X.X.MIME
					// Headers for this entity.
					content = message.GetStream(MessageParts.Headers);
					break;

				case MessageSection.Default:
					// X.X.X(...)
					// If the section is message/rfc822, then the content of this section
					// is header, enclosed message and enclosed message body.
					content = message.GetStream(MessageParts.RawBody);
					break;

				case MessageSection.MessageHeader:
					// X.X.HEADER
					// This entity is enclosed message?
					if (innerMessage != null)
					{
						// Yes, send headers of the message.
						content = innerMessage.GetStream(MessageParts.Headers);
						if (item.HeaderFields != null)
						{
							// Only specific fields were requested.
							content = FilterHeaders(content, item.HeaderFields, item.HeaderFilterNot);
						}
					}
					else
					{
						// No, send nothing.
					}
					break;

				case MessageSection.MessageText:
					// X.X.TEXT
					// This entity is enclosed message?
					if (innerMessage != null)
					{
						// Yes, send body of the message.
						content = innerMessage.GetStream(MessageParts.RawBody);
					}
					else
					{
						// No, send nothing.
					}
					break;
			}
		}

		if (content != null)
		{
			// Output the body.
			response.Add(content, item.PartialOffset, item.PartialLength);
			tree?.Dispose();
		}
		else
		{
			// Empty body.
			response.Add("");
			tree?.Dispose();
			return;
		}
	}

	private void FetchStructure(ResponseBuilder response, IMimeEntity entity)
	{
		ContentType ct = entity.GetContentType();

		// Content type must be split to top-level media type and subtype.
		string[] type = ct.MediaType.Split('/');

		response.AddOpen();

		IMimeEntity[] children = entity.GetChildren();
		if (children == null)
		{
			// No children (single entity).

			// Media type.
			// 1. part: Top-level media type.
			// 2. part: Sub-type.
			response.Add(type[0]);
			response.Add(type[1]);

			// Parameter list.
			response.AddOpen();
			if (ct.Parameters.Count > 0)
			{
				foreach (string name in ct.Parameters.Names)
				{
					response.Add(name);
					response.Add(ct.Parameters[name]);
				}
			}
			response.AddClose();

			// Content-Id header.
			response.Add(entity.GetHeader("content-id"));

			// Content-Description header.
			response.Add(entity.GetHeader("content-description"));

			// Content-Transfer-Encoding header.
			response.Add(entity.GetContentTransferEncoding());

			// Size, in octets.
			response.Add(entity.GetRawLength());

			// Only for a text entity...
			if (ct.MediaType.StartsWith("text/"))
			{
				// Size, in lines.
				response.Add(entity.GetRawLineCount());
			}

			// Is there an enclosed message?
			IMimeEntity msg = entity.GetInnerMessage();
			if (msg != null)
			{
				FetchEnvelope(response, msg);
				FetchStructure(response, msg);
				response.Add(msg.GetRawLineCount());
			}
		}
		else
		{
			// Has children (multipart).
			foreach (IMimeEntity child in children)
			{
				// Add all children entities first.
				FetchStructure(response, child);
			}
			// Media type. 2. part: Sub-type.
			response.Add(type[1]);
		}

		response.AddClose();
	}

	/// <summary>
	/// Traverses through specified sections in an entity hierarchy.
	/// </summary>
	/// <param name="entity">Root entity.</param>
	/// <param name="sections">Specified sections.</param>
	/// <param name="inner">Last encountered enclosed message.</param>
	/// <returns>Requested entity.</returns>
	private static IMimeEntity TraverseSections(IMimeEntity entity, int[] sections, out IMimeEntity inner)
	{
		inner = entity.GetInnerMessage();
		bool lastEnclosedMessageAccepted = false;

		for (int i = 0; i < sections.Length; i++)
		{
			int index = sections[i] - 1;

			// If index is 0 and there is an enclosed message...
			if (index == 0 && inner != null)
			{
				// ... enter the enclosed message.
				entity = inner;
				inner = entity.GetInnerMessage();
				lastEnclosedMessageAccepted = (inner != null);
				continue;
			}

			IMimeEntity[] children = entity.GetChildren();

			// A valid section index?
			if (children != null && index >= 0 && index < children.Length)
			{
				// Yes, enter the child.
				entity = children[index];
				inner = entity.GetInnerMessage();
				lastEnclosedMessageAccepted = false;
			}
			else
			{
				// If the section index is 0, return the implicit entity.
				if (index == 0)
				{
					return entity;
				}
				else
				{
					// Otherwise return nothing.
					return null;
				}
			}
		}

		if (lastEnclosedMessageAccepted)
		{
			// Last encountered enclosed message was accepted.
			entity = inner;
			inner = entity.GetInnerMessage();
		}
		return entity;
	}

	/// <summary>
	/// Removes specified or unspecified header fields.
	/// </summary>
	/// <param name="stream">Source stream.</param>
	/// <param name="filter">Filter.</param>
	/// <param name="not">Exclude the specified header fields.</param>
	private static Stream FilterHeaders(Stream stream, string[] filter, bool not)
	{
		MemoryStream ms = new MemoryStream();
		StreamReader reader = new StreamReader(stream, Encoding.Default);
		StreamWriter writer = new StreamWriter(ms); // UTF-8 without a byte-order mark
		writer.NewLine = "\r\n";

		bool include = false;
		string line;
		while ((line = reader.ReadLine()) != null)
		{
			if (line.Length > 0)
			{
				if (line[0] != ' ' && line[0] != '\t')
				{
					if (filter != null)
					{
						include = false;
						int index = line.IndexOf(':');
						if (index > 0)
						{
							// Specific header fields.
							bool found = false;
							for (int i = 0; i < filter.Length; i++)
							{
								string header = filter[i];
								found = line.StartsWith(header, StringComparison.InvariantCultureIgnoreCase) && header.Length == index;
								if (found)
								{
									break;
								}
							}
							include = (found != not);
						}
					}
					else
					{
						include = !not;
					}
				}
				if (include)
				{
					writer.WriteLine(line);
				}
			}
		}
		reader.Dispose();
		writer.WriteLine();
		writer.Flush();
		ms.Seek(0, SeekOrigin.Begin);
		return ms;
	}
}
