using System;
using System.IO;
using System.Text;

/// <summary>
/// The settings of one file group (archive store) as the master database keeps them: its type (FileSystemFlat,
/// FileSystemInternal, PostgreSQL, SQLServer), where its database, content and search indexes are, and for a
/// database server the server and the credentials. The master database stores the paths relative to the
/// archive's directory where they lie below it (SerializeRelativeTo) and resolves them when reading
/// (DeserializeAbsolute).
/// </summary>
public class FileGroupProperties : PropertyBag
{
	public const string TypeFileSystemFlat = "FileSystemFlat";
	public const string TypeFileSystemInternal = "FileSystemInternal";
	public const string TypePostgreSQL = "PostgreSQL";
	public const string TypeSQLServer = "SQLServer";

	public string Type
	{
		get { return this["type"]; }
		set { this["type"] = value; }
	}

	public string DatabasePath
	{
		get { return this["databasePath"]; }
		set { this["databasePath"] = value; }
	}

	public string DatabaseName
	{
		get { return this["databaseName"]; }
		set { this["databaseName"] = value; }
	}

	public string IndexPath
	{
		get { return this["indexPath"]; }
		set { this["indexPath"] = value; }
	}

	public string ContentPath
	{
		get { return this["contentPath"]; }
		set { this["contentPath"] = value; }
	}

	public string ServerName
	{
		get { return this["serverName"]; }
		set { this["serverName"] = value; }
	}

	public string UserName
	{
		get { return this["userName"]; }
		set { this["userName"] = value; }
	}

	public string Password
	{
		get { return this["password"]; }
		set { this["password"] = value; }
	}

	public bool? DatabaseUseTls
	{
		get { return ReadBoolean("databaseUseTls"); }
		set { Write("databaseUseTls", value); }
	}

	public bool? DatabaseIgnoreTlsWarnings
	{
		get { return ReadBoolean("databaseIgnoreTlsWarnings"); }
		set { Write("databaseIgnoreTlsWarnings", value); }
	}

	/// <summary>
	/// The Firebird database file of a file system file group.
	/// </summary>
	public string DatabaseFilePath => Path.Combine(DatabasePath, DatabaseName + ".fdb");

	/// <summary>
	/// Kept on a database server (PostgreSQL, SQL Server) rather than in files of the archive.
	/// </summary>
	public bool IsExternalFileGroup => Type == TypePostgreSQL || Type == TypeSQLServer;

	public bool IsInternalFileGroup => Type == TypeFileSystemInternal;

	/// <summary>
	/// The content or the index lies elsewhere than beside the database.
	/// </summary>
	public bool UseSeparatePaths =>
		(!string.IsNullOrEmpty(IndexPath) && IndexPath != FileGroupPaths.IndexPathFromBasePath(Type, DatabasePath)) ||
		(!string.IsNullOrEmpty(ContentPath) && ContentPath != FileGroupPaths.ContentPathFromBasePath(Type, DatabasePath));

	public static FileGroupProperties CreateFirebirdFlatProperties(string path, string databaseName)
	{
		return new FileGroupProperties { Type = TypeFileSystemFlat, DatabasePath = path, DatabaseName = databaseName, IndexPath = path, ContentPath = path };
	}

	public static FileGroupProperties CreateFirebirdInternalProperties(string path, string databaseName)
	{
		return new FileGroupProperties { Type = TypeFileSystemInternal, DatabasePath = path, DatabaseName = databaseName };
	}

	public static new FileGroupProperties Deserialize(string serialized)
	{
		var result = new FileGroupProperties();
		result.Load(serialized);
		return result;
	}

	/// <summary>
	/// The settings as a session operation's argument (ApiSerializer) go as their JSON text (PropertyBag.Serialize(writer)).
	/// </summary>
	public static new FileGroupProperties Deserialize(BinaryReader reader)
	{
		return Deserialize(reader.ReadString());
	}

	public static FileGroupProperties DeserializeAbsolute(string serialized, string basePath)
	{
		return Deserialize(serialized).CloneWithResolvedPathesTo(basePath);
	}

	public new FileGroupProperties Clone()
	{
		return Deserialize(Serialize());
	}

	/// <summary>
	/// A copy whose relative paths are resolved against basePath.
	/// </summary>
	public FileGroupProperties CloneWithResolvedPathesTo(string basePath)
	{
		FileGroupProperties result = Clone();
		result.DatabasePath = Resolve(DatabasePath, basePath);
		result.IndexPath = Resolve(IndexPath, basePath);
		result.ContentPath = Resolve(ContentPath, basePath);
		return result;
	}

	/// <summary>
	/// Serializes with the paths below basePath made relative to it, so the archive can move as a whole.
	/// </summary>
	public string SerializeRelativeTo(string basePath)
	{
		FileGroupProperties result = Clone();
		result.DatabasePath = MakeRelative(DatabasePath, basePath);
		result.IndexPath = MakeRelative(IndexPath, basePath);
		result.ContentPath = MakeRelative(ContentPath, basePath);
		return result.Serialize();
	}

	static string Resolve(string path, string basePath)
	{
		if (string.IsNullOrEmpty(path) || basePath == null || Path.IsPathRooted(path))
		{
			return path;
		}
		return Path.GetFullPath(Path.Combine(basePath, path));
	}

	static string MakeRelative(string path, string basePath)
	{
		if (string.IsNullOrEmpty(path) || basePath == null)
		{
			return path;
		}
		string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
		string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar);
		if (string.Equals(full, root, StringComparison.OrdinalIgnoreCase))
		{
			return ".";
		}
		if (full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
		{
			return full.Substring(root.Length + 1);
		}
		return path;
	}

	/// <summary>
	/// A file system store kept in the standard layout (no separate paths) gets its index and content paths set to
	/// the standard folders beside its database.
	/// </summary>
	public void MaybeFixStandardStore()
	{
		if ((Type == TypeFileSystemInternal || Type == TypeFileSystemFlat) && !UseSeparatePaths && !string.IsNullOrEmpty(DatabasePath))
		{
			IndexPath = FileGroupPaths.IndexPathFromBasePath(Type, DatabasePath);
			ContentPath = FileGroupPaths.ContentPathFromBasePath(Type, DatabasePath);
		}
	}

	/// <summary>
	/// Throws when the settings the type needs are missing.
	/// </summary>
	public void ValidateSettings()
	{
		switch (Type)
		{
			case TypeFileSystemFlat:
			case TypeFileSystemInternal:
				if (string.IsNullOrEmpty(DatabasePath) || string.IsNullOrEmpty(DatabaseName))
				{
					throw new ArgumentException("The file group needs a database path and name.");
				}
				break;
			case TypePostgreSQL:
			case TypeSQLServer:
				if (string.IsNullOrEmpty(ServerName) || string.IsNullOrEmpty(DatabaseName))
				{
					throw new ArgumentException("The file group needs a database server and database name.");
				}
				break;
			default:
				throw new ArgumentException("Unknown file group type '" + Type + "'.");
		}
	}

	/// <summary>
	/// The settings for the event log, without the password.
	/// </summary>
	public string EventLogDetails()
	{
		var text = new StringBuilder();
		foreach (string key in Keys)
		{
			if (key == "password")
			{
				continue;
			}
			if (text.Length > 0)
			{
				text.Append(", ");
			}
			text.Append(key).Append('=').Append(this[key]);
		}
		return text.ToString();
	}

	public override bool Equals(object obj)
	{
		var other = obj as FileGroupProperties;
		return other != null && other.Serialize() == Serialize();
	}

	public override int GetHashCode()
	{
		return Serialize().GetHashCode();
	}
}
