/*
 * Turns parsed IMAP LIST and STATUS responses into folder records, and keeps the per-folder
 * counters, flags and unique-id values that later responses update. ParseFolder builds a record
 * from a LIST line: its delimiter, decoded name, attribute bits and special-use keyword.
 * ParseStatus and SetParameter fill in the counts, and SetFlags records the FLAGS and
 * PERMANENTFLAGS lists, which the public properties expose only when the record was built with
 * hasFlags set. ImapFolderCollection keeps folders in insertion order with a name index.
 * ImapMessageCollection keeps message records in a list plus two hashtables keyed by unique id and
 * by sequence number, and every add, remove and replace has to keep those three in step.
 */
#nullable disable
#pragma warning disable 1591 // XML comments

using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Rebex.Utils;

namespace Rebex.Net
{
	#region Imap folder description
	/// <summary>
	/// IMAP folder details.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ImapFolder
	{
		#region Fields

		/// <summary>
		/// Folder name taken from the server response; ParseFolder stores it after modified UTF-7
		/// decoding, and NormalizeInboxName may replace it with "Inbox".
		/// </summary>
		private string _folder;
		/// <summary>
		/// Bitwise OR of the attribute bits collected in ParseFolder; IsInteresting, IsSelectable
		/// and CanContainInferiors read it, and it stays None for records built by ParseStatus.
		/// </summary>
		private FolderFlags _type;

		/// <summary>
		/// Message count set from MESSAGES or EXISTS and lowered by EXPUNGE; it also caps
		/// RecentMessageCount, FirstUnseenMessageNumber and the derived NotSeenMessageCount.
		/// </summary>
		private int _countMessage;
		private int _countRecent;

		/// <summary>
		/// Zero means the value was not reported; NextUniqueId returns null while either of these
		/// two is zero.
		/// </summary>
		private uint _UIDNext;
		private uint _UIDValidity;

		/// <summary>
		/// UNSEEN fills two different fields: outside STATUS it is the sequence number of the first
		/// unseen message, inside STATUS it is a count of unseen messages. NotSeenMessageCount
		/// prefers the count and otherwise derives it from the sequence number.
		/// </summary>
		private int _firstUnseen;
		private int _unseenCount;

		/// <summary>
		/// When false, SupportedFlags and PermanentFlags throw InvalidOperationException instead of
		/// returning their values.
		/// </summary>
		private bool _hasFlags;

		/// <summary>
		/// Replaced by a FLAGS response; a PERMANENTFLAGS response that contains Keywords also ORs
		/// Keywords into it.
		/// </summary>
		private ImapMessageFlags _flags;

		/// <summary>
		/// Stays null unless ParseFolder sets it, so Delimiter throws for every record built any
		/// other way.
		/// </summary>
		private string _delimiter;

		/// <summary>
		/// Attribute text in the server's casing without its first character, kept for the obsolete
		/// Purpose property; it is null for all, flagged and junk, which Purpose maps from
		/// _specialUse.
		/// </summary>
		private string _purpose;

		/// <summary>
		/// Lower-case special-use keyword that SpecialUse and Purpose switch on; ParseFolder
		/// attributes and NormalizeInboxName both write it, and the last writer wins.
		/// </summary>
		private string _specialUse;
		#endregion

		#region EXPERIMENTAL: Undocumented API

		/// <summary>
		/// Attribute strings exactly as received, including their leading character, in the
		/// server's order; stays null when the response has no attribute list.
		/// </summary>
		public string[] DiRawFlags { get; set; }

		internal static void DiRequireImapInboxFolderNamePatch() { }

		#endregion

		#region Internal Methods
		/// <summary>
		/// Expects child 0 to be the attribute list, child 1 the hierarchy delimiter and child 2
		/// the mailbox name. It throws ImapException with ParsingError when there are fewer than
		/// three children or the name is null.
		/// </summary>
		internal static ImapFolder ParseFolder(ImapNode node, string command, ImapSettings settings)
		{
			if (node.Count < 3)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

			string delimiter = node.GetStringNode(1);
			string folderName = node.GetStringNode(2);

			// A null delimiter is replaced with "/", so Delimiter never throws for records built
			// here.
			if (delimiter == null)
				delimiter = "/";
			if (folderName == null)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

			// Decoding happens before NormalizeInboxName so that the inbox comparison sees the
			// readable name.
			folderName = ImapTools.ConvertFromModUTF7(folderName);

			// Built with readOnly false and hasFlags false, so listed folders never expose
			// SupportedFlags or PermanentFlags.
			ImapFolder folder = new ImapFolder(folderName, false, false);
			// This runs before the attribute loop, so a special-use attribute later in the list
			// overwrites the "inbox" special use set here, while the renamed name stays.
			folder.NormalizeInboxName(folderName, settings);
			folder._delimiter = delimiter;
			// If child 0 is not a list node, the folder is returned with no attribute bits and
			// DiRawFlags left null.
			ImapNode flags = node.GetNode(0) as ImapNode;
			if (flags == null)
				return folder;

			//EXPERIMENTAL:
			folder.DiRawFlags = new string[flags.Count];
			for (int i = 0; i < flags.Count; i++)
				folder.DiRawFlags[i] = flags.GetStringNode(i);

			// The first character of each attribute is dropped and the rest is matched in lower
			// case. Null entries and entries shorter than two characters are skipped, and unknown
			// words fall through the switch unchanged. For example, "\HasNoChildren" becomes
			// "hasnochildren" and sets HasNoChildren.
			for (int i = 0; i < flags.Count; i++)
			{
				string tmp = flags.GetStringNode(i);
				if (tmp == null || tmp.Length < 2)
					continue;

				string flag = tmp.Substring(1);

				string lowerCaseFlag = flag.ToLower(CultureInfo.InvariantCulture);
				switch (lowerCaseFlag)
				{
					// https://tools.ietf.org/html/rfc3348 ------------------------------------------------------
					case "hasnochildren":
						folder._type |= FolderFlags.HasNoChildren;
						break;
					case "haschildren":
						folder._type |= FolderFlags.HasChildren;
						break;
					case "noinferiors":
						folder._type |= FolderFlags.NoInferiors;
						break;
					case "noselect":
						folder._type |= FolderFlags.NoSelect;
						break;
					case "marked":
						folder._type |= FolderFlags.Marked;
						break;
					case "unmarked":
						folder._type |= FolderFlags.NotMarked;
						break;
					// https://tools.ietf.org/html/rfc6154 ------------------------------------------------------
					case "archive":
					case "drafts":
					case "sent":
					case "trash":
					case "important":   // GMail
					case "inbox":
					case "allmail":     // GMail
					case "starred":     // GMail
					case "spam":        // GMail
						// For example, "\Sent" stores "Sent" in _purpose and "sent" in
						// _specialUse. When several special-use attributes arrive, the last one in
						// the list decides both fields.
						folder._purpose = flag;
						folder._specialUse = lowerCaseFlag;
						break;
					case "all":
					case "flagged":
					case "junk":
						// _purpose is cleared so that text from an earlier attribute does not
						// linger; Purpose then derives "AllMail", "Starred" or "Spam" from
						// _specialUse.
						folder._purpose = null;
						folder._specialUse = lowerCaseFlag;
						break;
				}
			}

			return folder;
		}

		/// <summary>
		/// Expects child 0 to be the mailbox name and child 1 a list of alternating name and value
		/// items. A record with no counts is returned when child 1 is not a list, and ImapException
		/// is thrown when there are fewer than two children.
		/// </summary>
		internal static ImapFolder ParseStatus(string folder, ImapNode node, ImapSettings settings)
		{
			if (node.Count < 2)
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

			string name = node.GetStringNode(0);
			ImapFolder target = new ImapFolder(name, false, false);
			target.NormalizeInboxName(name, settings);

			ImapNode values = node.GetNode(1) as ImapNode;
			if (values == null)
				return target;

			// Items are read in pairs, and the bound Count - 1 drops a trailing unpaired item. For
			// example, (MESSAGES 12 UNSEEN 3) sets the message count to 12 and, because the
			// command is "STATUS", the unseen count to 3.
			for (int i = 0; i < values.Count - 1; i += 2)
			{
				string param = values.GetStringNode(i);
				string val = values.GetStringNode(i + 1);

				if (param != null && val != null)
					target.SetParameter(param, val, "STATUS");
			}
			return target;
		}

		/// <summary>
		/// Names are matched case-sensitively against upper-case strings, and any other name is
		/// ignored. Order matters: a FLAGS call made after PERMANENTFLAGS replaces _flags and drops
		/// the Keywords bit that PERMANENTFLAGS added.
		/// </summary>
		internal void SetFlags(string name, ImapMessageFlags flags)
		{
			switch (name)
			{
				case "FLAGS":
					_flags = flags;
					break;

				case "PERMANENTFLAGS":
					_permanentFlags = flags;
					if ((flags & ImapMessageFlags.Keywords) != 0)
					{
						// at least one keyword that clients can use is supported
						_flags |= ImapMessageFlags.Keywords;
					}
					break;
			}
		}

		/// <summary>
		/// The name is upper-cased with the invariant culture, so matching is case-insensitive;
		/// command is compared only for UNSEEN. Names not in the switch are ignored.
		/// </summary>
		internal void SetParameter(string name, string val, string command)
		{
			string key = name.ToUpper(CultureInfo.InvariantCulture);

			switch (key)
			{
				case "MESSAGES":
				case "EXISTS":
					_countMessage = ImapTools.ToInt32(val, 0);
					break;

				// Example: with 10 messages, a non-STATUS UNSEEN 7 makes FirstUnseenMessageNumber
				// 7 and NotSeenMessageCount 10 - 7 + 1 = 4, while a STATUS UNSEEN 7 makes
				// NotSeenMessageCount 7 directly.
				case "UNSEEN":
					if (command == "STATUS")
						_unseenCount = ImapTools.ToInt32(val, 0);  // number of message without \SEEN flag
					else
						_firstUnseen = ImapTools.ToInt32(val, 0); // sequence number of first message without \SEEN flag
					break;

				case "RECENT":
					_countRecent = ImapTools.ToInt32(val, 0);
					break;

				case "UIDNEXT":
					_UIDNext = ImapTools.ToUInt32(val, 0);
					break;

				case "UIDVALIDITY":
					_UIDValidity = ImapTools.ToUInt32(val, 0);
					break;

				// Each EXPUNGE lowers the count by at most one, and only when the parsed number
				// is a message of the current count.
				case "EXPUNGE":
					int expunged = ImapTools.ToInt32(val, int.MaxValue);
					if (expunged <= _countMessage)
						_countMessage--;
					break;
			}
		}

		/// <summary>
		/// Parses the STATUS node into a throwaway record, with null settings so no inbox handling
		/// runs, and copies only its NotSeenMessageCount. The other counters on this record stay as
		/// they were, and a reply without UNSEEN sets the count to zero.
		/// </summary>
		internal void UpdateUnseenCount(ImapNode node)
		{
			ImapFolder folder = ImapFolder.ParseStatus(_folder, node, null);
			_unseenCount = folder.NotSeenMessageCount;
		}

		#endregion

		#region Constructors

		private bool _readOnly = true;
		/// <summary>
		/// Default set of standard system flags, reported until a PERMANENTFLAGS response replaces
		/// it through SetFlags.
		/// </summary>
		private ImapMessageFlags _permanentFlags =
			ImapMessageFlags.Seen | ImapMessageFlags.Answered |
			ImapMessageFlags.Flagged | ImapMessageFlags.Deleted |
			ImapMessageFlags.Draft | ImapMessageFlags.Recent;

		/// <summary>
		/// The constructor only stores its arguments; the counts, flags, delimiter and special use
		/// are filled in by the parsers and by SetParameter and SetFlags afterwards.
		/// </summary>
		internal ImapFolder(string folder, bool readOnly, bool hasFlags)
		{
			_folder = folder;
			_readOnly = readOnly;
			_hasFlags = hasFlags;
		}
		#endregion

		#region Public properties

		/// <summary>
		/// The message flags supported within a mailbox (not in a per-message manner).
		/// </summary>
		/// <remarks>
		/// You should only examine this property on the <see cref="ImapFolder"/> objects
		/// that are returned by the <see cref="Imap.CurrentFolder"/> property.
		/// </remarks>
		/// <exception cref="InvalidOperationException">
		/// This <see cref="ImapFolder"/> object does not contain folder info.
		/// </exception>
		public ImapMessageFlags PermanentFlags
		{
			get
			{
				// hasFlags comes only from the constructor argument, so records from ParseFolder
				// and ParseStatus always throw here.
				if (!_hasFlags)
					throw new InvalidOperationException("SupportedFlags and PermanentFlags properties are only available in ImapFolder object returned by Imap.CurrentFolder property.");
				return _permanentFlags;
			}
		}

		/// <summary>
		/// The message flags that are supported by an IMAP server (not just this folder).
		/// </summary>
		/// <remarks>
		/// You should only examine this property on the <see cref="ImapFolder"/> objects
		/// that are returned by the <see cref="Imap.CurrentFolder"/> property.
		/// </remarks>
		/// <exception cref="InvalidOperationException">
		/// This <see cref="ImapFolder"/> object does not contain folder info.
		/// </exception>
		public ImapMessageFlags SupportedFlags
		{
			get
			{
				if (!_hasFlags)
					throw new InvalidOperationException("SupportedFlags and PermanentFlags properties are only available in ImapFolder object returned by Imap.CurrentFolder property.");
				return _flags;
			}
		}

		/// <summary>
		/// Indicates whether folder is read-only or whether clients can set permanent flags.
		/// </summary>
		/// <remarks>
		/// You should only examine this property on the <see cref="ImapFolder"/> objects
		/// that are returned by the <see cref="Imap.CurrentFolder"/> property.
		/// </remarks>
		public bool ReadOnly
		{
			get { return _readOnly; }
		}

		/// <summary>
		/// Indicates whether folder contains some marked messages or some new messages that arrived since the last time it was opened by a client.
		/// </summary>
		/// <remarks>
		/// If the value is <see langword="true"/>, the folder could contain interesting messages.  
		/// If the value is <see langword="false"/> the folder either contains no messages or all messages
		/// can be treated by a client as uninteresting.
		/// </remarks>
		public bool IsInteresting
		{
			get
			{
				// True when the server reported any recent message or the Marked attribute; the
				// NotMarked bit is never consulted here.
				return _countRecent > 0 || (_type & FolderFlags.Marked) != 0;
			}
		}

		/// <summary>
		/// Specifies whether the folder can be selected by a client or it just serves to hold child folders.
		/// </summary>
		/// <remarks>
		/// Any call to <see cref="Imap.SelectFolder"/> that refers to an unselectable folder will yield
		/// an error.  It is illegal to modify the message content or its flags until a folder is selected.
		/// </remarks>
		public bool IsSelectable
		{
			get
			{
				return (_type & FolderFlags.NoSelect) == 0;
			}
		}

		/// <summary>
		/// Specifies whether the folder can have accessible child folders.
		/// </summary>
		public bool CanContainInferiors
		{
			get
			{
				return (_type & FolderFlags.NoInferiors) == 0;
			}
		}

		/// <summary>
		/// Specifies the total number of messages in the folder at the moment it was opened.
		/// </summary>
		/// <remarks>
		/// If folder is read-write, this number could change while the folder is still selected.
		/// </remarks>
		public int TotalMessageCount
		{
			get
			{
				return _countMessage;
			}
		}

		/// <summary>
		/// Specifies the total number of messages that arrived since the last time the folder was accessed by a client.
		/// </summary>
		/// <remarks>
		/// The number of unseen messages is internally maintained by the server and should not be confused
		/// with <see cref="NotSeenMessageCount"/> which holds the number of messages that are not marked as seen for the given client.
		/// The \RECENT flag is automatically maintained by the server and cannot be set from the client.
		/// </remarks>
		public int RecentMessageCount
		{
			get
			{
				// Clamped to the message count, so RECENT 8 with 5 messages reports 5.
				return Math.Min(_countRecent, _countMessage);
			}
		}


		/// <summary>
		/// Specifies the sequence number of the very first message in folder that is left unmarked (not \SEEN).
		/// </summary>
		/// <remarks>
		/// The server usually returns the sequence number of the first message without the \SEEN flag, but when
		/// extended status is used, the server provides the total number of unmarked messages instead
		/// (in that case this property will be zero).
		/// </remarks>
		/// <seealso cref="NotSeenMessageCount"/>
		public int FirstUnseenMessageNumber
		{
			get
			{
				// Zero or a negative value means no first unseen message is known. Larger values
				// are clamped, so a first unseen number of 12 with 10 messages gives 10.
				if (_firstUnseen <= 0)
					return 0;

				return Math.Min(_countMessage, _firstUnseen);
			}
		}

		/// <summary>
		/// Return the number of messages that are not marked (\SEEN) as seen for the given user.
		/// </summary>
		/// <remarks>
		/// Usually the number is calculated from <see cref="FirstUnseenMessageNumber"/>.
		/// When the extended status is used, then <see cref="FirstUnseenMessageNumber"/> contains
		/// zero value and the number of unseen messages is returned directly from the IMAP server.
		/// </remarks>
		public int NotSeenMessageCount
		{
			get
			{
				// A positive STATUS count wins. A count of zero falls through to the
				// sequence-number calculation, which also yields zero when no first unseen number
				// is known.
				if (_unseenCount > 0)
					return _unseenCount;

				if (_firstUnseen <= 0)
					return 0;

				// Messages from the first unseen one to the end are all counted as unseen. Max(0,
				// ...) covers a first unseen number beyond the count: 10 messages with a first
				// unseen of 15 gives 10 - 15 + 1 = -4, which becomes 0.
				return Math.Max(0, _countMessage - _firstUnseen + 1);
			}
		}



		/// <summary>
		/// The unique ID that will be assigned to the next new message arriving in the folder.
		/// </summary>
		/// <remarks>
		/// Use this property to obtain the value for the <see cref="Imap.GetMessage(ImapMessageSet)"/> method or similar commands
		/// that employ a lazy-retrive mechanism.
		/// </remarks>
		public string NextUniqueId
		{
			get
			{
				// Both UIDNEXT and UIDVALIDITY must have been reported before
				// ImapMessageSet.BuildUniqueId combines them.
				if (_UIDNext == 0)
					return null;

				if (_UIDValidity == 0)
					return null;

				return ImapMessageSet.BuildUniqueId(_UIDValidity, _UIDNext);
			}
		}

		/// <summary>
		/// The unique ID that is the same for all messages in a folder.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Although there is no deterministic mapping between sequence number and unique ID,
		/// The unique ID can be used as a timestamp to determine whether an application's cached
		/// data are in sync with the current state of the mailbox.
		/// </para>
		/// <para>
		/// A client can assume that unique ID of a particular folder message is still the same
		/// on subsequent logins to the same folder, as long as the value of this property
		/// is identical to the value stored the last time the folder was opened.
		/// However, unique ID values are not required to be persistent between sessions,
		/// but the unique validity value (the numeric portion of unique ID) must be different
		/// if the unique ID value of messages in a folder do not persist between sessions.
		/// </para>
		/// </remarks>
		public long ValidityId
		{
			get
			{
				// The uint widens to long without loss, so the value is never negative; it is 0
				// when UIDVALIDITY was not reported.
				return _UIDValidity;
			}
		}

		/// <summary>
		/// The name of the folder.
		/// </summary>
		public string Name
		{
			get
			{
				return _folder;
			}
		}

		/// <summary>
		/// Folder hierarchy delimiter.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">
		/// This <see cref="ImapFolder"/> object does not contain folder info.
		/// </exception>
		public string Delimiter
		{
			get
			{
				// Only ParseFolder sets the delimiter, so records from ParseStatus or the
				// constructor throw here.
				if (_delimiter == null)
					throw new InvalidOperationException("Delimiter is only available in ImapFolder objects returned by a call to Imap.GetFolderList.");
				return _delimiter;
			}
		}

		/// <summary>
		/// Gets the special purpose of the folder.
		/// </summary>
		/// <remarks>
		/// This property is obsolete. Please use <see cref="SpecialUse"/> property instead.
		/// </remarks>
		/// <value>
		/// The value is set by the server if the folder has a certain special purpose for the
		/// user, which may interest mail clients. For example, may serve as a holding place
		/// for a copy of all messages sent by the user or as a repository for messages the user
		/// has indicated that they consider undesirable.
		/// </value>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This property has been deprecated. Please use SpecialUse property instead.", false)]
		public string Purpose
		{
			get
			{
				// The stored attribute text wins. Otherwise only the inbox, all, flagged and junk
				// keywords map to fixed labels, and everything else gives null.
				if (_purpose != null)
					return _purpose;

				switch (_specialUse)
				{
					case "inbox":
						return "Inbox";
					case "all":
						return "AllMail";   // gmail
					case "flagged":
						return "Starred";   // gmail
					case "junk":            // rfc6154
						return "Spam";      // gmail
				}

				return null;
			}
		}

		/// <summary>
		/// Gets special folder.
		/// </summary>
		/// <remarks>
		/// The value is a pattern set by the server, announcing that a folder is supposed to be
		/// used for one of some special purposes. This is a standardised variant of Gmail-specific <see cref="Purpose"/> attribute.
		/// </remarks>
		public ImapFolderSpecialUse SpecialUse
		{
			get
			{
				// The keyword is stored in lower case, so each case here is lower case. Paired
				// keywords such as "all" and "allmail" map to the same value.
				switch (_specialUse)
				{
					case "drafts":
						return ImapFolderSpecialUse.Drafts;

					case "sent":
						return ImapFolderSpecialUse.Sent;

					case "trash":
						return ImapFolderSpecialUse.Trash;

					case "archive":
						return ImapFolderSpecialUse.Archive;

					case "important":
						return ImapFolderSpecialUse.Important;

					case "all":
					case "allmail":     // gmail
						return ImapFolderSpecialUse.All;

					case "flagged":
					case "starred":     // gmail
						return ImapFolderSpecialUse.Flagged;

					case "junk":
					case "spam":        // gmail
						return ImapFolderSpecialUse.Junk;

					case "inbox":
						return ImapFolderSpecialUse.Inbox;

					default:
						return ImapFolderSpecialUse.None;
				}
			}
		}

		#endregion

		#region Internal method

		/// <summary>
		/// Each value is a distinct bit, so ParseFolder can OR several attributes together and the
		/// properties test them with a mask.
		/// </summary>
		[Flags]
		private enum FolderFlags
		{
			None = 0,

			NoInferiors = 1,
			NoSelect = 2,

			Marked = 4,
			NotMarked = 8,
			HasChildren = 16,
			HasNoChildren = 32,
		}

		/// <summary>
		/// Any casing of "inbox" always gets the inbox special use, but the name is rewritten to
		/// "Inbox" only when the NormalizeInboxName setting is on. A null settings skips both
		/// steps, which is the path UpdateUnseenCount uses.
		/// </summary>
		private void NormalizeInboxName(string name, ImapSettings settings)
		{
			if (settings == null)
				return;

			if (string.Compare(name, "inbox", StringComparison.OrdinalIgnoreCase) == 0)
			{
				if (settings.NormalizeInboxName)
					_folder = "Inbox";
				_specialUse = "inbox";
			}
		}
		#endregion
	}

	/// <summary>
	/// Special use of the <see cref="ImapFolder"/>.
	/// </summary>
	public enum ImapFolderSpecialUse
	{
		/// <summary>
		/// No special meaning.
		/// </summary>
		None,
		/// <summary>
		/// Folder contains incoming messages (e.g. INBOX).
		/// </summary>
		Inbox,
		/// <summary>
		/// Folder contains draft messages.
		/// </summary>
		Drafts,
		/// <summary>
		/// Folder contains sent messages.
		/// </summary>
		Sent,
		/// <summary>
		/// Folder contains junk (spam) messages.
		/// </summary>
		Junk,
		/// <summary>
		/// Folder contains archived (save-for-future) messages.
		/// </summary>
		Archive,
		/// <summary>
		/// Folder contains deleted messages.
		/// </summary>
		Trash,
		/// <summary>
		/// Folder contains all messages (typically including Trash or Spam).
		/// </summary>
		All,
		/// <summary>
		/// Folder contains flagged (starred) messages.
		/// </summary>
		Flagged,
		/// <summary>
		/// Folder contains important messages (GMail only).
		/// </summary>
		Important
	}
	#endregion

	#region FolderCollection
	/// <summary>
	/// Collection of <see cref="ImapFolder"/> objects.
	/// </summary>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ImapFolderCollection : IEnumerable, System.Collections.Generic.IEnumerable<ImapFolder>, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// _nameTable indexes folders by Name with the default Hashtable key comparison. Folders
		/// with a null name sit in _list but not in the table, and _list alone defines order,
		/// indexing and Count.
		/// </summary>
		private readonly Hashtable _nameTable;
		private readonly ArrayList _list;

		#region Constructors
		/// <summary>
		/// Creates empty folder collection.
		/// </summary>
		public ImapFolderCollection()
			: this(new ArrayList(), new Hashtable())
		{
		}
		private ImapFolderCollection(ArrayList folderList, Hashtable nameTable)
		{
			_nameTable = nameTable;
			_list = folderList;
		}

		/// <summary>
		/// Only the list was serialized, so the name table is rebuilt here. If two folders share a
		/// name, both stay in the list but only the first is indexed.
		/// </summary>
		private ImapFolderCollection(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
		{
			_nameTable = new Hashtable();
			_list = (ArrayList)info.GetValue("folderList", typeof(ArrayList));
			for (int i = 0; i < _list.Count; i++)
			{
				ImapFolder message = (ImapFolder)_list[i];
				if (!_nameTable.Contains(message.Name))
					_nameTable.Add(message.Name, message);
			}
		}

		[System.Security.SecurityCritical]
		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
		{
			// Only the list is written; the deserialization constructor rebuilds the name table
			// from it.
			info.AddValue("folderList", _list);
		}
		#endregion

		#region ICloneable members
		/// <summary>
		/// Creates a copy of this <see cref="ImapFolderCollection"/> as a shallow copy along with all folder records in it.
		/// </summary>
		/// <returns>
		/// A copy of this <see cref="ImapFolderCollection"/> as a shallow copy along with all folder records in it.
		/// </returns>
		public ImapFolderCollection Clone()
		{
			// The new list and table hold the same ImapFolder objects, so adding or removing on
			// the copy leaves the original collection unchanged, but the folder records are
			// shared.
			return new ImapFolderCollection((ArrayList)_list.Clone(),
				(Hashtable)_nameTable.Clone());
		}
		#endregion

		#region IList members
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates over the entire <see cref="ImapFolderCollection"/>.
		/// </summary>
		/// <returns>
		/// An enumerator that iterates over the entire <b>ImapFolderCollection</b>.
		/// </returns>
		public System.Collections.Generic.IEnumerator<ImapFolder> GetEnumerator()
		{
			return LinqExtensions.SafeCast<ImapFolder>(this).GetEnumerator();
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="ImapFolderCollection"/> instance.
		/// </summary>
		/// <returns>
		/// An object that can be used to synchronize access to the <b>ImapFolderCollection</b> instance.
		/// </returns>
		public object SyncRoot
		{
			// This is the same object that Add and RemoveAt lock, so external code that locks
			// SyncRoot is serialized with them.
			get { return _list; }
		}

		/// <summary>
		/// Appends the specified <see cref="ImapFolder"/> object to the end of this collection.
		/// </summary>
		/// <param name="item">
		/// The <b>ImapFolder</b> object to append.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <i>item</i> is a null reference.
		/// </exception>
		public void Add(ImapFolder item)
		{
			// The null check, the duplicate-name check and both insertions all run under the list
			// lock, so a rejected folder leaves neither the list nor the table changed.
			lock (_list)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				if (item.Name != null)
				{
					if (_nameTable.ContainsKey(item.Name))
						throw new ArgumentException(StringUtil.Format("ImapFolderCollection already contains folder '{0}'.", item.Name), "item");

					_nameTable.Add(item.Name, item);
				}
				_list.Add(item);
			}
		}

		/// <summary>
		/// Unlike Add, this takes no lock, has no null check and silently drops a folder whose name
		/// is already present instead of throwing.
		/// </summary>
		internal void AddInternal(ImapFolder item)
		{
			if (item.Name != null)
			{
				if (_nameTable.ContainsKey(item.Name))
					return;

				_nameTable.Add(item.Name, item);
			}
			_list.Add(item);
		}

		/// <summary>
		/// Removes the element at the specified index.
		/// </summary>
		/// <param name="index">
		/// The index.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Index is out of the bounds of an array.
		/// </exception>
		public void RemoveAt(int index)
		{
			lock (_list)
			{
				// Bounds are checked before anything is touched, so an invalid index leaves both
				// the list and the name table unchanged.
				if (index < 0 || index >= _list.Count)
					throw Messages.CreateArgumentOutOfRangeException("index", index, "Index is out of the bounds of an array.");

				ImapFolder folder = (ImapFolder)_list[index];
				_list.RemoveAt(index);
				// The name entry is removed only after the list removal; an unnamed folder was
				// never indexed, so nothing is removed from the table for it.
				if (folder.Name != null)
					_nameTable.Remove(folder.Name);
			}
		}

		#endregion

		#region Generic IList members

		/// <summary>
		/// Gets the folder description at the specified index.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Index is out of the bounds of an array.
		/// </exception>
		public ImapFolder this[int index]
		{
			get
			{
				// An index outside the list makes ArrayList throw ArgumentOutOfRangeException.
				return (ImapFolder)_list[index];
			}
		}

		/// <summary>
		/// Gets the number of elements actually contained in the <see cref="ImapFolderCollection"/>.
		/// </summary>
		/// <returns>
		/// The number of elements actually contained in the <b>ImapFolderCollection</b>.
		/// </returns>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}
		#endregion
	}
	#endregion

	#region Message Collection
	/// <summary>
	/// Collection of message descriptions, returned by the <see cref="Imap.GetMessageList(ImapListFields)"/> method.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Internal dictionaries for unique IDs and message sequence numbers are maintained
	/// to provide fast access to items.
	/// </para>
	/// </remarks>
	/// <seealso cref="ImapMessageInfo"/>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public sealed class ImapMessageCollection :
		System.Collections.Generic.IEnumerable<ImapMessageInfo>,
		IEnumerable, System.Collections.Generic.IList<ImapMessageInfo>,
		System.Collections.Generic.ICollection<ImapMessageInfo>,
		System.Runtime.Serialization.IDeserializationCallback
	{
		/// <summary>
		/// Both lookup tables are excluded from serialization and rebuilt by OnDeserialization from
		/// _list.
		/// </summary>
		[NonSerialized]
		private Hashtable _uidTable;
		[NonSerialized]
		private Hashtable _numTable;

		/// <summary>
		/// _list holds order and contents. Every item with a non-null UniqueId must be in
		/// _uidTable, and every item with a nonzero SequenceNumber must be in _numTable.
		/// </summary>
		readonly private ArrayList _list;
		[NonSerialized]
		private ImapMessageInfoComparer _comparer;

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="ImapMessageCollection"/> class 
		/// that is empty and has the initial capacity.
		/// </summary>
		public ImapMessageCollection()
			: this(new ArrayList(), new Hashtable(), new Hashtable())
		{
		}

		/// <summary>
		/// Takes ownership of the passed list and tables; Clone passes copies so the two
		/// collections do not share them.
		/// </summary>
		private ImapMessageCollection(ArrayList itemList, Hashtable uidTable, Hashtable numTable)
		{
			this._uidTable = uidTable;
			this._numTable = numTable;
			this._list = itemList;
		}
		#endregion

		#region ICloneable members
		/// <summary>
		/// Creates a copy of this <see cref="ImapMessageCollection"/> as a shallow copy along with all message records in it.
		/// </summary>
		/// <returns>
		/// A copy of this <see cref="ImapMessageCollection"/> as a shallow copy along with all message records in it.
		/// </returns>
		public ImapMessageCollection Clone()
		{
			// The list and both tables are copied, but the ImapMessageInfo objects themselves are
			// shared between the original and the copy.
			return new ImapMessageCollection((ArrayList)_list.Clone(),
				(Hashtable)_uidTable.Clone(), (Hashtable)_numTable.Clone());
		}
		#endregion

		#region IList members
		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates a range of elements in the <see cref="ImapMessageCollection"/>.
		/// </summary>
		/// <returns>
		/// An enumerator that iterates a range of elements in the <b>ImapMessageCollection</b>.
		/// </returns>
		public IEnumerator GetEnumerator(int index, int count)
		{
			// Returns an ArrayList range enumerator over _list, so an index or count outside the
			// list throws.
			return _list.GetEnumerator(index, count);
		}

		#region IEnumerable<ImapMessageInfo> Members
		/// <summary>
		/// Returns an enumerator that iterates over the entire <see cref="ImapMessageCollection"/>.
		/// </summary>
		/// <returns>
		/// An enumerator that iterates over the entire <b>ImapMessageCollection</b>.
		/// </returns>
		public System.Collections.Generic.IEnumerator<ImapMessageInfo> GetEnumerator()
		{
			return LinqExtensions.SafeCast<ImapMessageInfo>(this).GetEnumerator();
		}
		#endregion

		#region ICollection methods
		/// <summary>
		/// Gets an object that can be used to synchronize access to the <see cref="ImapMessageCollection"/> instance.
		/// </summary>
		/// <returns>
		/// An object that can be used to synchronize access to the <b>ImapMessageCollection</b> instance.
		/// </returns>
		public object SyncRoot
		{
			get { return _list; }
		}
		#endregion

		/// <summary>
		/// Inserts an element into the <see cref="ImapMessageCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index at which <i>item</i> should be inserted.
		/// </param>
		/// <param name="item">
		/// The <see cref="ImapMessageInfo"/> to insert.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <i>item</i> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// The collection already contains the message with the same
		/// unique ID or sequence number.
		/// </exception>
		private void InsertInternal(int index, ImapMessageInfo item)
		{
			// Shared by Insert and Add. Sequence number 0 and a null unique id both mean "not
			// known" and are left out of the matching table.
			lock (_list)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				if (item.UniqueId != null)
				{
					if (_uidTable.ContainsKey(item.UniqueId))
						throw new ArgumentException(StringUtil.Format("ImapMessageCollection already contains message with unique ID '{0}'.", item.UniqueId), "item");
				}

				if (item.SequenceNumber != 0)
				{
					if (_numTable.ContainsKey(item.SequenceNumber))
						throw new ArgumentException(StringUtil.Format("ImapMessageCollection already contains message with sequence number '{0}'.", item.SequenceNumber), "item");

					_numTable.Add(item.SequenceNumber, item);
				}

				// Only an item that both checks let in enters the unique id table.
				if (item.UniqueId != null)
					_uidTable.Add(item.UniqueId, item);

				// A negative index appends; Add passes -1 for that reason.
				if (index >= 0)
					_list.Insert(index, item);
				else
					_list.Add(item);
			}
		}

		/// <summary>
		/// Inserts an element into the <see cref="ImapMessageCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">
		/// The zero-based index at which <i>item</i> should be inserted.
		/// </param>
		/// <param name="item">
		/// The <see cref="ImapMessageInfo"/> to insert.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <i>Index</i> is out of the bounds of an array.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// The <i>item</i> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// The collection already contains the message with the same
		/// unique ID or sequence number. The exception will be thrown even if
		/// the specified index is invalid.
		/// </exception>
		public void Insert(int index, ImapMessageInfo item)
		{
			InsertInternal(index, item);
		}

		/// <summary>
		/// Appends the specified <see cref="ImapMessageInfo"/> object to the end of this collection.
		/// </summary>
		/// <param name="item">
		/// The <b>ImapMessageInfo</b> object to append.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <i>item</i> is a null reference.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// The collection already contains the message with the same
		/// unique ID or sequence number.
		/// </exception>
		public void Add(ImapMessageInfo item)
		{
			InsertInternal(-1, item);
		}

		/// <summary>
		/// Acts only when unique ids were requested and PreserveOnly is not set. It drops every
		/// record that received no UID and returns their sequence numbers, or null when nothing was
		/// dropped. Example: records 1, 2 and 3 where only 2 lacks a UID leave 1 and 3 and return a
		/// set containing 2.
		/// </summary>
		internal ImapMessageSet RemoveMissingMessages(ImapListFields fields)
		{
			if ((fields & ImapListFields.UniqueId) != ImapListFields.UniqueId)
				return null;

			if ((fields & ImapListFields.PreserveOnly) == ImapListFields.PreserveOnly)
				return null;

			ImapMessageSet set = new ImapMessageSet();
			for (int i = 0; i < _list.Count; i++)
			{
				ImapMessageInfo client = (ImapMessageInfo)_list[i];
				if (client.UniqueId == null)
				{
					_list.RemoveAt(i);
					_numTable.Remove(client.SequenceNumber);
					// Stepping back one index keeps the loop on the item that moved into the
					// removed slot.
					i--;
					set.Add(client.SequenceNumber);
				}
			}

			return set.Count > 0 ? set : null;
		}

		/// <summary>
		/// Finds the record by sequence number or creates and appends it, with PreserveOnly
		/// stripped from its fields. A null name only ensures the record exists. This path takes no
		/// lock.
		/// </summary>
		internal void SetParameter(int number, string name, object val, ImapListFields fields)
		{
			ImapMessageInfo target = Find(number);
			if (target == null)
			{
				target = new ImapMessageInfo(number, (fields & ~ImapListFields.PreserveOnly));
				_list.Add(target);
				_numTable.Add(number, target);
			}
			if (name == null)
				return;
			// A UID value must be a string. The first record to claim a given UID keeps it in the
			// table, and later claims are not indexed.
			if (name == "UID")
			{
				string key = (string)val;
				if (!_uidTable.ContainsKey(key))
					_uidTable.Add(key, target);
			}

			// PreserveOnly is passed on as previewOnly, and flags are applied only when
			// UserInitiated is not set.
			bool previewOnly = (fields & ImapListFields.PreserveOnly) == ImapListFields.PreserveOnly;
			bool setFlags = (fields & ImapListFields.UserInitiated) != ImapListFields.UserInitiated;

			target.SetParameter(name, val, previewOnly, setFlags);
		}
		#endregion

		#region Member functions

		bool System.Collections.Generic.ICollection<ImapMessageInfo>.Remove(ImapMessageInfo item)
		{
			lock (_list)
			{
				if (item == null)
					throw new ArgumentNullException("item");

				// Contains uses the items' Equals, and the tables are updated only when the list
				// actually held the item.
				if (!_list.Contains(item))
					return false;

				_list.Remove(item);
				if (item.UniqueId != null)
					_uidTable.Remove(item.UniqueId);
				if (item.SequenceNumber != 0)
					_numTable.Remove(item.SequenceNumber);

				return true;
			}
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from this collection.
		/// </summary>
		/// <param name="item">
		/// The <see cref="ImapMessageInfo"/> item to remove.
		/// </param>
		/// <exception cref="ArgumentException">
		/// The collection does not contain the <i>item</i>.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// The <i>item</i> is a null reference.
		/// </exception>
		public void Remove(ImapMessageInfo item)
		{
			// Turns the false result of the interface method into ArgumentException.
			if (!((System.Collections.Generic.ICollection<ImapMessageInfo>)this).Remove(item))
				throw new ArgumentException("ImapFolderCollection does not contain the message.", "item");
		}

		/// <summary>
		/// Removes message with specified unique ID.
		/// </summary>
		/// <param name="uniqueId">
		/// The unique ID of the message to remove.
		/// </param>
		/// <exception cref="ArgumentException">
		/// The collection does not contain the message with the unique ID.
		/// </exception>
		public void Remove(string uniqueId)
		{
			lock (_list)
			{
				// The Hashtable indexer returns null for a missing key, which is turned into an
				// exception here. The nested lock in Remove is the same monitor, which the thread
				// already holds.
				ImapMessageInfo target = (ImapMessageInfo)_uidTable[uniqueId];
				if (target == null)
					throw new ArgumentException("ImapFolderCollection does not contain the message.", "item");

				Remove(target);
			}
		}

		/// <summary>
		/// Removes message with specified sequence number.
		/// </summary>
		/// <param name="sequenceNumber">
		/// The sequence number of the message to remove.
		/// </param>
		/// <exception cref="ArgumentException">
		/// The collection does not contain the message with the sequence number.
		/// </exception>
		public void Remove(int sequenceNumber)
		{
			lock (_list)
			{
				// Same as the unique-id overload, but the lookup uses the boxed sequence number.
				ImapMessageInfo target = (ImapMessageInfo)_numTable[sequenceNumber];
				if (target == null)
					throw new ArgumentException("ImapFolderCollection does not contain the message.", "item");

				Remove(target);
			}
		}

		/// <summary>
		/// Removes the element at the specified index.
		/// </summary>
		/// <param name="index">
		/// The index or the element to remove.
		/// </param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Index is out of the bounds of an array.
		/// </exception>
		public void RemoveAt(int index)
		{
			lock (_list)
			{
				// Bounds are checked first, so an invalid index leaves the list and both tables
				// unchanged.
				if (index < 0 || index >= _list.Count)
					throw Messages.CreateArgumentOutOfRangeException("index", index, "Index is out of the bounds of an array.");

				ImapMessageInfo target = (ImapMessageInfo)_list[index];
				_list.RemoveAt(index);
				if (target.UniqueId != null)
					_uidTable.Remove(target.UniqueId);
				if (target.SequenceNumber != 0)
					_numTable.Remove(target.SequenceNumber);
			}
		}
		#endregion

		#region Generic IList members

		/// <summary>
		/// Gets the number of elements actually contained in the <see cref="ImapMessageCollection"/>.
		/// </summary>
		/// <returns>
		/// The number of elements actually contained in the <b>ImapMessageCollection</b>.
		/// </returns>
		public int Count
		{
			get
			{
				return _list.Count;
			}
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Index is out of the bounds of an array.
		/// </exception>
		/// <exception cref="ArgumentNullException">
		/// The value is a null reference.
		/// </exception>
		public ImapMessageInfo this[int index]
		{
			get
			{
				return (ImapMessageInfo)_list[index];
			}
			set
			{
				lock (_list)
				{
					// The new value may reuse the unique id or sequence number of the item it
					// replaces, but not those of any other item. The old keys are removed before
					// the new ones are added.
					ImapMessageInfo item = (ImapMessageInfo)_list[index];

					if (value.UniqueId != null)
					{
						ImapMessageInfo target = (ImapMessageInfo)_uidTable[value.UniqueId];
						if (target != null)
						{
							if (!ReferenceEquals(target, item))
								throw new ArgumentException(StringUtil.Format("ImapMessageCollection already contains message with unique ID '{0}'.", item.UniqueId), "item");
						}
					}

					if (value.SequenceNumber != 0)
					{
						ImapMessageInfo target = (ImapMessageInfo)_numTable[value.SequenceNumber];
						if (target != null)
						{
							if (!ReferenceEquals(target, item))
								throw new ArgumentException(StringUtil.Format("ImapMessageCollection already contains message with sequence number '{0}'.", item.SequenceNumber), "item");
						}
					}

					if (item.UniqueId != null)
						_uidTable.Remove(item.UniqueId);
					if (item.SequenceNumber != 0)
						_numTable.Remove(item.SequenceNumber);

					_list[index] = value;
					if (value.UniqueId != null)
						_uidTable.Add(value.UniqueId, value);
					if (value.SequenceNumber != 0)
						_numTable.Add(value.SequenceNumber, value);
				}
			}
		}

		/// <summary>
		/// Finds the <see cref="ImapMessageInfo"/> object with the specified unique ID.
		/// </summary>
		/// <param name="uniqueId">
		/// The unique ID of the message.
		/// </param>
		/// <returns>
		/// Returns the <b>ImapMessageInfo</b> object with the unique ID equal to <i>uniqueId</i>.
		/// If there is no such object in the collection, returns a null reference.
		/// </returns>
		public ImapMessageInfo Find(string uniqueId)
		{
			// Lookup uses the unique-id table, so it returns null for records without a UID and
			// after ApplyFields has cleared the table.
			return (ImapMessageInfo)_uidTable[uniqueId];
		}

		/// <summary>
		/// Finds the <see cref="ImapMessageInfo"/> object with the specified sequence number.
		/// </summary>
		/// <param name="sequenceNumber">
		/// The sequence number of the message.
		/// </param>
		/// <returns>
		/// Returns the <b>ImapMessageInfo</b> object with the sequence number equal to <i>sequenceNumber</i>.
		/// If there is no such object in the collection, returns a null reference.
		/// </returns>
		public ImapMessageInfo Find(int sequenceNumber)
		{
			// The int is boxed as the Hashtable key, matching the boxed keys added elsewhere.
			return (ImapMessageInfo)_numTable[sequenceNumber];
		}

		/// <summary>
		/// Converts message collection to a <see cref="ImapMessageSet"/> containing unique IDs.
		/// </summary>
		/// <returns>
		/// Returns a <b>ImapMessageSet</b> instance with unique IDs pointing to messages in this collection.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// There is no message info with unique ID found in the collection.
		/// </exception>
		public ImapMessageSet ToUniqueIdMessageSet()
		{
			return ToMessageSet(false);
		}

		/// <summary>
		/// Converts message collection to a <see cref="ImapMessageSet"/> containing sequence numbers.
		/// </summary>
		/// <returns>
		/// Returns a <b>ImapMessageSet</b> instance with sequence numbers pointing to messages in this collection.
		/// </returns>
		/// <exception cref="InvalidOperationException">
		/// There is no message info with sequence number found in the collection.
		/// </exception>
		public ImapMessageSet ToSequenceNumberMessageSet()
		{
			return ToMessageSet(true);
		}

		/// <summary>
		/// An empty collection gives an empty set. Otherwise records without the chosen identifier
		/// are skipped, and if none remain the method throws: records with sequence numbers 3 and 5
		/// but no UIDs give a set of 3 and 5 here, yet throw for unique ids.
		/// </summary>
		private ImapMessageSet ToMessageSet(bool useSequenceNumbers)
		{
			if (_list.Count == 0)
				return new ImapMessageSet();

			ArrayList list = new ArrayList();
			foreach (ImapMessageInfo info in _list)
			{
				if (useSequenceNumbers)
				{
					if (info.SequenceNumber != 0)
						list.Add(info.SequenceNumber);
				}
				else
				{
					if (info.UniqueId != null)
						list.Add(info.UniqueId);
				}
			}

			ImapMessageSet set;
			if (useSequenceNumbers)
				set = new ImapMessageSet((int[])list.ToArray(typeof(int)));
			else
				set = new ImapMessageSet((string[])list.ToArray(typeof(string)));

			if (set.Count == 0)
			{
				if (useSequenceNumbers)
					throw new InvalidOperationException("No message info with sequence number found in the collection.");

				throw new InvalidOperationException("No message info with unique IDs found in the collection.");
			}

			return set;
		}

		/// <summary>
		/// Each record is trimmed to the requested fields first. A lookup table is then cleared
		/// when its identifier is no longer part of the fields, so Find by that key returns null
		/// afterwards.
		/// </summary>
		internal void ApplyFields(ImapListFields fields)
		{
			foreach (object item in _list)
			{
				((ImapMessageInfo)item).ApplyFields(fields);
			}

			if ((fields & ImapListFields.UniqueId) != ImapListFields.UniqueId)
				_uidTable.Clear();
			if ((fields & ImapListFields.SequenceNumber) != ImapListFields.SequenceNumber)
				_numTable.Clear();
		}

		/// <summary>
		/// Sorts the elements in the collection by UID (default sort by sequence number).
		/// </summary>
		/// <remarks>
		/// <para>
		/// A simple <see cref="IComparer">IComparer</see> implementation is used
		/// that can compare only <see cref="ImapMessageInfo"/> objects.
		/// </para>
		/// </remarks>
		public void Sort()
		{
			// Only the list order changes; the tables are keyed by identifier and need no update.
			lock (_list)
			{
				if (_comparer == null)
					_comparer = new ImapMessageInfoComparer();

				_list.Sort(_comparer);
			}
		}

		/// <summary>
		/// Sorts the elements in the collection using the specified <see cref="IComparer"/> implementation.
		/// </summary>
		/// <param name="comparer">
		/// The <see cref="IComparer"/> to use when comparing elements (if null,
		/// <see cref="ImapMessageInfo"/> objects will be sorted by UID (if
		/// possible, sequence number otherwise)).
		/// </param>
		public void Sort(IComparer comparer)
		{
			// A null comparer falls back to the shared ImapMessageInfoComparer, which is created
			// on first use.
			if (comparer == null)
			{
				if (_comparer == null)
					_comparer = new ImapMessageInfoComparer();

				comparer = _comparer;
			}

			lock (_list)
			{
				_list.Sort(comparer);
			}
		}

		/// <summary>
		/// Sorts the elements in a range of elements in the collection using the specified 
		/// <see cref="IComparer"/> implementation.
		/// </summary>
		/// <param name="index">
		/// The zero-based starting index of the range to sort.
		/// </param>
		/// <param name="count">
		/// The number of elements in the range to sort.
		/// </param>
		/// <param name="comparer">
		/// The <see cref="IComparer"/> to use when comparing elements (if null,
		/// <see cref="ImapMessageInfo"/> objects will be sorted by UID (if
		/// possible, sequence number otherwise)).
		/// </param>
		public void Sort(int index, int count, IComparer comparer)
		{
			if (comparer == null)
			{
				if (_comparer == null)
					_comparer = new ImapMessageInfoComparer();

				comparer = _comparer;
			}

			lock (_list)
			{
				// The range is checked by ArrayList.Sort, which throws when index and count do not
				// fit inside the list.
				_list.Sort(index, count, comparer);
			}
		}
		#endregion

		#region Generic IList members

		#region Readonly property - always false
		bool System.Collections.Generic.ICollection<ImapMessageInfo>.IsReadOnly
		{
			get
			{
				// The collection is always writable, which the mutating members above rely on.
				return false;
			}
		}
		#endregion

		/// <summary>
		/// Removes all elements from the <see cref="ImapMessageCollection"/> instance.
		/// </summary>
		public void Clear()
		{
			lock (_list)
			{
				// The list and both tables are cleared together under one lock, keeping them in
				// step.
				_list.Clear();
				_uidTable.Clear();
				_numTable.Clear();
			}
		}

		/// <summary>
		/// Copies the entire <see cref="ImapMessageCollection"/> to a compatible one-dimensional array, 
		/// starting at the specified <i>index</i> of the target array.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional <see cref="Array"/> that is the destination of the elements copied 
		/// from <b>ImapMessageCollection</b>. The <b>Array</b> must have zero-based indexing.
		/// </param>
		/// <param name="arrayIndex">
		/// The zero-based index in <i>array</i> at which copying begins.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The <i>array</i> is null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <i>ArrayIndex</i> is less then zero.
		/// </exception>
		/// <exception cref="ArgumentException">
		///  The number of elements in the source <b>ImapMessageCollection</b> is greater than the available space 
		///  from <i>arrayIndex</i> to the end of the destination array.
		/// </exception>
		public void CopyTo(ImapMessageInfo[] array, int arrayIndex)
		{
			lock (_list)
			{
				// Delegates to ArrayList.CopyTo, which raises the documented exceptions for a null
				// array, a negative index or too little room.
				_list.CopyTo(array, arrayIndex);
			}
		}

		/// <summary>
		/// Returns the index of a message in the collection.
		/// </summary>
		/// <param name="item">
		/// The message whose index is to be found.
		/// </param>
		/// <returns>
		/// Return index of the message within the collection.
		/// </returns>
		public int IndexOf(ImapMessageInfo item)
		{
			lock (_list)
			{
				return _list.IndexOf(item);
			}
		}

		/// <summary>
		/// Determines whether the <see cref="ImapMessageCollection"/> contains a specific
		/// message description object.
		/// </summary>
		/// <param name="item">
		/// The <see cref="ImapMessageInfo"/> object to locate in the <see cref="ImapMessageCollection"/>.
		/// </param>
		/// <returns>
		/// <b>true</b> if <i>item</i> is found in the <b>ImapMessageCollection</b>; otherwise, <b>false</b>.
		/// </returns>
		public bool Contains(ImapMessageInfo item)
		{
			lock (_list)
			{
				return _list.Contains(item);
			}
		}
		#endregion

		#region IDeserializationCallback Members
		void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
		{
			// The tables are rebuilt after deserialization from the serialized list. When records
			// share a unique id or sequence number, only the first one is indexed, but all of them
			// stay in the list.
			_uidTable = new Hashtable();
			_numTable = new Hashtable();
			for (int i = 0; i < _list.Count; i++)
			{
				ImapMessageInfo message = (ImapMessageInfo)_list[i];

				if (message.UniqueId != null && !_uidTable.ContainsKey(message.UniqueId))
					_uidTable.Add(message.UniqueId, message);
				if (message.SequenceNumber != 0 && !_numTable.ContainsKey(message.SequenceNumber))
					_numTable.Add(message.SequenceNumber, message);
			}
		}
		#endregion
	}
	#endregion
}
