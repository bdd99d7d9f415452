/*
 * Talks to Exchange Web Services over SOAP. Each operation fills a string template, and a request
 * is wrapped in the envelope header and footer built once by the constructor. It is then POSTed by
 * Execute, which retries transient EWS error codes until the timeout deadline, and by
 * InternalExecute, which handles HTTP, connection logging and error bodies. Responses are parsed
 * by streaming XmlReader callbacks through ProcessAllResponseMessages, which also checks the
 * server version on every reply. The constructor ends by fetching the root folder id, so a client
 * that constructs has already reached a supported server. In public-folder mode, folder listings
 * record a folder-id to mailbox-id map that later item calls turn into cached routing headers.
 */
using System;
using System.Net;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using RalviRio.Core;
using System.Xml;
using Strings = RalviRio.Connectors.Mailboxes.SR;
using System.Threading;
using System.Security;

internal sealed class EwsClient : IDisposable
{
	/// <summary>
	/// Plain data holder filled by InternalGetFolders from one FindFolder result element; the
	/// double-underscore fields are not assigned anywhere in this class.
	/// </summary>
	public class FolderInfo
	{
		public string FolderId;
		/// <summary>
		/// With deep traversal this comes from the response; with shallow traversal it is set to
		/// the parent id the caller asked for.
		/// </summary>
		public string ParentFolderId;
		public string FolderClass;
		public string DisplayName;
		/// <summary>
		/// Local name of the EWS element the folder was read from: Folder, CalendarFolder,
		/// ContactsFolder, SearchFolder or TasksFolder.
		/// </summary>
		public string XmlElementName;

		public FolderInfo __Parent;
		public bool __IsAutoExcluded;
		public bool __IsSupported;
		public bool __IsInboxFolder;
	}

	/// <summary>
	/// Read-only snapshot of one FindItem entry built by GetFolderItems; LastModificationTime is
	/// parsed as UTC and ItemClass may be null when the server omits it.
	/// </summary>
	public class ItemSummary
	{
		private string _itemId;
		private string _itemClass;
		private DateTime _lastModificationTime;
		private bool _isRead;

		public ItemSummary(string itemId, string itemClass, DateTime lastModificationTime, bool isRead)
		{
			_itemId = itemId;
			_itemClass = itemClass;
			_lastModificationTime = lastModificationTime;
			_isRead = isRead;
		}

		public String ItemId
		{
			get { return _itemId; }
		}

		public String ItemClass
		{
			get { return _itemClass; }
		}

		public DateTime LastModificationTime
		{
			get { return _lastModificationTime; }
		}

		public Boolean IsRead
		{
			get { return _isRead; }
		}
	}

	/// <summary>
	/// Filled by GetItemProperties, one instance per item element in the GetItem response;
	/// properties the response does not carry keep their defaults.
	/// </summary>
	public class ItemProperties
	{
		public String ItemId { get; set; }
		public DateTime? LastModificationTime { get; set; }
		public Boolean IsRead { get; set; }
		public Exception PropertiesException { get; set; }

		/// <summary>
		/// These string properties hold the Value text exactly as returned, so binary tags such as
		/// EntryID and SearchKey stay in their base64 text form.
		/// </summary>
		public String EntryID { get; set; }
		public String Subject { get; set; }
		public String InternetMessageID { get; set; }
		public String SearchKey { get; set; }
		public String LongtermEntryIDFromTable { get; set; }
		public String SentMailEntryID { get; set; }
		public DateTime? MessageDeliveryTime { get; set; }
		public DateTime? ClientSubmitTime { get; set; }
		public Int32 FlagStatus { get; set; }
		public String TransportMessageHeaders { get; set; }
	}

	public enum ItemChangeType
	{
		Create,
		Update,
		Delete,
		ReadFlagChange
	}

	/// <summary>
	/// Nullable LastModificationTime and IsRead let a change carry only the values that apply to
	/// its Type.
	/// </summary>
	public class ItemChange
	{
		private ItemChangeType _type;
		private String _itemId;
		private DateTime? _lastModificationTime;
		private Boolean? _isRead;

		public ItemChangeType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public String ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		public DateTime? LastModificationTime
		{
			get { return _lastModificationTime; }
			set { _lastModificationTime = value; }
		}

		public Boolean? IsRead
		{
			get { return _isRead; }
			set { _isRead = value; }
		}
	}

	// Headers that are used to route requests to the correct mailbox servers
	// AnchorMailbox: routes requests to the mailbox server hosting the specified mailbox in the most efficient way.
	// PublicFolderMailbox: routes requests  to the mailbox server hosting the specified mailbox containing the target public folder.
	// See https://msdn.microsoft.com/en-us/library/office/dn574774.aspx
	private const string EwsHeaderAnchorMailbox = "X-AnchorMailbox";
	private const string EwsHeaderPublicFolderMailbox = "X-PublicFolderMailbox";

	/// <summary>
	/// Set only in public-folder mode with an anchor mailbox; both routing headers carry the anchor
	/// address, and these headers are used for the root lookup and for GetSpecialFolderIds.
	/// </summary>
	private readonly IDictionary<string, string> publicFolderRootRequestHeaders;
	/// <summary>
	/// Set only when both the anchor and the public folder mailbox are given; used for folder
	/// listing, finding and creating folders in public-folder mode, and null otherwise.
	/// </summary>
	private readonly IDictionary<string, string> publicFolderHierarchyRequestHeaders;
	/// <summary>
	/// Set only for impersonation: a mailbox address is given, delegate access is off and public
	/// folders are off. In every other case it stays null and no routing header is sent.
	/// </summary>
	private readonly IDictionary<string, string> mailboxImpersonationRequestHeaders;
	/// <summary>
	/// Domain part of the anchor address; while null, the replica list property is not requested
	/// and GetPublicFolderContentRequestHeaders resolves nothing.
	/// </summary>
	private readonly string publicFolderAutoDiscoverDomainName;
	/// <summary>
	/// Maps a public folder id to the mailbox id derived from its replica list; filled by
	/// GetRootFolderId and InternalGetFolders, and the first entry recorded for a folder is kept.
	/// </summary>
	private readonly IDictionary<string, string> folderIdToPublicFolderMailboxIdMapping;
	/// <summary>
	/// Cache of routing headers per public folder mailbox id; a failed or unsuccessful lookup is
	/// cached as an empty dictionary, so autodiscover is tried at most once per id.
	/// </summary>
	private readonly IDictionary<string, IDictionary<string, string>> publicFolderMailboxIdToContentRequestHeadersMapping;

	private ConnectionMonitor _connectionMonitor;

	private string url;
	private IEwsAuthenticationHandler ewsAuthentication;
	/// <summary>
	/// One container shared by all requests of this client, so cookies set by the server are sent
	/// back on later requests.
	/// </summary>
	private CookieContainer _cookieContainer;
	private string mailboxEmailAddress;
	private bool _useDelegateAccess;
	private bool publicFolders;
	private bool archiveMailbox;
	private int timeout;
	private System.Net.Security.RemoteCertificateValidationCallback _serverCertificateValidationCallback;

	/// <summary>
	/// UTF-8 bytes of the SOAP envelope up to and including the opening Body tag; written before
	/// every request body, with prepRequestFooter after it.
	/// </summary>
	private byte[] prepRequestHeader;
	private byte[] prepRequestFooter;

	/// <summary>
	/// Non-null only when connection debug logging was requested; it is disposed when construction
	/// fails and in Dispose.
	/// </summary>
	private DebugLog connlog;

	private const string HttpUserAgent = "MacOutlook/14.2.0.101115 (Intel Mac OS X 10.6.2)";
	private readonly Boolean isMicrosoft365;
	private readonly String autoDiscoverDomainName;

	/// <summary>
	/// A fresh GUID per client, so Dispose closes only the pooled connections this client opened.
	/// </summary>
	private string connectionGroupName;
	/// <summary>
	/// Overwritten from the ServerVersionInfo header of every response parsed by
	/// ProcessAllResponseMessages.
	/// </summary>
	private Version exchangeServerVersion;
	private string rootFolderId;

	/// <summary>
	/// Makes sure the throttling notice is posted to the user list at most once per client.
	/// </summary>
	private Boolean _exchangeClientThrottlingDetectionReported;

	/// <summary>
	/// Shared by every XmlReader this class creates, for normal responses as well as for 500 error
	/// bodies.
	/// </summary>
	private static readonly XmlReaderSettings EwsXmlReaderSettings = new XmlReaderSettings
	{
		// Auto conformance validation causes an exception when it encounters an attribute, element or CDATA section that is located outside of a valid element.
		ConformanceLevel = ConformanceLevel.Auto,
		// Ignore XML comments.
		IgnoreComments = true,
		// Ignore whitespace.
		IgnoreWhitespace = true,
		// Disabled DTD processing to prevent DTD DoS attacks.
		DtdProcessing = DtdProcessing.Prohibit,
		// Disabled XmlResolver to remove the possibility that a default XML resolver could be used that processes resources (like the internet) when found, even though that is not needed for EWS protocol.
		XmlResolver = null
	};

	/// <summary>
	/// Product name with its spaces removed, a slash, then the app version; sent instead of
	/// HttpUserAgent when isMicrosoft365 is set.
	/// </summary>
	private static String M365HttpUserAgent = ProductInfo.GetFullAppName(ProductInfo.ProductType, false).Replace(" ", "") + "/" + RalviRio.Core.MSEnv.AppVersion;

	#region XML Templates

	// Used to get folder lists.
	private const string TemplateGetFolders =
		"<m:FindFolder Traversal=\"{traversal}\">" +
			"<m:FolderShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
				"<t:AdditionalProperties>" +
					"<t:FieldURI FieldURI=\"folder:ParentFolderId\"/>" +
					"<t:FieldURI FieldURI=\"folder:FolderClass\"/>" +
					"<t:FieldURI FieldURI=\"folder:DisplayName\"/>" +
					"{prReplicaListProperty}" +
				"</t:AdditionalProperties>" +
			"</m:FolderShape>" +
			"<m:IndexedPageFolderView MaxEntriesReturned=\"{maxEntriesReturned}\" Offset=\"{offset}\" BasePoint=\"Beginning\"/>" +
			"<m:Restriction>" +
				"<t:IsNotEqualTo>" +
					"<t:ExtendedFieldURI PropertyTag=\"0x10F4\" PropertyType=\"Boolean\"/>" +
					"<t:FieldURIOrConstant>" +
						"<t:Constant Value=\"true\"/>" +
					"</t:FieldURIOrConstant>" +
				"</t:IsNotEqualTo>" +
			"</m:Restriction>" +
			"<m:ParentFolderIds>" +
				"<t:FolderId Id=\"{parentFolderId}\"/>" +
			"</m:ParentFolderIds>" +
		"</m:FindFolder>";
	/// <summary>
	/// Fragment put into the {prReplicaListProperty} placeholder of the folder templates only in
	/// public-folder mode with a known domain; otherwise the placeholder is replaced with an empty
	/// string.
	/// </summary>
	private static readonly string TemplateGetFolderExtendedPropertyPrReplicaList = CreateExtendedFieldURI(PropertyTagPrReplicaList, "Binary");

	/// <summary>
	/// GetSpecialFolderIds places one DistinguishedFolderId per requested name between this begin
	/// part and the end part.
	/// </summary>
	private const string TemplateGetSpecialFolderIdsBegin =
		"<m:GetFolder>" +
			"<m:FolderShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
			"</m:FolderShape>" +
			"<m:FolderIds>";
	private const string TemplateGetSpecialFolderIdsEnd =
			"</m:FolderIds>" +
		"</m:GetFolder>";

	// Used to get the root folder.
	private const string TemplateGetMsgFolderRootId =
		"<m:GetFolder>" +
			"<m:FolderShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
				"<t:AdditionalProperties>" +
					"<t:FieldURI FieldURI=\"folder:DisplayName\"/>" +
					"{prReplicaListProperty}" +
				"</t:AdditionalProperties>" +
			"</m:FolderShape>" +
			"<m:FolderIds>$</m:FolderIds>" +
		"</m:GetFolder>";

	// Used to find a subfolder by its display name.
	private const string TemplateGetFolderId =
		"<m:FindFolder Traversal=\"Shallow\">" +
			"<m:FolderShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
			"</m:FolderShape>" +
			"<m:Restriction>" +
				"<t:Contains ContainmentMode=\"FullString\" ContainmentComparison=\"IgnoreCase\">" +
					"<t:FieldURI FieldURI=\"folder:DisplayName\"/>" +
					"<t:Constant Value=\"{folderDisplayName}\"/>" +
				"</t:Contains>" +
			"</m:Restriction>" +
			"<m:ParentFolderIds>" +
				"<t:FolderId Id=\"{parentFolderId}\"/>" +
			"</m:ParentFolderIds>" +
		"</m:FindFolder>";

	// Used to create a folder.
	private const string TemplateCreateFolder =
		"<m:CreateFolder>" +
			"<m:ParentFolderId>" +
				"<t:FolderId Id=\"{parentFolderId}\"/>" +
			"</m:ParentFolderId>" +
			"<m:Folders>" +
				"<t:Folder>" +
					"<t:DisplayName>{folderDisplayName}</t:DisplayName>" +
				"</t:Folder>" +
			"</m:Folders>" +
		"</m:CreateFolder>";

	// Used to list the items of a folder.
	private const string TemplateGetFolderItems =
		"<m:FindItem Traversal=\"Shallow\">" +
			"<m:ItemShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
				"<t:AdditionalProperties>" +
					"<t:FieldURI FieldURI=\"item:ItemClass\"/>" +
					"<t:FieldURI FieldURI=\"item:LastModifiedTime\"/>" +
					"<t:FieldURI FieldURI=\"message:IsRead\"/>" +
				"</t:AdditionalProperties>" +
			"</m:ItemShape>" +
			"<m:IndexedPageItemView MaxEntriesReturned=\"{maxEntriesReturned}\" Offset=\"{offset}\" BasePoint=\"Beginning\"/>" +
			"<m:Restriction>" +
				"<t:IsNotEqualTo>" +
					"<t:ExtendedFieldURI PropertyTag=\"0x67AA\" PropertyType=\"Boolean\"/>" +
					"<t:FieldURIOrConstant>" +
						"<t:Constant Value=\"true\"/>" +
					"</t:FieldURIOrConstant>" +
				"</t:IsNotEqualTo>" +
			"</m:Restriction>" +
			"<m:ParentFolderIds>" +
				"<t:FolderId Id=\"{parentFolderId}\"/>" +
			"</m:ParentFolderIds>" +
		"</m:FindItem>";

	// Used to get properties of messages
	private static readonly string TemplateGetItemPropertiesBegin =
		"<m:GetItem>" +
			"<m:ItemShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
				"<t:AdditionalProperties>" +
					CreateExtendedFieldURI(PropertyTagEntryID, "Binary") + // 4095, PR_ENTRYID
					CreateExtendedFieldURI(PropertyTagSubject, "String") + // 55, PR_SUBJECT
					CreateExtendedFieldURI(PropertyTagInternetMessageID, "String") + // 4149, PR_INTERNET_MESSAGE_ID
					CreateExtendedFieldURI(PropertyTagSearchKey, "Binary") + // 12299, PR_SEARCH_KEY
					CreateExtendedFieldURI(PropertyTagLongtermEntryIDFromTable, "Binary") + // 26224, PR_LONGTERM_ENTRYID_FROM_TABLE
					CreateExtendedFieldURI(PropertyTagSentMailEntryID, "Binary") + // 3594, PR_SENTMAIL_ENTRYID
					CreateExtendedFieldURI(PropertyTagLastModificationTime, "SystemTime") + // 12296, PR_LAST_MODIFICATION_TIME
					CreateExtendedFieldURI(PropertyTagMessageDeliveryTime, "SystemTime") + // 3590, PR_MESSAGE_DELIVERY_TIME
					CreateExtendedFieldURI(PropertyTagClientSubmitTime, "SystemTime") + // 57, PR_CLIENT_SUBMIT_TIME
					CreateExtendedFieldURI(PropertyTagFlagStatus, "Integer") + // 4240, PR_FLAG_STATUS
					CreateExtendedFieldURI(PropertyTagTransportMessageHeaders, "String") + // 125, PR_TRANSPORT_MESSAGE_HEADERS
				"</t:AdditionalProperties>" +
			"</m:ItemShape>" +
			"<m:ItemIds>";
	/// <summary>
	/// Closes the ItemIds list that GetItemProperties fills with one ItemId element per requested
	/// id.
	/// </summary>
	private const string TemplateGetItemPropertiesEnd =
			"</m:ItemIds>" +
		"</m:GetItem>";

	// Used to get the MIME content of messages
	private const string TemplateGetItemMimeContent =
		"<m:GetItem>" +
			"<m:ItemShape>" +
				"<t:BaseShape>IdOnly</t:BaseShape>" +
				"<t:IncludeMimeContent>true</t:IncludeMimeContent>" +
			"</m:ItemShape>" +
			"<m:ItemIds>" +
				"<t:ItemId Id=\"$\"/>" +
			"</m:ItemIds>" +
		"</m:GetItem>";

	// Used to create messages from MIME content.
	private const string TemplateCreateItemBegin =
		"<m:CreateItem MessageDisposition=\"SaveOnly\">" +
			"<m:SavedItemFolderId>" +
				"<t:FolderId Id=\"$\"/>" +
			"</m:SavedItemFolderId>" +
			"<m:Items>" +
				"<t:Message>" +
					"<t:MimeContent>";
	/// <summary>
	/// Static readonly rather than const because it calls CreateExtendedFieldURI. CreateItem
	/// replaces every "$" with one UTC timestamp, so the submit time and the delivery time are
	/// always equal. The message is stored as read through both the flags value and IsRead.
	/// </summary>
	private static readonly string TemplateCreateItemEnd =
					"</t:MimeContent>" +
					"<t:ExtendedProperty>" +
						CreateExtendedFieldURI(PropertyTagMessageFlags, "Integer") + // 3591, PR_MESSAGE_FLAGS mfRead
						"<t:Value>1</t:Value>" +
					"</t:ExtendedProperty>" +
					"<t:ExtendedProperty>" +
						CreateExtendedFieldURI(PropertyTagClientSubmitTime, "SystemTime") +
						"<t:Value>$</t:Value>" +
					"</t:ExtendedProperty>" +
					"<t:ExtendedProperty>" +
						CreateExtendedFieldURI(PropertyTagMessageDeliveryTime, "SystemTime") +
						"<t:Value>$</t:Value>" +
					"</t:ExtendedProperty>" +
					"<t:IsRead>true</t:IsRead>" +
				"</t:Message>" +
			"</m:Items>" +
		"</m:CreateItem>";

	// Used to delete items.
	private const string TemplateDeleteItem =
		"<m:DeleteItem DeleteType=\"HardDelete\">" +
			"<m:ItemIds>" +
				"<t:ItemId Id=\"$\"/>" +
			"</m:ItemIds>" +
		"</m:DeleteItem>";

	#endregion

	#region Property tags

	/// <summary>
	/// InternalReadExtendedProperty switches on these values after parsing the hex PropertyTag
	/// attribute, so each value must match the tag placed in the GetItem template.
	/// </summary>
	private const int PropertyTagEntryID = 0x0FFF; // 4095, PR_ENTRYID
	private const int PropertyTagSubject = 0x0037; // 55, PR_SUBJECT
	private const int PropertyTagInternetMessageID = 0x1035; // 4149, PR_INTERNET_MESSAGE_ID
	private const int PropertyTagSearchKey = 0x300B; // 12299, PR_SEARCH_KEY
	private const int PropertyTagLongtermEntryIDFromTable = 0x6670; // 26224, PR_LONGTERM_ENTRYID_FROM_TABLE
	private const int PropertyTagMessageFlags = 0x0E07; // 3591, PR_MESSAGE_FLAGS
	private const int PropertyTagSentMailEntryID = 0x0E0A; // 3594, PR_SENTMAIL_ENTRYID
	private const int PropertyTagLastModificationTime = 0x3008; // 12296, PR_LAST_MODIFICATION_TIME
	private const int PropertyTagMessageDeliveryTime = 0x0E06; // 3590, PR_MESSAGE_DELIVERY_TIME
	private const int PropertyTagClientSubmitTime = 0x0039; // 57, PR_CLIENT_SUBMIT_TIME
	private const int PropertyTagFlagStatus = 0x1090; // 4240, PR_FLAG_STATUS
	private const int PropertyTagTransportMessageHeaders = 0x007D; // 125, PR_TRANSPORT_MESSAGE_HEADERS
	private const int PropertyTagPrReplicaList = 0x6698; // 26264, PR_REPLICA_LIST

	private const string PropertyTypeBinary = "Binary";
	private const string PropertyTypeString = "String";
	private const string PropertyTypeInteger = "Integer";
	private const string PropertyTypeSystemTime = "SystemTime";

	#endregion

	#region Namespaces

	/// <summary>
	/// Compared with reader.NamespaceURI when matching elements; they must stay equal to the t and
	/// m prefixes declared in the envelope header.
	/// </summary>
	private static readonly string NsTypes = "http://schemas.microsoft.com/exchange/services/2006/types";
	private static readonly string NsMessages = "http://schemas.microsoft.com/exchange/services/2006/messages";

	#endregion

	public EwsClient(
		string url,
		IEwsAuthenticationHandler ewsAuthentication,
		string mailboxEmailAddress,
		bool useDelegateAccess,
		bool publicFolders,
		bool archiveMailbox,
		int timeout,
		System.Net.Security.RemoteCertificateValidationCallback serverCertificateValidationCallback,
		bool writeConnectionDebugLog,
		ConnectionMonitor connectionMonitor,
		string publicFolderHierarchyXAnchorMailbox,
		string publicFolderHierarchyXPublicFolderMailbox,
		bool isMicrosoft365,
		string autoDiscoverDomainName)
	{
		// The mailbox address may be null: then no impersonation element, no anchor header and no
		// delegate mailbox are added to requests.
		if (url == null) throw new ArgumentNullException("url");
		if (ewsAuthentication == null) throw new ArgumentNullException("ewsAuthentication");

		// The public folder and archive mailbox options are mutually exclusive.
		if (publicFolders && archiveMailbox) throw new InvalidOperationException();

		this.url = url;
		this.ewsAuthentication = ewsAuthentication;
		this._cookieContainer = new CookieContainer();
		this.mailboxEmailAddress = mailboxEmailAddress;
		this._useDelegateAccess = useDelegateAccess;
		this.publicFolders = publicFolders;
		this.archiveMailbox = archiveMailbox;
		this.timeout = timeout;
		this._serverCertificateValidationCallback = serverCertificateValidationCallback;
		this._connectionMonitor = connectionMonitor;
		this.isMicrosoft365 = isMicrosoft365;
		this.autoDiscoverDomainName = autoDiscoverDomainName;

		Logger.Info("EWS URL is $", this.url);
		Logger.Info("EWS Settings: MailboxEmailAddress=$, PublicFolders=$, Timeout=$", this.mailboxEmailAddress, this.publicFolders, this.timeout);

		StringBuilder sb = new StringBuilder();
		sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
		sb.Append("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\">");
		sb.Append("<s:Header>");
		sb.Append("<t:RequestServerVersion Version=\"Exchange2007_SP1\"/>");
		// Impersonation is put in the SOAP header only when delegate access is off; with delegate
		// access the mailbox is instead named inside each DistinguishedFolderId by
		// CreateDistinguishedFolderId.
		if ((this.mailboxEmailAddress != null) && (!this._useDelegateAccess))
		{
			sb.Append("<t:ExchangeImpersonation><t:ConnectingSID><t:PrimarySmtpAddress>" + SecurityElement.Escape(this.mailboxEmailAddress) + "</t:PrimarySmtpAddress></t:ConnectingSID></t:ExchangeImpersonation>");
		}
		sb.Append("</s:Header>");
		sb.Append("<s:Body>");
		// The header bytes are fixed for the lifetime of the client, so the impersonated mailbox
		// cannot change after construction.
		this.prepRequestHeader = Encoding.UTF8.GetBytes(sb.ToString());

		this.prepRequestFooter = Encoding.UTF8.GetBytes(@"</s:Body></s:Envelope>");

		// Same condition as the impersonation header, minus public folders, so impersonated
		// requests are routed straight to the mailbox's server.
		if (!publicFolders && (this.mailboxEmailAddress != null) && !_useDelegateAccess)
		{
			this.mailboxImpersonationRequestHeaders = new Dictionary<string, string>
			{
				{ EwsHeaderAnchorMailbox, this.mailboxEmailAddress }
			};
		}

		if (publicFolders && (publicFolderHierarchyXAnchorMailbox != null))
		{
			this.publicFolderRootRequestHeaders = new Dictionary<string, string>
			{
				{ EwsHeaderAnchorMailbox, publicFolderHierarchyXAnchorMailbox },
				{ EwsHeaderPublicFolderMailbox, publicFolderHierarchyXAnchorMailbox }
			};

			if (publicFolderHierarchyXPublicFolderMailbox != null)
			{
				// An anchor address that splits into exactly two parts at '@' yields its domain;
				// any other shape leaves the domain null, which turns off replica-list routing.
				var prefixAndDomainName = publicFolderHierarchyXAnchorMailbox.Split('@');
				if (prefixAndDomainName.Length == 2)
				{
					this.publicFolderAutoDiscoverDomainName = prefixAndDomainName[1];
				}

				this.publicFolderHierarchyRequestHeaders = new Dictionary<string, string>
				{
					{ EwsHeaderAnchorMailbox, publicFolderHierarchyXAnchorMailbox },
					{ EwsHeaderPublicFolderMailbox, publicFolderHierarchyXPublicFolderMailbox }
				};
			}
		}

		// Both maps start empty; GetRootFolderId below adds the first entry in public-folder mode.
		this.folderIdToPublicFolderMailboxIdMapping = new Dictionary<string, string>();
		this.publicFolderMailboxIdToContentRequestHeadersMapping = new Dictionary<string, IDictionary<string, string>>();

		// no exceptions until this point... so don't drop any in order to open the connection log
		if (writeConnectionDebugLog)
		{
			connlog = new DebugLog();
		}

		// The inner handler closes the connection group if the first request fails, and the outer
		// one disposes the connection log, so a failed construction leaves neither open.
		try
		{
			connectionGroupName = Guid.NewGuid().ToString();
			try
			{
				// First real request; it also checks the server version through
				// ProcessAllResponseMessages, so an unsupported server makes construction throw.
				rootFolderId = GetRootFolderId();
				Logger.Info("EWS Exchange Server Version is $", this.exchangeServerVersion);
			}
			catch
			{
				ServicePointManager.FindServicePoint(this.url, null).CloseConnectionGroup(connectionGroupName);
				connectionGroupName = null;
				throw;
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref connlog);
			throw;
		}
	}

	/// <summary>
	/// Routing headers for item requests on a public folder. Unknown folders, a missing service and
	/// a missing domain return a fresh empty dictionary that is not cached, so a later folder
	/// listing can still add a mapping. A known mailbox id is resolved once through autodiscover
	/// and the result is cached, empty when the lookup fails.
	/// </summary>
	private IDictionary<String, String> GetPublicFolderContentRequestHeaders(String folderId)
	{
		String publicFolderMailboxId;
		if (!this.folderIdToPublicFolderMailboxIdMapping.TryGetValue(folderId, out publicFolderMailboxId))
		{
			// No cache entry is made here, so the same folder is looked up again after GetFolders
			// records its mailbox id.
			return new Dictionary<String, String>();
		}

		IDictionary<String, String> requestHeaders;
		if (this.publicFolderMailboxIdToContentRequestHeadersMapping.TryGetValue(publicFolderMailboxId, out requestHeaders))
		{
			return requestHeaders;
		}

		if (ExchangeServiceHolder.Intf == null)
		{
			return new Dictionary<String, String>();
		}

		if (this.publicFolderAutoDiscoverDomainName == null)
		{
			return new Dictionary<String, String>();
		}

		requestHeaders = new Dictionary<String, String>();
		try
		{
			String smtpAddress;
			if (ExchangeServiceHolder.Intf.TryGetPublicFolderMailboxSmtpAddress(
				publicFolderMailboxId,
				this.ewsAuthentication.GetExchangeAutodiscoverCredentials(),
				this._serverCertificateValidationCallback,
				true,
				this.isMicrosoft365,
				this.autoDiscoverDomainName,
				out smtpAddress))
			{
				// Both headers carry the resolved address, matching the layout used for the root
				// headers.
				requestHeaders.Add(EwsHeaderAnchorMailbox, smtpAddress);
				requestHeaders.Add(EwsHeaderPublicFolderMailbox, smtpAddress);
			}
		}
		catch (Exception ex)
		{
			Logger.Warn("Failed to get mailbox routing information for public folder mailbox '" + publicFolderMailboxId + ".");
			Logger.ExceptionInContext("EwsInternal", ex, "GetPublicFolderContentRequestHeaders", 222);
			// The headers are cleared so that a failed lookup is cached as an empty set and is not
			// retried.
			requestHeaders.Clear();
		}

		// Reached only on a cache miss, so each mailbox id is added once; the root mailbox id may
		// already be present from GetRootFolderId.
		this.publicFolderMailboxIdToContentRequestHeadersMapping.Add(publicFolderMailboxId, requestHeaders);
		return requestHeaders;
	}

	/// <summary>
	/// Closes the pooled connections of this client's connection group and disposes the connection
	/// log.
	/// </summary>
	public void Dispose()
	{
		ServicePointManager.FindServicePoint(url, null).CloseConnectionGroup(connectionGroupName);
		connectionGroupName = null;
		DisposeHelper.DisposeAndNull(ref connlog);
	}

	public Version ExchangeServerVersion
	{
		get { return exchangeServerVersion; }
	}

	public string RootFolderId
	{
		get { return rootFolderId; }
	}

	/// <summary>
	/// Moves to the next start or end element and skips text, whitespace and other nodes; returns
	/// false at the end of the reader. Callers that need text read it with ReadString while still
	/// on the start element.
	/// </summary>
	private static bool ReadTag(XmlReader reader)
	{
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Encodes the body as UTF-8 and sends it through the stream overload, which adds the envelope
	/// and the retries.
	/// </summary>
	private void Execute(string caller, string request, bool allowXmlNormalization, IDictionary<string, string> additionalRequestHeaders, Action<XmlReader> responseCallback)
	{
		var requestArray = Encoding.UTF8.GetBytes(request);

		using (var requestStream = new MemoryStream(requestArray))
		{
			Execute(caller, requestStream, allowXmlNormalization, additionalRequestHeaders, responseCallback);
		}
	}

	/// <summary>
	/// Retries only on the transient EWS codes listed below, with a linear back-off, until the
	/// configured timeout has passed since the first attempt. Any other exception propagates at
	/// once. InternalExecute seeks the request to its start, so each retry resends the whole body.
	/// </summary>
	private void Execute(string caller, Stream request, bool allowXmlNormalization, IDictionary<string, string> additionalRequestHeaders, Action<XmlReader> responseCallback)
	{
		// Calculate the deadline an EWS error will be considered transient and we terminate the retry.
		var endDate = DateTime.UtcNow.AddMilliseconds(this.timeout);

		// Set the number of times a connection was tried already.
		var sleepCounter = 0;

		// Retry connecting to EWS as long as we are within the deadline. The deadline is based on the configured connection timeout.
		while (true)
		{
			// Gives the cancellation guard a chance to stop the loop before each attempt.
			CancellationGuard.SafeToCancel();
			// Iterate connection counter, so we can abort on a deadline and slowly retry.
			sleepCounter++;

			try
			{
				InternalExecute(caller, request, allowXmlNormalization, additionalRequestHeaders, responseCallback);
			}
			catch (ResponseException e)
			{
				// ErrorServerBusy is checked before the switch so the throttling notice appears
				// once even if the retries later succeed.
				if (e.ResponseCode == "ErrorServerBusy" && !_exchangeClientThrottlingDetectionReported)
				{
					UserMessageList.Current.Information(Strings.EwsClientAccessThrottlingDetected, false).Flags = new string[] { "BatchImportWorkerBase.TopLevelMessage" };
					_exchangeClientThrottlingDetectionReported = true;
				}

				switch (e.ResponseCode)
				{
					case "ErrorServerBusy":
					case "ErrorInsufficientResources":
					case "ErrorADUnavailable":
					case "ErrorInternalServerTransientError":
						// Retry with increasing delay until we reached the deadline.
						if (DateTime.UtcNow < endDate)
						{
							// Wait before connecting (again). The wait time increases with each iteration.
							CancellationGuard.SafeToCancel();
							// The wait grows by 200 ms per attempt and is capped at 5 s: 200, 400,
							// 600 ms and so on, reaching the cap at the 25th attempt. With a
							// timeout of 0 the deadline has already passed, so no retry happens.
							Thread.Sleep(Math.Min(sleepCounter * 200, 5000));
							continue;
						}
						break;
				}
				// Reached for non-transient codes and for transient ones past the deadline.
				throw;
			}

			// Leaves the loop after a successful attempt.
			break;
		}
	}

	/// <summary>
	/// One HTTP round trip. A WebException from any step goes to the authentication handler's
	/// ThrowEwsHttpException. A ResponseException raised from a 500 error body is not a
	/// WebException, so it passes through to the retry loop in Execute.
	/// </summary>
	private void InternalExecute(string caller, Stream request, bool allowXmlNormalization, IDictionary<string, string> additionalRequestHeaders, Action<XmlReader> responseCallback)
	{
		Logger.Info("Sending EWS Request ($)", caller);
		try
		{
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(this.url);
			CertificateValidationHelper.RegisterServerCertificateValidationCallback(webRequest, _serverCertificateValidationCallback);
			try
			{
				// Ties the request to this client's connection group, so Dispose can close it.
				webRequest.ConnectionGroupName = this.connectionGroupName;
				webRequest.Proxy = null;

				// A timeout of 0 keeps HttpWebRequest's default timeouts.
				if (this.timeout != 0)
				{
					webRequest.Timeout = this.timeout;
					webRequest.ReadWriteTimeout = this.timeout;
				}

				webRequest.UserAgent = isMicrosoft365 ? M365HttpUserAgent : HttpUserAgent;
				webRequest.Method = "POST";

				ewsAuthentication.AuthenticateEwsRequest(webRequest);

				webRequest.CookieContainer = this._cookieContainer;
				webRequest.KeepAlive = true;
				webRequest.UnsafeAuthenticatedConnectionSharing = true; // allow sharing connection between different requests from same user
				// Must equal the bytes written below: envelope header, the full request stream and
				// the footer. For example 300 + 500 + 22 gives 822. The request length is taken
				// whole, whatever its current position.
				webRequest.ContentLength = this.prepRequestHeader.Length + request.Length + this.prepRequestFooter.Length;
				webRequest.ContentType = "text/xml";
				webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				// Routing headers are optional; null sends none.
				if (additionalRequestHeaders != null)
				{
					foreach(KeyValuePair<string, string> keyValuePair in additionalRequestHeaders)
					{
						webRequest.Headers.Add(keyValuePair.Key, keyValuePair.Value);
					}
				}

				using (MonitoredStream stream = new MonitoredStream(webRequest.GetRequestStream(), _connectionMonitor))
				{
					// The log copy masks the Authorization header, so credentials are not written
					// to the log.
					if (this.connlog != null)
					{
						StringBuilder headerStringBuilder = new StringBuilder();
						foreach (String key in webRequest.Headers.AllKeys)
						{
							String value = webRequest.Headers[key];
							if (String.Compare(key, "Authorization", StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								value = "******";
							}
							headerStringBuilder.AppendLine(key + ": " + value);
						}
						var headerBytes = Encoding.ASCII.GetBytes(headerStringBuilder.ToString());
						connlog.Write(headerBytes, 0, headerBytes.Length);
						connlog.WriteCRLF();

						connlog.Write(prepRequestHeader, 0, prepRequestHeader.Length);
						// The request is rewound here, and again before the real write, because
						// logging and earlier attempts leave it at its end.
						request.Seek(0, SeekOrigin.Begin);
						StreamCopier.CopyToEnd(request, connlog.GetStream());
						connlog.Write(prepRequestFooter, 0, prepRequestFooter.Length);

						connlog.WriteCRLF();
						connlog.WriteCRLF();
						connlog.WriteCRLF();
					}

					stream.Write(prepRequestHeader, 0, prepRequestHeader.Length);
					// Rewound again after logging so the full body is sent to the server.
					request.Seek(0, SeekOrigin.Begin);
					StreamCopier.CopyToEnd(request, stream);
					stream.Write(prepRequestFooter, 0, prepRequestFooter.Length);
				}
				// Counted once per request, after the body has been written.
				if (this._connectionMonitor != null)
				{
					this._connectionMonitor.CommandsSent(1);
				}

				WebResponse response;
				try
				{
					response = webRequest.GetResponse();
				}
				catch (WebException ex)
				{
					// Turns a 500 reply with an EWS error body into a ResponseException; otherwise
					// returns, and the original WebException is rethrown.
					this.InternalHandleWebExceptionAtGetResponse(ex);
					throw;
				}
				using (response)
				{
					using (MonitoredStream stream = new MonitoredStream(response.GetResponseStream(), _connectionMonitor))
					{
						// Single pass mode...
						if (connlog == null)
						{
							InternalExecute(stream, allowXmlNormalization, responseCallback);
						}
							// Logging: need to reposition stream before parsing XML...
						else
						{
							// With logging, the response is buffered so it can be written to the
							// log and then rewound for parsing.
							using (var bufferStream = new MSMemoryStream())
							{
								byte[] headerBytes = Encoding.ASCII.GetBytes(response.Headers.ToString());
								connlog.Write(headerBytes, 0, headerBytes.Length);

								StreamCopier.CopyToEnd(stream, bufferStream);
								bufferStream.Seek(0, SeekOrigin.Begin);

								StreamCopier.CopyToEnd(bufferStream, connlog.GetStream());
								connlog.WriteCRLF();
								connlog.WriteCRLF();
								connlog.WriteCRLF();

								bufferStream.Seek(0, SeekOrigin.Begin);
								InternalExecute(bufferStream, allowXmlNormalization, responseCallback);
							}
						}
					}
				}
			}
			finally
			{
				// Runs on success and on failure, so the callback registration does not outlive
				// the request.
				CertificateValidationHelper.UnregisterServerCertificateValidationCallback(webRequest);
			}
		}
		catch (WebException ex)
		{
			ewsAuthentication.ThrowEwsHttpException(ex);
		}
	}

	/// <summary>
	/// Reads an HTTP 500 body and throws ResponseException when an element in the EWS errors
	/// namespace carries a ResponseCode. Non-HTTP failures, other status codes, unreadable bodies
	/// and bodies without a code all return quietly, so the caller rethrows the WebException. The
	/// first ResponseCode and the first Message found are kept.
	/// </summary>
	private void InternalHandleWebExceptionAtGetResponse(WebException ex)
	{
		try
		{
			HttpWebResponse webResponse = ex.Response as HttpWebResponse;
			if (webResponse == null)
			{
				return;
			}
			if (webResponse.StatusCode != HttpStatusCode.InternalServerError)
			{
				return;
			}
			using (MSMemoryStream s = new MSMemoryStream())
			{
				using (Stream errorStream = new MonitoredStream(webResponse.GetResponseStream(), _connectionMonitor))
				{
					StreamCopier.CopyToEnd(errorStream, s);
				}

				if (connlog != null)
				{
					s.Seek(0, SeekOrigin.Begin);
					StreamCopier.CopyToEnd(s, connlog.GetStream());
					connlog.WriteCRLF();
					connlog.WriteCRLF();
				}

				string responseCode = null;
				string messageText = null;
				try
				{
					s.Seek(0, SeekOrigin.Begin);

					// Parsed like the normal non-normalizing path, so the error text comes out as
					// the server sent it.
					using (XmlTextReader innerReader = new XmlTextReader(s))
					{
						// disable all workarounds -> must match stream in memory!!
						innerReader.Normalization = false;
						innerReader.DtdProcessing = DtdProcessing.Prohibit;

						// Execute the callback with a special settings-object, so that security-, validation- and schema-features are expressly disabled.
						using (XmlReader reader = XmlReader.Create(innerReader, EwsXmlReaderSettings))
						{
							while (ReadTag(reader))
							{
								if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.microsoft.com/exchange/services/2006/errors")
								{
									if (reader.LocalName == "ResponseCode")
									{
										responseCode = responseCode ?? TextNormalizer.Normalize(reader.ReadString());
									}
									else if (reader.LocalName == "Message")
									{
										messageText = messageText ?? TextNormalizer.Normalize(reader.ReadString());
									}
								}
							}
						}
					}
				}
				catch
				{
				}

				// Throw EWS exception...
				if (responseCode != null)
				{
					if (messageText == null)
					{
						// A code without a message still produces a ResponseException with this
						// default text.
						messageText = "No error message available.";
					}
					throw new ResponseException("Failure", responseCode, messageText);
				}
			}
		}
		catch (ResponseException)
		{
			// Only the ResponseException built above escapes; every other failure inside this
			// method is swallowed.
			throw;
		}
		catch { }
	}

	/// <summary>
	/// With allowXmlNormalization false, an XmlTextReader with Normalization off sits under the
	/// shared settings, so line-end and attribute normalization and character range checks are not
	/// applied and values come through as sent. GetMimeContent is the only caller that passes true.
	/// </summary>
	private static void InternalExecute(Stream stream, bool allowXmlNormalization, Action<XmlReader> responseCallback)
	{
		if (allowXmlNormalization)
		{
			using (XmlReader reader = XmlReader.Create(stream, EwsXmlReaderSettings))
			{
				responseCallback(reader);
			}
		}
		else
		{
			using (XmlTextReader inReader = new XmlTextReader(stream))
			{
				inReader.Normalization = false;
				inReader.DtdProcessing = DtdProcessing.Prohibit;

				using (XmlReader reader = XmlReader.Create(inReader, EwsXmlReaderSettings))
				{
					responseCallback(reader);
				}
			}
		}
	}

	/// <summary>
	/// Walks the whole response. It checks ServerVersionInfo wherever it appears and gives the
	/// callback a subtree reader for each response message with the given local name. Throws when
	/// no such message is found.
	/// </summary>
	private void ProcessAllResponseMessages(XmlReader reader, string localName, Action<XmlReader> processResponseMessage)
	{
		int responseMessageCount = 0;
		while (ReadTag(reader))
		{
			if (reader.NodeType == XmlNodeType.Element)
			{
				if (reader.LocalName == "ServerVersionInfo" && reader.NamespaceURI == NsTypes)
				{
					string versionString = reader.GetAttribute("Version");
					if (versionString == null)
					{
						// A ServerVersionInfo element without a Version attribute is treated as a
						// server older than supported.
						throw new VersionTooOldException();
					}
					exchangeServerVersion = new Version(
						int.Parse(reader.GetAttribute("MajorVersion")),
						int.Parse(reader.GetAttribute("MinorVersion")),
						int.Parse(reader.GetAttribute("MajorBuildNumber")),
						int.Parse(reader.GetAttribute("MinorBuildNumber")));

					// From major 15 on, major.minor must be listed: 15.1 passes, minor 20 prints
					// as "15.20" and passes, and 15.3 throws VersionTooNewException. Below 15, the
					// Version name must be one of the four listed, otherwise it throws.
					if (exchangeServerVersion.Major >= 15)
					{
						var majorMinorVersion = exchangeServerVersion.Major.ToString(CultureInfo.InvariantCulture) + "." + exchangeServerVersion.Minor.ToString(CultureInfo.InvariantCulture);
						if (majorMinorVersion != "15.0" && majorMinorVersion != "15.1" && majorMinorVersion != "15.20" && majorMinorVersion != "15.21" && majorMinorVersion != "15.2")
						{
							throw new VersionTooNewException(exchangeServerVersion.ToString());
						}
					}
					else if (versionString != "Exchange2007_SP1" && versionString != "Exchange2010" && versionString != "Exchange2010_SP1" && versionString != "Exchange2010_SP2")
					{
						throw new VersionTooNewException(versionString);
					}
				}
				else if (reader.LocalName == localName && reader.NamespaceURI == NsMessages)
				{
					using (XmlReader subTreeReader = reader.ReadSubtree())
					{
						// Moves the subtree reader onto the response message element itself, so
						// callbacks can read its ResponseClass attribute. Disposing the subtree
						// skips whatever a callback left unread.
						ReadTag(subTreeReader);
						processResponseMessage(subTreeReader);
						responseMessageCount++;
					}
				}
			}
		}
		if (responseMessageCount == 0)
		{
			throw new Exception("No response messages found in XML response.");
		}
	}

	/// <summary>
	/// Public folders are walked one level at a time with recursive shallow listings; a mailbox is
	/// listed in one deep traversal. The recursion yields a depth-first list with each parent
	/// before its children.
	/// </summary>
	public List<FolderInfo> GetFolders(string parentFolderId)
	{
		if (publicFolders)
		{
			List<FolderInfo> list = new List<FolderInfo>();
			// The path string is used only for log messages.
			InternalGetFoldersRecurse(list, parentFolderId, "(Root Folder)");
			return list;
		}
		return InternalGetFolders(parentFolderId, true);
	}

	private void InternalGetFoldersRecurse(List<FolderInfo> list, string parentFolderId, string parentFolderPath)
	{
		Logger.Info("Retrieving subfolders of '$'...", parentFolderPath);
		foreach (FolderInfo folder in InternalGetFolders(parentFolderId, false))
		{
			list.Add(folder);
			// Child paths are built from encoded display names for logging, for example "(Root
			// Folder)/Sales/2024".
			InternalGetFoldersRecurse(list, folder.FolderId, parentFolderPath + "/" + FolderPathHelper.EncodePart(folder.DisplayName));
		}
	}

	/// <summary>
	/// Pages through all folders 250 at a time, feeding each response's IndexedPagingOffset into
	/// the next request until IncludesLastItemInRange is true. For 600 folders the offsets are 0,
	/// 250 and 500.
	/// </summary>
	private List<FolderInfo> InternalGetFolders(string parentFolderId, bool deepTraversal)
	{
		List<FolderInfo> folders = new List<FolderInfo>();

		int lastFolderOffset = 0;
		bool includesLastItemInRange = false;

		while (!includesLastItemInRange)
		{
			folders.AddRange(InternalGetFolders(parentFolderId, deepTraversal, lastFolderOffset, 250, out lastFolderOffset, out includesLastItemInRange));
		}
		return folders;
	}

	/// <summary>
	/// Fetches one page. Throws UnexpectedFormatException when the RootFolder paging attributes are
	/// missing or IncludesLastItemInRange is neither "true" nor "false".
	/// </summary>
	private List<FolderInfo> InternalGetFolders(string parentFolderId, bool deepTraversal, int offset, int maxEntriesReturned, out int indexedPagingOffset, out bool includesLastItemInRange)
	{
		CancellationGuard.SafeToCancel();

		List<FolderInfo> list = new List<FolderInfo>();

		int? indexedPagingOffset_ = null;
		bool? includesLastItemInRange_ = null;

		string query = TemplateGetFolders.
			Replace("{traversal}", deepTraversal ? "Deep" : "Shallow").
			Replace("{offset}", offset.ToString()).
			Replace("{maxEntriesReturned}", maxEntriesReturned.ToString()).
			Replace("{parentFolderId}", parentFolderId).
			Replace("{prReplicaListProperty}", publicFolders && publicFolderAutoDiscoverDomainName != null ? TemplateGetFolderExtendedPropertyPrReplicaList : "");

		Execute(nameof(InternalGetFolders), query, false, publicFolders ? publicFolderHierarchyRequestHeaders : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "FindFolderResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);

				while (ReadTag(reader))
				{
					// support for indexed views: additional information about the entire collection...
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "RootFolder" && reader.NamespaceURI == NsMessages)
					{
						indexedPagingOffset_ = TextNormalizer.ToInt32(reader.GetAttribute("IndexedPagingOffset"));
						string includesLastItemInRange_str = reader.GetAttribute("IncludesLastItemInRange");
						if (includesLastItemInRange_str == "true")
						{
							includesLastItemInRange_ = true;
						}
						else if (includesLastItemInRange_str == "false")
						{
							includesLastItemInRange_ = false;
						}
					}
					else if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
					{
						string messageType = reader.LocalName;
						// Only these five folder element types become FolderInfo entries; other
						// elements in the types namespace are passed over.
						if (messageType == "Folder" || messageType == "CalendarFolder" || messageType == "ContactsFolder" || messageType == "SearchFolder" || messageType == "TasksFolder")
						{
							FolderInfo info = new FolderInfo();
							info.XmlElementName = messageType;
							list.Add(info);

							string replicaList = null;

							// Reads the folder's children up to its own end element, so properties
							// do not spill into the next folder.
							while (ReadTag(reader))
							{
								if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == messageType && reader.NamespaceURI == NsTypes)
								{
									break;
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
								{
									switch (reader.LocalName)
									{
										case "FolderId":
											info.FolderId = reader.GetAttribute("Id");
											break;
										case "ParentFolderId":
											info.ParentFolderId = deepTraversal ? reader.GetAttribute("Id") : parentFolderId;
											break;
										case "FolderClass":
											info.FolderClass = reader.ReadString();
											break;
										case "DisplayName":
											info.DisplayName = reader.ReadString();
											break;
										case "ExtendedProperty":
											Int32 propertyTag;
											String propertyValue;
											InternalReadExtendedProperty(reader, out propertyTag, out propertyValue);
											if (propertyTag == PropertyTagPrReplicaList)
											{
												// The base64 value is decoded, its first 36 bytes
												// are read as ASCII and the domain is appended after
												// '@' to form the mailbox id used for routing.
												var replicaListByteArray = Convert.FromBase64String(propertyValue);
												replicaList = Encoding.ASCII.GetString(replicaListByteArray, 0, 36);
												replicaList = replicaList + "@" + this.publicFolderAutoDiscoverDomainName;
											}
											break;
									}
								}
							}

							// Only the first mailbox id seen for a folder is kept.
							if (publicFolders && replicaList != null && !folderIdToPublicFolderMailboxIdMapping.ContainsKey(info.FolderId))
							{
								folderIdToPublicFolderMailboxIdMapping.Add(info.FolderId, replicaList);
							}

							// folders without a usable name are rejected
							if (String.IsNullOrWhiteSpace(info.DisplayName))
							{
								// The exception escapes Execute and aborts the whole listing, not
								// just this folder.
								throw new MailboxException(Strings.EwsInvalidFolderName(info.FolderId));
							}
						}
					}
				}
			});
		});

		// Both paging attributes are required; without them the caller's paging loop could not
		// decide whether to continue.
		if (indexedPagingOffset_ == null || includesLastItemInRange_ == null)
		{
			throw new UnexpectedFormatException();
		}
		indexedPagingOffset = indexedPagingOffset_.Value;
		includesLastItemInRange = includesLastItemInRange_.Value;
		return list;
	}

	/// <summary>
	/// Resolves several distinguished folder names in one GetFolder request. Response messages
	/// whose class is not Success are skipped without error, so the list can be shorter than the
	/// input; order follows the response messages.
	/// </summary>
	public List<string> GetSpecialFolderIds(params string[] distinguishedFolderIds)
	{
		StringBuilder sb = new StringBuilder(TemplateGetSpecialFolderIdsBegin);
		foreach (string distinguishedFolderId in distinguishedFolderIds)
		{
			sb.Append(CreateDistinguishedFolderId(distinguishedFolderId));
		}
		sb.Append(TemplateGetSpecialFolderIdsEnd);

		List<string> folderIds = new List<string>();
		Execute(nameof(GetSpecialFolderIds), sb.ToString(), false, this.publicFolders ? this.publicFolderRootRequestHeaders : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "GetFolderResponseMessage", delegate (XmlReader reader)
			{
				if (reader.GetAttribute("ResponseClass") == "Success")
				{
					while (ReadTag(reader))
					{
						if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes && reader.LocalName == "FolderId")
						{
							folderIds.Add(reader.GetAttribute("Id"));
						}
					}
				}
			});
		});
		return folderIds;
	}

	/// <summary>
	/// Picks the distinguished root for the mode, returns its id and records the server version. In
	/// public-folder mode it also maps the root's mailbox id to the configured root headers, so
	/// item calls on root-mailbox folders reuse them without autodiscover.
	/// </summary>
	string GetRootFolderId()
	{
		// Public folders use publicfoldersroot, archive mode uses archivemsgfolderroot, and any
		// other mode uses msgfolderroot; the constructor forbids having both flags.
		String distinguishedFolderId = publicFolders ? "publicfoldersroot" : (archiveMailbox ? "archivemsgfolderroot" : "msgfolderroot");
		string result = null;

		string query = TemplateGetMsgFolderRootId
			.Replace("$", CreateDistinguishedFolderId(distinguishedFolderId))
			.Replace("{prReplicaListProperty}", publicFolders && publicFolderAutoDiscoverDomainName != null ? TemplateGetFolderExtendedPropertyPrReplicaList : "");

		Execute(nameof(GetRootFolderId), query, false, this.publicFolders ? this.publicFolderRootRequestHeaders : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "GetFolderResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);
				string replicaList = null;

				while (ReadTag(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
					{
						switch (reader.LocalName)
						{
							case "FolderId":
								result = reader.GetAttribute("Id");
								break;
							case "ExtendedProperty":
								InternalReadExtendedProperty(reader, out int propertyTag, out string propertyValue);
								if (propertyTag == PropertyTagPrReplicaList)
								{
									var replicaListByteArray = Convert.FromBase64String(propertyValue);
									replicaList = Encoding.ASCII.GetString(replicaListByteArray, 0, 36);
									replicaList = replicaList + "@" + this.publicFolderAutoDiscoverDomainName;
								}

								break;
						}
					}
				}

				if (publicFolders && replicaList != null && result != null && !folderIdToPublicFolderMailboxIdMapping.ContainsKey(result))
				{
					folderIdToPublicFolderMailboxIdMapping.Add(result, replicaList);
					publicFolderMailboxIdToContentRequestHeadersMapping.Add(replicaList, this.publicFolderRootRequestHeaders);
				}
			});
		});
		return result;
	}

	/// <summary>
	/// Finds a direct child by display name, with a full-string, case-insensitive match. Returns
	/// the first FolderId in the response, or null when there is no match.
	/// </summary>
	public string GetFolderId(string parentFolderId, string folderDisplayName)
	{
		string result = null;

		string query = TemplateGetFolderId
			.Replace("{parentFolderId}", parentFolderId)
			.Replace("{folderDisplayName}", SecurityElement.Escape(folderDisplayName));

		Execute(nameof(GetFolderId), query, false, publicFolders ? publicFolderHierarchyRequestHeaders : mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "FindFolderResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);

				while (ReadTag(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
					{
						if (reader.LocalName == "FolderId")
						{
							result = reader.GetAttribute("Id");
							// Returning from the callback ends this response message;
							// ProcessAllResponseMessages skips the rest of the subtree.
							return; // only return the first one.
						}
					}
				}
			});
		});
		return result;
	}

	/// <summary>
	/// Creates a child folder with the given escaped display name and returns the first FolderId in
	/// the response, or null if none is present.
	/// </summary>
	public string CreateFolder(string parentFolderId, string folderDisplayName)
	{
		string result = null;

		string query = TemplateCreateFolder
			.Replace("{parentFolderId}", parentFolderId)
			.Replace("{folderDisplayName}", SecurityElement.Escape(folderDisplayName));

		Execute(nameof(CreateFolder), query, false, publicFolders ? publicFolderHierarchyRequestHeaders : mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "CreateFolderResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);

				while (ReadTag(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
					{
						if (reader.LocalName == "FolderId")
						{
							result = reader.GetAttribute("Id");
							return; // only return the first one.
						}
					}
				}
			});
		});
		return result;
	}

	/// <summary>
	/// Fetches one page of items, using the same paging contract as folder listing: the caller
	/// repeats with the returned offset until includesLastItemInRange is true. Public-folder
	/// requests get per-folder routing headers through GetPublicFolderContentRequestHeaders.
	/// </summary>
	public List<ItemSummary> GetFolderItems(string parentFolderId, int offset, int maxEntriesReturned, out int indexedPagingOffset, out bool includesLastItemInRange)
	{
		CancellationGuard.SafeToCancel();

		List<ItemSummary> list = new List<ItemSummary>();

		int? indexedPagingOffset_ = null;
		bool? includesLastItemInRange_ = null;

		string query = TemplateGetFolderItems.
			Replace("{offset}", offset.ToString()).
			Replace("{maxEntriesReturned}", maxEntriesReturned.ToString()).
			Replace("{parentFolderId}", parentFolderId);

		Execute("GetFolderItemIds", query, false, publicFolders ? GetPublicFolderContentRequestHeaders(parentFolderId) : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "FindItemResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);

				while (ReadTag(reader))
				{
					// support for indexed views: additional information about the entire collection...
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "RootFolder" && reader.NamespaceURI == NsMessages)
					{
						indexedPagingOffset_ = TextNormalizer.ToInt32(reader.GetAttribute("IndexedPagingOffset"));
						string includesLastItemInRange_str = reader.GetAttribute("IncludesLastItemInRange");
						if (includesLastItemInRange_str == "true")
						{
							includesLastItemInRange_ = true;
						}
						else if (includesLastItemInRange_str == "false")
						{
							includesLastItemInRange_ = false;
						}

						// Nested subtree readers confine parsing to RootFolder, then Items, then
						// each single item, so properties of one item cannot be assigned to the
						// next.
						using (XmlReader rootFolderReader = reader.ReadSubtree())
						{
							if (!ReadTag(rootFolderReader) || rootFolderReader.NodeType != XmlNodeType.Element || rootFolderReader.LocalName != "RootFolder" || rootFolderReader.NamespaceURI != NsMessages)
							{
								throw new Exception("Internal EWS XML parser error: RootFolder element not found in subtree.");
							}
							while (ReadTag(rootFolderReader))
							{
								if (rootFolderReader.NodeType == XmlNodeType.Element)
								{
									if (rootFolderReader.LocalName == "Items" && rootFolderReader.NamespaceURI == NsTypes)
									{
										using (XmlReader itemsReader = rootFolderReader.ReadSubtree())
										{
											if (!ReadTag(itemsReader) || itemsReader.NodeType != XmlNodeType.Element || itemsReader.LocalName != "Items" || itemsReader.NamespaceURI != NsTypes)
											{
												throw new Exception("Internal EWS XML parser error: Items element not found in subtree.");
											}
											while (ReadTag(itemsReader))
											{
												if (itemsReader.NodeType == XmlNodeType.Element)
												{
													using (XmlReader itemReader = itemsReader.ReadSubtree())
													{
														string itemId = null;
														DateTime? lastModificationTime = null;
														// IsRead defaults to true when the item carries no
														// IsRead element; a value other than "true" or
														// "false" throws.
														bool isRead = true;
														string itemClass = null;

														while (ReadTag(itemReader))
														{
															if (itemReader.NodeType == XmlNodeType.Element)
															{
																string propertyName = itemReader.LocalName;
																switch (propertyName)
																{
																	case "ItemClass":
																		itemClass = itemReader.ReadString();
																		break;
																	case "ItemId":
																		itemId = itemReader.GetAttribute("Id");
																		break;
																	case "LastModifiedTime":
																		string enc = TextNormalizer.Normalize(itemReader.ReadString());
																		// Parsed as UTC, so the value compares directly with
																		// the UTC timestamps used elsewhere.
																		lastModificationTime = XmlConvert.ToDateTime(enc, XmlDateTimeSerializationMode.Utc);
																		break;
																	case "IsRead":
																		string encrf = TextNormalizer.Normalize(itemReader.ReadString());
																		switch (encrf)
																		{
																			case "true":
																				isRead = true;
																				break;
																			case "false":
																				isRead = false;
																				break;
																			default:
																				throw new Exception("Unparsable IsRead property value.");
																		}
																		break;
																}
															}
														}

														// If an item without an item ID or last modification time is found, throw an exception.
														if (itemId == null)
														{
															throw new Exception("ItemId XML element not found.");
														}
														if (lastModificationTime == null)
														{
															throw new Exception("ExtendedProperty (PidTagLastModificationTime) XML element not found.");
														}

														list.Add(new ItemSummary(itemId, itemClass, lastModificationTime.Value, isRead));
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			});
		});

		if (indexedPagingOffset_ == null || includesLastItemInRange_ == null)
		{
			throw new UnexpectedFormatException();
		}
		indexedPagingOffset = indexedPagingOffset_.Value;
		includesLastItemInRange = includesLastItemInRange_.Value;
		return list;
	}

	/// <summary>
	/// Fetches the extended properties of many items in one GetItem request. Any unsuccessful
	/// response message throws and aborts the batch. Results follow response order, one per item
	/// element.
	/// </summary>
	public List<ItemProperties> GetItemProperties(string parentFolderId, string[] itemIds)
	{
		StringBuilder sb = new StringBuilder(TemplateGetItemPropertiesBegin);
		foreach (string itemId in itemIds)
		{
			sb.Append(CreateItemId(itemId));
		}
		sb.Append(TemplateGetItemPropertiesEnd);

		List<ItemProperties> result = new List<ItemProperties>();
		Execute(nameof(GetItemProperties),sb.ToString(), false, publicFolders ? GetPublicFolderContentRequestHeaders(parentFolderId) : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "GetItemResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);
				ItemProperties properties = null;

				while (ReadTag(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
					{
						switch (reader.LocalName)
						{
							case "Item":
							case "Message":
							case "MeetingMessage":
							case "MeetingRequest":
							case "MeetingResponse":
							case "MeetingCancellation":
							case "PostItem":
								// Each item element starts a new entry; ItemId and
								// ExtendedProperty elements attach to the most recent one and are
								// ignored before the first.
								properties = new ItemProperties();
								result.Add(properties);
								break;
							case "ItemId":
								if (properties != null)
								{
									properties.ItemId = reader.GetAttribute("Id");
								}
								break;
							case "ExtendedProperty":
								if (properties != null)
								{
									InternalReadExtendedProperty(reader, properties);
								}
								break;
						}
					}
				}
			});
		});

		return result;
	}

	/// <summary>
	/// The reader must sit on an ExtendedProperty start element and is left on its end element. The
	/// tag is parsed from "0x" hex, for example "0x0037" gives 55. A tag without the prefix stays
	/// -1. Returns true only when a tag was found; the value is the text of the last Value element,
	/// or null.
	/// </summary>
	private static bool InternalReadExtendedProperty(XmlReader reader, out int propertyTag, out string propertyValue)
	{
		if (reader.NodeType != XmlNodeType.Element || reader.NamespaceURI != NsTypes || reader.LocalName != "ExtendedProperty")
		{
			throw new InvalidOperationException("XmlReader not on ExtendedProperty.");
		}

		propertyTag = -1;
		propertyValue = null;

		while (ReadTag(reader))
		{
			if (reader.NodeType == XmlNodeType.EndElement && reader.NamespaceURI == NsTypes && reader.LocalName == "ExtendedProperty")
			{
				return propertyTag != -1;
			}
			if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
			{
				if (reader.LocalName == "ExtendedFieldURI")
				{
					string s = reader.GetAttribute("PropertyTag");
					if (s.Length >= 3 && s.StartsWith("0x", StringComparison.Ordinal))
					{
						propertyTag = int.Parse(s.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
					}
				}
				else if (reader.LocalName == "Value")
				{
					propertyValue = TextNormalizer.Normalize(reader.ReadString());
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Copies one extended property into the matching ItemProperties field; unknown tags and
	/// missing values are ignored. Time values are parsed as UTC.
	/// </summary>
	private static void InternalReadExtendedProperty(XmlReader reader, ItemProperties item)
	{
		if (InternalReadExtendedProperty(reader, out var propertyTag, out var propertyValue) && propertyValue != null)
		{
			switch (propertyTag)
			{
				case PropertyTagEntryID:
					item.EntryID = propertyValue;
					break;
				case PropertyTagSubject:
					item.Subject = propertyValue;
					break;
				case PropertyTagInternetMessageID:
					item.InternetMessageID = propertyValue;
					break;
				case PropertyTagSearchKey:
					item.SearchKey = propertyValue;
					break;
				case PropertyTagLongtermEntryIDFromTable:
					item.LongtermEntryIDFromTable = propertyValue;
					break;
				case PropertyTagSentMailEntryID:
					item.SentMailEntryID = propertyValue;
					break;
				case PropertyTagLastModificationTime:
					item.LastModificationTime = XmlConvert.ToDateTime(propertyValue, XmlDateTimeSerializationMode.Utc);
					break;
				case PropertyTagMessageDeliveryTime:
					item.MessageDeliveryTime = XmlConvert.ToDateTime(propertyValue, XmlDateTimeSerializationMode.Utc);
					break;
				case PropertyTagClientSubmitTime:
					item.ClientSubmitTime = XmlConvert.ToDateTime(propertyValue, XmlDateTimeSerializationMode.Utc);
					break;
				case PropertyTagFlagStatus:
					item.FlagStatus = int.Parse(propertyValue);
					break;
				case PropertyTagTransportMessageHeaders:
					item.TransportMessageHeaders = propertyValue;
					break;
			}
		}
	}

	/// <summary>
	/// Requests the MIME content with normalization allowed and decodes the base64 straight into
	/// the caller's stream in 4096-byte chunks. Returns false when the response has no MimeContent
	/// element.
	/// </summary>
	public bool GetMimeContent(string parentFolderId, string itemId, Stream stream)
	{
		bool result = false;

		Execute(nameof(GetMimeContent), TemplateGetItemMimeContent.Replace("$", itemId), true, publicFolders ? GetPublicFolderContentRequestHeaders(parentFolderId) : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
		{
			ProcessAllResponseMessages(outerReader, "GetItemResponseMessage", delegate (XmlReader reader)
			{
				ResponseException.ThrowIfNoSuccess(reader);

				while (ReadTag(reader))
				{
					if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes && reader.LocalName == "MimeContent")
					{
						byte[] buffer = new byte[4096];
						int readBytes;
						while ((readBytes = reader.ReadElementContentAsBase64(buffer, 0, buffer.Length)) > 0)
						{
							stream.Write(buffer, 0, readBytes);
						}
						result = true;
						return; // only return the first one...
					}
				}
			});
		});

		return result;
	}

	/// <summary>
	/// Builds the whole CreateItem body in memory: template start, the message base64-encoded
	/// without line breaks, and template end with the timestamp. Returns the first ItemId in the
	/// response, or null.
	/// </summary>
	public string CreateItem(string parentFolderId, Stream stream, DateTime dateTimeUtc)
	{
		int streamLen = (int)stream.Length;

		// Base64 length is 4 characters per full 3 bytes plus 4 for a partial group: 9 bytes give
		// 12 characters and 10 bytes give 16. This only presizes the buffer.
		int base64Len = streamLen / 3 * 4;
		base64Len += (streamLen % 3) != 0 ? 4 : 0;

		var pre = Encoding.ASCII.GetBytes(TemplateCreateItemBegin.
			Replace("$", parentFolderId));
		var post = Encoding.ASCII.GetBytes(TemplateCreateItemEnd.
			Replace("$", XmlConvert.ToString(dateTimeUtc, XmlDateTimeSerializationMode.Utc)));

		using (MSMemoryStream requestStream = new MSMemoryStream(pre.Length + base64Len + post.Length))
		{
			requestStream.Write(pre, 0, pre.Length);

			// The source is rewound so the full message is encoded whatever its current position.
			stream.Seek(0, SeekOrigin.Begin);
			Base64Encoder.DirectEncodeWithoutCRLF(stream, requestStream);

			requestStream.Write(post, 0, post.Length);

			string result = null;

			Execute(nameof(CreateItem), requestStream, false, publicFolders ? GetPublicFolderContentRequestHeaders(parentFolderId) : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
			{
				ProcessAllResponseMessages(outerReader, "CreateItemResponseMessage", delegate (XmlReader reader)
				{
					ResponseException.ThrowIfNoSuccess(reader);

					while (ReadTag(reader))
					{
						if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == NsTypes)
						{
							if (reader.LocalName == "ItemId")
							{
								result = reader.GetAttribute("Id");
								return; // only return the first one.
							}
						}
					}
				});
			});
			return result;
		}
	}

	/// <summary>
	/// Hard-deletes one item. Returns false when the server reports ErrorItemNotFound, which is not
	/// in Execute's transient list and so is not retried; any other error propagates.
	/// </summary>
	public bool DeleteItem(string parentFolderId, string itemId)
	{
		try
		{
			Execute(nameof(DeleteItem), TemplateDeleteItem.
				Replace("$", itemId), false, publicFolders ? GetPublicFolderContentRequestHeaders(parentFolderId) : this.mailboxImpersonationRequestHeaders, delegate (XmlReader outerReader)
			{
				ProcessAllResponseMessages(outerReader, "DeleteItemResponseMessage", delegate (XmlReader reader)
				{
					ResponseException.ThrowIfNoSuccess(reader);
				});
			});
			return true;
		}
		catch (ResponseException ex)
		{
			if (ex.ResponseCode == "ErrorItemNotFound")
			{
				return false;
			}
			throw;
		}
	}

	/// <summary>
	/// Under delegate access the target mailbox is named inside each distinguished folder id,
	/// because the SOAP header then has no impersonation element.
	/// </summary>
	private string CreateDistinguishedFolderId(string id)
	{
		if (!publicFolders && mailboxEmailAddress != null && _useDelegateAccess)
		{
			return "<t:DistinguishedFolderId Id=\"" + id + "\"><t:Mailbox><t:EmailAddress>" + SecurityElement.Escape(mailboxEmailAddress) + "</t:EmailAddress></t:Mailbox></t:DistinguishedFolderId>";
		}
		return "<t:DistinguishedFolderId Id=\"" + id + "\"/>";
	}

	/// <summary>
	/// Formats the tag as four uppercase hex digits after "0x": 0x37 gives "0x0037" and 0x6698
	/// gives "0x6698".
	/// </summary>
	private static string CreateExtendedFieldURI(int propertyTag, string propertyType)
	{
		return
			"<t:ExtendedFieldURI PropertyTag=\"0x" + propertyTag.ToString("X4") + "\" PropertyType=\"" + propertyType + "\"/>";
	}

	private static string CreateItemId(string itemId)
	{
		return "<t:ItemId Id=\"" + itemId + "\"/>";
	}
}
