/*
 * Holds the archiving server's shared data types and their binary and JSON forms. GenericFolder
 * builds a tree in which each node owns its child list and points back to its parent, and its tree
 * methods keep Parent links in step with the Folders lists. Every class with Write and a static
 * Read reads its fields in exactly the order it wrote them, passing the same az.ctz.Get string on
 * both sides. Nested objects are written inline after a count or a presence flag: child folders, a
 * profile's PropertySet, and each RetentionPolicy. ProfileInfo and RetentionPolicies also map to
 * JSON through Json.NET, with ProfileInfo exposing its PropertySet and server-side execution text
 * as string dictionaries.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.ServiceModel;
using Newtonsoft.Json;



namespace RalviRio.Common.Types
{
	/// <summary>
	/// With opt-in serialization only the members marked JsonProperty reach JSON, so
	/// HasCorrespondingUser is never serialized or read from JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public sealed class FolderStat
	{
		private string folder = null;
		private long count = 0;
		private long size = 0;
		private bool hasCorrespondingUser = false;

		[JsonProperty("folder")]
		public string Folder
		{
			get { return folder; }
			set { folder = value; }
		}

		[JsonProperty("count")]
		public long Count
		{
			get { return count; }
			set { count = value; }
		}

		[JsonProperty("size")]
		public long Size
		{
			get { return size; }
			set { size = value; }
		}

		public bool HasCorrespondingUser
		{
			get { return hasCorrespondingUser; }
			set { hasCorrespondingUser = value; }
		}
	}


	public sealed class GenericFolder
	{
		private string name = null;
		private string overrideDisplayText = null;
		private bool isAutoExcluded = false;
		private object key = null;
		private dm.aoe purpose;
		private bool isInboxFolder = false;
		private GenericFolder parent = null;
		/// <summary>
		/// Writes this node and then its whole subtree depth-first, putting each node's child count
		/// ahead of its children so that Read knows how many nested records follow. Key must hold a
		/// string or null because of the cast below.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			hv.xk.jaa(writer, az.ctz.Get(77432));
			dy.ahq.lmt(writer, name);
			dy.ahq.lmt(writer, overrideDisplayText);
			writer.Write(isAutoExcluded);
			dy.ahq.lmt(writer, (string)key);
			writer.Write((int)purpose);
			writer.Write(isInboxFolder);
			int count = folders.Count;
			writer.Write(count);
			for (int i = 0; i < count; i++)
			{
				folders[i].Write(writer);
			}
		}

		/// <summary>
		/// Mirrors Write field for field and recurses once per counted child, setting each child's
		/// parent as it attaches it. The returned top node always has a null Parent, even if it had
		/// a parent when written.
		/// </summary>
		public static GenericFolder Read(BinaryReader reader)
		{
			hv.xk.jab(reader, az.ctz.Get(77432));
			var folder = new GenericFolder();
			folder.name = dy.ahp.lmi(reader);
			folder.overrideDisplayText = dy.ahp.lmi(reader);
			folder.isAutoExcluded = reader.ReadBoolean();
			folder.Key = dy.ahp.lmi(reader);
			folder.Purpose = (dm.aoe)reader.ReadInt32();
			folder.isInboxFolder = reader.ReadBoolean();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				GenericFolder child = Read(reader);
				child.parent = folder;
				folder.folders.Add(child);
			}
			return folder;
		}

		/// <summary>
		/// The field initializer runs before any constructor body, so every node starts with an
		/// empty, non-null child list.
		/// </summary>
		private List<GenericFolder> folders = new List<GenericFolder>();
		public GenericFolder(string name, object key, GenericFolder parent)
		{
			this.name = name;
			this.key = key;
			this.parent = parent;
			isAutoExcluded = false;
		}

		public GenericFolder() : this(null, null, null) { }
		public GenericFolder(string name) : this(name, null, null) { }
		public GenericFolder(string name, object key) : this(name, key, null) { }

		public string Name { get { return name; } set { name = value; } }
		public string OverrideDisplayText { get { return overrideDisplayText; } set { overrideDisplayText = value; } }
		/// <summary>
		/// Falls back to Name only when no override is set, so an override of an empty string still
		/// wins over Name.
		/// </summary>
		public string DisplayText { get { return overrideDisplayText ?? name; } }
		public bool IsAutoExcluded { get { return isAutoExcluded; } set { isAutoExcluded = value; } }
		public object Key { get { return key; } set { key = value; } }
		public dm.aoe Purpose { get { return purpose; } set { purpose = value; } }
		public bool IsInboxFolder { get { return isInboxFolder; } set { isInboxFolder = value; } }
		public GenericFolder Parent { get { return parent; } set { parent = value; } }
		/// <summary>
		/// Collects names from this node up through every ancestor, including a root whose name is
		/// null, and then reverses them. For C under B under A, the parts passed to dm.apv.ofx are
		/// [A, B, C].
		/// </summary>
		public string Path
		{
			get
			{
				var parts = new List<string>();
				GenericFolder f = this;
				do
				{
					parts.Add(f.name);
					f = f.parent;
				} while (f != null);
				parts.Reverse();
				return dm.apv.ofx(parts.ToArray());
			}
		}
		/// <summary>
		/// Walks one level per part, matching child names exactly with an ordinal comparison. When
		/// create is false it returns null at the first missing part and adds nothing. When create
		/// is true it adds each missing child with a null Key. If the split yields no parts, the
		/// method returns this.
		/// </summary>
		public GenericFolder GetFolder(string path, bool create)
		{
			string[] parts = dm.apv.ofv(path);
			GenericFolder current = this;
			foreach (string part in parts)
			{
				GenericFolder child = current.FindFolder(part);
				if (child == null)
				{
					if (!create)
						return null;
					child = new GenericFolder(part, null, current);
					current.folders.Add(child);
				}
				current = child;
			}
			return current;
		}

		/// <summary>
		/// Returns the first child whose name matches ordinally, so case must match. If duplicates
		/// were added directly through Folders, only the earliest one is found.
		/// </summary>
		public GenericFolder FindFolder(string folderName)
		{
			foreach (GenericFolder child in folders)
			{
				if (string.Compare(child.name, folderName, StringComparison.Ordinal) == 0)
				{
					return child;
				}
			}
			return null;
		}

		public List<GenericFolder> Folders { get { return folders; } }
		/// <summary>
		/// Sorts only this node's own list unless recursive is true, in which case every descendant
		/// list is sorted with the same comparison.
		/// </summary>
		public void Sort(Comparison<GenericFolder> comparison, bool recursive)
		{
			folders.Sort(comparison);
			if (recursive)
			{
				foreach (GenericFolder f in folders)
				{
					f.Sort(comparison, recursive);
				}
			}
		}

		public void Sort(bool recursive)
		{
			Sort(CompareByName, recursive);
		}
		/// <summary>
		/// Treats a null name as empty, so unnamed folders sort first. Names are compared
		/// invariantly and case-insensitively, so "inbox" and "Inbox" compare equal.
		/// </summary>
		private int CompareByName(GenericFolder x, GenericFolder y)
		{
			string nameX = x.Name ?? string.Empty;
			string nameY = y.Name ?? string.Empty;
			return string.Compare(nameX, nameY, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Only ever sets the flag and never clears it. Each child is updated before it recurses,
		/// so exclusion cascades: if A is excluded, then B under A is set and C under B is set as
		/// well.
		/// </summary>
		public void PropagateAutoExcluded()
		{
			foreach (GenericFolder f in folders)
			{
				if (isAutoExcluded)
					f.isAutoExcluded = true;
				f.PropagateAutoExcluded();
			}
		}
		public void RemoveEmptyFolders()
		{
			PruneEmpty();
		}
		/// <summary>
		/// Prunes bottom-up, so children are emptied before their parent is tested. A node is
		/// removed when it has a null Key and no children remain. For example, an unkeyed chain
		/// A&gt;B&gt;C collapses completely, but A&gt;B&gt;C with a keyed C keeps all three. The
		/// node this is called on is never removed itself.
		/// </summary>
		private bool PruneEmpty()
		{
			folders.RemoveAll(f => f.PruneEmpty());
			return Key == null && folders.Count == 0;
		}

		public override string ToString()
		{
			return name + az.ctz.Get(20440) + folders.Count.ToString() + az.ctz.Get(16343);
		}

		public delegate bool ParentChildPredicate(GenericFolder gfparent, GenericFolder gfchild);
		/// <summary>
		/// Tests every ordered pair, n squared calls to isChild, and links each match in both
		/// directions. A folder claimed by several parents is added to each of their lists, and its
		/// Parent ends up as the last claiming parent in list order. Folders left without a parent
		/// are hung under a new unnamed root with a null Key.
		/// </summary>
		public static GenericFolder BuildTree(List<GenericFolder> allFolders, ParentChildPredicate isChild)
		{
			foreach (var parent in allFolders)
			{
				foreach (var child in allFolders)
				{
					if ((object)parent != (object)child && isChild(parent, child))
					{
						parent.Folders.Add(child);
						child.Parent = parent;
					}
				}
			}

			GenericFolder root = new GenericFolder();
			foreach (GenericFolder gf in allFolders)
			{
				if (gf.Parent == null)
				{
					root.Folders.Add(gf);
					gf.Parent = root;
				}
			}
			return root;
		}

		/// <summary>
		/// Lists nodes in pre-order, starting with this node, so each parent comes before its
		/// descendants.
		/// </summary>
		public List<GenericFolder> Flatten()
		{
			var list = new List<GenericFolder>();
			AddToList(list);
			return list;
		}

		private void AddToList(List<GenericFolder> list)
		{
			list.Add(this);
			foreach (var gf in folders)
			{
				gf.AddToList(list);
			}
		}

		/// <summary>
		/// Deep-copies the subtree and relinks every copied child to its new parent. The copy's own
		/// Parent is null, and Key is copied by reference rather than duplicated.
		/// </summary>
		public GenericFolder Clone()
		{
			var gf = new GenericFolder();
			gf.name = name;
			gf.overrideDisplayText = overrideDisplayText;
			gf.isAutoExcluded = isAutoExcluded;
			gf.key = key;
			gf.purpose = purpose;
			gf.isInboxFolder = isInboxFolder;
			foreach (GenericFolder child in folders)
			{
				var copy = child.Clone();
				gf.folders.Add(copy);
				copy.Parent = gf;
			}
			return gf;
		}

		/// <summary>
		/// Returns an existing child with the same ordinal name instead of adding a duplicate, so
		/// repeated calls are idempotent. A null or empty name throws.
		/// </summary>
		public GenericFolder CreateFolder(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException(az.ctz.Get(6446));
			}

			var folder = FindFolder(name);
			if (folder != null)
			{
				return folder;
			}

			folder = new GenericFolder(name, null, this);
			folders.Add(folder);
			return folder;
		}

		/// <summary>
		/// An empty array returns this node. A null or empty step throws part-way through, and any
		/// folders already created by earlier steps remain in the tree.
		/// </summary>
		public GenericFolder CreateFolderPath(string[] path)
		{
			if (path == null)
			{
				throw new ArgumentNullException(az.ctz.Get(77441));
			}

			var folder = this;
			foreach (var step in path)
			{
				folder = folder.CreateFolder(step);
			}

			return folder;
		}
	}


	public sealed class IndexInfo
	{
		private int searchIndexID = 0;
		private int fileGroupID = 0;
		private string folderFullName = null;
		private string fileName = null;
		private bool fileExists = false;
		private long fileSize = 0;
		private bool rebuildRequired = false;
		private bool rebuildRecommended = false;
		private int version = 0;
		public int SearchIndexID { get { return searchIndexID; } set { searchIndexID = value; } }
		public int FileGroupID { get { return fileGroupID; } set { fileGroupID = value; } }
		public string FolderFullName { get { return folderFullName; } set { folderFullName = value; } }
		public string FileName { get { return fileName; } set { fileName = value; } }
		public bool FileExists { get { return fileExists; } set { fileExists = value; } }
		public long FileSize { get { return fileSize; } set { fileSize = value; } }
		public bool RebuildRequired { get { return rebuildRequired; } set { rebuildRequired = value; } }
		public bool RebuildRecommended { get { return rebuildRecommended; } set { rebuildRecommended = value; } }
		public int Version { get { return version; } set { version = value; } }
		/// <summary>
		/// Read must consume these fields in this exact order and with the same types: two Int32
		/// values, two strings, a bool, an Int64, two bools and an Int32.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			hv.xk.jaa(writer, az.ctz.Get(77668));
			writer.Write(SearchIndexID);
			writer.Write(FileGroupID);
			hv.xk.jac(writer, FolderFullName);
			hv.xk.jac(writer, FileName);
			writer.Write(FileExists);
			writer.Write(FileSize);
			writer.Write(RebuildRequired);
			writer.Write(RebuildRecommended);
			writer.Write(Version);
		}

		public static IndexInfo Read(BinaryReader reader)
		{
			var o = new IndexInfo();
			hv.xk.jab(reader, az.ctz.Get(77668));
			o.SearchIndexID = reader.ReadInt32();
			o.FileGroupID = reader.ReadInt32();
			o.FolderFullName = hv.xk.jad(reader);
			o.FileName = hv.xk.jad(reader);
			o.FileExists = reader.ReadBoolean();
			o.FileSize = reader.ReadInt64();
			o.RebuildRequired = reader.ReadBoolean();
			o.RebuildRecommended = reader.ReadBoolean();
			o.Version = reader.ReadInt32();
			return o;
		}

		/// <summary>
		/// FileGroupID fills format slot 0 and SearchIndexID fills slot 1.
		/// </summary>
		public override string ToString()
		{
			return string.Format(az.ctz.Get(77401), FileGroupID, SearchIndexID);
		}
	}


	[JsonObject(MemberSerialization.OptIn)]
	public sealed class ProfileInfo : IComparable<ProfileInfo>
	{
		private long? profileID = null;
		private long? version = null;
		private string owner = null;
		private char type;
		private string connector = null;
		private string name = null;
		private PropertySet properties = null;
		private string serverSideExecution = null;
		private bool includePasswordWhenSerializing = false;
		[JsonProperty("id")]
		public long? ProfileID { get { return profileID; } set { profileID = value; } }

		[JsonProperty("version")]
		public long? Version { get { return version; } set { version = value; } }

		[JsonProperty("owner")]
		public string Owner { get { return owner; } set { owner = value; } }

		/// <summary>
		/// Type is excluded from JSON; __JsonType carries it instead as a one-character string.
		/// </summary>
		public char Type { get { return type; } set { type = value; } }

		[JsonProperty("type")]
		public string __JsonType { get { return type.ToString(); } set { type = value[0]; } }

		[JsonProperty("connector")]
		public string Connector { get { return connector; } set { connector = value; } }

		[JsonProperty("name")]
		public string Name { get { return name; } set { name = value; } }

		public PropertySet Properties { get { return properties; } set { properties = value; } }
		public bool IncludePasswordWhenSerializing { get { return includePasswordWhenSerializing; } set { includePasswordWhenSerializing = value; } }

		/// <summary>
		/// The getter builds a new dictionary on each call. Replace makes Json.NET create a fresh
		/// dictionary and pass it to the setter instead of filling the getter's throwaway copy,
		/// which would otherwise be lost. The setter rebuilds Properties through the indexer.
		/// </summary>
		[JsonProperty("details", ObjectCreationHandling = ObjectCreationHandling.Replace)]
		public Dictionary<string, string> __JsonDetails
		{
			get
			{
				var dic = new Dictionary<string, string>();
				if (properties != null)
				{
					foreach (string key in properties.Keys)
					{
						string value;
						// Only the one key fetched by az.ctz.Get(6627) is masked, and only when
						// IncludePasswordWhenSerializing is false.
						if (key == az.ctz.Get(6627) && !IncludePasswordWhenSerializing)
							value = az.ctz.Get(78242);
						else
							value = properties[key];
						dic[key] = value;
					}
				}
				return dic;
			}
			set
			{
				properties = new PropertySet();
				foreach (var kvp in value)
				{
					properties[kvp.Key] = kvp.Value;
				}
			}
		}

		public string ServerSideExecution { get { return serverSideExecution; } set { serverSideExecution = value; } }
		/// <summary>
		/// The text is stored in PropertySet format but exposed in JSON as a dictionary. Null maps
		/// to null in both directions, and a non-null dictionary is re-serialized, which sorts its
		/// keys.
		/// </summary>
		[JsonProperty("serverSideExecution", ObjectCreationHandling = ObjectCreationHandling.Replace)]
		public Dictionary<string, string> __JsonServerSideExecution
		{
			get
			{
				if (serverSideExecution != null)
				{
					var dic = new Dictionary<string, string>();
					var ps = PropertySet.Parse(serverSideExecution);
					foreach (var key in ps.Keys)
					{
						dic[key] = ps[key];
					}
					return dic;
				}
				return null;
			}
			set
			{
				if (value != null)
				{
					var ps = new PropertySet();
					foreach (var kvp in value)
					{
						ps[kvp.Key] = kvp.Value;
					}
					serverSideExecution = ps.Serialize();
				}
				else serverSideExecution = null;
			}
		}
		/// <summary>
		/// Each nullable value is written as a bool flag followed by the value only when present. A
		/// null ProfileID costs one byte, while 42 costs the flag plus eight bytes. Unlike the JSON
		/// details, the PropertySet here is written in full whatever IncludePasswordWhenSerializing
		/// says.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			hv.xk.jaa(writer, az.ctz.Get(78267));
			if (profileID != null)
			{
				writer.Write(true);
				writer.Write(profileID.GetValueOrDefault());
			}
			else
				writer.Write(false);
			if (version != null)
			{
				writer.Write(true);
				writer.Write(version.GetValueOrDefault());
			}
			else
				writer.Write(false);
			hv.xk.jac(writer, owner);
			writer.Write(type);
			hv.xk.jac(writer, connector);
			hv.xk.jac(writer, name);
			writer.Write(properties != null);
			if (properties != null)
				properties.Write(writer);
			dy.ahq.lmt(writer, serverSideExecution);
		}

		public static ProfileInfo Read(BinaryReader reader)
		{
			var o = new ProfileInfo();
			hv.xk.jab(reader, az.ctz.Get(78267));
			if (reader.ReadBoolean())
				o.profileID = reader.ReadInt64();
			if (reader.ReadBoolean())
				o.version = reader.ReadInt64();
			o.owner = hv.xk.jad(reader);
			o.type = reader.ReadChar();
			o.connector = hv.xk.jad(reader);
			o.name = hv.xk.jad(reader);
			if (reader.ReadBoolean())
				o.properties = PropertySet.Read(reader);
			o.serverSideExecution = dy.ahp.lmi(reader);
			return o;
		}

		public int CompareTo(ProfileInfo other)
		{
			return string.Compare(name, other.name, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Owners are compared only when both are non-null. If either owner is null, or the owners
		/// compare equal, the culture-sensitive, case-insensitive name comparison decides.
		/// </summary>
		public static int CompareByOwnerAndName(ProfileInfo x, ProfileInfo y)
		{
			if (x.owner != null && y.owner != null)
			{
				int ownerComp = string.Compare(x.owner, y.owner, StringComparison.CurrentCultureIgnoreCase);
				if (ownerComp != 0)
				{
					return ownerComp;
				}
			}
			return StringComparer.CurrentCultureIgnoreCase.Compare(x.name, y.name);
		}
	}

	public sealed class PropertySet : PropertySetBase
	{
		private Dictionary<string, string> values = new Dictionary<string, string>();

		public void Clear()
		{
			values.Clear();
		}

		/// <summary>
		/// A missing key is passed to eq.xb.iyl as null. In the setter, a null result from
		/// eq.xb.iyl removes the key, so values assigned through this indexer are never stored as
		/// null.
		/// </summary>
		public override string this[string key]
		{
			get
			{
				string v;
				values.TryGetValue(key, out v);
				return eq.xb.iyl(v);
			}
			set
			{
				value = eq.xb.iyl(value);
				if (value != null)
					values[key] = value;
				else
					values.Remove(key);
			}
		}

		public IEnumerable<string> Keys { get { return values.Keys; } }

		public int Count { get { return values.Count; } }

		public override string ToString()
		{
			return Serialize();
		}

		/// <summary>
		/// Parses "key: value" lines, where a line starting with a tab or space continues the
		/// previous value. The continuation's first character is dropped and the rest is appended
		/// after the az.ctz.Get(16117) string. Only one space after the colon is stripped, so "K:
		/// x" gives " x". A top-level line without a colon commits the pending key and discards any
		/// continuations that follow. Blank lines are skipped.
		/// </summary>
		public static PropertySet Parse(string text)
		{
			if (text == null) throw new ArgumentNullException(az.ctz.Get(7446));

			var ps = new PropertySet();
			StringReader sr = new StringReader(text);
			string key = null;
			string value = null;
			for (; ; )
			{
				string line = sr.ReadLine();
				if (line == null)
					break;
				if (line.Length == 0)
					continue;

				// A new top-level line first stores the key that was being collected, so each key
				// is committed once all of its continuation lines have been read.
				if (line[0] != '\t' && line[0] != ' ')
				{
					if (key != null)
					{
						ps[key] = value;
					}
					key = null;
					value = null;
					int i = line.IndexOf(':');
					if (i != -1)
					{
						key = line.Substring(0, i).Trim();
						value = line.Substring(i + 1);
						if (value.Length != 0 && value[0] == ' ')
							value = value.Substring(1);
					}
				}
				else
				{
					if (key != null)
					{
						value += az.ctz.Get(16117) + line.Substring(1);
					}
				}
			}

			// The last key has no following line to trigger its commit, so it is stored here.
			if (key != null)
			{
				ps[key] = value;
			}

			return ps;
		}

		/// <summary>
		/// Writes keys in invariant, case-insensitive order. The first line of each value goes on
		/// the key line and later lines each go on their own prefixed line, matching what Parse
		/// expects. An empty value produces no output, so it does not survive a Serialize and Parse
		/// round trip such as Clone.
		/// </summary>
		public string Serialize()
		{
			var sb = new StringBuilder();
			var keys = new List<string>(values.Keys);
			keys.Sort((a, b) => string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase));
			foreach (string key in keys)
			{
				string val = values[key];
				if (val == null)
					continue;

				var sr = new StringReader(val);
				string line = sr.ReadLine();
				if (line == null)
					continue;

				sb.AppendLine(key + az.ctz.Get(11532) + line);
				for (; ; )
				{
					line = sr.ReadLine();
					if (line == null)
						break;
					sb.AppendLine(az.ctz.Get(14737) + line);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes pairs in dictionary enumeration order, unsorted, preceded by the pair count.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			hv.xk.jaa(writer, az.ctz.Get(78310));
			var keys = new List<string>(values.Keys);
			writer.Write(keys.Count);
			for (int i = 0; i < keys.Count; i++)
			{
				dy.ahq.lmt(writer, keys[i]);
				dy.ahq.lmt(writer, values[keys[i]]);
			}
		}

		/// <summary>
		/// Stores pairs directly into the dictionary without going through the indexer, so values
		/// are kept exactly as read.
		/// </summary>
		public static PropertySet Read(BinaryReader reader)
		{
			hv.xk.jab(reader, az.ctz.Get(78310));

			var ps = new PropertySet();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string k = dy.ahp.lmi(reader);
				string v = dy.ahp.lmi(reader);
				ps.values[k] = v;
			}
			return ps;
		}

		public PropertySet Clone()
		{
			return PropertySet.Parse(Serialize());
		}
	}


	/// <summary>
	/// SerializationTag is the one string passed to both Write and Read, so the two sides always
	/// agree.
	/// </summary>
	public sealed class RetentionPolicies : List<RetentionPolicy>
	{
		public static readonly string SerializationTag = az.ctz.Get(78873);
		/// <summary>
		/// Copies by a compact JSON round trip, so the copy holds only what JSON serialization of
		/// each policy carries.
		/// </summary>
		public RetentionPolicies Clone()
		{
			return FromJson(ToJson(false));
		}

		/// <summary>
		/// Writes the policy count followed by each policy in list order. Read rebuilds the list in
		/// that same order.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			hv.xk.jaa(writer, SerializationTag);
			int count = Count;
			writer.Write(count);
			for (int i = 0; i < count; i++)
			{
				this[i].oqi(writer);
			}
		}

		public string ToJson(bool indented = false)
		{
			if (indented)
				return JsonConvert.SerializeObject(this, Formatting.Indented);
			return JsonConvert.SerializeObject(this, Formatting.None);
		}

		public static RetentionPolicies FromJson(string json)
		{
			return ak.ahd.ljn<RetentionPolicies>(json);
		}

		public static RetentionPolicies Read(BinaryReader reader)
		{
			var policies = new RetentionPolicies();
			hv.xk.jab(reader, SerializationTag);
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				policies.Add(RetentionPolicy.oqj(reader));
			}
			return policies;
		}

		/// <summary>
		/// Runs its checks in sequence and throws on the first failure. Names must not be blank,
		/// Order values must be unique, and Period must be greater than 0 and at most opk.
		/// PeriodInterval must pass the eq.wc.iqi test against Day, Month, Week and Year, and
		/// yearly periods are further capped at opl. A non-null SearchCriteria must pass osi, and
		/// the error message names the first policy that fails.
		/// </summary>
		public void Validate()
		{
			if (this.Any(p => string.IsNullOrWhiteSpace(p.Name)))
			{
				throw new Exception(az.ctz.Get(78414));
			}

			if (this.GroupBy(p => p.Order).Any(g => g.Count() > 1))
			{
				throw new Exception(az.ctz.Get(78455));
			}

			if (this.Any(p => p.Period <= 0 || p.Period > RetentionPolicy.opk))
			{
				throw new Exception(string.Format(az.ctz.Get(78536), RetentionPolicy.opk));
			}

			if (this.Any(p => (!eq.wc.iqi(p.PeriodInterval, DateInterval.Day, DateInterval.Month, DateInterval.Week, DateInterval.Year))))
			{
				throw new Exception(az.ctz.Get(78645));
			}

			if (this.Any(p => (p.PeriodInterval == DateInterval.Year && p.Period > RetentionPolicy.opl)))
			{
				throw new Exception(string.Format(az.ctz.Get(78750), RetentionPolicy.opl));
			}

			var invalidSearchCriteria = this.FirstOrDefault(p => p.SearchCriteria != null && !p.SearchCriteria.osi());
			if (invalidSearchCriteria != null)
			{
				throw new Exception(az.ctz.Get(78807) + invalidSearchCriteria.Name + az.ctz.Get(78824));
			}
		}

		/// <summary>
		/// Sorts by Order and then reassigns 1 to n with no gaps. Orders 5, 2 and 9 become 2→1, 5→2
		/// and 9→3. Because List.Sort is unstable, policies with equal Order end up in no
		/// guaranteed sequence.
		/// </summary>
		public void RenumberOrder()
		{
			Sort((p1, p2) => p1.Order.CompareTo(p2.Order));
			for (int i = 0; i < this.Count; i++)
			{
				this[i].Order = i + 1;
			}
		}
	}
}
