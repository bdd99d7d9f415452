/*
 * Base of every profile. Settings live in a PropertyBag of string values with typed helpers on
 * top, next to identity fields such as ID, version, owner and name. ToProfileInfo flushes derived
 * settings with WriteProperties and packs everything, with the connector's internal name and type
 * code, into a ProfileInfo; FromProfileInfo reverses this by looking the connector up, letting it
 * create the right profile kind, copying fields and properties, then calling ReadProperties.
 * GetSummary assembles display text from whichever settings interfaces the profile implements.
 */
using RalviRio;
using RalviRio.Common.Types;
using RalviRio.Connectors;
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Threading;
using Rebex.Net;

public abstract class Profile2
{
	public const int MaxThreadsDefaultValue = 5; // default value
	public const int MaxThreadsMaxValue = 25; // maximum number of parallel threads

	private IServerContext _profileHost;
	private long? profileID = null;
	private long? _version = null;
	private string owner = null;
	private string name = null;
	private ServerSideExecution2 serverSideExecution = null;
    public bool RunRequested = false;
    public bool __IsTemporary = false;
    public bool __IsChild = false;
    public bool __ConnectionDebugLogExplicitlyEnabled = false;

    protected abstract Connector CreateConnector();
	public abstract ProfileWorker CreateWorker();
    public abstract string EffectiveTargetUserFolder { get; }
	
	private PropertyBag properties = new PropertyBag();

	public Profile2(IServerContext profileHost)
	{
	    _profileHost = profileHost ?? throw new ArgumentNullException(nameof(profileHost));
        // RunOnServerSide is virtual and read here before any derived constructor body runs, so an
        // override must not rely on derived fields. Server-side profiles start with default
        // execution parameters.
        if (RunOnServerSide)
        {
            ServerSideExecution = new ServerSideExecution2(false, null, null);
        }
	}

	public IServerContext ProfileHost
	{
		get { return _profileHost; }
	}

	public long? ProfileID
	{
		get { return profileID; }
		set { profileID = value; }
	}

	public long? Version
	{
		get { return _version; }
		set { _version = value; }
	}

	public string Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	public string Name
	{
		get { return name; }
		set { name = value; }
	}

	public ServerSideExecution2 ServerSideExecution
	{
		get { return serverSideExecution; }
		set { serverSideExecution = value; }
	}

	public PropertyBag Properties
	{
		get { return properties; }
	}

	public string this[string name]
	{
		get { return this.properties[name]; }
		set { this.properties[name] = value; }
	}
	
	public int? GetInt32(string name)
	{
		string value = this[name];
		if (value != null)
		{
			int intValue;
			// Missing or unparsable values give null rather than an exception.
			if (int.TryParse(value, out intValue))
			{
				return intValue;
			}
		}
		return null;
	}
	
	public long? GetInt64(string name)
	{
		string value = this[name];
		if (value != null)
		{
            if (long.TryParse(value, out var word))
			{
				return word;
			}
		}
		return null;
	}
	
	public bool GetBool(string name)
	{
		int? i = GetInt32(name);
        // Only a value parsing to 1 is true; "0", "yes", or a missing or unparsable value all give
        // false.
        return i.GetValueOrDefault() == 1;
	}
	
	public void SetBool(string name, bool value)
	{
		this[name] = value ? "1" : "0";
	}
	
	public DateTime? GetDate(string name)
	{
		string value = this[name];
		if (value != null)
		{
			return DateSerializer.DeserializeWithKind(value);
		}
		return null;
	}
	
	public void SetDate(string name, DateTime? value)
	{
		if (value.HasValue)
		{
			this[name] = DateSerializer.SerializeWithKind(value.Value);
		}
		else
		{
			this[name] = null;
		}
	}

    public string Password
    {
        get { return properties.ReadPassword("password"); }
        set { properties.WritePassword("password", value); }
    }
	
	protected void ReadFoldersFromProperty(string propertyName, List<string> folderList)
	{
		folderList.Clear();
		string value = Properties[propertyName];
		if (value != null)
		{
			// Values are colon-separated, with SafeSplit here and SafeJoin in
			// WriteFoldersToProperty as the matching pair; the list is cleared first so reloading
			// does not duplicate entries.
			folderList.AddRange(TextNormalizer.SafeSplit(value, ':'));
		}
	}
	
	protected void WriteFoldersToProperty(string propertyName, List<string> folderList)
	{
        this.Properties[propertyName] = TextNormalizer.SafeJoin(folderList.ToArray(), ':', false);
	}
	
	protected virtual void ReadProperties()
	{
	}
	protected virtual void WriteProperties()
	{
	}
	
	public ProfileInfo ToProfileInfo()
	{
		return ToProfileInfo(false);
	}
	
	public ProfileInfo ToProfileInfo(bool includeIdAndVersion)
	{
		ProfileInfo result = new ProfileInfo();
		ToProfileInfo(result, includeIdAndVersion);
		return result;
	}
	
	public void ToProfileInfo(ProfileInfo info, bool includeIdAndVersion)
	{
		// Flushes in-memory settings, such as the folder lists of ImportProfile2, into the bag
		// before it is serialized below.
		WriteProperties();
		
		if (includeIdAndVersion)
		{
			info.ProfileID = ProfileID;
			info.Version = Version;
		}
		info.Owner = owner;
		info.Type = Type;
		// FromProfileInfo resolves this name through ConnectorRegistry and passes Type to that
		// connector's CreateProfile, so both must lead back to this profile's class.
		info.Connector = CreateConnector().GetInternalName();
		info.Name = name;
		// Built from the serialized text of the bag, not from the bag object itself.
		info.Properties = RecoveryProperties.Deserialize(properties.Serialize());

		//
		// Server side execution
		//
		if (serverSideExecution != null)
		{
			info.ServerSideExecution = serverSideExecution.Serialize();
		}
	}
	
	public static Profile2 FromProfileInfo(IServerContext host, ProfileInfo info)
	{
	    return FromProfileInfo(host, info, null);
	}

	public static Profile2 FromProfileInfo(IServerContext host, ProfileInfo info, Action<PropertyBag> patchPropertiesCallback)
	{
	    var connector = ConnectorRegistry.GetConnector(info.Connector, false);
		if (connector == null)
		{
			throw new Exception(string.Format("The profile cannot be read because the connector '{0}' is unknown.", info.Connector));
		}
		// A null profile means the connector has no factory for this type code; the '?' code from
		// Type always ends here.
		Profile2 r = connector.CreateProfile(host, info.Type);
		if (r == null)
		{
			throw new Exception(string.Format("The profile cannot be read because the connector '{0}' cannot create a profile of type '{1}'.", info.Connector, info.Type));
		}
		r.profileID = info.ProfileID;
		r._version = info.Version;
		r.owner = info.Owner;
		r.name = info.Name;
		
		//
		// Server side execution
		//
		if (info.ServerSideExecution != null)
		{
			r.serverSideExecution = ServerSideExecution2.Deserialize(info.ServerSideExecution);
		}
		else
		{
			r.serverSideExecution = null;
		}

		//
		// Properties
		//
		if (info.Properties != null)
		{
			// Cloned so the profile and info do not share one bag object.
			r.properties = info.Properties.Clone();
		}
		else
		{
			r.properties = new PropertyBag();
		}

	    // The callback runs before ReadProperties, so the patched values are what the derived
	    // class decodes.
	    patchPropertiesCallback?.Invoke(r.properties);

		//
		// Decode profile options
		//
		r.ReadProperties();

		return r;
	}
	
	public Char Type
	{
		get
		{
			// ImportProfile2 is tested first; these letters must stay in step with
			// Connector.CreateProfile.
			if (this is ImportProfile2) return 'I';
            if (this is ImportProfileBase) return 'B';
            if (this is ExportProfile) return 'E';
            return '?';
		}
	}

	public virtual ApartmentState GetRequiredApartmentState()
	{
		return ApartmentState.Unknown;
	}

	public void CheckApartmentState()
	{
		ApartmentState requiredState = GetRequiredApartmentState();
		// Unknown means no requirement; otherwise the calling thread must be in the required
		// apartment.
		if (requiredState != ApartmentState.Unknown && Thread.CurrentThread.GetApartmentState() != requiredState)
		{
			throw new System.InvalidOperationException("Invalid apartment state.");
		}
	}

	public virtual bool CanRunAsAnyWindowsUser
	{
		get { return true; }
	}

    public virtual bool RunOnServerSide
    {
        get { return false; }
    }

	public void CheckExecutionTypeConsistency()
	{
		// Server-side profiles need execution parameters and client-side ones must have none; a
		// profile loaded from info that lacks them gets null, even if its constructor had set
		// defaults.
		if (RunOnServerSide)
		{
			if (ServerSideExecution == null)
			{
				throw new System.Exception("The profile is run on the server side, but the server side execution parameters are missing.");
			}
		}
		else
		{
			if (ServerSideExecution != null)
			{
				throw new System.Exception("The profile is run on the client side, but server side execution parameters are specified.");
			}
		}
	}

    public bool IgnoreSSLPolicyErrors
    {
        get
        {
            // Only "1" means true; the setter writes "1" or "0".
            return this["ignoreSSLPolicyErrors"] == "1";
        }
        set
        {
            this["ignoreSSLPolicyErrors"] = Convert.ToInt32(value).ToString();
        }
    }

    public RemoteCertificateValidationCallback RemoteCertificateValidationCallback
    {
        // Built from IgnoreSSLPolicyErrors on each read, so a change to that setting affects the
        // next callback obtained.
        get { return CertificateHelper2.GetExternalRemoteCertificateValidationCallback(IgnoreSSLPolicyErrors); }
    }

    public ICertificateVerifier CertificateVerifier
    {
        get { return CertificateHelper2.GetCertificateVerifier(IgnoreSSLPolicyErrors); }
    }

    public MailboxCache MailboxCache
    {
        get { return _profileHost.MailboxCache; }
    }

    public virtual string GetDisplayName()
	{
		return this.CreateConnector().GetDisplayName();
	}

	public virtual string GetDeleteDisplayName()
	{
		return GetDisplayName();
	}
	
	public virtual string GetImageKey()
	{
		return this.CreateConnector().GetImageKey();
	}
	
	public virtual ArchiveSettings GetSummary()
	{
		ArchiveSettings result = new ArchiveSettings();
					
		// mailbox UserName
		if (this is IConnectionSettings)
		{
            // Later checks overwrite earlier ones, so ICredentialAccount wins over
            // IGraphMailboxSettings, which wins over IHttpMailboxSettings; if none gives a value,
            // the connection's UserName is used.
            string http = null;
			if (this is IHttpMailboxSettings)
			{
                http = ((IHttpMailboxSettings)this).HttpMailbox;
			}
			if (this is IGraphMailboxSettings)
			{
                http = ((IGraphMailboxSettings)this).Mailbox;
			}
			if (this is ICredentialAccount)
			{
				http = ((ICredentialAccount)this).Mailbox;
			}
			http = http ?? ((IConnectionSettings)this).UserName;
		    result.Mailbox = http;
		}

		// ISourceFolderFilter
		if (this is ISourceFolderFilter)
		{
			ISourceFolderFilter profile = (ISourceFolderFilter)this;
			string folders;
			if (this is ISentFolderDetection)
			{
				ISentFolderDetection isp = (ISentFolderDetection)this;
				// The auto-excluded text is passed only while auto-exclusion is enabled, and sent
				// folders enter the summary only for profiles with sent-folder detection.
				folders = ImportProfile2.FormatSourceFolderSummary(profile.IncludeSourceFolders, profile.ExcludeSourceFolders, isp.SentFolders, profile.DisableAutoExcludeSourceFolders ? null : profile.AutoExcludedSourceFolders, true, !isp.DisableAutomaticDetectionOfSentFolders);
			}
			else
			{
				folders = ImportProfile2.FormatSourceFolderSummary(profile.IncludeSourceFolders, profile.ExcludeSourceFolders, null, profile.DisableAutoExcludeSourceFolders ? null : profile.AutoExcludedSourceFolders, false, false);
			}
		    result.Folders = folders;
		}
		
		// IUserListFilter
		if (this is IUserListFilter)
		{
			// Profiles with a user list show their users; otherwise an import profile with a
			// single target archive shows that target.
			string users = ProfileUsersFormatter.FormatUsers((IUserListFilter)this);
		    result.Users = users;
		}
		else if (this is ImportProfile2 && ((ImportProfile2)this).ProfileHasSingleTargetArchive)
		{
			string targetFolder = ConnectorResources.ProfileSummaryTargetArchive(((ImportProfile2)this).EffectiveTargetUserFolder);
		    result.TargetFolder = targetFolder;
		}
		
		// IDeleteFlaggedOptions
		if (this is IDeleteFlaggedOptions)
		{
			IDeleteFlaggedOptions profile = (IDeleteFlaggedOptions)this;
			DeleteCondition deleteCond = DeleteCondition.Deserialize(profile.DeleteCondition);
			if (deleteCond.Type != DeletionTiming.None)
			{
				// Shown only when a deletion timing is set; the flagged-mail text is appended
				// after a space when that option is on.
				string delete = deleteCond.Format(GetDeleteDisplayName()) + 
					(profile.DeleteFlaggedMails ? 
					" " + profile.DeleteFlaggedMailsSummaryText : null);
			    result.DeleteCondition = delete;
			}
		}
		
		return result;
	}
}
