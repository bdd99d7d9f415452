/*
 * Reads an MDaemon installation's data files and builds an in-memory account database of users,
 * aliases and groups. The constructor finds the installation directory, either given or read from
 * the registry, and parses the version from MDaemon.ini. That version later picks between two
 * Groups.dat layouts. GetAccountDatabase is the one public entry point: it reads users from
 * UserList.dat as fixed-width records, attaches aliases from Alias.dat, creates groups with
 * descriptions and links users and groups both ways from the membership data. Mailboxes, domains,
 * aliases and group names are lowercased so that plain string lookups can match them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

internal sealed class MDaemonDatabase : IDisposable
{

	String _appPath;
	/// <summary>
	/// Set only by the constructor; it decides which Groups.dat layout is parsed.
	/// </summary>
	public Version _version;
	/// <summary>
	/// Decodes UserList.dat, Groups.dat and Alias.dat; MDaemon.ini is read with Encodings.Encoding
	/// instead.
	/// </summary>
	public Encoding _encoding;

	/// <summary>
	/// A code page of 0 means no encoding was given, which the other constructor turns into
	/// Encoding.Default.
	/// </summary>
	public MDaemonDatabase(String appPath, Int32 codePage) :
		this(appPath, (codePage == 0) ? null : Encoding.GetEncoding(codePage))
	{

	} // ctor

	public MDaemonDatabase(String appPath, Encoding encoding)
	{
		_appPath = appPath;
		_encoding = (encoding == null) ? Encoding.Default : encoding;

		// With no path given, the 32-bit registry view is tried first, then the 64-bit view; if
		// both give nothing, the exception names the local machine.
		if (_appPath == null)
		{
			_appPath = StringNormalizer.Normalize(RegistryReader.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Alt-N Technologies\MDaemon", "AppPath", RegistryView.Registry32));
			if (_appPath == null)
			{	// The "view" parameter is ignored if the operating system is 32-bit.
				_appPath = StringNormalizer.Normalize(RegistryReader.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Alt-N Technologies\MDaemon", "AppPath", RegistryView.Registry64));
			}
			if (_appPath == null)
			{
				throw new Exception(RalviRio.Storage.DirectoryServices.SR.MDaemonAppDirNotFound(Environment.MachineName));
			}
		}

		// Determine version from MDaemon.ini file.
		using (FileStream fs = new FileStream(Path.Combine(_appPath, "MDaemon.ini"), FileMode.Open, FileAccess.Read, FileShare.Read))
		using (StreamReader reader = new StreamReader(fs, Encodings.Encoding))
		{
			IniParser file = IniParser.Parse(reader);
			String version = file.GetStringValue("Version", "Version", null, StringComparison.OrdinalIgnoreCase);
			Logger.Info("MDaemon version is $", version);

			// Only the leading run of digits and dots is kept, e.g. "13.5.2a" gives "13.5.2" and
			// so Version 13.5.2; a string that starts with any other character fails the match.
			Match match = Regex.Match(version, @"^([0-9\.]+)", RegexOptions.None);
			if (!match.Success)
			{
				throw new Exception("Unable to parse MDaemon version string.");
			}
			// String has the format "MAJOR.MINOR.PATCH.BUILD[POSTFIX]". Extract the major, minor, build and revision numbers 
			_version = new Version(match.Groups[1].Value);
			Logger.Info("Parsed MDaemon version is $", _version);
		}
	}

	#region IDisposable Members

	/// <summary>
	/// Nothing to release: every file is opened and closed inside a single method.
	/// </summary>
	public void Dispose()
	{
	}

	#endregion

	public String AppPath
	{
		get { return _appPath; }
	}

	List<UserInfo2> GetUserInfos()
	{
		List<UserInfo2> list = new List<UserInfo2>();

		// Read the user records.
		using (FileStream fulist = new FileStream(Path.Combine(_appPath, "UserList.dat"), FileMode.Open, FileAccess.Read, FileShare.Read))
		{
			LineReader userlist = new LineReader(fulist);
			Byte[] buffer = new Byte[1024];
			Int32 recordsize;
			while ((recordsize = userlist.ReadLine(buffer)) != -1)
			{
				if (recordsize >= 235)
				{
					UserInfo2 info = new UserInfo2();
					info.Domain = StringNormalizer.Normalize(_encoding.GetString(buffer, 0x00, 45));
					info.Mailbox = StringNormalizer.Normalize(_encoding.GetString(buffer, 0x2D, 30));

					// Skip non-user records.
					if (info.Domain != null && info.Mailbox != null)
					{
						info.Domain = info.Domain.ToLowerInvariant();
						info.Mailbox = info.Mailbox.ToLowerInvariant();
						info.Email = info.Mailbox + "@" + info.Domain;
						info.FullName = StringNormalizer.Normalize(_encoding.GetString(buffer, 0x4B, 30));
						info.MailDir = StringNormalizer.Normalize(_encoding.GetString(buffer, 0x69, 90));
						list.Add(info);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Maps lowercased group name to description; a missing Groups.dat gives an empty map. From
	/// 13.5 on, each INI section is a group with an optional Description property. Earlier versions
	/// list groups in a single Groups section as values "name;description", split at the first
	/// semicolon. Groups with an empty description are left out in both layouts, so
	/// GetAccountDatabase never creates them and drops their memberships.
	/// </summary>
	Dictionary<String, String> GetAllGroupsWithDesc()
	{
		Dictionary<String, String> result = new Dictionary<String, String>();

		String groupsPath = Path.Combine(_appPath, "Groups.dat");
		if (File.Exists(groupsPath))
		{
			using (FileStream fs = new FileStream(groupsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (StreamReader sr = new StreamReader(fs, _encoding))
			{
				IniParser file = IniParser.Parse(sr);
				// E.g. 13.4 takes the old branch, while 13.5 and 14.0 take the new one.
				if (_version.Major > 13 || (_version.Major == 13 && _version.Minor >= 5))
				{	// The new Groups.dat file was introduced starting with MDaemon 13.5.
					foreach (IniSection section in file.Sections)
					{
						// We save lowercase group names. This makes it much easier to look them up in an
						// efficient dictionary later.
						String groupName = section.Name.ToLowerInvariant();

						// Description property might be missing. Skip the group in this case.
						IniProperty descProp = Array.Find(section.Properties, delegate (IniProperty p) { return String.Compare(p.Name, "Description", StringComparison.OrdinalIgnoreCase) == 0; });
						if (descProp != null)
						{
							String description = descProp.Value;
							if (!String.IsNullOrEmpty(description))
							{
								result[groupName] = description;
							}
						}
					}
				}
				else
				{	// Parse the old group.ini file for MDaemon versions before 13.5.
					IniSection groupsSection = file.GetSection("Groups", StringComparison.OrdinalIgnoreCase);
					if (groupsSection != null)
					{
						foreach (IniProperty p in groupsSection.Properties)
						{
							// Property Value has the format:
							// groupName;groupDescription
							Int32 index = p.Value.IndexOf(';');
							if (index != -1)
							{
								// We save lowercase group names. This makes it much easier to look them up in an
								// efficient dictionary later.
								String groupName = p.Value.Substring(0, index).Trim().ToLowerInvariant();
								String groupDesc = p.Value.Substring(index + 1).Trim();
								if (groupName.Length > 0 && groupDesc.Length > 0)
								{
									result[groupName] = groupDesc;
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Maps a lowercased member address to the names of the groups it belongs to. In the 13.5+
	/// layout, a property whose name contains '@' and whose value is "1" marks membership in the
	/// section's group, and a group already listed for that address is not added twice. In the
	/// older layout, each Membership property maps an address to a space-separated group list, and
	/// a repeated key replaces the earlier list.
	/// </summary>
	Dictionary<String, String[]> GetAllGroupMemberships()
	{
		Dictionary<String, String[]> result = new Dictionary<String, String[]>();

		String groupsPath = Path.Combine(_appPath, "Groups.dat");
		if (File.Exists(groupsPath))
		{
			using (FileStream fs = new FileStream(groupsPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (StreamReader sr = new StreamReader(fs, _encoding))
			{
				IniParser file = IniParser.Parse(sr);
				if (_version.Major > 13 || (_version.Major == 13 && _version.Minor >= 5))
				{	// The new Groups.dat file was introduced starting with MDaemon 13.5.
					foreach (IniSection section in file.Sections)
					{
						String groupName = section.Name.ToLowerInvariant();
						foreach (IniProperty p in section.Properties)
						{
							String property = p.Name.ToLowerInvariant();
							if (property.IndexOf('@') != -1 && p.Value == "1")
							{
								String[] groups;
								if (result.TryGetValue(property, out groups))
								{
									if (Array.IndexOf(groups, groupName) == -1)
									{	// Value already exists.
										// Add it to the existing list.
										String[] temp = groups;
										// Grows the array by one, keeping the old entries, e.g.
										// ["a"] plus "b" becomes ["a", "b"].
										groups = new String[temp.Length + 1];
										Array.Copy(temp, groups, temp.Length);
										groups[groups.Length - 1] = groupName;
									}
								}
								else
								{	// Create a new array, containing only the given group.
									groups = new String[] { groupName };
								}
								result[property] = groups;
							}
						}
					}
				}
				else
				{	// Parse the old group.ini file for MDaemon versions before 13.5.
					IniSection membershipSection = file.GetSection("Membership", StringComparison.OrdinalIgnoreCase);
					if (membershipSection != null)
					{
						foreach (IniProperty p in membershipSection.Properties)
						{
							String property = p.Name.ToLowerInvariant();
							String value = p.Value.ToLowerInvariant();
							if (property.Length > 0 && value.Length > 0)
							{
								result[property] = value.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Parses Alias.dat lines of the form alias=address, skipping blank lines and lines that start
	/// with '#'. Each line is split at the first '=', and both sides are trimmed and lowercased. A
	/// later line with the same alias overwrites the earlier one.
	/// </summary>
	Dictionary<String, String> GetAliases()
	{
		Dictionary<String, String> result = new Dictionary<String, String>();
		String aliasesPath = Path.Combine(_appPath, "Alias.dat");
		if (File.Exists(aliasesPath))
		{
			using (FileStream fs = new FileStream(aliasesPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			using (StreamReader sr = new StreamReader(fs, _encoding))
			{
				String line;
				while ((line = sr.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length > 0 && line[0] != '#')
					{
						// line has format
						// alias=SMTP-Address
						Int32 i = line.IndexOf('=');
						if (i != -1)
						{
							String alias = line.Substring(0, i).Trim().ToLowerInvariant();
							String smtpAddress = line.Substring(i + 1).Trim().ToLowerInvariant();
							if (alias.Length > 0 && smtpAddress.Length > 0)
							{
								result[alias] = smtpAddress;
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The order of steps matters: users must be loaded before aliases and memberships are matched
	/// against their Email, and groups must exist before memberships can link to them. A membership
	/// that names an unknown group is dropped.
	/// </summary>
	public AccountDatabase GetAccountDatabase()
	{
		AccountDatabase db = new AccountDatabase();
		db.Users = GetUserInfos();
		db.Users.Sort(delegate(UserInfo2 a, UserInfo2 b) { return String.Compare(a.Email, b.Email, StringComparison.OrdinalIgnoreCase); });

		Dictionary<String, String> aliases = GetAliases();
		foreach (String alias in aliases.Keys)
		{
			String smtpAddress = aliases[alias];
			// FindUserByEmail scans the user list linearly, so this loop compares every alias
			// against users one by one.
			UserInfo2 user = db.FindUserByEmail(smtpAddress);
			if (user != null)
			{	// Skip orphaned aliases (where no corresponding user exists).
				user.Aliases.Add(alias);
			}
		}
		foreach (UserInfo2 user in db.Users)
		{
			user.Aliases.Sort(delegate(String a, String b) { return String.Compare(a, b, StringComparison.OrdinalIgnoreCase); });
		}

		Dictionary<String, String> groups = GetAllGroupsWithDesc();
		foreach (String groupName in groups.Keys)
		{
			GroupInfo info = new GroupInfo();
			info.Name = groupName;
			info.Description = groups[groupName];
			db.Groups.Add(info);
		}
		db.Groups.Sort(delegate(GroupInfo a, GroupInfo b) { return String.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); });

		Dictionary<String, String[]> groupMemberships = GetAllGroupMemberships();
		foreach (UserInfo2 user in db.Users)
		{
			String[] groupNames;
			// An exact dictionary lookup works here because both the membership keys and Email
			// were lowercased when they were read.
			if (groupMemberships.TryGetValue(user.Email, out groupNames))
			{
				foreach (String group in groupNames)
				{
					// Compared with ==, which relies on both names being lowercased; a match links
					// the user and the group in both directions.
					GroupInfo info = db.Groups.Find(delegate(GroupInfo m) { return m.Name == group; });
					if (info != null)
					{
						info.Users.Add(user);
						user.Groups.Add(info);
					}
				}
			}
		}
		foreach (GroupInfo group in db.Groups)
		{
			group.Users.Sort(delegate(UserInfo2 a, UserInfo2 b) { return String.Compare(a.Email, b.Email, StringComparison.OrdinalIgnoreCase); });
		}

		return db;
	}
}

/// <summary>
/// Container returned by GetAccountDatabase; both lists start empty, but the setters can replace
/// them, and FindUserByEmail tolerates a null Users.
/// </summary>
internal sealed class AccountDatabase
{
	List<UserInfo2> _users;
	List<GroupInfo> _groups;

	public AccountDatabase()
	{
		Users = new List<UserInfo2>();
		Groups = new List<GroupInfo>();
	}

	public List<UserInfo2> Users
	{
		get { return _users; }
		set { _users = value; }
	}

	public List<GroupInfo> Groups
	{
		get { return _groups; }
		set { _groups = value; }
	}

	/// <summary>
	/// Linear, case-insensitive ordinal search; the first match wins, and null is returned when
	/// nothing matches or Users is null.
	/// </summary>
	public UserInfo2 FindUserByEmail(String email)
	{
		if (Users != null)
		{
			foreach (UserInfo2 u in Users)
			{
				if (String.Compare(u.Email, email, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return u;
				}
			}
		}
		return null;
	}
}

/// <summary>
/// One group; its Users and each member's Groups point at each other, so the object graph contains
/// cycles.
/// </summary>
internal sealed class GroupInfo
{
	String _name;
	String _description;
	List<UserInfo2> _users;

	public GroupInfo()
	{
		Users = new List<UserInfo2>();
	}

	public String Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public String Description
	{
		get { return _description; }
		set { _description = value; }
	}

	public List<UserInfo2> Users
	{
		get { return _users; }
		set { _users = value; }
	}
}

/// <summary>
/// One mailbox record; Aliases and Groups start empty and are filled in by GetAccountDatabase.
/// </summary>
internal sealed class UserInfo2
{
	String _domain;
	String _mailbox;
	String _fullName;
	String _email;
	String _mailDir;
	List<String> _aliases;
	List<GroupInfo> _groups;

	public UserInfo2()
	{
		Aliases = new List<String>();
		Groups = new List<GroupInfo>();
	}

	public String Domain
	{
		get { return _domain; }
		set { _domain = value; }
	}

	public String Mailbox
	{
		get { return _mailbox; }
		set { _mailbox = value; }
	}

	public String FullName
	{
		get { return _fullName; }
		set { _fullName = value; }
	}

	public String Email
	{
		get { return _email; }
		set { _email = value; }
	}

	public String MailDir
	{
		get { return _mailDir; }
		set { _mailDir = value; }
	}

	public List<String> Aliases
	{
		get { return _aliases; }
		set { _aliases = value; }
	}

	public List<GroupInfo> Groups
	{
		get { return _groups; }
		set { _groups = value; }
	}
}
