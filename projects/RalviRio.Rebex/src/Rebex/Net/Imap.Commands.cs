/*
 * Implements the folder and message operations of an IMAP client session on top of the shared
 * command machinery of the partial Imap class. Each public entry point validates its arguments,
 * then hands off to a private Sync counterpart. That counterpart takes the session lock, checks
 * the session state, issues IMAP commands through Execute or WriteCommand/ReadResponse, and parses
 * the untagged response lines into folder, message or copy results. Message operations need a
 * folder chosen by SelectFolder, whose object in _selectedFolder supplies the UID validity used to
 * build message sequences. SendCommand and ReadResponse share _tag and _command, so each raw
 * command sent must be followed by one ReadResponse, which clears that pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Net.Sockets;

using Rebex.Net;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
	public partial class Imap : NetworkSession, IValidatingCertificateEvent, System.IDisposable
	{
		#region -- private methods --

		#region -- section: folder handling --

		/// <summary>
		/// Lists folders under a reference name or matching a mask. The recursive flag chooses
		/// between the IMAP wildcards '*', which matches all levels below, and '%', which matches
		/// one level only.
		/// </summary>
		[AsyncMethod]
		public ImapFolderCollection GetFolderList(string folder, ImapFolderListMode mode, bool recursive)
		{
			return GetFolderListSync(folder, mode, recursive);
		}

		private ImapFolderCollection GetFolderListSync(string folder, ImapFolderListMode mode, bool recursive)
		{
			// Every locked operation in this class follows the same pattern: take the lock, check
			// state, hand any failure to ProcessException and rethrow it, and Unlock in finally.
			// The lock is therefore released even when a command or the parsing throws.
			Lock();
			try
			{
				CheckAuthenticated();

				// prepare pattern
				if (folder == null || folder.Length == 0 ||
					folder == "\\" || folder == "/")
				{
					// An empty name or a lone '\' or '/' means the whole hierarchy, so the pattern
					// becomes just the wildcard.
					folder = recursive ? "*" : "%";
				}
				else if (folder.IndexOfAny(FolderSpecials) < 0)
				{
					ImapFolder info = ListFolderInternal(folder, true);
					if (info == null)
						throw new ImapException("Folder not found.", ImapExceptionStatus.OperationFailure);
					folder = info.Name;
					// The delimiter is not appended a second time when the name already ends with
					// it, and a folder with an empty delimiter gets the wildcard directly after
					// its name.
					if (info.Delimiter.Length > 0 && !folder.EndsWith(info.Delimiter))
						folder = folder + info.Delimiter;
					folder = folder + (recursive ? '*' : '%');
				}
				else
				{
					if (recursive)
					{
						if (folder.EndsWith("%"))
							folder = folder.Substring(0, folder.Length - 1) + "*";
					}
					else
					{
						if (folder.EndsWith("*"))
							folder = folder.Substring(0, folder.Length - 1) + "%";
					}
				}

				// decide command
				string command;
				// LSUB is used for subscribed folders whatever the extensions. XLIST is chosen
				// only when the XLIST extension is both supported and enabled while SPECIAL-USE is
				// not; every other case sends plain LIST.
				if (mode == ImapFolderListMode.Subscribed)
				{
					command = "LSUB";
				}
				else if ((_supportedExtensions & _enabledExtensions & ImapExtensions.SpecialUse) == 0 &&
					(_supportedExtensions & _enabledExtensions & ImapExtensions.XList) != 0)
				{ // only XLIST (no special use)
					command = "XLIST";
				}
				else
				{ // anything else or no special use -> LIST
					command = "LIST";
				}

				// run command
				ImapResponse response = Execute(command, "", ImapTools.ConvertToModUTF7(folder));

				// process result
				ImapFolderCollection result = new ImapFolderCollection();
				// Only untagged lines whose code matches the sent command become folders, and for
				// XLIST, lines coded LIST are accepted as well. All other lines are skipped, so an
				// empty collection means nothing matched.
				foreach (ImapResponseLine line in response.GetLinesInternal())
				{
					if (line.Code == command ||
						(command == "XLIST" && line.Code == "LIST"))
					{
						ImapFolder info = ImapFolder.ParseFolder(ImapNode.Parse(line.Parameters, response, _encoding), command, _settings);
						result.AddInternal(info);
					}
				}
				return result;
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Leaves the selected folder. With purgeDeleted the CLOSE command is sent, which in IMAP
		/// also permanently removes messages flagged \Deleted. Without it no command is sent at all
		/// and only the local _selectedFolder reference is cleared.
		/// </summary>
		[AsyncMethod]
		public void UnselectFolder(bool purgeDeleted)
		{
			UnselectFolderSync(purgeDeleted);
		}

		private void UnselectFolderSync(bool purgeDeleted)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				// Throws when nothing is selected, so calling this twice in a row fails the second
				// time.
				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				if (purgeDeleted)
					Execute("CLOSE");
				_selectedFolder = null;
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Selects a folder for message operations, or opens it with EXAMINE when readOnly is true.
		/// </summary>
		[AsyncMethod]
		public void SelectFolder(string folder, bool readOnly)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");

			SelectFolderSync(folder, readOnly);
		}

		private void SelectFolderSync(string folder, bool readOnly)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				string modUtf7folder = ImapTools.ConvertToModUTF7(folder);

				// get status
				StringBuilder statusFields;
				ImapResponse statusResponse;
				ImapResponseLine statusResponseLine;
				// Unless the setting disables it, an extra STATUS (UNSEEN) round trip is made
				// before selecting. Its unseen count is copied into the new folder object once the
				// select succeeds.
				if (!_settings.DisableStatusOnSelectFolder)
				{
					statusFields = new StringBuilder("(UNSEEN)");
					statusResponse = Execute("STATUS", modUtf7folder, statusFields);
					statusResponseLine = statusResponse.FindFirstLine("STATUS", null);
				}
				else
				{
					statusResponse = null;
					statusResponseLine = null;
				}

				//select folder
				_selectedFolder = null;
				// Because _selectedFolder was cleared just above, a failed SELECT or EXAMINE
				// leaves no folder selected rather than the previous one.
				string command = readOnly ? "EXAMINE" : "SELECT";

				//sending select request, folder name is already converted to MODIFIED UTF-7
				string tag = WriteCommand(command, modUtf7folder);
				// WriteCommand and ReadResponse are called directly instead of Execute, so the
				// response can be inspected for OK and READ-ONLY before ProcessResponse sees it.
				ImapResponse response = ReadResponse(command, ImapResponseKind.Command, tag, false);
				if (response.Code == ImapResponseCode.Ok)
				{
					// check the mode that was actually established
					readOnly |= response.FindFirstLine("OK", "READ-ONLY") != null;

					// create new folder object
					_selectedFolder = new ImapFolder(folder, readOnly, true);

					// A SELECT may still be granted read-only access, which the READ-ONLY response
					// code shows, so readOnly is widened above before the folder object is built.
					// The unseen count is applied only when the STATUS step ran and produced a
					// line with parameters.
					if (statusResponseLine != null && statusResponseLine.Parameters != null)
					{
						ImapNode statusResponseNode = ImapNode.Parse(statusResponseLine.Parameters, statusResponse, _encoding);
						_selectedFolder.UpdateUnseenCount(statusResponseNode);
					}
				}

				// ProcessResponse runs for OK and failing responses alike, and _selectedFolder has
				// been set only in the OK case.
				ProcessResponse(command, response);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}
		#endregion

		#region -- section folders management --

		/// <summary>
		/// The folder-management methods reject null and empty names, convert the name to modified
		/// UTF-7, and run a single command through ExecuteLockedSync instead of taking the lock
		/// themselves.
		/// </summary>
		[AsyncMethod]
		public void CreateFolder(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			ExecuteLockedSync("CREATE", ImapTools.ConvertToModUTF7(folder));
		}

		[AsyncMethod]
		public void DeleteFolder(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			ExecuteLockedSync("DELETE", ImapTools.ConvertToModUTF7(folder));
		}

		[AsyncMethod]
		public void RenameFolder(string folder, string newFolderName)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (newFolderName == null)
				throw new ArgumentNullException("newFolderName");
			if (newFolderName.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "newFolderName");

			// Both the old and the new name are converted to modified UTF-7, the form IMAP uses
			// for folder names on the wire.
			ExecuteLockedSync("RENAME", ImapTools.ConvertToModUTF7(folder), ImapTools.ConvertToModUTF7(newFolderName));
		}

		[AsyncMethod]
		public void Subscribe(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			ExecuteLockedSync("SUBSCRIBE", ImapTools.ConvertToModUTF7(folder));
		}

		[AsyncMethod]
		public void Unsubscribe(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			ExecuteLockedSync("UNSUBSCRIBE", ImapTools.ConvertToModUTF7(folder));
		}

		#endregion

		/// <summary>
		/// Returns counts and UID values for a folder without selecting it, using a single STATUS
		/// command.
		/// </summary>
		[AsyncMethod]
		public ImapFolder GetFolderInfo(string folder)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			return GetFolderInfoSync(folder);
		}

		/// <summary>
		/// No Lock is taken here: the STATUS command goes through ExecuteLockedSync, and the reply
		/// is parsed after that call returns.
		/// </summary>
		private ImapFolder GetFolderInfoSync(string folder)
		{
			// decide fields
			StringBuilder fields = new StringBuilder("(MESSAGES RECENT UNSEEN UIDNEXT UIDVALIDITY)");

			// get status
			ImapResponse statusResponse = ExecuteLockedSync("STATUS", ImapTools.ConvertToModUTF7(folder), fields);
			ImapResponseLine statusResponseLine = statusResponse.FindFirstLine("STATUS", null);
			// A reply without an untagged STATUS line is treated as a protocol violation rather
			// than producing a folder with empty counts.
			if (statusResponseLine == null || statusResponseLine.Parameters == null)
				throw new ImapException(StringUtil.Format("Missing expected '{0}' response.", "STATUS"), ImapExceptionStatus.ServerProtocolViolation);
			ImapNode statusResponseNode = ImapNode.Parse(statusResponseLine.Parameters, statusResponse, _encoding);

			// create folder
			return ImapFolder.ParseStatus(folder, statusResponseNode, _settings);
		}

		/// <summary>
		/// Sends CHECK to ask the server for a checkpoint of the selected folder; a folder must be
		/// selected.
		/// </summary>
		[AsyncMethod]
		public void RequestCheckpoint()
		{
			RequestCheckpointSync();
		}

		private void RequestCheckpointSync()
		{
			Lock();
			try
			{
				CheckAuthenticated();

				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				Execute("CHECK");
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Permanently removes messages flagged as deleted. Null or an all-messages set sends
		/// EXPUNGE for the whole folder. A narrower set must hold unique IDs and needs UIDPLUS to
		/// be both supported and enabled; both conditions are checked before the lock is taken, and
		/// the set is then sent with UID EXPUNGE.
		/// </summary>
		[AsyncMethod]
		public void Purge(ImapMessageSet messageSet)
		{
			if (messageSet != null && !messageSet.IsAll)
			{
				if (!messageSet.IsUniqueIdSet)
					throw new ArgumentException("Purge method only accepts message sets based on unique IDs.", "messageSet");
				if ((_supportedExtensions & _enabledExtensions & ImapExtensions.UidPlus) == 0)
					throw new InvalidOperationException("Purge method can only accept message sets on servers that support the UIDPLUS extension.");
			}

			PurgeSync(messageSet);
		}

		private void PurgeSync(ImapMessageSet messageSet)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				// execute command
				if (messageSet == null || messageSet.IsAll)
					Execute("EXPUNGE");
				else
					Execute("UID", "EXPUNGE", messageSet);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Fetches message data for a set in the selected folder through FetchMessageList, passing
		/// messageReceiver on to it. Views are fetched afterwards only when no receiver is given.
		/// partialOffset and partialCount limit the fetched data.
		/// </summary>
		private ImapMessageCollection GetMessageListInternal(ImapMessageSet messageSet, ImapListFields fields, bool ignoreMissingMessages, long partialOffset, int partialCount, Action<ImapMessage> messageReceiver)
		{
			if (fields == 0)
				throw new ArgumentException("No fields specified.", "fields");
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			// An empty set returns an empty collection before any lock or server traffic.
			if (messageSet.Count == 0)
				return new ImapMessageCollection();

			Lock();
			try
			{
				CheckAuthenticated();

				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");
				// The folder's zero message count is refreshed by sending NOOP, which lets the
				// server report new messages. Only if the count is still zero afterwards is an
				// empty collection returned without fetching.
				if (_selectedFolder.TotalMessageCount == 0)
				{
					Execute("NOOP");
					if (_selectedFolder.TotalMessageCount == 0)
						return new ImapMessageCollection();
				}

				// The folder's UID validity is read once and used for every ID in this fetch.
				uint validityId = (uint)_selectedFolder.ValidityId;

				// partial fetch
				string partialString;
				// A partial range is requested when the offset is positive, or when both offset
				// and count are non-negative. Offset 0 with count 100 gives '0.100', and offset
				// 500 with count -1 gives '500.2147483647', meaning everything from offset 500 on.
				// Any other combination, such as offset -1 or offset 0 with count -1, turns
				// partial fetching off and sets both values to -1.
				if (partialOffset > 0 || (partialCount >= 0 && partialOffset >= 0))
				{
					if (partialCount >= 0)
					{
						partialString = StringUtil.Format("{0}.{1}", partialOffset, partialCount);
					}
					else
					{
						// All the rest
						partialString = StringUtil.Format("{0}.{1}", partialOffset, int.MaxValue);
					}
				}
				else
				{
					partialOffset = -1;
					partialCount = -1;
					partialString = null;
				}

				// fetch message list
				ImapMessageCollection result = new ImapMessageCollection();
				FetchMessageList(result, messageSet, fields, validityId, ignoreMissingMessages, partialString, partialOffset, messageReceiver);

				// if were not using the callback, fetch views
				if (messageReceiver == null)
					FetchViews(result, fields);

				return result;
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Runs an IMAP SEARCH with the given criteria in the selected folder and returns the
		/// matches. When more than a bare ID is requested, it also fetches the requested fields for
		/// them.
		/// </summary>
		[AsyncMethod]
		public ImapMessageCollection Search(ImapMessageSet messageSet, ImapListFields fields, params ImapSearchParameter[] parameters)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			if (parameters == null)
				throw new ArgumentNullException("parameters");
			if (fields == 0)
				throw new ArgumentException("No fields specified.", "fields");

			return SearchSync(messageSet, fields, parameters);
		}

		private ImapMessageCollection SearchSync(ImapMessageSet messageSet, ImapListFields fields, ImapSearchParameter[] parameters)
		{
			// The search returns UIDs whenever the UniqueId field is requested and sequence
			// numbers otherwise. This is independent of the type of messageSet, which only limits
			// the search range.
			ImapIdType idType;
			if ((fields & ImapListFields.UniqueId) == ImapListFields.UniqueId)
				idType = ImapIdType.UniqueID;
			else
				idType = ImapIdType.SequenceNumber;

			Lock();
			try
			{
				CheckAuthenticated();

				// An empty restriction set returns at once, even before the selected-folder check.
				if (messageSet.Count == 0)
					return new ImapMessageCollection();
				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				uint validityId = (uint)_selectedFolder.ValidityId;

				// check parameter encodings
				bool isAscii = true;
				bool charsetNeeded = true;
				// Null criteria are skipped, and if every entry is null an empty collection is
				// returned without contacting the server. Each non-null criterion reports through
				// isAscii whether it needs more than ASCII, and throws if the current encoding
				// cannot represent it.
				for (int i = 0; i < parameters.Length; i++)
				{
					// ignore empty pameters
					if (parameters[i] == null)
						continue;

					// at least one nonempty parameter - charset definition is a must
					charsetNeeded = false;

					if (!parameters[i].CheckEncoding(_encoding, ref isAscii))
						throw new ArgumentException("The specified criteria contains characters that cannot be encoded using the current encoding.", "parameters");
				}

				// return empty collection - no point searching the server
				if (charsetNeeded)
					return new ImapMessageCollection();

				// ensemble command parameters
				System.Collections.ArrayList commandParameters = new System.Collections.ArrayList();
				// A CHARSET clause naming the current encoding, for example 'UTF-8', is added only
				// when some criterion is non-ASCII.
				if (!isAscii)
				{ // custom charset
					commandParameters.Add("CHARSET");
					commandParameters.Add(_encoding.WebName.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
				}
				// An all-messages set adds no range. Any other set adds its sequence, prefixed
				// with UID when the set holds unique IDs.
				if (!messageSet.IsAll)
				{ // messageset restriction
					if (messageSet.Type == ImapIdType.UniqueID)
						commandParameters.Add("UID");
					commandParameters.Add(messageSet.GetSequence(validityId));
				}
				// Exchange detection needs both the detected server type and the matching greeting
				// text. The resulting flag is passed to each criterion as it writes itself into
				// the command.
				bool isMicrosoftExchange = _serverType == ImapServerType.Exchange &&
					_welcome.IndexOf("The Microsoft Exchange") >= 0;
				for (int i = 0; i < parameters.Length; i++)
				{
					// ignore empty pameters
					if (parameters[i] == null)
						continue;

					// add nonempty parameters
					parameters[i].AddTo(commandParameters, isMicrosoftExchange);
				}

				// execute SEARCH command
				ImapResponse response;
				if (idType == ImapIdType.UniqueID)
				{
					response = Execute("UID SEARCH", commandParameters.ToArray());
				}
				else
				{
					response = Execute("SEARCH", commandParameters.ToArray());
				}

				// we will be grouping results to smaller sets and later fetching actual info
				// used only for multiple fetch fields
				ImapMessageCollection result = new ImapMessageCollection();
				// IDs from the SEARCH reply are grouped into sets so that the follow-up fetches
				// stay small. These groups are used only when more than a single ID field is
				// requested.
				System.Collections.ArrayList resultSets = new System.Collections.ArrayList();
				ImapMessageSet resultSet = new ImapMessageSet(idType, validityId);
				const int groupMessageCount = 64;

				// process response
				foreach (ImapResponseLine line in response.GetLinesInternal())
				{
					// Only untagged SEARCH lines carry IDs. Each is a space-separated list, and
					// empty items caused by repeated spaces are skipped.
					if (line.Code != "SEARCH")
						continue;

					// get UIDs and create set
					foreach (string idValue in line.Parameters.Split(' '))
					{
						if (idValue.Length == 0)
							continue;

						uint id = ImapTools.ToUInt32(ImapNode.ToString(idValue, EncodingTools.ASCII), 0);
						// IMAP IDs start at 1, and 0 is the fallback passed to ToUInt32, so a 0
						// means the item could not be parsed and the whole search fails.
						if (id == 0)
							throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

						// The switch compares fields exactly. Only a lone SequenceNumber or a lone
						// UniqueId is answered straight from the IDs; any combination, such as
						// UniqueId with another field, falls to default and is fetched later.
						switch (fields)
						{
							case ImapListFields.SequenceNumber:
								// ImapMessageInfo takes an int number, so sequence numbers above
								// int.MaxValue are treated as a parse error.
								if (id > int.MaxValue)
									throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
								{
									ImapMessageInfo info = new ImapMessageInfo((int)id, fields);
									result.Add(info);
								}
								break;
							case ImapListFields.UniqueId:
								{
									ImapMessageInfo info = new ImapMessageInfo(0, fields);
									// A UID-only result stores 0 as its sequence number and keeps
									// the UID combined with the folder's validity through
									// BuildUniqueId.
									info.SetParameter("UID", ImapMessageSet.BuildUniqueId(validityId, id));
									result.Add(info);
								}
								break;
							default:
								resultSet.AddInternal(id);
								// A group is closed once its count passes 64, that is after its
								// 65th ID. It is then optimized and stored, and a fresh group is
								// started with the same ID type and validity.
								if (resultSet.Count > groupMessageCount)
								{
									resultSet.Optimize();
									resultSets.Add(resultSet);
									resultSet = new ImapMessageSet(idType, validityId);
								}
								break;
						}
					}
				}
				// The last, partly filled group is kept as well, while an empty one is dropped, so
				// a search with no matches leads to no fetches.
				if (resultSet.Count > 0)
				{
					resultSet.Optimize();
					resultSets.Add(resultSet);
					resultSet = null;
				}

				// return 'quick' results as soon as possible
				if (fields == ImapListFields.SequenceNumber || fields == ImapListFields.UniqueId)
				{
					// Single-ID requests return here after ApplyFields. Otherwise each group is
					// fetched below into the same collection, with ignoreMissingMessages true and
					// no partial range or callback, and views are fetched before the fields are
					// applied.
					result.ApplyFields(fields);
					return result;
				}

				// for multiple fields, we must fetch the desired fields
				foreach (ImapMessageSet fetchSet in resultSets)
					FetchMessageList(result, fetchSet, fields, validityId, true, null, -1, null);

				// fetch views
				FetchViews(result, fields);
				result.ApplyFields(fields);
				return result;
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Adds, removes or replaces system flags and keywords on a set of messages. The Recent
		/// flag is rejected because the server owns it, and keywords are checked before any lock is
		/// taken.
		/// </summary>
		[AsyncMethod]
		public void SetMessageFlags(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags, params string[] keywords)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			if ((flags & ImapMessageFlags.Recent) != 0)
				throw new ArgumentException("The 'Recent' flag cannot be set by the client, it is assigned and cleared automatically by the server.", "flags");
			ImapTools.CheckKeywords(keywords);

			SetMessageFlagsSync(messageSet, action, flags, keywords);
		}

		private void SetMessageFlagsSync(ImapMessageSet messageSet, ImapFlagAction action, ImapMessageFlags flags, string[] keywords)
		{
			// check
			if (messageSet.Count == 0)
				return;

			Lock();
			try
			{
				CheckAuthenticated();

				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				// set action
				StringBuilder mode = new StringBuilder("FLAGS");
				// The STORE data item comes from the action: Remove gives '-FLAGS', Replace gives
				// plain 'FLAGS', and Add or any other value gives '+FLAGS'.
				switch (action)
				{
					case ImapFlagAction.Remove:
						mode.Insert(0, "-");
						break;
					case ImapFlagAction.Replace:
						break;
					default:
						mode.Insert(0, "+"); break;
				}

				// prepare flags
				StringBuilder flagsString = ImapTools.ToStringBuilder(flags, keywords);

				// execute command
				uint validityId = (uint)_selectedFolder.ValidityId;
				StringBuilder sequence = messageSet.GetSequence(validityId);
				// UID STORE is used for unique-ID sets and STORE for sequence-number sets. Both
				// send the sequence built against the selected folder's validity value.
				if (messageSet.Type == ImapIdType.UniqueID)
					Execute("UID STORE", sequence, mode, flagsString);
				else
					Execute("STORE", sequence, mode, flagsString);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Copies messages to another folder and, when the server reports it, returns how source
		/// UIDs map to destination UIDs.
		/// </summary>
		[AsyncMethod]
		public ImapCopyResult CopyMessage(ImapMessageSet messageSet, string destinationFolder)
		{
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");
			if (destinationFolder == null)
				throw new ArgumentNullException("destinationFolder");
			if (destinationFolder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "destinationFolder");

			return CopyMessageSync(messageSet, destinationFolder);
		}

		/// <summary>
		/// An empty set returns null without taking the lock or sending a command.
		/// </summary>
		private ImapCopyResult CopyMessageSync(ImapMessageSet messageSet, string destinationFolder)
		{
			// check
			if (messageSet.Count == 0)
				return null;

			Lock();
			try
			{
				CheckAuthenticated();

				if (_selectedFolder == null)
					throw new InvalidOperationException("No folder is selected.");

				// execute command
				uint validityId = (uint)_selectedFolder.ValidityId;
				StringBuilder sequence = messageSet.GetSequence(validityId);
				ImapResponse response;
				if (messageSet.Type == ImapIdType.UniqueID)
					response = Execute("UID COPY", sequence, ImapTools.ConvertToModUTF7(destinationFolder));
				else
					response = Execute("COPY", sequence, ImapTools.ConvertToModUTF7(destinationFolder));

				// get UIDs
				if ((_supportedExtensions & _enabledExtensions & ImapExtensions.UidPlus) == 0)
					return null;
				// Null is also returned when UIDPLUS is not both supported and enabled, or when no
				// OK line carries a COPYUID response code. Callers must therefore handle a null
				// result in these cases as well as for an empty set.
				ImapResponseLine responseLine = response.FindFirstLine("OK", "COPYUID");
				if (responseLine == null || responseLine.Parameters == null)
					return null;

				ImapNode tag = ImapNode.Parse(responseLine.Parameters, response, _encoding);
				if (tag.Count < 2)
					throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);

				// COPYUID carries the destination folder's UID validity, then the source and
				// destination UID sets, for example '1234 5,7:8 20:22'. Both sets are expanded
				// into arrays, and the result keeps the source folder's validity alongside the
				// destination's.
				uint uidValidity = ImapTools.ToUInt32(tag.GetStringNode(0), 0);
				string source = tag.GetStringNode(1);
				string destination = tag.GetStringNode(2);

				uint[] sourceIds = ImapTools.ParseMessageSet(source);
				uint[] destinationIds = ImapTools.ParseMessageSet(destination);

				return new ImapCopyResult(validityId, uidValidity, sourceIds, destinationIds);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// The StoreMessage overloads validate their input and append a message to a folder through
		/// StoreMessageInternal, returning its string result. None of them checks for a selected
		/// folder.
		/// </summary>
		[AsyncMethod]
		public string StoreMessage(string folder, MimeMessage message, ImapMessageFlags flags, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (message == null)
				throw new ArgumentNullException("message");

			return StoreMessageSync(folder, message, flags, keywords);
		}

		private string StoreMessageSync(string folder, MimeMessage message, ImapMessageFlags flags, string[] keywords)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				// The message is cloned first, so StoreMessageInternal works on a copy rather than
				// on the caller's object.
				return StoreMessageInternal(folder, message.Clone(), flags, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		[AsyncMethod]
		public string StoreMessage(string folder, MailMessage message, ImapMessageFlags flags, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (message == null)
				throw new ArgumentNullException("message");

			return StoreMessageSync(folder, message, flags, keywords);
		}

		private string StoreMessageSync(string folder, MailMessage message, ImapMessageFlags flags, string[] keywords)
		{
			Lock();
			try
			{
				CheckAuthenticated();

                // The MailMessage is converted to a MimeMessage inside the lock, so a failing
                // conversion also goes through ProcessException.
                return StoreMessageInternal(folder, message.ToMimeMessage(), flags, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		[AsyncMethod]
		public string StoreMessage(string folder, string from, string to, string subject, string body, ImapMessageFlags flags, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");

			return StoreMessageSync(folder, from, to, subject, body, flags, keywords);
		}

		/// <summary>
		/// The message is built from its parts before the lock is taken. From, To and Subject are
		/// set only when non-empty, Date is the current local time, a new Message-ID is generated,
		/// and a null body becomes an empty one.
		/// </summary>
		private string StoreMessageSync(string folder, string from, string to, string subject, string body, ImapMessageFlags flags, string[] keywords)
		{
			// generate message
			MimeMessage message = new MimeMessage();

			if (from != null && from.Length > 0)
				message.Headers.Add("From", from);
			if (to != null && to.Length > 0)
				message.Headers.Add("To", to);
			message.Date = new Rebex.Mime.Headers.MailDateTime(DateTime.Now);
			message.MessageId = new Rebex.Mime.Headers.MessageId();
			if (subject != null && subject.Length > 0)
				message.Subject = subject;

			if (body == null)
				body = "";
			message.SetContent(body);

			// go
			Lock();
			try
			{
				CheckAuthenticated();
				return StoreMessageInternal(folder, message, flags, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		[AsyncMethod]
		public string StoreMessage(string folder, Stream input, ImapMessageFlags flags, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (input == null)
				throw new ArgumentNullException("input");

			return StoreMessageSync(folder, input, flags, keywords);
		}

		private string StoreMessageSync(string folder, Stream input, ImapMessageFlags flags, string[] keywords)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				// parse stream
				MimeMessage message = new MimeMessage();
				// The stream is loaded with DoNotParseMimeTree, so the MIME tree is not parsed
				// before the message is appended.
				message.Options = MimeOptions.DoNotParseMimeTree;
				message.Load(input);

				// append message
				return StoreMessageInternal(folder, message, flags, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Appends the stream itself, without loading it as a MimeMessage, together with an
		/// explicit internal date. Reading Length requires a stream that supports it, and lengths
		/// above int.MaxValue are rejected before the lock is taken.
		/// </summary>
		[AsyncMethod]
		public string StoreRawMessage(string folder, Stream input, ImapMessageFlags flags, Rebex.Mime.Headers.MailDateTime internalDate, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (input == null)
				throw new ArgumentNullException("input");
			if (internalDate == null)
				throw new ArgumentNullException("internalDate");
			if (input.Length > int.MaxValue)
				throw new InvalidOperationException("Stream is too long.");

			return StoreRawMessageSync(folder, input, flags, internalDate, keywords);
		}

		private string StoreRawMessageSync(string folder, Stream input, ImapMessageFlags flags, Rebex.Mime.Headers.MailDateTime internalDate, string[] keywords)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				// append message
				return StoreMessageInternal(folder, input, flags, internalDate, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		[AsyncMethod]
		public string StoreMessage(string folder, string path, ImapMessageFlags flags, params string[] keywords)
		{
			if (folder == null)
				throw new ArgumentNullException("folder");
			if (folder.Length == 0)
				throw new ArgumentException("String cannot have zero length.", "folder");
			if (path == null)
				throw new ArgumentNullException("path");

			return StoreMessageSync(folder, path, flags, keywords);
		}

		private string StoreMessageSync(string folder, string path, ImapMessageFlags flags, string[] keywords)
		{
			Lock();
			try
			{
				CheckAuthenticated();

				// parse stream
				MimeMessage message = new MimeMessage();
				message.Options = MimeOptions.DoNotParseMimeTree;
				// Loads the message from the file at path, using the same option as the stream
				// overload, before appending it.
				message.Load(path);

				// append message
				return StoreMessageInternal(folder, message, flags, keywords);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Sends an arbitrary IMAP command without reading its reply; ReadResponse must be called
		/// afterwards to obtain it. Parameters may be strings or byte arrays.
		/// </summary>
		[AsyncMethod]
		public void SendCommand(string command, params object[] parameters)
		{
			if (command == null)
				throw new ArgumentNullException("command");
			if (command.Length == 0)
				throw new ArgumentException("Command has zero length.", "command");
			if (parameters == null)
				throw new ArgumentNullException("parameters");

			SendCommandSync(command, parameters);
		}

		private void SendCommandSync(string command, object[] parameters)
		{
			Lock();
			try
			{
				// Only a connection is required, not a login, so raw commands can also be sent
				// before authentication.
				CheckConnected();

				// A bare 'UID' command absorbs its first string parameter as the sub-command. For
				// example, 'UID' with parameters 'FETCH', '1:5' and 'FLAGS' is sent as 'UID FETCH'
				// followed by the remaining two.
				bool isUidCommand = string.Compare(command, "UID", StringComparison.OrdinalIgnoreCase) == 0;
				int startIndex = 0;
				if (isUidCommand && parameters.Length > 0 && parameters[0] is string)
				{
					command = command + " " + parameters[0];
					startIndex = 1;
				}

				// Byte arrays are passed on as they are and strings are wrapped in StringBuilder
				// instances. Null or any other type throws ArgumentException.
				object[] literalizedParameters = new object[parameters.Length - startIndex];
				for (int i = 0; i < literalizedParameters.Length; i++)
				{
					object parameter = parameters[i + startIndex];
					if (parameter == null)
						throw new ArgumentException(StringUtil.Format("Parameter at index '{0}' is null.", i + startIndex), "parameters");
					if (parameter is byte[])
					{
						literalizedParameters[i] = parameter;
					}
					else if (parameter is string)
					{
						literalizedParameters[i] = new StringBuilder(parameter.ToString());
					}
					else
					{
						throw new ArgumentException(StringUtil.Format("Unsupported parameters type '{0}' at index '{1}'.", parameter.GetType(), i + startIndex), "parameters");
					}
				}

				// The tag and the upper-cased command are kept for the matching ReadResponse call,
				// which hands them to ReadResponse and ProcessResponse.
				_tag = WriteCommand(command, literalizedParameters);
				_command = command.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Reads the reply to the command last sent by SendCommand, using the tag and command
		/// stored there.
		/// </summary>
		[AsyncMethod]
		public ImapResponse ReadResponse()
		{
			return ReadResponseSync();
		}

		private ImapResponse ReadResponseSync()
		{
			Lock();
			try
			{
				CheckConnected();

				ImapResponse response = ReadResponse(_command, ImapResponseKind.Command, _tag, false);
				ProcessResponse(_command, response, false);
				return response;
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				// The stored tag and command are cleared whether reading succeeds or fails, so a
				// second ReadResponse without a new SendCommand has no command to match.
				_command = null;
				_tag = null;
				Unlock();
			}
		}

		/// <summary>
		/// Probes the socket and returns null when the connection looks alive, or the socket error
		/// that shows it is not. A dead connection is reported through the return value rather than
		/// thrown.
		/// </summary>
		private SocketException GetConnectionStateInner()
		{
			Lock();
			try
			{
				CheckConnected();
				ISocket socket = _socket.Socket;

				// select mode
				ProxySocket proxySocket = socket as ProxySocket;
				// Through a proxy, the underlying Socket is probed with a zero-length non-blocking
				// send. A proxy with no underlying socket counts as alive.
				if (proxySocket != null)
				{
					Socket internalSocket = proxySocket.Socket;
					if (proxySocket.Socket == null)
						return null;

					// send
					bool wasBlocking = internalSocket.Blocking;
					try
					{
						internalSocket.Blocking = false;
						internalSocket.Send(new byte[1], 0, SocketFlags.None);
					}
					catch (SocketException error)
					{
						// Error 10035 (would block) means the socket is still usable, so only
						// other error codes shut the session down and are returned.
						int errorCode = NetworkUtil.GetErrorCode(error);
						if (errorCode != 10035) // WOULD BLOCK
						{ // real error
							Shutdown();
							return error;
						}
					}

					// reset
					internalSocket.Blocking = wasBlocking;

					return null;
				}
				else
				{
					// Without a proxy, the state comes from NetworkUtilExt. Any state other than
					// Connected is reported as a new connection-reset error 10054, and a null
					// socket counts as alive.
					if (socket != null && NetworkUtilExt.GetConnectionState(socket) != SocketState.Connected)
					{
						return new SocketException(10054); //CONNRESET
					}

					return null;
				}
			}
			catch (Exception error)
			{
				ProcessException(error);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		#endregion

		#region PUBLIC

		/// <summary>
		/// Checks whether the IMAP connection is still alive and throws an <see cref="ImapException"/> if it is not.
		/// </summary>
		public void CheckConnectionState()
		{
			SocketException result = GetConnectionStateInner();
			if (result == null)
				return;

			// Connection reset (10054), including the one created for non-proxy sockets, maps to
			// ConnectionClosed; every other socket error maps to SocketError.
			int errorCode = NetworkUtil.GetErrorCode(result);
			ImapExceptionStatus status;
			if (errorCode == 10054) // Connection reset
				status = ImapExceptionStatus.ConnectionClosed;
			else
				status = ImapExceptionStatus.SocketError;

			throw new ImapException(result, status);
		}

		/// <summary>
		/// Gets information about the state of the IMAP connection.
		/// </summary>
		/// <returns>A connection state with the socket error code if the connection is not alive.</returns>
		public ImapConnectionState GetConnectionState()
		{
			// Unlike CheckConnectionState, this reports a dead link through its return value
			// rather than an exception. A disposed object throws, a session whose _connected is
			// false returns (false, 0) without touching the socket, and a live one returns the
			// shared OK value.
			if (_state == ImapState.Disposed)
				throw new ObjectDisposedException("Imap");

			// check connection state
			if (!_connected)
				return new ImapConnectionState(false, 0);

			SocketException error = GetConnectionStateInner();
			if (error == null)
				return ImapConnectionState.OK;
			else
				return new ImapConnectionState(false, NetworkUtil.GetErrorCode(error));
		}
		/// <summary>
		/// Provides information about the object.
		/// </summary>
		/// <returns>String providing basic information about this IMAP object.</returns>
		public override string ToString()
		{
			return string.Format("{0}({1})", "Imap", this.InstanceId);
		}
		#endregion PUBLIC

		#region ASYNC METHODS

		[AsyncMethod]
		public void Login(string userName, string password)
		{
			// Passes ImapAuthentication.Auto, leaving the choice of method to the overload that
			// takes it.
			Login(userName, password, ImapAuthentication.Auto);
		}

		[AsyncMethod]
		public Boolean CheckForUpdates()
		{
			return CheckForUpdates(1);
		}

		[AsyncMethod]
		public void Purge()
		{
			// Passes ImapMessageSet.All, so plain EXPUNGE is sent rather than UID EXPUNGE, and no
			// UIDPLUS check applies.
			Purge(ImapMessageSet.All);
		}

		/// <summary>
		/// Marks messages with the Deleted flag through +FLAGS; they stay in the folder until Purge
		/// or UnselectFolder(true) removes them. SetMessageFlagsSync is called directly, so an
		/// empty set returns without sending a command.
		/// </summary>
		[AsyncMethod]
		public void DeleteMessage(ImapMessageSet messageSet)
		{
			// check
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			// execute command
			SetMessageFlagsSync(messageSet, ImapFlagAction.Add, ImapMessageFlags.Deleted, null);
		}

		/// <summary>
		/// Removes the Deleted flag from the messages covered by ImapMessageSet.InternalAll in the
		/// selected folder.
		/// </summary>
		public void UndeleteMessage()
		{
			SetMessageFlagsSync(ImapMessageSet.InternalAll, ImapFlagAction.Remove, ImapMessageFlags.Deleted, null);
		}

		[AsyncMethod]
		public void UndeleteMessage(ImapMessageSet messageSet)
		{
			// check
			if (messageSet == null)
				throw new ArgumentNullException("messageSet");

			// execute command
			SetMessageFlagsSync(messageSet, ImapFlagAction.Remove, ImapMessageFlags.Deleted, null);
		}
		#endregion

		#region NON-ASYNC OVERLOADS

		/// <summary>
		/// Gets a list of folders matching the specified pattern, without subfolders.
		/// </summary>
		/// <param name="folder">Reference name or folder mask (pattern).</param>
		/// <param name="mode">Specifies whether to return all folders or subscribed folders only.</param>
		/// <returns>Collection of <see cref="T:Rebex.Net.ImapFolder"/> objects representing folders matching the specified filter.</returns>
		public ImapFolderCollection GetFolderList(string folder, ImapFolderListMode mode)
		{
			// The non-recursive form returns only the folders one level below the given name or
			// matching the mask.
			return GetFolderList(folder, mode, false);
		}

		/// <summary>
		/// Gets a list of all folders matching the specified pattern, without subfolders.
		/// </summary>
		/// <param name="folder">Reference name or folder mask (pattern).</param>
		/// <returns>Collection of <see cref="T:Rebex.Net.ImapFolder"/> objects representing folders matching the specified filter.</returns>
		public ImapFolderCollection GetFolderList(string folder)
		{
			// Lists all folders, not only subscribed ones, one level deep.
			return GetFolderList(folder, ImapFolderListMode.All);
		}

		#endregion
	}
}
