/*
 * ProfileRunner holds a stored profile's identity and its string-keyed properties, and converts
 * both ways between itself and the stored Profile2 record. FromProfileInfo asks the record's
 * connector to create the concrete runner, copies the identity fields and a clone of the
 * properties, then calls ReadProperties so the subclass can load its typed settings. ToProfileInfo
 * first calls WriteProperties so those settings go back into the properties before they are cloned
 * into a new record. The typed getters and setters keep every value as a string: booleans as "1"
 * or "0", dates through DateTimeSerializer, folder lists joined with ':'.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalviRio.Common.Types;

/// <summary>
/// A stored profile brought to life (the client's Profile2): its connector creates it for the stored record
/// (Profile2: ProfileInfo) and it reads its settings from the record's properties; it runs as a worker, on the
/// server when RunOnServerSide says so, with the server-side execution settings then required.
/// </summary>
internal abstract class ProfileRunner
{
	public const int MaxThreadsDefaultValue = 5;
	public const int MaxThreadsMaxValue = 25;

	private readonly ProfileHost2 _profileHost;
	private long? _profileID;
	private long? _version;
	private string _owner;
	private string _name;
	private ProfileExecutionSettings _serverSideExecution;
	private RecoveryProperties _properties = new RecoveryProperties();
	public bool __ConnectionDebugLogExplicitlyEnabled = false;

	protected ProfileRunner(ProfileHost2 profileHost)
	{
		if (profileHost == null)
		{
			throw new ArgumentNullException(nameof(profileHost));
		}
		_profileHost = profileHost;
		// The virtual RunOnServerSide is read before any subclass constructor body has run, so its
		// override must not depend on subclass fields; a server-side profile starts with default
		// execution settings, which FromProfileInfo later replaces.
		if (RunOnServerSide)
		{
			_serverSideExecution = new ProfileExecutionSettings(false, null, null);
		}
	}

	protected abstract ConnectorBase CreateConnector();

	public abstract IWorker CreateWorker();

	public abstract string EffectiveTargetUserFolder { get; }

	public ProfileHost2 ProfileHost
	{
		get { return _profileHost; }
	}

	public long? ProfileID
	{
		get { return _profileID; }
		set { _profileID = value; }
	}

	public long? Version
	{
		get { return _version; }
		set { _version = value; }
	}

	public string Owner
	{
		get { return _owner; }
		set { _owner = value; }
	}

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public ProfileExecutionSettings ServerSideExecution
	{
		get { return _serverSideExecution; }
		set { _serverSideExecution = value; }
	}

	public RecoveryProperties Properties
	{
		get { return _properties; }
	}

	public string this[string name]
	{
		get { return _properties[name]; }
		set { _properties[name] = value; }
	}

	public int? GetInt32(string name)
	{
		return _properties.ReadInt32(name);
	}

	public long? GetInt64(string name)
	{
		return _properties.ReadInt64(name);
	}

	public bool GetBool(string name)
	{
		// A missing value (null from ReadInt32) counts as false, and so does every number other
		// than 1, such as 2.
		return GetInt32(name).GetValueOrDefault() == 1;
	}

	public void SetBool(string name, bool value)
	{
		this[name] = value ? "1" : "0";
	}

	public DateTime? GetDate(string name)
	{
		string value = this[name];
		return value == null ? (DateTime?)null : DateTimeSerializer.DeserializeWithKind(value);
	}

	public void SetDate(string name, DateTime? value)
	{
		// A null date stores a null property, which GetDate reads back as null.
		this[name] = value.HasValue ? DateTimeSerializer.SerializeWithKind(value.Value) : null;
	}

	public string Password
	{
		get { return _properties.ReadPassword("password"); }
		set { _properties.WritePassword("password", value); }
	}

	public bool IgnoreSSLPolicyErrors
	{
		get { return this["ignoreSSLPolicyErrors"] == "1"; }
		// Convert.ToInt32 turns true into "1" and false into "0", the same format SetBool writes,
		// so GetBool reads this property the same way.
		set { this["ignoreSSLPolicyErrors"] = Convert.ToInt32(value).ToString(); }
	}

	public System.Net.Security.RemoteCertificateValidationCallback RemoteCertificateValidationCallback
	{
		get { return CertificateHelper.GetExternalRemoteCertificateValidationCallback(IgnoreSSLPolicyErrors); }
	}

	public Rebex.Net.ICertificateVerifier CertificateVerifier
	{
		get { return CertificateHelper.GetCertificateVerifier(IgnoreSSLPolicyErrors); }
	}

	public IMailboxCache MailboxCache
	{
		get { return _profileHost.MailboxCache; }
	}

	protected void ReadFoldersFromProperty(string propertyName, List<string> folderList)
	{
		// Clearing first means a missing property leaves the list empty instead of keeping earlier
		// entries.
		folderList.Clear();
		string value = _properties[propertyName];
		if (value != null)
		{
			folderList.AddRange(StringNormalizer.SafeSplit(value, ':'));
		}
	}

	protected void WriteFoldersToProperty(string propertyName, List<string> folderList)
	{
		_properties[propertyName] = StringNormalizer.SafeJoin(folderList.ToArray(), ':', false);
	}

	protected virtual void ReadProperties()
	{
	}

	protected virtual void WriteProperties()
	{
	}

	public Profile2 ToProfileInfo()
	{
		return ToProfileInfo(false);
	}

	public Profile2 ToProfileInfo(bool includeIdAndVersion)
	{
		// The subclass writes its typed settings into _properties here, before the clone below;
		// skipping this step would store stale values.
		WriteProperties();

		Profile2 info = new Profile2();
		// ToProfileInfo() passes false, so the new record's ProfileID and Version stay unset.
		if (includeIdAndVersion)
		{
			info.ProfileID = _profileID;
			info.Version = _version;
		}
		info.Owner = _owner;
		info.Type = Type;
		info.Connector = CreateConnector().GetInternalName();
		info.Name = _name;
		// The record gets a clone rather than this runner's own property set.
		info.Properties = _properties.Clone();
		if (_serverSideExecution != null)
		{
			info.ServerSideExecution = _serverSideExecution.Serialize();
		}
		return info;
	}

	public static ProfileRunner FromProfileInfo(ProfileHost2 host, Profile2 info)
	{
		ConnectorBase connector = ConnectorFactory.GetConnector(info.Connector, false);
		if (connector == null)
		{
			throw new Exception(string.Format("The profile cannot be read because the connector '{0}' is unknown.", info.Connector));
		}
		// A null result means the connector has no profile class for this type character.
		ProfileRunner result = connector.CreateProfile(host, info.Type);
		if (result == null)
		{
			throw new Exception(string.Format("The profile cannot be read because the connector '{0}' cannot create a profile of type '{1}'.", info.Connector, info.Type));
		}
		result._profileID = info.ProfileID;
		result._version = info.Version;
		result._owner = info.Owner;
		result._name = info.Name;
		// A record without serialized settings leaves null here, so CheckExecutionTypeConsistency
		// then throws for a server-side profile.
		result._serverSideExecution = info.ServerSideExecution != null ? ProfileExecutionSettings.Deserialize(info.ServerSideExecution) : null;
		result._properties = info.Properties != null ? info.Properties.Clone() : new RecoveryProperties();
		// Runs last, once every property is in place, so the subclass reads the record's values.
		result.ReadProperties();
		return result;
	}

	/// <summary>
	/// 'I' import, 'B' batch import (several mailboxes), 'E' export.
	/// </summary>
	public char Type
	{
		get
		{
			// The first base class that matches decides; a runner derived from none of the three
			// yields '?'.
			if (this is ImportProfileBase) return 'I';
			if (this is BatchImportProfileBase) return 'B';
			if (this is ExportProfileBase) return 'E';
			return '?';
		}
	}

	public virtual ApartmentState GetRequiredApartmentState()
	{
		return ApartmentState.Unknown;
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
		if (RunOnServerSide)
		{
			if (ServerSideExecution == null)
			{
				throw new Exception("The profile is run on the server side, but the server side execution parameters are missing.");
			}
		}
		else
		{
			if (ServerSideExecution != null)
			{
				throw new Exception("The profile is run on the client side, but server side execution parameters are specified.");
			}
		}
	}

	public virtual string GetDisplayName()
	{
		return CreateConnector().GetDisplayName();
	}

	public virtual string GetDeleteDisplayName()
	{
		return GetDisplayName();
	}

	/// <summary>
	/// The profile's delete condition in a few words.
	/// </summary>
	public virtual string GetDisplayTextForDeleteCondition()
	{
		// A profile that is not IDeleteConditional passes null to Deserialize.
		return DeleteCondition.Deserialize((this as IDeleteConditional)?.DeleteCondition).FormatShort();
	}

	public virtual string GetImageKey()
	{
		return CreateConnector().GetImageKey();
	}

	public virtual ProfileSummary GetSummary()
	{
		ProfileSummary result = new ProfileSummary();
		IDeleteConditional deleteOptions = this as IDeleteConditional;
		if (deleteOptions != null)
		{
			DeleteCondition condition = DeleteCondition.Deserialize(deleteOptions.DeleteCondition);
			// Only a condition whose timing is not None adds delete text to the summary; when
			// DeleteFlaggedMails is false the appended null adds nothing.
			if (condition.Type != DeletionTiming.None)
			{
				result.DeleteCondition = condition.Format(GetDeleteDisplayName()) +
					(deleteOptions.DeleteFlaggedMails ? " " + deleteOptions.DeleteFlaggedMailsSummaryText : null);
			}
		}
		return result;
	}
}
