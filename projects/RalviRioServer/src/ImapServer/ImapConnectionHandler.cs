/*
 * Serves one IMAP-style client connection on its own background thread. The constructor wraps the
 * socket in a stream shared by a response reader and writer, Start launches ThreadProc, and
 * HandleSession optionally runs a TLS handshake, sends a greeting, then loops reading tagged
 * requests. Each request's second token is upper-cased, checked against the session state by
 * IsCommandAllowed, and dispatched by ExecuteCommand, which maps the name through a lookup table
 * to the index a switch runs on. Session state lives in instance fields that Login, Select and the
 * deselect branch change, and StartTls must re-point both reader and writer at the new stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using DirectoryStore;
using Logging;
using PathUtils;
using Rebex.Net;

namespace ImapServer
{
	public class ImapConnectionHandler
	{
		/// <summary>
		/// Written to the login log entry in place of the password, so Login logs only the user
		/// name and this mask.
		/// </summary>
		private const string MaskedPassword = "********";

		/// <summary>
		/// Each id resolves through Str to a command name, and the name's position here is the case
		/// number ExecuteCommand switches on, so reordering or inserting entries changes which
		/// branch a command runs. The 28 entries match cases 0 to 27.
		/// </summary>
		private static readonly int[] CommandNameIds =
		{
			33001622, 933200349, 997309065, 1483000204, 1372055828, 1657539376, 1867443019,
			1893213734, 1454462117, 2002684763, 549151597, 2126951407, 397721013, 624167421,
			1523687498, 1499211092, 1036693970, 1061897239, 699074573, 398382964, 310071254,
			1592436556, 829983723, 2045551156, 2128994689, 1741152473, 1770404334, 1186307638
		};

		/// <summary>
		/// Resolved the same way for IsCommandAllowed, where position alone sets the required
		/// state: below 6 any state, 6 to 8 not authenticated, 9 to 19 authenticated or selected,
		/// 20 and above selected.
		/// </summary>
		private static readonly int[] StateCommandNameIds =
		{
			943383598, 1539662382, 1547275604, 213326896, 689746600, 1709807497, 2114080433,
			1131480516, 2060627286, 131063436, 1330595264, 1845164956, 1490572546, 1402552201,
			1660687596, 1181799571, 561530398, 594895297, 1574840290, 1251426323, 1627166249,
			2019544519, 830267415, 1442675904, 1621281711, 1902748111, 1534456091, 1225960313
		};

		/// <summary>
		/// Static and shared by every handler; each table is built on its first use, not at type
		/// load.
		/// </summary>
		private static Dictionary<string, int> commandTable;
		private static Dictionary<string, int> stateCommandTable;

		private readonly Socket socket;
		private readonly X509Certificate certificate;
		/// <summary>
		/// Starts as the plain network stream and is replaced by an SslStream in StartTls.
		/// </summary>
		private Stream stream;
		private readonly ImapResponseReader reader;
		private readonly IActivityMonitor writer;
		private readonly Thread thread;
		private readonly MailboxService mailboxService;
		/// <summary>
		/// Set only by a successful Login and disposed when the session ends.
		/// </summary>
		private Mailbox2 mailbox;
		/// <summary>
		/// Folder names cached at login; List and Subscribe match against this snapshot, not the
		/// live mailbox.
		/// </summary>
		private string[] folderNames;
		private IMessageSource selectedFolder;
		/// <summary>
		/// UIDs of the selected folder in message order, so uids[i] belongs to sequence number i +
		/// 1; null until a folder is selected.
		/// </summary>
		private int[] uids;
		/// <summary>
		/// Loop flag for HandleSession, set on end of input, by the case 2 branch, or when startup
		/// fails.
		/// </summary>
		private bool closed;
		/// <summary>
		/// Starts at NotAuthenticated, the enum's zero value.
		/// </summary>
		private SelectionState selectionState;
		private readonly bool implicitSsl;
		private bool connectionDebugLogEnabled;
		internal ProtocolTrace protocolTrace;
		/// <summary>
		/// Inverse of uids: maps each UID to its zero-based index, rebuilt on every Select.
		/// </summary>
		private readonly Dictionary<int, int> uidIndexes = new Dictionary<int, int>();
		/// <summary>
		/// Used as a set of subscribed folder names; values are always null.
		/// </summary>
		private readonly Dictionary<string, object> subscribedFolders = new Dictionary<string, object>();
		/// <summary>
		/// Every ancestor path of a subscribed folder, kept so List can mark parents of subscribed
		/// folders.
		/// </summary>
		private readonly Dictionary<string, object> subscribedParents = new Dictionary<string, object>();

		public ImapConnectionHandler(Socket socket, X509Certificate certificate, MailboxService service, bool implicitSsl, bool connectionDebugLogEnabled)
		{
			this.socket = socket;
			this.certificate = certificate;
			mailboxService = service;
			// The NetworkStream is created owning the socket, so closing the stream later also
			// closes the socket.
			stream = new NetworkStream(socket, FileAccess.ReadWrite, true);
			this.implicitSsl = implicitSsl;
			this.connectionDebugLogEnabled = connectionDebugLogEnabled;
			Encoding encoding = Encoding.GetEncoding(Str(1491433582));
			writer = new IActivityMonitor(this, stream, encoding);
			// The reader receives the writer as well as the shared stream and encoding.
			reader = new ImapResponseReader(this, stream, encoding, writer);
			thread = new Thread(new ThreadStart(ThreadProc));
			// A background thread does not keep the process alive when the main threads exit.
			thread.IsBackground = true;
		}

		public void Start()
		{
			thread.Start();
		}

		private static string Str(int id)
		{
			// Strings come from the resource lookup by id and are interned, so repeated lookups of
			// one id share a single instance.
			return string.Intern(StringResources.StringLookup.GetString("", id));
		}

		/// <summary>
		/// Maps each resolved name to its array index; Dictionary.Add throws if two ids resolve to
		/// the same name.
		/// </summary>
		private static Dictionary<string, int> BuildTable(int[] ids)
		{
			Dictionary<string, int> table = new Dictionary<string, int>(ids.Length);
			for (int i = 0; i < ids.Length; i++)
			{
				table.Add(Str(ids[i]), i);
			}
			return table;
		}

		private void ThreadProc()
		{
			try
			{
				// The protocol trace exists only when debug logging was requested, and the finally
				// block disposes it however the session ends.
				if (connectionDebugLogEnabled)
				{
					protocolTrace = new ProtocolTrace();
				}
				try
				{
					HandleSession();
				}
				finally
				{
					DisposeHelper.Dispose<ProtocolTrace>(ref protocolTrace);
				}
			}
			catch (Exception ex)
			{
				// Anything escaping the session is logged here so the thread ends without an
				// unhandled exception.
				Log.Error(Str(1942003394), ex);
			}
		}

		private void HandleSession()
		{
			try
			{
				try
				{
					// With implicit SSL the handshake runs before any byte is written, so the
					// greeting below already goes over TLS.
					if (implicitSsl)
					{
						StartTls();
					}
				}
				catch (SessionException)
				{
					// A failed handshake (StartTls throws SessionException) marks the session
					// closed, so no greeting is sent and the read loop is skipped.
					closed = true;
				}
				if (!closed)
				{
					writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(2127086059), new object[] { Str(357069808), socket.RemoteEndPoint });
				}
			}
			catch (Exception ex)
			{
				LogException(ex);
				closed = true;
			}

			try
			{
				while (!closed)
				{
					// Reset on every pass so the catch block knows whether a tagged reply can be
					// sent.
					string tag = null;
					try
					{
						HeaderNameSource request = reader.ReadMessage();
						// A null request means the input ended, which closes the session without a
						// reply.
						if (request == null)
						{
							LogStatus(Str(1714258657));
							closed = true;
							break;
						}
						if (request.Count == 0)
						{
							writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(775147300));
							continue;
						}
						tag = request.GetString(0);
						// A request holding only a tag has no command, so it gets a Bad reply
						// tagged with that tag.
						if (request.Count == 1)
						{
							writer.WriteResponse(ImapResponseCode.Bad, tag, Str(62678966));
							continue;
						}
						string command = request.GetString(1).ToUpperInvariant();
						HeaderNameSource arguments = request;
						// arguments refers to the same object as request; dropping the tag and
						// command name leaves the command's own arguments starting at index 0.
						arguments.RemoveRange(0, 2);
						if (!IsCommandAllowed(command))
						{
							// A command not allowed in the current state is replaced by a fixed
							// name, which ExecuteCommand then dispatches like any other name.
							command = Str(1533931508);
						}
						ExecuteCommand(tag, command, arguments);
					}
					catch (SessionException ex)
					{
						if (tag != null)
						{
							writer.WriteResponse(ImapResponseCode.Bad, tag, ex.Message);
						}
						else
						{
							writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(76072727) + ex.Message);
						}
						LogException(ex);
						// Only protocol errors are recoverable; the loop goes on to the next
						// request, while any other severity ends the session.
						if (ex.Severity == ErrorCode.ProtocolError)
						{
							continue;
						}
						break;
					}
					catch (Exception ex)
					{
						LogException(ex);
						break;
					}
				}
			}
			finally
			{
				// The selected folder is disposed before the mailbox that opened it, on every exit
				// from the loop.
				if (selectedFolder != null)
				{
					selectedFolder.Dispose();
					selectedFolder = null;
				}
				if (mailbox != null)
				{
					mailbox.Dispose();
					mailbox = null;
				}
			}
			// Closing the outer stream also closes an SslStream's inner stream and, through the
			// owning NetworkStream, the socket.
			stream.Close();
		}

		private void ExecuteCommand(string tag, string command, HeaderNameSource arguments)
		{
			if (commandTable == null)
			{
				commandTable = BuildTable(CommandNameIds);
			}
			int commandIndex;
			if (!commandTable.TryGetValue(command, out commandIndex))
			{
				// Names missing from the table get Bad and change no state.
				writer.WriteResponse(ImapResponseCode.Bad, tag, Str(652361418));
				return;
			}

			switch (commandIndex)
			{
				case 0:
				{
					string capabilities = Str(121270809);
					// The capability text gains an extra part only when a certificate is
					// configured.
					if (certificate != null)
					{
						capabilities += Str(795863169);
					}
					writer.WriteResponse(ImapResponseCode.Unsolicited, null, capabilities);
					SendCompleted(tag, command);
					break;
				}
				case 2:
					writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1478682436), new object[] { Str(1714809536) });
					writer.WriteResponse(ImapResponseCode.Ok, tag, Str(194347604), new object[] { command });
					// The loop ends after this reply because closed is checked before the next
					// read.
					closed = true;
					LogStatus(Str(1054188659));
					break;
				case 3:
					// Without a certificate no handshake is possible, so the command is refused
					// with No.
					if (certificate == null)
					{
						writer.WriteResponse(ImapResponseCode.No, tag, Str(1088950105));
						break;
					}
					// The tagged OK goes out in plain text before the handshake, and the client
					// starts its handshake only after reading it.
					writer.WriteResponse(ImapResponseCode.Ok, tag, Str(532686863), new object[] { command });
					StartTls();
					break;
				case 4:
				{
					// Requires exactly one argument equal to one fixed name; the credentials then
					// arrive as a separate client line read by ReadResponse.
					if (arguments.Count != 1 || arguments.GetString(0) != Str(2075520499))
					{
						SendSyntaxError(tag);
						break;
					}
					string response = reader.ReadResponse();
					byte[] data;
					try
					{
						data = Convert.FromBase64String(response);
					}
					catch
					{
						// Bad base64 is a protocol error, so the session survives and the loop
						// reads the next request.
						throw new SessionException(ErrorCode.ProtocolError, Str(481671421));
					}
					string credentials = Encoding.UTF8.GetString(data);
					// The decoded text must split on NUL into exactly three parts with an empty
					// first part; for example "\0user\0pw" gives "", "user", "pw", and Login
					// receives "user" and "pw".
					string[] parts = credentials.Split('\0');
					if (parts.Length != 3 || parts[0].Length != 0)
					{
						SendSyntaxError(tag);
						break;
					}
					Login(tag, command, parts[1], parts[2]);
					break;
				}
				case 5:
				{
					if (arguments.Count != 2)
					{
						SendSyntaxError(tag);
						break;
					}
					string userName = arguments.GetString(0);
					string password = arguments.GetString(1);
					Login(tag, command, userName, password);
					break;
				}
				case 6:
				case 7:
					if (arguments.Count != 1)
					{
						SendSyntaxError(tag);
						break;
					}
					Select(tag, command, arguments.GetString(0));
					break;
				case 8:
				case 9:
				case 10:
				case 11:
					// These four commands are always refused with No, whatever the arguments.
					writer.WriteResponse(ImapResponseCode.No, tag, Str(794428959), new object[] { command });
					break;
				case 12:
				case 13:
					if (arguments.Count != 1)
					{
						SendSyntaxError(tag);
						break;
					}
					// Both names share this branch, and the flag is true only when the command
					// equals one particular name.
					Subscribe(tag, command, arguments.GetString(0), command == Str(1627005330));
					break;
				case 14:
				case 15:
					if (arguments.Count != 2)
					{
						SendSyntaxError(tag);
						break;
					}
					List(tag, command, arguments.GetString(0), arguments.GetString(1), ListMode.All);
					// List writes only untagged lines, so the tagged completion is sent here.
					SendCompleted(tag, command);
					break;
				case 16:
					if (arguments.Count != 2)
					{
						SendSyntaxError(tag);
						break;
					}
					// The second argument is cast to a list; any other kind of item becomes null.
					Status(tag, command, arguments.GetString(0), arguments.GetItem(1) as HeaderNameSource);
					break;
				case 18:
					// Leaves the selected state: the folder is released and the UID data cleared,
					// so the mailbox stays authenticated with nothing selected.
					if (selectedFolder != null)
					{
						selectedFolder.Dispose();
					}
					selectedFolder = null;
					uids = null;
					uidIndexes.Clear();
					selectionState = SelectionState.Authenticated;
					SendCompleted(tag, command);
					break;
				case 19:
					writer.WriteResponse(ImapResponseCode.Ok, tag, Str(1677470560), new object[] { command });
					break;
				case 20:
					writer.WriteResponse(ImapResponseCode.Ok, tag, Str(625873382), new object[] { command });
					break;
				case 21:
					Store(tag, command, false, arguments.GetString(0), arguments.GetString(1));
					break;
				case 22:
					Search(tag, command, arguments);
					break;
				case 23:
					if (arguments.Count != 2)
					{
						SendSyntaxError(tag);
						break;
					}
					// Exactly a sequence set and one item argument; items are read from index 1.
					Fetch(tag, command, false, arguments.GetString(0), arguments, 1);
					break;
				case 24:
				{
					if (arguments.Count == 0)
					{
						SendSyntaxError(tag);
						break;
					}
					string subCommand = arguments.GetString(0).ToUpperInvariant();
					if (subCommand == Str(404179800))
					{
						// The UID forms of Store, Search and Fetch receive argument indexes
						// shifted by one to skip the sub-command.
						Store(tag, command, true, arguments.GetString(1), arguments.GetString(2));
					}
					else if (subCommand == Str(940093993))
					{
						writer.WriteResponse(ImapResponseCode.Ok, tag, Str(2076845904), new object[] { command });
					}
					else if (subCommand == Str(1636056200))
					{
						// Search receives the arguments with the sub-command still at index 0.
						Search(tag, command, arguments);
					}
					else if (subCommand == Str(189829377) && arguments.Count == 3)
					{
						// The UID Fetch form needs exactly three arguments: sub-command, sequence
						// set and items.
						Fetch(tag, command, true, arguments.GetString(1), arguments, 2);
					}
					else
					{
						writer.WriteResponse(ImapResponseCode.Bad, tag, Str(867266161));
					}
					break;
				}
				case 1:
				case 17:
				case 25:
					SendCompleted(tag, command);
					break;
				case 26:
					SendSyntaxError(tag);
					break;
				case 27:
					writer.WriteResponse(ImapResponseCode.Bad, tag, Str(1467859485));
					break;
			}
		}

		private void SendCompleted(string tag, string command)
		{
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(418315896), new object[] { command });
		}

		private void SendSyntaxError(string tag)
		{
			writer.WriteResponse(ImapResponseCode.Bad, tag, Str(627874967));
		}

		private void Login(string tag, string command, string userName, string password)
		{
			// Only the user name and the mask are logged.
			LogStatus(Str(1811779649), new object[] { userName, MaskedPassword });
			Mailbox2 authenticated = mailboxService.Authenticate(userName, password, (IPEndPoint)socket.RemoteEndPoint);
			// A null mailbox means authentication failed, so the reply is No and the session state
			// is left as it was.
			if (authenticated == null)
			{
				writer.WriteResponse(ImapResponseCode.No, tag, Str(1223860254), new object[] { command });
				return;
			}
			mailbox = authenticated;
			// Folder names are read once here, so later changes to the mailbox are not seen by
			// List or Subscribe.
			folderNames = mailbox.GetFolderNames();
			selectionState = SelectionState.Authenticated;
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(588048713), new object[] { command });
		}

		private void Subscribe(string tag, string command, string folderName, bool subscribe)
		{
			// The name is decoded, escaped so regex metacharacters match literally, and wrapped
			// before a case-insensitive match against the cached folder names.
			folderName = MailboxNameCodec.Decode(folderName);
			folderName = Regex.Escape(folderName);
			folderName = Str(103216626) + folderName + Str(1099241556);
			Regex pattern = new Regex(folderName, RegexOptions.IgnoreCase);
			// Only the first matching folder is subscribed or unsubscribed, and the reply is sent
			// at once.
			foreach (string folder in folderNames)
			{
				if (pattern.IsMatch(folder))
				{
					if (subscribe)
					{
						AddSubscription(folder);
					}
					else
					{
						if (subscribedFolders.ContainsKey(folder))
						{
							subscribedFolders.Remove(folder);
						}
						// Parents can be shared by several subscriptions, so the parent set is
						// rebuilt from the remaining subscribed folders instead of removing single
						// entries.
						subscribedParents.Clear();
						foreach (string subscribed in subscribedFolders.Keys)
						{
							AddSubscription(subscribed);
						}
					}
					writer.WriteResponse(ImapResponseCode.Ok, tag, Str(1501489162), new object[] { command });
					return;
				}
			}
			// No folder matched; the reply is filled with the command and its lower-case form.
			writer.WriteResponse(ImapResponseCode.No, tag, Str(1778387002), new object[] { command, command.ToLower() });
		}

		private void List(string tag, string command, string reference, string folderName, ListMode mode)
		{
			folderName = MailboxNameCodec.Decode(folderName);
			// Whether the pattern has a wildcard is taken from the decoded name, before escaping
			// changes it.
			bool hasWildcard = folderName.Contains(Str(2034618689));
			if (folderName.StartsWith(Str(681135381)))
			{
				// A pattern starting with a fixed prefix drops the reference; otherwise the
				// reference is made to end with '/'.
				reference = "";
			}
			else if (!reference.EndsWith(Str(1771942925)))
			{
				reference = reference + '/';
			}
			if (!reference.StartsWith(Str(658598948)))
			{
				reference = Str(524002327) + reference;
			}
			reference = Regex.Escape(reference);
			folderName = Regex.Escape(folderName);
			// These substitutions run after Regex.Escape, so they act on the escaped pattern text.
			folderName = folderName.Replace(Str(981825708), Str(1932603803));
			folderName = folderName.Replace(Str(1491016001), Str(1682700963));
			folderName = Str(991000635) + reference + folderName + Str(1571174240);
			Regex pattern = new Regex(folderName, RegexOptions.IgnoreCase);
			foreach (string folder in folderNames)
			{
				if (pattern.IsMatch(Str(555022549) + folder))
				{
					bool parentOfSubscribed = false;
					// In subscribed mode an unsubscribed folder is listed only when the pattern
					// has a wildcard and the folder is an ancestor of a subscribed one, and it
					// then gets an extra attribute.
					if (mode == ListMode.Subscribed && !subscribedFolders.ContainsKey(folder))
					{
						if (!hasWildcard || !subscribedParents.ContainsKey(folder))
						{
							continue;
						}
						parentOfSubscribed = true;
					}
					string attributes = Str(267468280);
					// A folder gets the other attribute text when some name extends it by '/'; for
					// folder "A", name "A/B" qualifies (length 3 > 1, char 1 is '/', prefix "A"),
					// while "AB" does not.
					foreach (string other in folderNames)
					{
						if (other.Length > folder.Length && other[folder.Length] == '/' && other.StartsWith(folder, StringComparison.Ordinal))
						{
							attributes = Str(1219552890);
							break;
						}
					}
					if (parentOfSubscribed)
					{
						attributes += Str(868396051);
					}
					// Names are encoded again on output.
					writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1831681519), new object[] { command, attributes, MailboxNameCodec.Encode(folder) });
				}
			}
		}

		private void Status(string tag, string command, string folderName, HeaderNameSource items)
		{
			folderName = MailboxNameCodec.Decode(folderName);
			// The folder is opened only for this reply and is disposed in the finally block,
			// including on the early Bad return.
			IMessageSource folder = mailbox.OpenFolder(folderName);
			if (folder == null)
			{
				writer.WriteResponse(ImapResponseCode.No, tag, Str(1188256756), new object[] { command });
				return;
			}
			try
			{
				StringBuilder result = new StringBuilder();
				for (int i = 0; i < items.Count; i++)
				{
					string item = items.GetString(i);
					if (item == Str(2037373377))
					{
						result.AppendFormat(Str(767991742), item, folder.GetMessageCount());
					}
					else if (item == Str(409494956))
					{
						// These items report fixed numbers (0, 16777215, 0), not data from the
						// folder.
						result.AppendFormat(Str(1640879489), item, 0);
					}
					else if (item == Str(1939165312))
					{
						result.AppendFormat(Str(1475487331), item, 16777215);
					}
					else if (item == Str(1811790216))
					{
						result.AppendFormat(Str(826321018), item, folder.GetNextUid());
					}
					else if (item == Str(903138173))
					{
						result.AppendFormat(Str(1638736809), item, 0);
					}
					else
					{
						// An unknown item stops the reply with Bad, and no untagged status line is
						// written.
						writer.WriteResponse(ImapResponseCode.Bad, tag, Str(530051602), new object[] { command });
						return;
					}
				}
				if (result.Length > 0)
				{
					// The last character of the combined item text is removed before it is
					// written.
					result.Remove(result.Length - 1, 1);
				}
				writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1977812052), new object[] { MailboxNameCodec.Encode(folderName), result });
				writer.WriteResponse(ImapResponseCode.Ok, tag, Str(500901392), new object[] { command });
			}
			finally
			{
				folder.Dispose();
			}
		}

		private void Select(string tag, string command, string folderName)
		{
			folderName = MailboxNameCodec.Decode(folderName);
			IMessageSource folder = mailbox.OpenFolder(folderName);
			// When the folder cannot be opened the reply is No and any previous selection stays in
			// place.
			if (folder == null)
			{
				writer.WriteResponse(ImapResponseCode.No, tag, Str(429470237), new object[] { command });
				return;
			}
			if (selectedFolder != null)
			{
				selectedFolder.Dispose();
			}
			selectedFolder = folder;
			uids = selectedFolder.GetUids();
			uidIndexes.Clear();
			// Add throws if the folder returns the same UID twice.
			for (int i = 0; i < uids.Length; i++)
			{
				uidIndexes.Add(uids[i], i);
			}
			// The state changes before the untagged lines are written; the count, the constant 0,
			// the next UID and the UID validity are reported in that order.
			selectionState = SelectionState.Selected;
			int messageCount = folder.GetMessageCount();
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(976278943), new object[] { messageCount });
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1127665906), new object[] { 0 });
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1163525604), new object[] { folder.GetNextUid() });
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1739870288), new object[] { folder.GetUidValidity() });
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(996335179));
			writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1001414104));
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(1893064499), new object[] { command });
		}

		private void Fetch(string tag, string command, bool useUids, string sequenceSet, HeaderNameSource arguments, int itemIndex)
		{
			HeaderNameSource items = arguments.GetItem(itemIndex) as HeaderNameSource;
			MessageWriter messageWriter = new MessageWriter();
			if (useUids)
			{
				// UID fetches add one extra item ahead of the requested ones.
				messageWriter.AddHeader(Str(416091666));
			}
			if (items != null)
			{
				// The item argument is either a list expanded into several items or a single name.
				messageWriter.ExpandHeaderNames(items);
			}
			else
			{
				messageWriter.AddHeader(arguments.GetString(itemIndex));
			}
			int[] values = GetMessageIndexes(sequenceSet, useUids);
			foreach (int value in values)
			{
				int index, uid;
				// Sequence mode gets zero-based indexes and reads the UID from uids; UID mode gets
				// UIDs and maps them back. With uids [10, 12, 15], sequence "2" gives index 1 and
				// UID 12, and UID "15" gives index 2.
				if (!useUids)
				{
					index = value;
					uid = uids[value];
				}
				else
				{
					index = uidIndexes[value];
					uid = value;
				}
				messageWriter.WriteMessage(writer, selectedFolder, index, uid);
			}
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(654230492), new object[] { command });
		}

		private void Search(string tag, string command, HeaderNameSource arguments)
		{
			int nextUid = selectedFolder.GetNextUid();
			ImapSearchParameter criteria = SearchParameterParser.Parse(arguments, nextUid);
			SearchExecutor executor = new SearchExecutor(this, selectedFolder, criteria);
			int[] results = executor.Search();
			bool useUids = command.ToUpperInvariant() == Str(404709221);
			StringBuilder line = new StringBuilder();
			// Results are zero-based indexes, written as UIDs through uids or as sequence numbers
			// by adding one.
			for (int i = 0; i < results.Length; i++)
			{
				line.Append(' ');
				if (useUids)
				{
					line.Append(uids[results[i]]);
				}
				else
				{
					line.Append(results[i] + 1);
				}
				// A line is flushed after every tenth number, so 23 results give lines of 10, 10
				// and 3.
				if (i % 10 == 9)
				{
					writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(585829903) + line.ToString());
					line.Length = 0;
				}
			}
			// With no results a single line with no numbers is still written.
			if (line.Length > 0 || results.Length == 0)
			{
				writer.WriteResponse(ImapResponseCode.Unsolicited, null, Str(1332048845) + line.ToString());
			}
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(1574798908), new object[] { command });
		}

		private void Store(string tag, string command, bool useUids, string sequenceSet, string flags)
		{
			GetMessageIndexes(sequenceSet, useUids);
			writer.WriteResponse(ImapResponseCode.Ok, tag, Str(1204184374), new object[] { command });
		}

		private void StartTls()
		{
			LogStatus(Str(912836936));
			// The SslStream wraps the current stream, which it closes when it is closed.
			SslStream sslStream = new SslStream(stream);
			try
			{
				// Server authentication only: no client certificate, TLS 1.0 to 1.2, no revocation
				// check.
				sslStream.AuthenticateAsServer(certificate, false, SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12, false);
			}
			catch (AuthenticationException ex)
			{
				LogException(ex);
				// Rethrown as a security error, which HandleSession treats as ending the session,
				// not as a recoverable protocol error.
				throw new SessionException(ErrorCode.SecurityError, Str(384893138));
			}
			LogMessage(Str(1004003484));
			stream = sslStream;
			// Reader and writer must both move to the encrypted stream, or one of them would keep
			// using the plain connection.
			writer.SetStream(stream);
			reader.SetStream(stream);
		}

		private void AddSubscription(string folderName)
		{
			if (!subscribedFolders.ContainsKey(folderName))
			{
				subscribedFolders.Add(folderName, null);
			}
			// Walks up the ancestors and stops at the first one already present, whose own
			// ancestors were added with it. "A/B/C" adds "A/B" and "A"; a later "A/B/D" stops at
			// "A/B".
			folderName = GetParentName(folderName);
			for (; folderName.Length > 0; folderName = GetParentName(folderName))
			{
				if (subscribedParents.ContainsKey(folderName))
				{
					return;
				}
				subscribedParents.Add(folderName, null);
			}
		}

		private string GetParentName(string folderName)
		{
			int separator = folderName.LastIndexOf('/');
			// A name with no '/' or only a leading one has no parent, so "A/B" gives "A" while "A"
			// and "/A" give an empty string, which ends the walk in AddSubscription.
			if (separator > 0)
			{
				return folderName.Substring(0, separator);
			}
			return string.Empty;
		}

		private int[] GetMessageIndexes(string sequenceSet, bool useUids)
		{
			int messageCount = selectedFolder.GetMessageCount();
			// An empty folder returns no indexes without parsing the sequence set.
			if (messageCount <= 0)
			{
				return new int[0];
			}
			ImapAddress requested = ImapResponseReader.ParseAddress(sequenceSet);
			ImapAddress available = new ImapAddress();
			// The request is clipped to what exists: 1 to the message count in sequence mode, the
			// folder's actual UIDs in UID mode.
			if (!useUids)
			{
				available.AddRange(1, messageCount);
			}
			else
			{
				foreach (int uid in uids)
				{
					available.AddRange(uid, uid);
				}
			}
			requested = ImapAddress.Intersect(requested, available);
			if (!useUids)
			{
				// Only sequence numbers are shifted to zero-based indexes; UID results stay UIDs.
				// With 5 messages, "3:9" clips to 3 to 5 and returns 2, 3, 4.
				requested.Offset(-1);
				available.Offset(-1);
			}
			return requested.ToArray();
		}

		private bool IsCommandAllowed(string command)
		{
			if (command == null)
			{
				return true;
			}
			if (stateCommandTable == null)
			{
				stateCommandTable = BuildTable(StateCommandNameIds);
			}
			int commandIndex;
			// Names absent from this table pass here; ExecuteCommand rejects them if its own table
			// lacks them too.
			if (!stateCommandTable.TryGetValue(command, out commandIndex) || commandIndex < 6)
			{
				return true;
			}
			SelectionState required;
			if (commandIndex < 9)
			{
				required = SelectionState.NotAuthenticated;
			}
			else if (commandIndex < 20)
			{
				required = SelectionState.Authenticated;
			}
			else
			{
				required = SelectionState.Selected;
			}
			// Commands needing authentication also run while a folder is selected, whereas
			// commands for the unauthenticated state run only before login.
			if (required == SelectionState.Authenticated && selectionState == SelectionState.Selected)
			{
				return true;
			}
			return selectionState == required;
		}

		public void LogException(Exception exception)
		{
			Console.WriteLine(Str(1718572975), (object)exception);
		}

		public void LogStatus(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}

		public void LogMessage(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}

		public int[] GetSelectedUids()
		{
			// Returns the field itself, not a copy, and null before any Select.
			return uids;
		}

		/// <summary>
		/// IsCommandAllowed compares these values only for equality; their order is not used.
		/// </summary>
		private enum SelectionState
		{
			NotAuthenticated = 0,
			Authenticated = 1,
			Selected = 2,
		}

		private enum ListMode
		{
			All = 0,
			Subscribed = 1,
		}
	}
}
