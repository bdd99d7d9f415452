/*
 * Defines the JSON shapes the web API returns: message details, attachments, download links,
 * archive lists, entry-point links, search folders, search status and user info. Each class opts
 * in to serialization, so only members tagged with JsonProperty are written, under the tagged
 * names. MessageInfo2 is built from an ArchivedMessage and a message identifier, and it derives
 * every download link by appending path and query suffixes to that identifier. It also creates one
 * AttachmentInfo per attachment returned by AttachmentHelper, and each AttachmentInfo builds its
 * own link whenever it is serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Web;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
sealed class MessageInfo2
{
	[JsonProperty("id_message")]
	public string Identifier { get; set; }

	[JsonProperty("id_rfc822")]
	public string DownloadLinkRFC822 { get; set; }

	[JsonProperty("id_outlook")]
	public string DownloadLinkOutlookMessage { get; set; }

	[JsonProperty("id_headers")]
	public string DownloadLinkHeaders { get; set; }

	/// <summary>
	/// Omitted from the JSON while null, unlike most other properties here, which are written as
	/// null.
	/// </summary>
	[JsonProperty("folder", NullValueHandling = NullValueHandling.Ignore)]
	public string FolderName { get; set; }

	/// <summary>
	/// Nullable, so a message without a date is written as JSON null rather than a default date.
	/// </summary>
	[JsonProperty("datetime")]
	public DateTime? SupposedDateUtc { get; set; }

	[JsonProperty("sender")]
	public MailAddressDto[] Sender { get; set; }

	[JsonProperty("from")]
	public MailAddressDto[] From { get; set; }

	[JsonProperty("to")]
	public MailAddressDto[] To { get; set; }

	[JsonProperty("cc")]
	public MailAddressDto[] Cc { get; set; }

	[JsonProperty("bcc")]
	public MailAddressDto[] Bcc { get; set; }

	[JsonProperty("subject")]
	public string Subject { get; set; }

	[JsonProperty("priority")]
	public int Priority { get; set; }

	/// <summary>
	/// Read-only and backed by _bodyLinks, which only the message constructor creates, so it stays
	/// null on instances made with the parameterless constructor.
	/// </summary>
	[JsonProperty("body")]
	public List<DownloadLink> BodyLinks
	{
		get { return this._bodyLinks; }
	}

	/// <summary>
	/// Null, and written as JSON null, when the message has no attachments, because the list is
	/// only created when m.Attachments holds at least one entry.
	/// </summary>
	[JsonProperty("attachments")]
	public List<AttachmentInfo> Attachments
	{
		get { return this._attachments; }
	}

	List<AttachmentInfo> _attachments;
	List<DownloadLink> _bodyLinks;

	/// <summary>
	/// Leaves every property unset, including both lists, which have no setters and are filled only
	/// by the other constructor.
	/// </summary>
	public MessageInfo2()
	{}

	public MessageInfo2(ArchivedMessage msg, string messageIdentifier)
	{
		MailMessage2 m=msg.Mail;
		this.Identifier=messageIdentifier;
		this.SupposedDateUtc=m.SupposedDateUtc;
		this.Sender=MailAddressMapper.BuildArrayFromIMailAddressArray(m.Sender);
		this.From=MailAddressMapper.BuildArrayFromIMailAddressArray(m.From);
		this.To=MailAddressMapper.BuildArrayFromIMailAddressArray(m.To);
		this.Cc=MailAddressMapper.BuildArrayFromIMailAddressArray(m.Cc);
		this.Bcc=MailAddressMapper.BuildArrayFromIMailAddressArray(m.Bcc);
		this.Subject=m.Subject;
		this.Priority=m.Priority;
		this.FolderName=msg.ArchiveInfo.Folder;
		// All links are relative to messageIdentifier: for an identifier X the headers link is
		// X/headers, and the raw-message link below is X?format=message%2frfc822, because
		// HttpUtility.UrlEncode escapes the slash.
		this.DownloadLinkHeaders = messageIdentifier + "/headers";
		this._bodyLinks = new List<DownloadLink>();
		// The plain-text link is offered only when the message yields a plain-text body; the
		// returned object is disposed straight after the null check because only its presence
		// matters.
		using (var plaintext = m.GetPlainTextBody())
		{
			if (plaintext != null)
			{
				this._bodyLinks.Add(new DownloadLink(messageIdentifier + "/body?format=" + System.Web.HttpUtility.UrlEncode("text/plain"), "text/plain"));
			}
		}
		// The HTML and sanitized HTML links are always added, so the list holds two or three
		// entries, with plain text first when present.
		this._bodyLinks.Add(new DownloadLink(messageIdentifier+"/body?format="+System.Web.HttpUtility.UrlEncode("text/html"), "text/html"));
		this._bodyLinks.Add(new DownloadLink(messageIdentifier + "/body?format=" + System.Web.HttpUtility.UrlEncode("application/vnd.ms-sanitized-html"), "application/vnd.ms-sanitized-html"));

		if (m.Attachments != null && m.Attachments.Length > 0)
		{
			this._attachments = new List<AttachmentInfo>();
			// Entries come from AttachmentHelper.GetAttachmentsWithFileName rather than from
			// m.Attachments itself, and each becomes an AttachmentInfo tied to this message's
			// identifier.
			foreach (var att in AttachmentHelper.GetAttachmentsWithFileName(m))
				this._attachments.Add(new AttachmentInfo(messageIdentifier, att));
		}
		this.DownloadLinkRFC822 = messageIdentifier + "?format=" + System.Web.HttpUtility.UrlEncode("message/rfc822");
		this.DownloadLinkOutlookMessage = messageIdentifier + "?format=" + System.Web.HttpUtility.UrlEncode("application/vnd.ms-outlook");
	}
}

[JsonObject(MemberSerialization.OptIn)]
sealed class AttachmentInfo
{
	/// <summary>
	/// Computed on every read from References, FileName and the stored message identifier, so it
	/// has no setter and reflects any later change to those.
	/// </summary>
	[JsonProperty("id_attachment")]
	public string Identifier
	{
		get
		{
			return this.GetAttachmentUrl();
		}
	}

	[JsonProperty("filename")]
	public string FileName { get; set; }

	[JsonProperty("contentType")]
	public string ContentType { get; set; }

	/// <summary>
	/// Excluded from the JSON; it is used only to choose the link form in GetAttachmentUrl.
	/// </summary>
	[JsonIgnore]
	public AttachmentReference[] References { get; set; }

	public AttachmentInfo(string messageIdentifier, MailAttachment3 attachment)
	{
		this._messageIdentifier = messageIdentifier;
		this.FileName = attachment.FileName;
		this.ContentType = attachment.ContentType;
		this.References = attachment.References;
	}

	/// <summary>
	/// Picks the first reference kind present in the order eid, index, name and builds
	/// X/attachments/{byid|byix|byns}/{key}/{safe file name}, matching the segments
	/// MessageResourceHandler.ProcessAttachment dispatches on. For example, with an IndexReference
	/// of 2 and a NameReference but no EidReference, the result is X/attachments/byix/2/{name}. It
	/// returns null, written as JSON null, when References is null or holds none of the three
	/// kinds.
	/// </summary>
	string GetAttachmentUrl()
	{
		if (this.References != null)
		{
			var refById = Array.Find(this.References, (m) => m is EidReference) as EidReference;
			var refByIx = Array.Find(this.References, (m) => m is IndexReference) as IndexReference;
			var refByOid = Array.Find(this.References, (m) => m is NameReference) as NameReference;
			var name = JsonHelper.CreateSafeFileNameUrl(this.FileName);
			if (refById != null)
				return $"{this._messageIdentifier}/attachments/byid/{refById.Eid}/{name}";
			if (refByIx != null)
				return $"{this._messageIdentifier}/attachments/byix/{refByIx.Index}/{name}";
			if (refByOid != null)
				return $"{this._messageIdentifier}/attachments/byns/{refByOid.Name}/{name}";
		}
		return null;
	}

	string _messageIdentifier;
}

[JsonObject(MemberSerialization.OptIn)]
sealed class DownloadLink
{
	[JsonProperty("id_download")]
	public string Identifier { get; set; }

	[JsonProperty("contentType")]
	public string ContentType { get; set; }

	public DownloadLink(string identifier, string contentType)
	{
		this.Identifier = identifier;
		this.ContentType = contentType;
	}
}

/// <summary>
/// The list is created together with the object and exposed only through a getter, so callers fill
/// it with Archives.Add.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
sealed class ArchiveList
{
	[JsonProperty("archives")]
	public List<FolderTreeSummary> Archives
	{
		get
		{
			return this._archives;
		}
	}

	List<FolderTreeSummary> _archives=new List<FolderTreeSummary>();
}

[JsonObject(MemberSerialization.OptIn)]
sealed class ApiLinks
{
	[JsonProperty("apiDocumentationUrl")]
	public string ApiDocumentationUrl = "http://www.vendor.example";

	/// <summary>
	/// Each link below is left out of the JSON while null, so a caller sets only the entries it
	/// wants to advertise.
	/// </summary>
	[JsonProperty("id_authBasic", NullValueHandling = NullValueHandling.Ignore)]
	public string AuthBasic;

	[JsonProperty("id_authNegotiate", NullValueHandling = NullValueHandling.Ignore)]
	public string AuthNegotiate;

	[JsonProperty("id_archives", NullValueHandling = NullValueHandling.Ignore)]
	public string Archives;

	[JsonProperty("id_searchFolders", NullValueHandling = NullValueHandling.Ignore)]
	public string SearchFolders;
	[JsonProperty("id_folders", NullValueHandling = NullValueHandling.Ignore)]
	public string Folders;

	[JsonProperty("id_search", NullValueHandling = NullValueHandling.Ignore)]
	public string Search;
}

[JsonObject(MemberSerialization.OptIn)]
sealed class SearchFolderList
{
	[JsonProperty("id_searchFolderList")]
	public string Identifier { get; set; }

	[JsonProperty("searches")]
	public List<SearchFolderItem> Searches { get; set; }

	/// <summary>
	/// Starts with an empty list, so a folder list with no searches serializes as [] instead of
	/// null.
	/// </summary>
	public SearchFolderList()
	{
		this.Searches = new List<SearchFolderItem>();
	}
}

[JsonObject(MemberSerialization.OptIn)]
sealed class SearchFolderItem
{
	[JsonProperty("id_searchFolder")]
	public string Identifier { get; set; }

	[JsonProperty("displayName")]
	public string DisplayName { get; set; }

	/// <summary>
	/// The lowercase property name is used as it stands; the criteria are left out of the JSON when
	/// null.
	/// </summary>
	[JsonProperty("criteria", NullValueHandling = NullValueHandling.Ignore)]
	public SearchCriteria criteria { get; set; }
}

[JsonObject(MemberSerialization.OptIn)]
sealed class SearchStatusResponse
{
	/// <summary>
	/// The two identifiers, the count and the error message are omitted when null, while progress
	/// and finished are always written.
	/// </summary>
	[JsonProperty("id_searchResult", NullValueHandling = NullValueHandling.Ignore)]
	public string ResultIdentifier { get; set; }

	[JsonProperty("id_searchStatus", NullValueHandling = NullValueHandling.Ignore)]
	public string StatusIdentifier { get; set; }

	[JsonProperty("foundMessageCount", NullValueHandling = NullValueHandling.Ignore)]
	public int? FoundMessageCount { get; set; }

	[JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
	public string ErrorMessage { get; set; }

	[JsonProperty("progress")]
	public int Progress { get; set; }

	[JsonProperty("finished")]
	public bool Finished { get; set; }
}

[JsonObject(MemberSerialization.OptIn)]
sealed class UserInfo3
{
	[JsonProperty("id_user")]
	public string Identifier { get; set; }

	[JsonProperty("username")]
	public string UserName { get; set; }

	[JsonProperty("isAdmin")]
	public bool IsAdmin { get; set; }
}
