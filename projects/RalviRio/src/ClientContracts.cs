/*
 * Declares the contracts shared across the client: settings and authentication interfaces for
 * IMAP, EWS and Graph connections, the IMessageStore abstraction that every mailbox or export
 * target implements, the MAPI provider surface, and small UI and console hooks. The settings
 * interfaces form a hierarchy with IConnectionSettings at the root, so any account, EWS or Graph
 * settings object also carries host, credentials, timeout, certificate checks and a MailboxCache.
 * Most members are declarations only; behaviour lives in the implementing classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Both cut-off bounds are nullable and each has a companion string property, so a filter can hold
/// a fixed date, a variable, both, or neither.
/// </summary>
internal interface ICutOffMailFilter
{
    bool ExcludeUnRead { get; set; }
    /// <summary>
    /// Get-only, unlike ExcludeUnRead, so an implementation can report that the unread option does
    /// not apply while still accepting a value for it.
    /// </summary>
    bool ExcludeUnReadSupported { get; }
    DateTime? CutOffDate { get; set; }
    string CutOffDateVariable { get; set; }
    DateTime? CutOffBeforeDate { get; set; }
    string CutOffBeforeDateVariable { get; set; }
}

internal interface ISourceFolderFilter
{
    /// <summary>
    /// The include and exclude lists are get-only references, so callers change the filter by
    /// adding to or removing from these lists, not by replacing them.
    /// </summary>
    List<string> IncludeSourceFolders { get; }
    List<string> ExcludeSourceFolders { get; }
    bool DisableAutoExcludeSourceFolders { get; set; }
    string AutoExcludedSourceFolders { get; }
}

internal interface ITimeoutSettings
{
    int Timeout { get; set; }
}

internal enum MailboxKind
{
    None,
    PublicFolders,
    ArchiveMailbox
}

internal interface IEwsAuthenticationHandler
{
    string MailboxCacheIdentifierPrefix { get; }
    void AuthenticateEwsRequest(System.Net.HttpWebRequest request);
    Microsoft.Exchange.WebServices.Data.ExchangeCredentials GetExchangeAutodiscoverCredentials();
    void ThrowEwsHttpException(System.Net.WebException ex);
}

internal interface IHttpRequestInfo
{
    IReadOnlyDictionary<String, String> Headers { get; }
    String Method { get; }
    String RequestUri { get; }
    /// <summary>
    /// The returned response is IDisposable, so the caller owns it and should dispose it after
    /// reading status, headers and body.
    /// </summary>
    IHttpResponse GetResponse();
}

internal interface IHttpResponse : IDisposable
{
    System.Net.HttpStatusCode StatusCode { get; }
    String StatusDescription { get; }
    Dictionary<string, string> Headers { get; }

    /// <summary>
    /// Copies the response body into a stream the caller supplies, so the caller chooses where the
    /// body goes and keeps ownership of that stream.
    /// </summary>
    void FillResponseStream(Stream stream);
}

internal interface IGraphAuthentication
{
    /// <summary>
    /// Extra headers come as a params array of key/value tuples, so a call may pass none, one or
    /// several after the accept header.
    /// </summary>
    IHttpRequestInfo GetAuthenticatedGraphRequest(String requestUri, string method, string acceptHeader, params (string key, string value)[] additionalheaders);
    string AuthorityBaseUrl { get; }
    string GraphApiBaseUrl { get; }
    string GraphApiScope { get; }

    int Timeout { get; }
}

internal interface IImapAuthentication
{
    void Validate();
    void Login(Rebex.Net.Imap imap);
    string RalviRioCachePrefix();
}

internal enum ImapProviderType
{
    Generic,
    Gmail,
    GoogleMailLegacy,
    OutlookCom,
    M365
}

internal interface ISignatureVerifier
{
    bool GetSignatureCheckIsActive();
    void CheckSignature(MailboxMessageInfo mailInfo);
    String GetPublicKeyHash();
}

internal static class MediaTypes
{
    public const String Json = "application/json";
    /// <summary>
    /// Two media types joined by a comma, the form an HTTP Accept header takes for listing several
    /// acceptable types.
    /// </summary>
    public const String Stream = "application/octet-stream,application/json";
}

internal interface IConnectionSettings
{
    string Host { get; }
    string Protocol { get; }
    string UserName { get; }
    string Password { get; }
    int Timeout { get; set; }
    bool WriteConnectionDebugLog { get; }
    System.Net.Security.RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }
    Rebex.Net.ICertificateVerifier CertificateVerifier { get; }
    MailboxCache MailboxCache { get; }
}

internal interface IAccountSettings : IConnectionSettings
{
    ImapProviderType MailboxType { get; }
    IImapAuthentication CreateAuthentication();
}

/// <summary>
/// IConnectionSettings is listed again although IAccountSettings already inherits it; the members
/// are the same either way.
/// </summary>
internal interface ICredentialAccount : IAccountSettings, IConnectionSettings
{
    long? CredentialId { get; }
    string Mailbox { get; }
}

internal interface IHttpMailboxSettings : IConnectionSettings
{
    string HttpMailbox { get; }
}

internal interface IEwsMailboxSettings : IHttpMailboxSettings, IConnectionSettings
{
    IEwsAuthenticationHandler EwsAuthentication { get; }
    bool UseExchangeAutodiscoverV2 { get; }
    string AutoDiscoverV2UrlTemplate { get; }
    string AutoDiscoverDomainName { get; }
    bool PublicFolders { get; }
    bool ArchiveMailbox { get; }
    bool IsMicrosoft365 { get; }
    string GetEmailAddressForAutoDiscover();
}

internal interface IGraphMailboxSettings : IConnectionSettings
{
    long? CredentialId { get; }
    Credential Credential { get; }
    EndpointRegistry.CloudEnvironment Environment { get; }
    IGraphAuthentication GraphAuthentication { get; }
    string Mailbox { get; }
}

internal static class KerioImapConstants
{
    public const String KerioImapMasterUserName = "{0FA15A82-A5FF-409E-BCAC-484571B96578}";
}

/// <summary>
/// Values are distinct powers of two so they combine with | and are tested with &amp;; for example
/// 1 | 8 = 9 means RandomAccess and Purge.
/// </summary>
[Flags]
public enum StoreCapabilities
{
    None = 0,
    RandomAccess = 1,
    InboxFolderDetection = 2,
    MapiBased = 4,
    Purge = 8,
    StoreHints = 16,
    ReadOnlyFolders = 32
}

internal enum MailClientType
{
    Thunderbird,
    SeaMonkey,
    SingleMboxFile
}

public delegate Boolean MessageEnumProgressCallback(Int32 progressTotal);

/// <summary>
/// SelectFolder sets the folder that later CreateMessage calls write into. EnumMessages takes a
/// progress callback and returns an Int32, and NextMessage returns a single MailboxMessageInfo per
/// call.
/// </summary>
public interface IMessageStore : IDisposable
{
    StoreCapabilities SupportMask { get; }

    Boolean IsReady { get; }

    FolderNode GetFolders();
    Object CreateFolder(Object parentKey, String name);
    void SelectFolder(Object key);

    Boolean IsReadOnlyFolder { get; }
    void CreateMessage(Stream stream, DateTime? internalDate);

    Int32 EnumMessages(MessageEnumProgressCallback callback);
    MailboxMessageInfo NextMessage();

    void GetMessage(Object key, Stream stream);
    void DeleteMessage(Object key);

    void SetMessageStoreHint(Object key, string storeHint);

    void Purge();

    void CancelAsync();
}

internal static class MapiConstants
{
    /// <summary>
    /// Bit flags: test them with a bitwise AND against a flags value, for example (flags &amp;
    /// MSGFLAG_READ) != 0 for a read message.
    /// </summary>
    public const int STORE_PUBLIC_FOLDERS = 0x00004000;
    public const int MSGFLAG_READ = 0x00000001;
}

internal enum RpcMessageKind
{
    CALL,
    RESULT,
    EXCEPTION
}

internal interface IArchiveTransport
{
    int Connect();
    void Close();

    void Send(FieldArchive archive);
    FieldArchive Recv();

    bool IsConnected { get; }

    void SetData(System.IO.Stream stream);
    System.IO.Stream GetData();
}

internal enum RalviRioFolderType
{
    msfNone = 0,
    msfInbox = 1,
    msfWastebasket = 2,
    msfOutbox = 3,
    msfSentMail = 4,
    msfDrafts = 5,
    msfAppointment = 6,
    msfContact = 7,
    msfJournal = 8,
    msfNote = 9,
    msfTask = 10,
    msfConflicts = 11,
    msfSyncIssues = 12,
    msfLocalFailures = 13,
    msfServerFailures = 14,
    msfJunkEmail = 15,
    msfRSSFeeds = 16,
    // The names MapiMailbox gives three of the folders above, and the special folders of later Outlook versions
    // (numbered on from the last, as no values are given).
    msfOutBox = msfOutbox,
    msfSentItems = msfSentMail,
    msfDeletedItems = msfWastebasket,
    /// <summary>
    /// From here the values are written out explicitly, continuing from 16.
    /// </summary>
    msfReminders = 17,
    msfConversationActionSettings = 18,
    msfIMContactList = 19,
    msfQuickContacts = 20,
    msfConversationHistory = 21,
    msfRecipientCache = 22,
    msfGlobalAddressList = 23,
    msfPeopleCentricConversationBuddies = 24,
}

internal interface IMapiStoreProvider
{
    void ConvertEmlToMsg(System.String FileNameEML, System.String FileNameMSG, System.Int32 Flags);
    void ConvertMsgToEml(System.String FileNameMSG, System.String FileNameEML, System.Int32 Flags);
    System.String CreateFolder(System.String DisplayName, System.Boolean Select);
    System.String CreateMessage(System.IO.Stream MimeStream, System.DateTime DateTimeFields, System.Int32 Flags);
    void DeleteMessage(System.String EntryID);
    System.Int32 EnumMessages();
    System.Collections.Generic.List<System.String> GetMsgStoreErrors();
    System.Collections.Generic.List<MapiMsgStore> GetMsgStores();
    System.Collections.Generic.List<MapiFolder> GetSubfolders();
    System.String GetTransportMessageHeaders(System.String EntryID);
    void Initialize();
    void Logon(System.String ProfileOrPSTFileName, System.String PSTPassword, System.Boolean Interactive);
    /// <summary>
    /// Takes a count and returns a list, so messages are fetched in batches rather than one per
    /// call.
    /// </summary>
    System.Collections.Generic.List<MapiMessage> NextMessages(System.Int32 Count);
    /// <summary>
    /// Besides the stream, reports through IsPlainText what kind of content the message has.
    /// </summary>
    System.IO.Stream GetMessageMimeStream(System.String EntryID, System.Int32 Flags, out System.Boolean IsPlainText);
    void SelectFolder(System.String EntryID);
    void SelectMsgStore(System.String EntryID);
    void Uninitialize();
}

internal enum OAuthClientType
{
    OAuthServiceAccount,
    OAuthInstalledApp
}

internal interface IFinalCheck
{
    Boolean DoFinalCheck();
}

internal interface INodeInfoProvider
{
    System.Collections.Generic.IEnumerable<ITreeNodeInfo> NodeInfos { get; }
}

public interface ITreeNodeInfo
{
    string Text { get; }
    string ImageKey { get; }

    /// <summary>
    /// Gives access to the object a tree node represents, beyond the display text and image key.
    /// </summary>
    object UnderlyingObject { get; }

    bool HasChildren { get; }
    /// <summary>
    /// HasChildren and ChildrenLoaded are separate, so a node can report children before Children
    /// has supplied them.
    /// </summary>
    bool ChildrenLoaded { get; }
    System.Collections.Generic.IEnumerable<ITreeNodeInfo> Children { get; }
}

public interface IPageValidation
{
    /// <summary>
    /// The testOnly flag lets a caller ask whether the page would show without treating the call as
    /// the page actually being shown.
    /// </summary>
    Boolean PageShowing(Boolean testOnly);
    Boolean PageAccepting();
}

internal enum ButtonState
{
    /// <summary>
    /// Explicit values from 0 to 4, so code that stores or compares these as integers keeps working
    /// if members are reordered.
    /// </summary>
    Normal = 0,
    Pressed = 1,
    Tracking = 2,
    Disabled = 3,
    Checked = 4
}

internal delegate void ButtonEventHandler(object sender, CommandEventArgs e);

internal delegate void ConsoleEventHandler(IConsole console, CommandArguments args);

internal interface IConsole
{
    void Clear();
    void WriteLine(System.String line);
    /// <summary>
    /// Overload taking a format string and params arguments, alongside the plain-line overload.
    /// </summary>
    void WriteLine(System.String line, params System.Object[] args);
    void RunWorker(ProfileWorker worker, System.Nullable<System.Int64> profileID);
    Object RunWithTerminal(TerminalRunDelegate method);
    bool Verbose { get; set; }
}

public delegate Object TerminalRunDelegate(Guid terminalID);
#nullable restore
