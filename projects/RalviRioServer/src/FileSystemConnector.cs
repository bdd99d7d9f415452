/*
 * Defines import and export profiles, with their connectors, for several mail sources: directory
 * trees of message files, journal and multidrop server mailboxes, a desktop client's local store
 * found through the current user's registry, and named client profiles or data files. Each profile
 * keeps its settings as strings in a keyed property bag (this[...]), with booleans stored as "1"
 * or "0". Each connector creates its profile, and each profile creates its connector back plus a
 * ProfileImportWorker or an export worker. GetSourceFolders opens a mailbox and reads its folder
 * tree, then either keeps the mailbox open in the tree's Key or disposes it. PostProcessContext
 * copies target folder patterns and delete rules into the ImportContext. ProfileSuggestions asks a
 * fixed list of providers to append ready-made profiles for locally installed clients.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

/// <summary>
/// Imports message files from a directory tree. It implements date filtering and conditional
/// delete, and it reports unread exclusion and flagged-mail deletion as unsupported.
/// </summary>
internal sealed class FileSystemImportProfile : ImportProfileBase, IDateFilterable, 
    IDeleteConditional, IExcludeUnReadOption
{
    /// <summary>
    /// Space-separated, in the same format as CustomFileExtensions; GetEffectiveFileExtensions uses
    /// it whenever that property is null or empty.
    /// </summary>
    public const string DefaultFileExtensions = "eml cnm msg";

	/// <summary>
	/// New profiles recurse into subdirectories and read headers; VerifySignature is not set here,
	/// so it reads true only if its key holds "1".
	/// </summary>
	public FileSystemImportProfile( ProfileHost2 host ) : base( host )
	{
		this.Recurse = true;
		this.ReadXRalviRioHeaders = true;
	}

	protected override ConnectorBase CreateConnector()
	{
		return new FileSystemConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	/// <summary>
	/// Stored under the key "directory", whereas OutlookMsgImportProfile uses "path"; GetSummary
	/// also shows it as the mailbox, and PostProcessContext tests whether it exists.
	/// </summary>
	public string Path
	{
		get { return this[ "directory" ]; }
		set { this[ "directory" ] = value; }
	}

	public bool Recurse
	{
		// Booleans are persisted as "1" or "0" (Convert.ToInt32 of true is 1); any other stored
		// value, including a missing one, reads as false.
		get => this[ "recurse" ] == "1";
		set => this[ "recurse" ] = Convert.ToInt32(value).ToString();
	}

	public bool ReadXRalviRioHeaders
	{
		get => this[ "readXRalviRioHeaders" ] == "1";
		set => this[ "readXRalviRioHeaders" ] = Convert.ToInt32(value).ToString();
	}

	public bool VerifySignature
	{
		get => this[ "verifySignature" ] == "1";
		set => this[ "verifySignature" ] = Convert.ToInt32(value).ToString();
	}

	/// <summary>
	/// Unread exclusion is not offered for file imports: the getter always returns false and the
	/// setter discards the value, matching ExcludeUnReadSupported below.
	/// </summary>
	public bool ExcludeUnRead
	{
		get { return false; }
		set {}
	}
	bool IExcludeUnReadOption.ExcludeUnReadSupported
	{
		get { return false; }
	}

	public DateTime? CutOffDate
	{
		get { return GetDate("cutOffDate"); }
		set { SetDate("cutOffDate", value); }
	}

	public string CutOffDateVariable
	{
		get { return this[ "cutOffDateVariable" ]; }
		set { this[ "cutOffDateVariable" ] = value; }
	}

	public DateTime? CutOffBeforeDate
	{
		get { return GetDate("cutOffBeforeDate"); }
		set { SetDate("cutOffBeforeDate", value); }
	}

	public string CutOffBeforeDateVariable
	{
		get { return this[ "cutOffBeforeDateVariable" ]; }
		set { this[ "cutOffBeforeDateVariable" ] = value; }
	}

	public string DeleteCondition
	{
		get { return this[ "deleteCondition" ]; }
		set { this[ "deleteCondition" ] = value; }
	}

	/// <summary>
	/// Flagged-mail deletion is declared unsupported. The explicit implementations keep these
	/// members off the class's public surface, and the null texts mean no checkbox or summary
	/// wording is supplied.
	/// </summary>
	bool IDeleteConditional.DeleteFlaggedMailsSupported
	{
		get { return false; }
	}

	bool IDeleteConditional.DeleteFlaggedMails
	{
		get { return false; }
		set { }
	}

	string IDeleteConditional.DeleteFlaggedMailsCheckboxText
	{
		get { return null; }
	}

	string IDeleteConditional.DeleteFlaggedMailsSummaryText
	{
		get { return null; }
	}

	public string CustomFileExtensions
	{
		get => this[ "customFileExtensions" ];
		set => this[ "customFileExtensions" ] = value;
	}

	/// <summary>
	/// Splits on single spaces, strips leading and trailing dots, lowercases, and drops entries
	/// left empty. Example: ".EML  msg" splits into ".EML", "", "msg", becomes "eml", "", "msg",
	/// and returns { "eml", "msg" }. With no custom value the default yields { "eml", "cnm", "msg"
	/// }.
	/// </summary>
	public string[] GetEffectiveFileExtensions()
	{
		string extensions = this.CustomFileExtensions;
		if( string.IsNullOrEmpty( extensions ) )
			extensions = DefaultFileExtensions;

		var list = new List<string>( extensions.Split(new char[]{' '} ) );
		// Walking backwards lets RemoveAt drop an entry without shifting the indexes still to be
		// visited.
		for( var i = list.Count - 1; i >= 0; i-- )
		{
			list[ i ] = list[ i ].Trim(new char[]{'.'} ).ToLowerInvariant();
			if( list[ i ] == string.Empty )
				list.RemoveAt( i );
		}

		return list.ToArray();
	}

	// @JSON-API-DOCU
	public override FolderTree GetSourceFolders( bool withkeys )
	{
		// The mailbox is built from the profile's current settings at call time, so changes to
		// Path or the extension list take effect on the next call.
		IMailbox ifa = new EmlMailbox( this.Path, this.Recurse,
            this.GetEffectiveFileExtensions(), this.ReadXRalviRioHeaders, this.VerifySignature );
		try
		{
			FolderTree obj = ifa.GetFolders();
            // With withkeys the open mailbox is stored in the tree's Key and not disposed here, so
            // it outlives this call; otherwise it is disposed before the tree is sorted and
            // returned.
            if( withkeys )
            {
                obj.Key = ifa;
            }
            else
                DisposeHelper.DisposeAndNull( ref ifa );
			obj.Sort( true );
			return obj;
        }
        catch
        {
            // On any failure the mailbox is disposed, even when withkeys was set, and the
            // exception is rethrown unchanged.
            DisposeHelper.DisposeAndNull( ref ifa );
            throw;
        }
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.FileSystem.SR.DisplayNameForImport;
	}
	
    protected override void PostProcessContext(ImportContext context)
    {
		// When the configured path is an existing directory, the target pattern includes the
		// {folder} placeholder; otherwise a fixed name is used. Sent mail uses the same pattern as
		// received mail.
		if( Directory.Exists( this.Path ) )
			context.TargetFolderPatternReceived = "File System {folder}";
	    else
            context.TargetFolderPatternReceived = "File System";
        context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
    }

	/// <summary>
	/// Only the mailbox field is changed: it shows the configured path, and the rest of the summary
	/// comes from the base.
	/// </summary>
	public override ProfileSummary GetSummary()
	{
		ProfileSummary summary = base.GetSummary();
		summary.Mailbox = this.Path;
		return summary;
	}
}

/// <summary>
/// Imports journal mail from a server mailbox and always runs on the server side. Targets are fixed
/// journal folders plus a catch-all folder, not a single user folder.
/// </summary>
internal sealed class ExchangeJournalImportProfile : ImportProfileBase, IConnectionSettings, IExchangeSource,
    IServerSideRunner, IExtendedProfile, IBatchProfileOptions, IOutboundConnectionSecurity, ICatchallProfile
{
    /// <summary>
    /// Defaults the protocol to "HTTPS" and the catch-all folder to the catch-all archive name
    /// joined by "/" with a localized relative folder.
    /// </summary>
    public ExchangeJournalImportProfile( ProfileHost2 host ) : base( host )
    {
        this.Protocol = "HTTPS";
        this.CatchallTargetFolder = ArchiveDefaults.CatchAllArchiveName + "/" +
	        RalviRio.Connectors.ExchangeJournal.SR.DefaultCatchallRelativeTargetFolder;
    }
    bool IConnectionSettings.WriteConnectionDebugLog
    {
        // Connection debug logging is on when global debug logging is enabled or the per-profile
        // flag is set.
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    public override bool RunOnServerSide { get { return true;} }

    public static string DefaultCatchallRelativeTargetFolder
    {
        get
        {
            return RalviRio.Connectors.ExchangeJournal.SR.DefaultCatchallRelativeTargetFolder;
        }
    }

    protected override void ReadProperties()
    {
        base.ReadProperties();
        if (Depr_Domain != null && UserName != null && Depr_Mailbox != null)
        {
            if (string.Compare(UserName, Depr_Mailbox, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                UserName = Depr_Domain + "\\" + UserName;
            }
            else
            {
                UserName = Depr_Domain + "/" + UserName + "/" + Depr_Mailbox;
            }
            Depr_Domain = null;
            Depr_Mailbox = null;
        }
    }

	protected override ConnectorBase CreateConnector()
	{
		return new ExchangeJournalConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	public string Host
	{
		get
		{
			return this[ "host" ];
		}
		set
		{
			this[ "host" ] = value;
		}
	}

	public string Protocol
	{
		get
		{
			return this[ "protocol" ];
		}
		set
		{
			this[ "protocol" ] = value;
		}
	}

    public string Depr_Domain
	{
		get
		{
			return this[ "domain" ];
		}
		set
		{
			this[ "domain" ] = value;
		}
	}

	public string UserName
	{
		get
		{
			return this[ "userName" ];
		}
		set
		{
			this[ "userName" ] = value;
		}
	}

    public string Depr_Mailbox
	{
		get
		{
			return this[ "mailbox" ];
		}
		set
		{
			this[ "mailbox" ] = value;
		}
	}


    public string HttpMailbox
	{
		get
		{
			return this[ "httpMailbox" ];
		}
		set
		{
			this[ "httpMailbox" ] = value;
		}
	}


    /// <summary>
    /// Drives the delete condition set in PostProcessContext, the delete text in
    /// GetDisplayTextForDeleteCondition, and the summary.
    /// </summary>
    public bool DeleteAfterImport
	{
		get
		{
			return this[ "deleteAfterImport" ] == "1";
		}
		set
		{
			this[ "deleteAfterImport" ] = Convert.ToInt32( value ).ToString();
		}
	}

	/// <summary>
	/// A null from GetInt32 reads as 0; the setter stores the decimal string of the number.
	/// </summary>
	public int Timeout
	{
		get
		{
			return GetInt32("timeout") ?? 0;
		}
		set
		{
			this[ "timeout" ] = value.ToString();
		}
	}

	public bool PerformDirectorySync
	{
		get
		{
			return this[ "activeDirectorySync" ] == "1";
		}
		set
		{
			this[ "activeDirectorySync" ] = Convert.ToInt32( value ).ToString();
		}
	}

	public string CatchallTargetFolder
	{
		get { return this[ "catchallTargetFolder" ]; }
		set { this[ "catchallTargetFolder" ] = value; }
	}

	// @JSON-API-DOCU
	public override FolderTree GetSourceFolders( bool withkeys )
	{
		// MailboxFactory opens the mailbox from this profile's settings before the try block, so a
		// failure while opening leaves nothing to dispose.
		IMailbox exa = MailboxFactory.OpenMailbox( this );
		try
		{
			FolderTree obj = exa.GetFolders();
			if( withkeys )
			{
				obj.Key = exa;
				// Nulling the local hands ownership to the tree, so DisposeAndNull in finally then
				// has nothing to release.
				exa = null;
			}
			obj.Sort( true );
			return obj;
		}
		finally
		{
			// Runs on success and on failure: without withkeys the mailbox is always released, and
			// with withkeys it is released only if an exception occurs before the handoff.
			DisposeHelper.DisposeAndNull( ref exa );
		}
	}

    /// <summary>
    /// Opening and immediately disposing the mailbox checks the connection settings; any failure
    /// surfaces as the exception from OpenMailbox.
    /// </summary>
    public void Test()
    {
        MailboxFactory.OpenMailbox( this ).Dispose();
    }

    /// <summary>
    /// Null and false because targets come from the folder patterns set in PostProcessContext
    /// rather than from one user folder.
    /// </summary>
    public override string EffectiveTargetUserFolder
	{
		get
		{
			return null;
		}
	}

	public override bool ProfileHasSingleTargetArchive
	{
		get { return false; }
	}

	/// <summary>
	/// Only two states exist: immediate deletion when DeleteAfterImport is set, otherwise none.
	/// </summary>
	public override string GetDisplayTextForDeleteCondition()
	{
		if( DeleteAfterImport )
			return DeleteCondition.ImmediatelyAfterImport.FormatShort();
		return DeleteCondition.None.FormatShort();
	}

	protected override void PostProcessContext(ImportContext context)
	{
        context.SourceProcessExchangeJournalReports = true;
        context.SourceWarnIfNoExchangeJournalReports = true;
		// For protocols starting with "IMAP" (ordinal, case-sensitive), the display name comes
		// from UserName alone; other protocols, such as the default "HTTPS", also pass
		// HttpMailbox.
		if (this.Protocol.StartsWith("IMAP", StringComparison.Ordinal))
			context.SourceMailboxName = MailboxNameHelper.GetMailboxDisplayName(this.UserName, null);
		else
			context.SourceMailboxName = MailboxNameHelper.GetMailboxDisplayName(this.UserName, this.HttpMailbox);
		// Restricts the source to the inbox and its subfolders. TargetUserName is null, so no
		// single user is named; received and sent journal mail go to two fixed folder patterns,
		// and the catch-all folder is passed on as configured.
		context.SourceFoldersInboxAndSubfoldersOnly = true;
		

		context.TargetUserName = null;
		context.TargetFolderPatternReceived = "Journal Incoming";
		context.TargetFolderPatternSent = "Journal Outgoing";
		context.TargetFolderCatchall = this.CatchallTargetFolder;

		context.DeleteCondition = this.DeleteAfterImport ? DeleteCondition.ImmediatelyAfterImport : DeleteCondition.None;

		context.TargetUseDate = true;
	}
	
	public override ProfileSummary GetSummary()
	{
		var summary = base.GetSummary();
		// The summary's delete text is replaced only when deletion is on; otherwise the base
		// summary's value is kept.
		if (DeleteAfterImport)
			summary.DeleteCondition = DeleteCondition.ImmediatelyAfterImport.Format(GetDisplayName());
		return summary;
	}
	
	public bool OutboundConnectionSecure 
	{
		// Secure only when HashHelper accepts the protocol and SSL policy errors are not ignored;
		// failing either condition makes it false.
		get { return HashHelper.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors; }
	}

	public string GetEmailAddressForAutoDiscover()
	{
		// Falls back to UserName when StringNormalizer returns null for HttpMailbox.
		return StringNormalizer.Normalize( HttpMailbox ) ?? UserName;
	}

    public EwsCredentials EwsAuthentication
    {
        // A new credentials object is built on every read from the current UserName and Password.
        get { return new EwsBasicCredentials( this.UserName, this.Password ); }
    }

    /// <summary>
    /// Autodiscover v2, public folders, the archive mailbox and the IsMicrosoft365 flag are all
    /// reported as off, with a null template and a null domain.
    /// </summary>
    public bool UseExchangeAutodiscoverV2
    {
        get { return false; }
    }

    public string AutoDiscoverV2UrlTemplate
    {
        get { return null; }
    }

    public string AutoDiscoverDomainName
    {
        get { return null; }
    }

    public bool PublicFolders
    {
        get { return false; }
    }

    public bool ArchiveMailbox
    {
        get { return false; }
    }

	public bool IsMicrosoft365
	{
		get { return false; }
	}
}

/// <summary>
/// Pairs with ExchangeJournalImportProfile: it creates that profile, and the profile's
/// CreateConnector creates this class back.
/// </summary>
internal sealed class ExchangeJournalConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Exchange Journal";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.ExchangeJournal.SR.DisplayName;
	}

	public override string GetImageKey()
	{
		return "Exchange";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new ExchangeJournalImportProfile( host );
	}
}

/// <summary>
/// Imports from a desktop client's local message store, whose root is read from the current user's
/// registry. Only "eml" files are read, with recursion on and header reading and signature
/// verification off.
/// </summary>
internal sealed class WindowsLiveMailImportProfile : ImportProfileBase, IDateFilterable
{
	public WindowsLiveMailImportProfile( ProfileHost2 host ) : base( host )
	{
	}

	protected override ConnectorBase CreateConnector()
	{
		return new WindowsLiveMailConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	public override FolderTree GetSourceFolders( bool withkeys )
	{
		// A missing registry entry, or a store root that no longer exists, yields an empty tree
		// instead of an exception.
		string root = GetLiveRalviRioRoot();
		if( root == null || !Directory.Exists( root ) )
			return new FolderTree();
		IMailbox ifa = new EmlMailbox(root, true,
            new string[]{"eml"}, false, false );
		try
		{
			FolderTree obj = ifa.GetFolders();
			// When the store has exactly one top-level folder, that folder becomes the root; its
			// Parent, Name and Key are cleared so it acts as the unnamed root.
			if( obj.Folders.Count == 1 )
			{
				obj = obj.Folders[ 0 ];
				obj.Parent = null;
				obj.Name = null;
				obj.Key = null;
			}
			// Pruning runs before the mailbox is stored in Key, and it tests only the root's
			// descendants, never the root itself.
			LiveMailPostProcessFolders(obj);
			if( withkeys )
			{
				obj.Key = ifa;
			}
			else
				DisposeHelper.DisposeAndNull( ref ifa );
			return obj;
		}
		catch
		{
			DisposeHelper.DisposeAndNull( ref ifa );
			throw;
		}
	}

	/// <summary>
	/// Reads the "Store Root" value for the current user. Any exception, for example when the
	/// subkey is absent, is logged and yields null, and a missing value also comes back as null.
	/// </summary>
	public static string GetLiveRalviRioRoot()
	{
		try
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows Live Mail"))
			{
				return (string)key.GetValue("Store Root");
			}
		}
		catch (Exception e)
		{
			Logger.Exception("Determine Windows Live RalviRio Root", e);
			return null;
		}
	}

	/// <summary>
	/// Removes, depth first, each child whose Key is a directory path with no .eml file anywhere
	/// beneath it, and recurses into the children it keeps. Children whose Key is not a string are
	/// always kept and recursed into. Iterating backwards keeps RemoveAt from skipping entries.
	/// </summary>
	private void LiveMailPostProcessFolders( FolderTree root )
	{
		for( int i = root.Folders.Count - 1; i >= 0; i-- )
		{
			FolderTree folder = root.Folders[i];
			if( folder.Key is string && !ContainsEmlFiles( (string)folder.Key ) )
				root.Folders.RemoveAt( i );
			else
				LiveMailPostProcessFolders( folder );
		}
	}

	/// <summary>
	/// Searches the directory and all its subdirectories, so a folder is kept if any descendant
	/// holds mail. A lone match named WLMailSearchSentinel.eml counts as no mail: a folder whose
	/// only .eml file is that sentinel returns false.
	/// </summary>
	private bool ContainsEmlFiles( string directory )
	{
		string[] all = Directory.GetFiles(directory, "*.eml", SearchOption.AllDirectories);

		// check if directory contains *any* eml file
		if( all.Length == 0 )
			return false;

		// if there is more than one file, certainly not the empty sync directory
		if( all.Length > 1 )
			return true;

		return !all[ 0 ].EndsWith( "WLMailSearchSentinel.eml", StringComparison.OrdinalIgnoreCase );
	}

	public override bool CanRunAsAnyWindowsUser
	{
		get
		{
			// must be run as the user, since the registry key is not accessible otherwise
			return false;
		}
	}

	/// <summary>
	/// Every source folder maps to a target named after the client plus {folder}, and sent and
	/// received mail share that pattern.
	/// </summary>
	protected override void PostProcessContext(ImportContext context)
	{
		context.TargetFolderPatternReceived = "Windows Live Mail {folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}
}

internal sealed class WindowsLiveMailConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Win Live Mail";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.WindowsLiveMail.SR.DisplayName;
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new WindowsLiveMailImportProfile( host );
	}

	public override string GetImageKey()
	{
		return "WindowsLiveMail";
	}
}

/// <summary>
/// Base for providers that append ready-made import profiles to a shared list; the default
/// implementation adds nothing, which EmptySuggestionProvider inherits.
/// </summary>
internal abstract class SuggestionProvider
{
	public virtual void GetSuggestions( ProfileHost2 host, List<ImportProfileBase> list ) {}
}

internal sealed class ThunderbirdSuggestionProvider : SuggestionProvider
{
	/// <summary>
	/// Adds one profile per key of each dictionary, ThunderbirdImportProfile entries first and then
	/// SeaMonkeyImportProfile entries. The dictionary values are not read, and a null dictionary
	/// skips that client.
	/// </summary>
	public override void GetSuggestions( ProfileHost2 host, List<ImportProfileBase> list )
	{
		Dictionary<string,string> profiles = MozillaProfiles.GetThunderbirdProfiles();
		if( profiles != null )
		{
			foreach( string profile in profiles.Keys )
			{
				ThunderbirdImportProfile p = new ThunderbirdImportProfile( host );
				p.Name = "Mozilla Thunderbird " + profile;
				p.ThunderbirdProfile = profile;
				list.Add( p );
			}
		}
		Dictionary<string, string> profiles2 = MozillaProfiles.GetSeaMonkeyProfiles();
		if (profiles2 != null)
		{
			foreach (string profile in profiles2.Keys)
			{
				SeaMonkeyImportProfile p = new SeaMonkeyImportProfile(host);
				p.Name = "Mozilla SeaMonkey " + profile;
				p.SeaMonkeyProfile = profile;
				list.Add(p);
			}
		}
	}
}

internal sealed class OutlookSuggestionProvider : SuggestionProvider
{
	public override void GetSuggestions( ProfileHost2 host, List<ImportProfileBase> list )
	{
		// A major version of 0 is taken to mean no installed client, so no suggestions are added.
		if( OutlookInstall.GetOutlookVersion().Major == 0 )
			return;
		string installationPath;
		foreach( string profile in OutlookInstall.GetOutlookProfiles( out installationPath ) )
		{
			OutlookImportProfile p = new OutlookImportProfile( host );
			p.Name = "Microsoft Outlook " + profile;
			p.OutlookProfile = profile;
			list.Add( p );
		}
	}
}

internal sealed class EmptySuggestionProvider : SuggestionProvider
{
}

/// <summary>
/// The provider list is built once in the static constructor and shared. GetSuggestions runs
/// OutlookSuggestionProvider, EmptySuggestionProvider and ThunderbirdSuggestionProvider in that
/// order, so suggestions appear in that order.
/// </summary>
internal static class ProfileSuggestions
{
	private static List<SuggestionProvider> list;

	static ProfileSuggestions()
	{
		list = new List<SuggestionProvider>();
		list.Add( new OutlookSuggestionProvider() );
		list.Add( new EmptySuggestionProvider() );
		list.Add( new ThunderbirdSuggestionProvider() );
	}

	/// <summary>
	/// Each call builds a fresh result list, which the providers only append to.
	/// </summary>
	public static List<ImportProfileBase> GetSuggestions( ProfileHost2 host )
	{
		var result = new List<ImportProfileBase>();
		foreach( SuggestionProvider app in list )
			app.GetSuggestions( host, result );
		return result;
	}
}

internal sealed class OutlookMsgConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Outlook MSG";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Outlook.SR.DisplayNameMsg;
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new OutlookMsgImportProfile( host );
	}

	public override string GetImageKey()
	{
		return "Outlook";
	}
}

/// <summary>
/// Same file-based import as FileSystemImportProfile, but limited to msg files and keyed under
/// "path" instead of "directory", with no header reading or signature checks. Unread exclusion and
/// flagged-mail deletion are unsupported, exposed here as public members rather than explicit
/// interface members.
/// </summary>
internal sealed class OutlookMsgImportProfile : ImportProfileBase, IDateFilterable, IDeleteConditional, IExcludeUnReadOption
{
	public OutlookMsgImportProfile( ProfileHost2 host ) : base( host )
	{
		this.Recurse = true;
	}

	protected override ConnectorBase CreateConnector()
	{
		return new OutlookMsgConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	public string Path
	{
		get { return this[ "path" ]; }
		set { this[ "path" ] = value; }
	}

	public bool Recurse
	{
		get { return this[ "recurse" ] == "1"; }
		set { this[ "recurse" ] = Convert.ToInt32( value ).ToString(); }
	}

	bool IExcludeUnReadOption.ExcludeUnReadSupported
	{
		get { return false; }
	}

	public bool ExcludeUnRead
	{
		get { return false; }
		set {  }
	}

	public DateTime? CutOffDate
	{
		get { return GetDate("cutOffDate"); }
		set { SetDate("cutOffDate", value); }
	}

	public string CutOffDateVariable
	{
		get { return this[ "cutOffDateVariable" ]; }
		set { this[ "cutOffDateVariable" ] = value; }
	}

	public DateTime? CutOffBeforeDate
	{
		get { return GetDate("cutOffBeforeDate"); }
		set { SetDate("cutOffBeforeDate", value); }
	}

	public string CutOffBeforeDateVariable
	{
		get { return this[ "cutOffBeforeDateVariable" ]; }
		set { this[ "cutOffBeforeDateVariable" ] = value; }
	}

	public string DeleteCondition
	{
		get { return this[ "deleteCondition" ]; }
		set { this[ "deleteCondition" ] = value; }
	}

	public bool DeleteFlaggedMailsSupported
	{
		get { return false; }
	}

	public bool DeleteFlaggedMails
	{
		get { return false; }
		set {}
	}

	public string DeleteFlaggedMailsCheckboxText
	{
		get { return null; }
	}

	public string DeleteFlaggedMailsSummaryText
	{
		get { return null; }
	}

	public override FolderTree GetSourceFolders( bool withkeys )
	{
		// The extension list is fixed to "msg", so the custom extension settings of the
		// file-system profile do not apply.
		IMailbox ifa = new EmlMailbox( Path, Recurse, new string[]{"msg"}, false, false );
		try
		{
			FolderTree obj = ifa.GetFolders();
			if( withkeys )
			{
				obj.Key = ifa;
			}
			else
				DisposeHelper.DisposeAndNull( ref ifa );
			obj.Sort( true );
			return obj;
		}
		catch
		{
			DisposeHelper.DisposeAndNull( ref ifa );
			throw;
		}
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Outlook.SR.DisplayNameMsg;
	}

	protected override void PostProcessContext(ImportContext context)
	{
		// Same target-pattern rule as FileSystemImportProfile: {folder} only when the path is an
		// existing directory.
		if( Directory.Exists( this.Path ) )
			context.TargetFolderPatternReceived = "File System {folder}";
		else
			context.TargetFolderPatternReceived = "File System";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}
}

internal sealed class OutlookConnector : ConnectorBase
{
	public override string GetInternalName()
	{
		return "Outlook";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Outlook.SR.DisplayName;
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new OutlookImportProfile( host );
	}

	public override ExportProfileBase CreateExportProfile( ProfileHost2 host )
	{
		return new OutlookExportProfile( host );
	}

	public override string GetImageKey()
	{
		return "Outlook";
	}
}

/// <summary>
/// Exports into a client profile. A profile value containing a backslash is handled as a file path,
/// and only such values allow running as any Windows user.
/// </summary>
internal sealed class OutlookExportProfile : ExportProfileBase
{
	public OutlookExportProfile( ProfileHost2 host ) : base( host )
	{
	}

	protected override ConnectorBase CreateConnector()
	{
		return new OutlookConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new OutlookExportWorker( this );
	}

    public string OutlookProfile
    {
        get { return this["outlookProfile"]; }
        set { this["outlookProfile"] = value; }
    }

	public override bool CanRunAsAnyWindowsUser
	{
		get
		{
			return OutlookProfile != null && OutlookProfile.Contains( @"\" );
		}
	}
	

	public override ProfileSummary GetSummary()
	{
		var summary = base.GetSummary();
		summary.Mailbox = this.OutlookProfile;
		return summary;
	}
}

internal sealed class OutlookExportWorker : ExportWorkerBase
{
	/// <summary>
	/// Typed as the derived profile, so OpenMailbox can read OutlookProfile and Password without a
	/// cast.
	/// </summary>
	OutlookExportProfile outlookExportProfile;
	public OutlookExportWorker( OutlookExportProfile outlookExportProfile ) : base( outlookExportProfile )
	{
		this.outlookExportProfile = outlookExportProfile;
	}

	/// <summary>
	/// Checks the installed client version before opening. A backslash in the profile value (a file
	/// path) needs the XP-or-higher requirement; any other value, including null, needs only the
	/// 2000-or-higher one. The mailbox is opened with the profile's password.
	/// </summary>
	protected override IMailbox OpenMailbox()
	{
		if( outlookExportProfile.OutlookProfile != null && outlookExportProfile.OutlookProfile.Contains( @"\" ) )
			OutlookInstall.RequireOutlookXPOrHigher();
		else
			OutlookInstall.RequireOutlook2000OrHigher();
		return new OutlookMailbox( outlookExportProfile.OutlookProfile, outlookExportProfile
			.Password );
	}
}

/// <summary>
/// Imports from a client profile or data file. Unlike the file-based profiles, it supports unread
/// exclusion and flagged-mail deletion, and it keeps its delete condition under "deleteInOutlook".
/// </summary>
internal sealed class OutlookImportProfile : ImportProfileBase, IDeleteConditional, IExcludeUnReadOption, IDateFilterable
{
	public OutlookImportProfile( ProfileHost2 host ) : base( host )
	{
	}

	protected override ConnectorBase CreateConnector()
	{
		return new OutlookConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	public string OutlookProfile
	{
		get { return this[ "outlookProfile" ]; }
		set { this[ "outlookProfile" ] = value; }
	}

    public bool ExcludeUnRead
	{
		get { return this[ "excludeUnRead" ] == "1"; }
		set { this[ "excludeUnRead" ] = Convert.ToInt32( value ).ToString(); }
	}
    bool IExcludeUnReadOption.ExcludeUnReadSupported
    {
        get { return true; }
    }

	public DateTime? CutOffDate
	{
		get { return GetDate("cutOffDate"); }
		set { SetDate("cutOffDate", value); }
	}

	public string CutOffDateVariable
	{
		get { return this[ "cutOffDateVariable" ]; }
		set { this[ "cutOffDateVariable" ] = value; }
	}

	public DateTime? CutOffBeforeDate
	{
		get { return GetDate("cutOffBeforeDate"); }
		set { SetDate("cutOffBeforeDate", value); }
	}

	public string CutOffBeforeDateVariable
	{
		get { return this[ "cutOffBeforeDateVariable" ]; }
		set { this[ "cutOffBeforeDateVariable" ] = value; }
	}

	public string DeleteInOutlook
	{
		get { return this[ "deleteInOutlook" ]; }
		set { this[ "deleteInOutlook" ] = value; }
	}

	/// <summary>
	/// The interface's DeleteCondition reads and writes the same "deleteInOutlook" key as
	/// DeleteInOutlook, so both names always agree.
	/// </summary>
	string IDeleteConditional.DeleteCondition
	{
		get { return this.DeleteInOutlook; }
		set { this.DeleteInOutlook = value; }
	}

	bool IDeleteConditional.DeleteFlaggedMailsSupported
	{
		get { return true; }
	}

	bool IDeleteConditional.DeleteFlaggedMails
	{
		get { return this.GetBool( "deleteFlaggedMails" ); }
		set { this.SetBool( "deleteFlaggedMails", value ); }
	}

	string IDeleteConditional.DeleteFlaggedMailsCheckboxText
	{
		get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_CheckboxText; }
	}

	string IDeleteConditional.DeleteFlaggedMailsSummaryText
	{
		get { return RalviRio.Common.Types.DeleteConditionSR.DeleteFollowUpMails_SummaryText; }
	}

	public override string AutoExcludedSourceFolders
	{
		get
		{
			return RalviRio.Connectors.Outlook.SR.AutoExcludedSourceFolders;
		}
	}

	public override FolderTree GetSourceFolders( bool withkeys )
	{
		FolderTree obj = new FolderTree();
		// A value with a backslash is handled as a file path: the version requirement is stricter,
		// and if the file is absent a user-facing error naming the path is thrown before any
		// mailbox is opened.
		if( OutlookProfile != null && OutlookProfile.Contains( @"\" ) )
		{
			OutlookInstall.RequireOutlookXPOrHigher();
			if( !File.Exists( OutlookProfile ) )
				throw new RalviRio.Common.Interfaces.UserErrorException( RalviRio.Connectors.Outlook.SR.PstFileNotFound( OutlookProfile ) );
		}
		else
			OutlookInstall.RequireOutlook2000OrHigher();
		IMailbox om = new OutlookMailbox( OutlookProfile, Password );
		try
		{
			// With withkeys the open mailbox stays in the tree's Key; otherwise it is disposed,
			// and on failure it is disposed and the exception rethrown. Sorting happens after the
			// try block.
			obj = om.GetFolders();
			if( withkeys )
			{
				obj.Key = om;
			}
			else
				DisposeHelper.DisposeAndNull( ref om );
		}
		catch
		{
			DisposeHelper.DisposeAndNull( ref om );
			throw;
		}
		obj.Sort( true );
		return obj;
	}

	/// <summary>
	/// Only file-path values allow running as any Windows user; named profiles and null do not.
	/// </summary>
	public override bool CanRunAsAnyWindowsUser
	{
		get
		{
			return OutlookProfile != null && OutlookProfile.Contains( @"\" );
		}
	}

	protected override void PostProcessContext(ImportContext context)
	{
		context.TargetFolderPatternReceived = "Outlook {folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
		context.TargetUseDate = true;
	}

	public override ProfileSummary GetSummary()
	{
		var summary = base.GetSummary();
		summary.Mailbox = this.OutlookProfile;
		return summary;
	}
}

/// <summary>
/// Connector for the multidrop source; the optional default protocol presets the protocol of every
/// profile it creates.
/// </summary>
internal sealed class MultidropConnector : ConnectorBase
{
    private string defaultProtocol;

    public MultidropConnector()
    {
    }

    public MultidropConnector( string defaultProtocol ) : this()
    {
        this.defaultProtocol = defaultProtocol;
    }

	public override string GetInternalName()
	{
		return "Multidrop";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Multidrop.SR.DisplayName;
	}

	public override string GetImageKey()
	{
		return "GlobeDown";
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
        var prof = new MultidropImportProfile( host );
        // A null default keeps the "IMAP-TLS" value the profile's constructor already set; a
        // non-null one overwrites it.
        if (this.defaultProtocol != null)
            prof.Protocol = this.defaultProtocol;
        return prof;
	}
}

/// <summary>
/// Imports from a shared server mailbox on the server side and routes messages to target folders
/// built from patterns such as "{u-email}/INBOX", with a catch-all folder for the rest.
/// </summary>
internal sealed class MultidropImportProfile : ImportProfileBase,
    IConnectionSettings, IExtendedProfile, IBatchProfileOptions,
    IOutboundConnectionSecurity, ICatchallProfile
{
    /// <summary>
    /// Defaults: protocol "IMAP-TLS", received mail to "{u-email}/INBOX", sent mail to "{u-email}/"
    /// plus a localized folder name, and the catch-all archive plus a localized relative folder.
    /// </summary>
    public MultidropImportProfile( ProfileHost2 host ) : base( host )
	{
        this.Protocol = "IMAP-TLS";
        this.InboxRelativeTargetFolder = "{u-email}/INBOX";
		this.SentRelativeTargetFolder = "{u-email}/" + RalviRio.Connectors.Multidrop.SR.DefaultSentRelativeTargetFolder;
		this.CatchallTargetFolder = ArchiveDefaults.CatchAllArchiveName + "/" +
			RalviRio.Connectors.Multidrop.SR.DefaultCatchallRelativeTargetFolder;
	}

    public override bool RunOnServerSide { get { return true; } }

    bool IConnectionSettings.WriteConnectionDebugLog
    {
        get { return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled; }
    }

    /// <summary>
    /// The four obsolete keys are cleared before base.ReadProperties runs, so the base works on a
    /// property set without them.
    /// </summary>
    protected override void ReadProperties()
    {
        // remove settings of the former multidrop+imap profile
		Properties[ "targetType" ] = null;
		Properties[ "targetUserFolder" ] = null;
		Properties[ "includeSourceFolders" ] = null;
		Properties[ "excludeSourceFolders" ] = null;
        base.ReadProperties();
    }
    
    protected override void WriteProperties()
    {
        base.WriteProperties();
    }

	public static string DefaultCatchallRelativeTargetFolder
	{
		get
        {
            return RalviRio.Connectors.Multidrop.SR.DefaultCatchallRelativeTargetFolder;
        }
	}

	protected override ConnectorBase CreateConnector()
	{
		return new MultidropConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker( this );
	}

	public string Host
	{
		get { return this[ "host" ]; }
		set { this[ "host" ] = value; }
	}

	public string Protocol
	{
		get { return this[ "protocol" ]; }
		set { this[ "protocol" ] = value; }
	}

	public string UserName
	{
		get { return this[ "userName" ]; }
		set { this[ "userName" ] = value; }
	}

	public bool DeleteAfterImport
	{
		get { return this[ "deleteAfterImport" ] == "1"; }
		set { this[ "deleteAfterImport" ] = Convert.ToInt32( value ).ToString(); }
	}

	public int Timeout
	{
		get { return GetInt32("timeout") ?? 0; }
		set { this[ "timeout" ] = value.ToString(); }
	}

	/// <summary>
	/// Prefers the "inboxRelativeTargetFolder2" key. A value found only under the older key gets
	/// "{h-email}/" prepended, so "INBOX" there reads as "{h-email}/INBOX"; with neither key the
	/// result is null.
	/// </summary>
	public string InboxRelativeTargetFolder
	{
		get
		{
			var relFolder = this[ "inboxRelativeTargetFolder2" ];
			if( relFolder != null )
				return relFolder;
			// compat: with older profiles, always relative to host
			relFolder = this[ "inboxRelativeTargetFolder" ];
			if( relFolder != null )
				return "{h-email}/" + relFolder;
			return null;
		}
		// Writing clears the older key, so after any assignment only the new key is read.
		set { this[ "inboxRelativeTargetFolder" ] = null; this[ "inboxRelativeTargetFolder2" ] = value; }
	}

	/// <summary>
	/// Same two-key rule as InboxRelativeTargetFolder, applied to the sent-mail target.
	/// </summary>
	public string SentRelativeTargetFolder
	{
		get
		{
			var relFolder = this[ "sentRelativeTargetFolder2" ];
			if( relFolder != null )
				return relFolder;
			// compat: with older profiles, always relative to host
			relFolder = this[ "sentRelativeTargetFolder" ];
			if( relFolder != null )
				return "{h-email}/" + relFolder;
			return null;
		}
		set { this[ "sentRelativeTargetFolder" ] = null; this[ "sentRelativeTargetFolder2" ] = value; }
	}

	public string CatchallTargetFolder
	{
		get { return this[ "catchallTargetFolder" ]; }
		set { this[ "catchallTargetFolder" ] = value; }
	}

	public bool PerformDirectorySync
	{
		get
		{
			return this[ "performDirectorySync" ] == "1";
		}
		set
		{
			this[ "performDirectorySync" ] = Convert.ToInt32( value ).ToString();
		}
	}

	public MultidropSubType SubType
	{
		// A missing "subType" reads as 0, which is Generic. Values outside the enum pass through
		// the cast and fall to the default branches of GetImageKey and GetDisplayName.
		get { return (MultidropSubType)(Properties.ReadInt32("subType") ?? 0); }
		set { Properties.Write( "subType", (int)value); }
	}

	public override FolderTree GetSourceFolders( bool withkeys )
	{
		FolderTree obj = new FolderTree();
		// The mailbox is opened before the try block, so a failure while opening throws with
		// nothing to dispose.
		IMailbox mailbox = MailboxFactory.OpenMailbox( this );
        var ea = mailbox as AutoDiscoverMailboxSession;
		try
		{
			// Autodiscover sessions get the overload that can also detect sent folders unless
			// DisableAutomaticDetectionOfSentFolders is set; every other mailbox uses plain
			// GetFolders.
			if( ea != null )
				obj = ea.GetFolders( null, !DisableAutomaticDetectionOfSentFolders );
			else
				obj = mailbox.GetFolders();
			if( withkeys )
			{
				obj.Key = mailbox;
			}
			else
				DisposeHelper.DisposeAndNull( ref mailbox );
		}
		catch
		{
			DisposeHelper.DisposeAndNull( ref mailbox );
			throw;
		}
		obj.Sort( true );
		return obj;
	}

	public void Test()
	{
	    MailboxFactory.OpenMailbox( this ).Dispose();
	}

	/// <summary>
	/// Null and false, as in ExchangeJournalImportProfile: targets come from the folder patterns
	/// set in PostProcessContext.
	/// </summary>
	public override string EffectiveTargetUserFolder
	{
		get
		{
			return null;
		}
	}

	public override bool ProfileHasSingleTargetArchive
	{
		get { return false; }
	}

	public override string GetDisplayTextForDeleteCondition()
	{
		if( DeleteAfterImport )
			return DeleteCondition.ImmediatelyAfterImport.FormatShort();
		return DeleteCondition.None.FormatShort();
	}
	
	public override string GetImageKey()
	{
        switch( SubType )
        {
		case MultidropSubType.MDaemon:
			return "MDaemon";
		case MultidropSubType.Kerio:
			return "Kerio";
		case MultidropSubType.IceWarp:
			return "IceWarp";
        case MultidropSubType.GoogleApps:
            return "GoogleMail";
        default:
            return "GlobeDown";
        }
	}

	public override string GetDisplayName()
	{
		return GetDisplayName( SubType );
	}

	/// <summary>
	/// Static, so a name can be computed for any subtype without a profile instance; Generic and
	/// unknown values get the plain display name.
	/// </summary>
	public static string GetDisplayName( MultidropSubType subType )
	{
		switch( subType )
		{
		case MultidropSubType.MDaemon:
			return RalviRio.Connectors.Multidrop.SR.DisplayNameMDaemon;
		case MultidropSubType.Kerio:
			return RalviRio.Connectors.Multidrop.SR.DisplayNameKerio;
		case MultidropSubType.IceWarp:
			return RalviRio.Connectors.Multidrop.SR.DisplayNameIceWarp;
        case MultidropSubType.GoogleApps:
            return RalviRio.Connectors.Multidrop.SR.DisplayNameGoogleApps;
        default:
            return RalviRio.Connectors.Multidrop.SR.DisplayName;
        }
	}

	protected override void PostProcessContext(ImportContext context)
	{
		// The IceWarp subtype reads all source folders; every other subtype reads only the inbox
		// and its subfolders.
		if (this.SubType == MultidropSubType.IceWarp)
			context.SourceFoldersInboxAndSubfoldersOnly = false;
		else
			context.SourceFoldersInboxAndSubfoldersOnly = true;
		context.TargetUserName = null;
		// Patterns come straight from the relative-folder properties, including the "{h-email}/"
		// prefix for older stored values; TargetUserName is null, so no single user is named.
		context.TargetFolderPatternReceived = InboxRelativeTargetFolder;
		context.TargetFolderPatternSent = SentRelativeTargetFolder;
		context.TargetFolderCatchall = CatchallTargetFolder;
		context.DeleteCondition = this.DeleteAfterImport ? DeleteCondition.ImmediatelyAfterImport : DeleteCondition.None;
	}
	
	public override ProfileSummary GetSummary()
	{
		var summary = base.GetSummary();
		if (this.DeleteAfterImport)
			summary.DeleteCondition = DeleteCondition.ImmediatelyAfterImport.Format(this.GetDisplayName());
		return summary;
	}
	
	public bool OutboundConnectionSecure 
	{
		get { return HashHelper.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors; }
	}
	/// <summary>
	/// Stored as its integer in "subType", with Generic as 0, so inserting or reordering members
	/// would change what stored numbers mean.
	/// </summary>
	public enum MultidropSubType
	{
		Generic,
		MDaemon,
		Kerio,
		IceWarp,
		GoogleApps
	}
}

/// <summary>
/// Exports into a named client profile, "default" unless changed, and never runs as an arbitrary
/// Windows user.
/// </summary>
internal sealed class SeaMonkeyExportProfile : ExportProfileBase
{
	public SeaMonkeyExportProfile( ProfileHost2 host ) : base( host )
	{
        this.SeaMonkeyProfile = "default";
	}

	protected override ConnectorBase CreateConnector()
	{
		return new SeaMonkeyConnector();
	}

	public override ExportWorker CreateExportWorker()
	{
		return new SeaMonkeyExportWorker( this );
	}

	public string SeaMonkeyProfile
	{
		get { return this[ "seaMonkeyProfile" ]; }
		set { this[ "seaMonkeyProfile" ] = value; }
	}

	public override bool CanRunAsAnyWindowsUser
	{
		get
		{
			return false;
		}
	}
	

	public override ProfileSummary GetSummary()
	{
		var summary = base.GetSummary();
		summary.Mailbox = this.SeaMonkeyProfile;
		return summary;
	}
}

internal sealed class SeaMonkeyExportWorker : ExportWorkerBase
{
	SeaMonkeyExportProfile seaMonkeyExportProfile;
    public SeaMonkeyExportWorker( SeaMonkeyExportProfile seaMonkeyExportProfile ) : base( seaMonkeyExportProfile )
	{
		this.seaMonkeyExportProfile = seaMonkeyExportProfile;
	}

    protected override IMailbox OpenMailbox()
	{
        // Opens the profile by name through ProfileMailbox with the SeaMonkey client kind; no
        // password is passed, unlike OutlookExportWorker.
        return new ProfileMailbox( ClientKind.SeaMonkey, seaMonkeyExportProfile.SeaMonkeyProfile );
	}
}
