/*
 * Holds the mailbox connection settings (a list of saved profiles, one quick-connect profile and a
 * flag for showing quick connect) and moves them to and from a JSON file or a registry key. The
 * file path stores the whole object through JsonSerializer2 in one call. The registry path writes
 * the quick-connect fields as separate values and packs the profile list into one JSON string
 * value. Passwords are marked JsonIgnore and are never written as registry values.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json;


internal sealed class MailboxSettings
{
	private BindingList<MailboxProfile> profiles;
	public BindingList<MailboxProfile> Profiles
	{
		get
		{
			return profiles;
		}
		set
		{
			profiles = value;
		}
	}
	private MailboxProfile quickConnectSettings;
	public MailboxProfile QuickConnectSettings
	{
		get
		{
			return quickConnectSettings;
		}
		set
		{
			quickConnectSettings = value;
		}
	}
	private bool showQuickConnect;
	public bool ShowQuickConnect
	{
		get
		{
			return showQuickConnect;
		}
		set
		{
			showQuickConnect = value;
		}
	}

	/// <summary>
	/// Defaults used when nothing is stored: an empty profile list, a quick-connect profile whose
	/// strings are all null, and ShowQuickConnect set to true.
	/// </summary>
	public MailboxSettings()
	{
		Profiles = new BindingList<MailboxProfile>();
		QuickConnectSettings = new MailboxProfile();
		ShowQuickConnect = true;
	}

	public static MailboxSettings LoadFromFile( string fileName)
	{
		// A missing file is not an error; the caller gets the constructor defaults instead.
		if( File.Exists(fileName))
			return JsonSerializer2.ReadFromFile<MailboxSettings>( fileName);
		return new MailboxSettings();
	}
	/// <summary>
	/// Starts from the constructor defaults and overwrites them with values from the key in the
	/// 32-bit registry view. WriteToRegistry uses the same view, so both methods address the same
	/// key on 64-bit Windows.
	/// </summary>
	public static MailboxSettings LoadFromRegistry( RegistryHive hive, string keyName)
	{
		MailboxSettings tmp = new MailboxSettings();
		PropertyBag properties = RegistryReader.ReadPropertySet( hive, keyName, RegistryView.Registry32);
		tmp.QuickConnectSettings.MailBoxName  = properties.ReadString( "MailboxName");
		tmp.QuickConnectSettings.MailboxType = properties.ReadString( "MailboxType");
		tmp.QuickConnectSettings.UserName     = properties.ReadString( "MailboxUserName");
		tmp.QuickConnectSettings.AdditionalParams = properties.ReadString( "MailboxAdditional");
		// A missing value gives true here, the same as the constructor sets. For example, a key
		// without ShowQuickConnect loads with quick connect shown.
		tmp.ShowQuickConnect = properties.ReadBoolean( "ShowQuickConnect").GetValueOrDefault(true);

		String s = properties.ReadString("Profiles");
		// Without a Profiles value, the empty list created by the constructor is kept.
		if (s != null)
			tmp.Profiles = JsonSerializer2.FromString<BindingList<MailboxProfile>>(s);
		return tmp;
	}

	public void WriteToFile( string fileName)
	{
		JsonSerializer2.WriteToFile<MailboxSettings>( fileName, this);
	}

	/// <summary>
	/// The quick-connect ProfileName and Password are not written, so both are null after
	/// LoadFromRegistry.
	/// </summary>
	public void WriteToRegistry( RegistryHive hive, string keyName)
	{
		PropertyBag properties = new PropertyBag();
		properties.Write( "MailboxName", QuickConnectSettings.MailBoxName);
		properties.Write( "MailboxType", QuickConnectSettings.MailboxType);
		properties.Write( "MailboxUserName", QuickConnectSettings.UserName);
		properties.Write( "MailboxAdditional", QuickConnectSettings.AdditionalParams);
		// The cast picks the bool? overload of Write, matching the nullable value ReadBoolean
		// returns on load.
		properties.Write("ShowQuickConnect", (bool?)ShowQuickConnect);
		// The whole list becomes one string value, which LoadFromRegistry turns back into a list
		// through FromString.
		properties.Write("Profiles", JsonSerializer2.ToString<BindingList<MailboxProfile>>(Profiles));
		RegistryReader.WritePropertySet( hive, keyName, RegistryView.Registry32, properties);
	}
}

internal sealed class MailboxProfile
{
	private string profileName;

	public string ProfileName
	{
		get
		{
			return profileName;
		}
		set
		{
			profileName = value;
		}
	}

	private string mailboxType;

	public string MailboxType
	{
		get
		{
			return mailboxType;
		}
		set
		{
			mailboxType = value;
		}
	}

	private string mailBoxName;

	public string MailBoxName
	{
		get
		{
			return mailBoxName;
		}
		set
		{
			mailBoxName = value;
		}
	}

	private string userName;

	public string UserName
	{
		get
		{
			return userName;
		}
		set
		{
			userName = value;
		}
	}

	private string password;
	/// <summary>
	/// JsonIgnore makes Newtonsoft.Json skip the password when a profile is serialized.
	/// </summary>
	[JsonIgnore]
	public string Password
	{
		get
		{
			return password;
		}
		set
		{
			password = value;
		}
	}

	private string additionalParams;

	public string AdditionalParams
	{
		get
		{
			return additionalParams;
		}
		set
		{
			additionalParams = value;
		}
	}
	/// <summary>
	/// Built on every read from type, mailbox name and user name; a null part shows as empty text.
	/// For example, type A, no mailbox and user U give "A -  - U".
	/// </summary>
	[JsonIgnore]
	public string DisplayName
	{
		get
		{
			return string.Format("{0} - {1} - {2}", MailboxType, MailBoxName, UserName);
		}
	}

	/// <summary>
	/// Returns a new object carrying all six stored fields of input, Password included.
	/// </summary>
	public static MailboxProfile Clone( MailboxProfile input)
	{
		MailboxProfile tmp = new MailboxProfile();
		tmp.CopyDataFrom( input);
	    return tmp;
	}

	/// <summary>
	/// Overwrites every field, so null values in input clear the matching values here. A null input
	/// throws as soon as its first property is read.
	/// </summary>
	public void CopyDataFrom( MailboxProfile input)
	{
		ProfileName			= input.ProfileName;
		MailboxType 		= input.MailboxType;
		MailBoxName 		= input.MailBoxName;
		UserName			= input.UserName;
		Password			= input.Password;
		AdditionalParams	= input.AdditionalParams;
	}
}
