/*
 * Implements part of an IMAP session: it reads FETCH replies into a message collection, downloads
 * one message section (whole or in 64 KB ranges) through a decoding stream, APPENDs messages and
 * turns the APPENDUID reply into a unique ID, runs the login handshakes, waits for mailbox
 * notifications by polling or IDLE, and tests whether a folder exists. The public entry points
 * take Lock, check the connection or authentication state, do their work, pass any exception to
 * ProcessException before rethrowing it, and always Unlock. Each Login overload chooses a method,
 * checks it against _authTypes and ends in LoginInternal. LoginInternal runs one Authenticate*
 * exchange, then records UserName, refreshes capabilities, sets _authenticated and may start
 * DEFLATE compression. GetMessagePart, StoreMessageInternal and CheckForUpdates need an
 * authenticated session, and GetMessagePart also needs a selected folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Rebex;
using Rebex.IO;
using Rebex.Mime;
using Rebex.Mime.Util;
using Rebex.Mime.Headers;
using Rebex.Net.ImapProtocol;
using Rebex.Security.Authentication;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography;

namespace Rebex.Net
{
	public partial class Imap : NetworkSession, IValidatingCertificateEvent, IDisposable
	{
		/// <summary>
		/// Fills list from a FETCH response. Each line that GetNode resolves gives a message index
		/// and a node of alternating name/value items, and only the items that fields asks for are
		/// stored. SetParameter is first called with a null name for every index, so the entry
		/// exists even when no item is kept. Names are uppercased with the invariant culture, so
		/// matching ignores case.
		/// </summary>
		private static void PopulateCollection(ImapMessageCollection list, ImapResponse reply, ImapListFields fields, uint validity, Encoding encoding, long partialOffset)
		{
			foreach (ImapResponseLine item in reply.GetLinesInternal())
			{
				int index;
				ImapNode node = GetNode(item, reply, encoding, out index);
				if (node == null)
				{
					continue;
				}
				list.SetParameter(index, null, null, fields);
				// Steps by two: item i is a name and item i+1 is its value. The Count - 1 bound
				// keeps a trailing name that has no value from being read.
				for (int i = 0; i < node.Count - 1; i += 2)
				{
					string stringNode = node.GetStringNode(i);
					if (stringNode == null)
					{
						continue;
					}
					stringNode = stringNode.ToUpper(CultureInfo.InvariantCulture);
					// Example: with partialOffset 0, the name BODY[]<0> ends with "<0>" and is
					// stored as BODY[], the full MIME. A partial item at any other offset reaches
					// default and is dropped. A negative partialOffset turns this renaming off.
					if (partialOffset >= 0 && (stringNode.StartsWith("BODY[") || stringNode.StartsWith("BODY.PEEK[]<") || stringNode.StartsWith("RFC822")) && stringNode.EndsWith("<" + partialOffset + ">"))
					{
						stringNode = "BODY[]";
					}
					object value = node.GetNode(i + 1);
					bool include;
					switch (stringNode)
					{
					case "UID":
						// A UID that parses as 0, or fails to parse and takes the default 0, is
						// rejected. A valid UID is combined with the folder validity into the
						// unique-id string, which replaces the raw number. UID is stored whatever
						// fields says.
						uint uid = ImapTools.ToUInt32(ImapNode.ToString(value, EncodingTools.ASCII), 0u);
						if (uid == 0)
						{
							throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
						}
						value = ImapMessageSet.BuildUniqueId(validity, uid);
						include = true;
						break;
					case "RFC822.SIZE":
						include = (fields & ImapListFields.Length) == ImapListFields.Length;
						break;
					case "FLAGS":
						include = (fields & ImapListFields.Flags) == ImapListFields.Flags;
						break;
					case "INTERNALDATE":
						include = (fields & ImapListFields.ReceivedDate) == ImapListFields.ReceivedDate;
						break;
					case "ENVELOPE":
						include = (fields & ImapListFields.Envelope) == ImapListFields.Envelope;
						break;
					case "BODY":
						// A BODY item is kept when either Body or MessageStructure was requested.
						include = (fields & ImapListFields.Body) == ImapListFields.Body || (fields & ImapListFields.MessageStructure) == ImapListFields.MessageStructure;
						break;
					case "BODY[HEADER]":
					case "BODY.PEEK[HEADER]":
					case "RFC822.HEADER":
						// Header items are kept when FullHeaders is set, or when fields equals
						// LocalHeader exactly; having that flag among others is not enough.
						include = (fields & ImapListFields.FullHeaders) == ImapListFields.FullHeaders || fields == ImapListFields.LocalHeader;
						break;
					case "BODY[]":
					case "BODY.PEEK[]":
					case "RFC822":
						include = (fields & ImapListFields.FullMime) == ImapListFields.FullMime;
						break;
					case "X-GM-LABELS":
						include = (fields & ImapListFields.DiGoogleMailLabels) == ImapListFields.DiGoogleMailLabels;
						break;
					default:
						include = false;
						break;
					}
					if (include)
					{
						list.SetParameter(index, stringNode, value, fields);
					}
				}
			}
		}

		/// <summary>
		/// Writes one section of the messages in messageSet to output, decoded with that section's
		/// Content-Transfer-Encoding. BODY.PEEK is used so the fetch does not set the \Seen flag.
		/// When chunked is set, FETCH is repeated with &lt;offset.length&gt; ranges, each piece is
		/// written and the offset advances until the server returns an empty piece. Returns true
		/// once the section has been fully written. Returns false when no matching item is found,
		/// or when its value is neither bytes nor an empty string.
		/// </summary>
		private bool GetMessagePart(ImapMessageSet messageSet, string partId, bool chunked, Stream output)
		{
			ImapMessagePart messagePart = ImapMessagePart.FromSectionId(partId);
			// The decoding stream wraps output and is closed only on the path that returns true.
			Stream decodingStream = messagePart.ContentTransferEncoding.CreateDecodingStream(output);
			Lock();
			try
			{
				CheckAuthenticated();
				if (_selectedFolder == null)
				{
					throw new InvalidOperationException("No folder is selected.");
				}
				// offset is the byte offset of the next range and chunkLength is the length requested for
				// each range. Example: after two full chunks, the third request is
				// BODY.PEEK[section]<131072.65536>.
				int offset = 0;
				int chunkLength = 65536;
				StringBuilder stringBuilder;
				string command;
				string itemName;
				while (true)
				{
					stringBuilder = new StringBuilder();
					stringBuilder.Append("BODY");
					stringBuilder.Append(".PEEK");
					stringBuilder.Append("[");
					stringBuilder.Append(messagePart.Section);
					stringBuilder.Append("]");
					if (chunked)
					{
						stringBuilder.Append("<");
						stringBuilder.Append(offset.ToString(CultureInfo.InvariantCulture));
						stringBuilder.Append(".");
						stringBuilder.Append(chunkLength.ToString(CultureInfo.InvariantCulture));
						stringBuilder.Append(">");
					}
					// The sequence is rebuilt on each pass from the selected folder's ValidityId.
					// UID FETCH is used when the set holds unique IDs, and plain FETCH when it
					// holds sequence numbers.
					uint validityId = (uint)_selectedFolder.ValidityId;
					StringBuilder sequence = messageSet.GetSequence(validityId);
					command = ((messageSet.Type != ImapIdType.UniqueID) ? "FETCH" : "UID FETCH");
					ImapResponse imapResponse = Execute(command, sequence, stringBuilder);
					// The name expected in the reply: the server echoes BODY[section] without
					// .PEEK, followed by <offset> when a range was requested, e.g.
					// BODY[1.2]<65536>.
					itemName = "BODY[" + messagePart.Section + "]";
					if (chunked)
					{
						itemName = itemName + "<" + offset.ToString(CultureInfo.InvariantCulture) + ">";
					}
					// For a HEADER.FIELDS section the reply name comes as several nodes, so one
					// exact comparison cannot match it.
					bool isHeaderFields = itemName.ToUpper(CultureInfo.InvariantCulture).IndexOf("[HEADER.FIELDS", StringComparison.Ordinal) >= 0;
					bool nextChunk = false;
					foreach (ImapResponseLine linesInternal in imapResponse.GetLinesInternal())
					{
						int index;
						ImapNode node = GetNode(linesInternal, imapResponse, _encoding, out index);
						if (node == null)
						{
							continue;
						}
						for (int i = 0; i < node.Count - 1; i += 2)
						{
							string stringNode = node.GetStringNode(i);
							if (stringNode == null)
							{
								continue;
							}
							// A node that is a prefix of the expected name starts a forward scan
							// for a "]" node. That node then stands in as the name, and the node
							// after it is taken as the value. If no "]" is found, the rest of the
							// line is skipped.
							if (isHeaderFields && itemName.StartsWith(stringNode))
							{
								i++;
								itemName = null;
								for (; i < node.Count - 1; i++)
								{
									stringNode = node.GetStringNode(i);
									if (stringNode == "]")
									{
										itemName = stringNode;
										break;
									}
								}
								if (itemName == null)
								{
									break;
								}
							}
							if (string.Compare(stringNode, itemName, StringComparison.OrdinalIgnoreCase) != 0)
							{
								continue;
							}
							object value = node.GetNode(i + 1);
							byte[] data;
							// A value that is not a byte array is accepted only when it is an
							// empty string, which is treated as zero bytes. Any other value makes
							// the method return false.
							if ((data = value as byte[]) == null)
							{
								if (value as string != string.Empty)
								{
									return false;
								}
								data = new byte[0];
							}
							decodingStream.Write(data, 0, data.Length);
							// In chunked mode, a non-empty piece advances the offset and starts
							// the next FETCH. An empty piece, past the end, goes on to close the
							// stream and return true. Example: a 70000-byte part returns pieces of
							// 65536 and 4464 bytes, then an empty piece at offset 70000.
							if (chunked && data.Length != 0)
							{
								offset += Math.Min(chunkLength, data.Length);
								nextChunk = true;
								break;
							}
							decodingStream.Close();
							return true;
						}
						if (nextChunk)
						{
							break;
						}
					}
					if (!nextChunk)
					{
						break;
					}
				}
				// Reached when a pass finds no item matching the expected name.
				return false;
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// APPENDs the raw message in input to folder with the given flags, keywords and internal
		/// date. The folder name is sent in modified UTF-7. Returns null unless UIDPLUS is usable.
		/// When it is, the APPENDUID code of the tagged OK supplies the validity and the new UID,
		/// which are combined into the unique-id string returned.
		/// </summary>
		private string StoreMessageInternal(string folder, Stream input, ImapMessageFlags flags, MailDateTime internalDate, string[] keywords)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}
			if (folder.Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "folder");
			}
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}
			ImapTools.CheckKeywords(keywords);
			string imapDateTime = ImapTools.ToImapDateTime(internalDate);
			StringBuilder stringBuilder = ImapTools.ToStringBuilder(flags, keywords);
			ImapResponse imapResponse = Execute("APPEND", ImapTools.ConvertToModUTF7(folder), stringBuilder, imapDateTime, input);
			// The extension must be both advertised by the server and enabled on the client, so
			// both masks are ANDed with the flag.
			if ((_supportedExtensions & _enabledExtensions & ImapExtensions.UidPlus) == 0)
			{
				return null;
			}
			ImapResponseLine imapResponseLine = imapResponse.FindFirstLine("OK", "APPENDUID");
			if (imapResponseLine == null || imapResponseLine.Parameters == null)
			{
				throw new ImapException(StringUtil.Format("Missing expected '{0}' response.", "APPENDUID"), ImapExceptionStatus.ServerProtocolViolation);
			}
			ImapNode imapNode = ImapNode.Parse(imapResponseLine.Parameters, imapResponse, _encoding);
			if (imapNode.Count < 2)
			{
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}
			// uint.MaxValue is the parse-failure default, so a literal 4294967295 is rejected too.
			// Example: APPENDUID 12 345 gives validity 12 and UID 345.
			uint uInt = ImapTools.ToUInt32(imapNode.GetStringNode(0), uint.MaxValue);
			uint uInt2 = ImapTools.ToUInt32(imapNode.GetStringNode(1), uint.MaxValue);
			if (uInt == uint.MaxValue || uInt2 == uint.MaxValue)
			{
				throw new ImapException("Unable to parse server response.", ImapExceptionStatus.ParsingError);
			}
			return ImapMessageSet.BuildUniqueId(uInt, uInt2);
		}

		/// <summary>
		/// Before saving, a missing Date is filled with the local current time and a missing
		/// Message-ID with a new one. This changes the caller's message. The message is saved into
		/// a QueueStream, which becomes the APPEND input, and message.Date is used as the internal
		/// date.
		/// </summary>
		private string StoreMessageInternal(string folder, MimeMessage message, ImapMessageFlags flags, string[] keywords)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			if (message.Date == null)
			{
				message.Date = new MailDateTime(DateTime.Now);
			}
			if (message.MessageId == null)
			{
				message.MessageId = new MessageId();
			}
			QueueStream queueStream = new QueueStream();
			message.Save(queueStream);
			return StoreMessageInternal(folder, queueStream, flags, message.Date, keywords);
		}

		private static void DiRequireLoginInternalPatchForKerioMasterAuth()
		{
		}

		/// <summary>
		/// Runs the single exchange chosen by method. userName and password are null when a
		/// credential-less Login overload started the login. Callers hold the lock and have checked
		/// that the session is connected but not yet authenticated.
		/// </summary>
		private void LoginInternal(string userName, string password, ImapAuthentication method, GssApiProvider provider)
		{
			DiLogAuthenticationMethod(method);
			ImapResponse imapResponse = null;
			switch (method)
			{
			case ImapAuthentication.Plain:
				imapResponse = AuthenticatePlain(userName, password);
				break;
			case ImapAuthentication.Login:
				imapResponse = AuthenticateLogin(userName, password);
				break;
			case ImapAuthentication.DigestMD5:
				imapResponse = AuthenticateMD5Digest(userName, password);
				break;
			case ImapAuthentication.CramMD5:
				imapResponse = AuthenticateMD5Cram(userName, password);
				break;
			case ImapAuthentication.Ntlm:
			case ImapAuthentication.GssApi:
				imapResponse = AuthenticateSspi(method, userName, password, provider);
				break;
			case ImapAuthentication.ClearText:
				imapResponse = AuthenticateClearText(userName, password);
				break;
			case ImapAuthentication.External:
				imapResponse = AuthenticateExternal(userName);
				break;
			case ImapAuthentication.OAuth20:
				imapResponse = AuthenticateOAuth(password);
				break;
			case ImapAuthentication.DiKerioMasterAuth:
				imapResponse = DiAuthenticateKerioMasterAuth(userName, password);
				break;
			default:
				throw new ArgumentException("Unknown authentication method.", "method");
			}
			// Reached only when the handshake method returned without throwing.
			UserName = userName;
			// Capabilities can change after login. They are refreshed from an untagged CAPABILITY
			// line, or else from a CAPABILITY code in the tagged OK. If the reply carries neither,
			// the capability set is left unchanged.
			ImapResponseLine imapResponseLine = imapResponse.FindFirstLine("CAPABILITY", null);
			if (imapResponseLine == null)
			{
				imapResponseLine = imapResponse.FindFirstLine("OK", "CAPABILITY");
			}
			if (imapResponseLine != null)
			{
				Capability(imapResponseLine.Parameters);
			}
			_authenticated = true;
			if ((_supportedExtensions & _enabledExtensions & ImapExtensions.Compress) == 0)
			{
				return;
			}
			// COMPRESS DEFLATE is sent only when the Compress extension is supported and enabled.
			// Socket compression starts only when the reply's Code is None.
			string command = "COMPRESS";
			string tag = WriteCommand(command, "DEFLATE");
			ImapResponse compressResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
			ProcessResponse(command, compressResponse, flush: false);
			if (compressResponse.Code == ImapResponseCode.None)
			{
				Log(LogLevel.Info, "Info", "Starting DEFLATE compression.");
				_socket.StartCompression();
			}
		}

		/// <summary>
		/// Uses the LOGIN command. A copy of the command with asterisks in place of the password is
		/// passed alongside the real userName and password parameters.
		/// </summary>
		private ImapResponse AuthenticateClearText(string userName, string password)
		{
			string command = "LOGIN";
			string tag = WriteCommandExt(command, "LOGIN " + userName + " **********", userName, password);
			ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
			ProcessResponse(command, imapResponse);
			return imapResponse;
		}

		/// <summary>
		/// AUTHENTICATE EXTERNAL sends the identity as the initial response. With no identity it
		/// sends "=", which in SASL initial-response syntax stands for an empty response.
		/// </summary>
		private ImapResponse AuthenticateExternal(string identity)
		{
			string tag = "AUTHENTICATE";
			if (identity == null)
			{
				return Execute(tag, "EXTERNAL", "=");
			}
			return Execute(tag, "EXTERNAL", identity);
		}

		/// <summary>
		/// Sends AUTHENTICATE XOAUTH2 with the token as the initial response, passing a masked copy
		/// of the command as well. For ImapServerType.OutlookCom the token is wrapped in a
		/// StringBuilder, so the parameter passed is not a plain string.
		/// </summary>
		private ImapResponse AuthenticateOAuth(string token)
		{
			string command = "AUTHENTICATE";
			object firstParameter = token;
			if (_serverType == ImapServerType.OutlookCom)
			{
				firstParameter = new StringBuilder(token);
			}
			string tag = WriteCommandExt(command, "AUTHENTICATE XOAUTH2 **********", "XOAUTH2", firstParameter);
			ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.CommandOrContinuation, tag, flush: false);
			ProcessResponse(command, imapResponse);
			// A reply with a non-zero Kind is turned into an exception. ParseOAuthError parses the
			// description into a message; when it also returns an error value, the status is
			// ProtocolError and Data["OAuth"] carries that value. Otherwise the status is
			// OperationFailure.
			if (imapResponse.Kind != ImapResponseKind.Command)
			{
				string data;
				string oauthError = NetworkUtil.ParseOAuthError(imapResponse.Description, out data);
				if (oauthError == null)
				{
					throw new ImapException(data, ImapExceptionStatus.OperationFailure);
				}
				ImapException ex = new ImapException(data, ImapExceptionStatus.ProtocolError);
				ex.Data["OAuth"] = oauthError;
				throw ex;
			}
			return imapResponse;
		}

		/// <summary>
		/// AUTHENTICATE PLAIN: waits for the continuation, then sends base64 of the UTF-8 text
		/// "authzid NUL authcid NUL password". A userName that already contains NUL is used as
		/// given, so the caller can supply both identities. Otherwise authzid is empty, except in
		/// the ImapServerType.Exchange case below.
		/// </summary>
		private ImapResponse AuthenticatePlain(string userName, string password)
		{
			string command = "AUTHENTICATE";
			string tag = WriteCommand(command, "PLAIN");
			ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
			ProcessResponse(command, imapResponse);
			if (userName.IndexOf('\0') < 0)
			{
				bool swapped = false;
				if (_serverType == ImapServerType.Exchange)
				{
					// Rearranges the name only when a / or \ comes after its first /, @ or \. The
					// part after the last / or \ becomes authzid and the part before it becomes
					// authcid.
					int firstSeparator = userName.IndexOfAny(new char[3]
					{
						'/',
						'@',
						'\\'
					});
					if (firstSeparator >= 0)
					{
						int lastSlash = userName.LastIndexOfAny(new char[2]
						{
							'/',
							'\\'
						});
						if (firstSeparator < lastSlash)
						{
							userName = userName.Substring(lastSlash + 1) + "\0" + userName.Substring(0, lastSlash);
							swapped = true;
						}
					}
				}
				if (!swapped)
				{
					userName = "\0" + userName;
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes(userName + "\0" + password);
			string credentials = Convert.ToBase64String(bytes, 0, bytes.Length);
			WriteLine(credentials, "**********");
			imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
			ProcessResponse(command, imapResponse);
			return imapResponse;
		}

		/// <summary>
		/// DIGEST-MD5 in three round trips. The server challenge in the first continuation seeds
		/// CryptMD5Digest with the service "imap", and the computed response is sent. The next
		/// continuation is checked with CompareResponse, so a wrong server proof throws. An empty
		/// line then completes the exchange. Cryptographic errors are rethrown as ImapException
		/// with OperationFailure.
		/// </summary>
		private ImapResponse AuthenticateMD5Digest(string userName, string password)
		{
			try
			{
				string command = "AUTHENTICATE";
				string tag = WriteCommand(command, "DIGEST-MD5");
				ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
				ProcessResponse(command, imapResponse);
				CryptMD5Digest cryptMD5Digest = new CryptMD5Digest(imapResponse.Description, "imap");
				string str = cryptMD5Digest.DigestMD5(userName, password);
				WriteLine(str);
				imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
				ProcessResponse(command, imapResponse);
				if (!cryptMD5Digest.CompareResponse(imapResponse.Description))
				{
					throw new ImapException("Bad DIGEST-MD5 response was received from the server.", ImapExceptionStatus.OperationFailure);
				}
				WriteLine("");
				imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
				ProcessResponse(command, imapResponse);
				return imapResponse;
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				throw new ImapException(ex.Message, ex, ImapExceptionStatus.OperationFailure);
			}
		}

		/// <summary>
		/// Refused in FIPS-only mode. The base64 challenge is decoded with _encoding and hashed by
		/// CryptMD5Cram, keyed with the password bytes. The digest is written as lowercase hex
		/// without dashes (bytes 0A-1B become "0a1b"). Base64 of "user hex" is sent, and the masked
		/// copy is made of as many asterisks as the encoded line has characters.
		/// </summary>
		private ImapResponse AuthenticateMD5Cram(string userName, string password)
		{
			if (CryptoHelper.UseFipsAlgorithmsOnly)
			{
				throw new ImapException("CramMD5 not supported in FIPS-compliant mode.", ImapExceptionStatus.OperationFailure);
			}
			string command = "AUTHENTICATE";
			string tag = WriteCommand(command, "CRAM-MD5");
			ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
			ProcessResponse(command, imapResponse);
			byte[] challengeBytes = Convert.FromBase64String(imapResponse.Description);
			string challenge = _encoding.GetString(challengeBytes, 0, challengeBytes.Length);
			CryptMD5Cram cryptMD5Cram = new CryptMD5Cram(_encoding.GetBytes(password));
			string digest = BitConverter.ToString(cryptMD5Cram.ComputeHash(_encoding.GetBytes(challenge))).Replace("-", "").ToLower(CultureInfo.InvariantCulture);
			byte[] bytes = _encoding.GetBytes(userName + " " + digest);
			string response = Convert.ToBase64String(bytes, 0, bytes.Length);
			WriteLine(response, new string('*', response.Length));
			imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
			ProcessResponse(command, imapResponse);
			return imapResponse;
		}

		/// <summary>
		/// AUTHENTICATE LOGIN: after each continuation it sends first the base64 user name, then
		/// the base64 password with a masked copy. The prompt texts in the continuations are not
		/// examined.
		/// </summary>
		private ImapResponse AuthenticateLogin(string userName, string password)
		{
			string command = "AUTHENTICATE";
			string tag = WriteCommand(command, "LOGIN");
			ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
			ProcessResponse(command, imapResponse);
			byte[] userNameBytes = _encoding.GetBytes(userName);
			userName = Convert.ToBase64String(userNameBytes, 0, userNameBytes.Length);
			WriteLine(userName);
			imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
			ProcessResponse(command, imapResponse);
			byte[] bytes = _encoding.GetBytes(password);
			password = Convert.ToBase64String(bytes, 0, bytes.Length);
			WriteLine(password, "**********");
			imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
			ProcessResponse(command, imapResponse);
			return imapResponse;
		}

		/// <summary>
		/// Available only when not running on Unix. For NTLM, the NTLM package is used with native
		/// data representation and ServerName as the target. For GSSAPI, the package, target,
		/// credentials and an extra parameter come from provider, which is built as a Negotiate
		/// provider from the credentials when none is given.
		/// </summary>
		private ImapResponse AuthenticateSspi(ImapAuthentication method, string userName, string password, GssApiProvider provider)
		{
			if (Common.IsUnix)
			{
				throw new ImapException("SSPI authentication is not supported on non-Windows systems.", ImapExceptionStatus.OperationFailure);
			}
			Log(LogLevel.Debug, "Info", "Attempting {0} authentication.", method.ToString().ToUpper(CultureInfo.InvariantCulture));
			string package;
			SspiAuthentication sspiAuthentication;
			if (method == ImapAuthentication.Ntlm)
			{
				package = "NTLM";
				sspiAuthentication = new SspiAuthentication("NTLM", SspiDataRepresentation.Native, ServerName, 0, userName, password, null);
			}
			else
			{
				if (provider == null)
				{
					provider = GssApiProvider.GetSspiProvider("Negotiate", null, userName, password, null);
				}
				string pkgName = provider.GetParameter(0) as string;
				string remoteEntityName = provider.GetParameter(1) as string;
				userName = provider.GetParameter(2) as string;
				password = provider.GetParameter(3) as string;
				string otherParameter = provider.GetParameter(4) as string;
				// When no target name is supplied and the package is not NTLM, the target defaults
				// to imap/ServerName, or to smtp/ServerName for ImapServerType.Exchange.
				if (remoteEntityName == null && pkgName != "NTLM")
				{
					remoteEntityName = ((_serverType == ImapServerType.Exchange) ? ("smtp/" + ServerName) : ("imap/" + ServerName));
				}
				sspiAuthentication = new SspiAuthentication(pkgName, SspiDataRepresentation.Network, remoteEntityName, SspiRequirements.Connection | SspiRequirements.Integrity, userName, password, otherParameter);
				package = "GSSAPI";
			}
			try
			{
				ImapResponse imapResponse = null;
				string command = null;
				string tag = null;
				byte[] incomingMessage = null;
				bool done;
				// Token loop. The first token is produced before AUTHENTICATE is sent, and
				// clearing package ensures the command is sent only once. Each token is sent in
				// base64, or as an empty line when there is none. Each server continuation is
				// decoded into the next input until the context reports done.
				while (true)
				{
					byte[] nextMessage = sspiAuthentication.GetNextMessage(incomingMessage, out done);
					if (package != null)
					{
						command = "AUTHENTICATE";
						tag = WriteCommand(command, package);
						imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
						ProcessResponse(command, imapResponse);
						package = null;
					}
					if (nextMessage != null)
					{
						WriteLine(Convert.ToBase64String(nextMessage, 0, nextMessage.Length));
					}
					else
					{
						WriteLine("");
					}
					if (done)
					{
						break;
					}
					imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: false);
					ProcessResponse(command, imapResponse);
					incomingMessage = Convert.FromBase64String(imapResponse.Description);
				}
				// After the last token, the server may either complete the command or send one
				// more continuation. On a continuation (non-zero Kind), the server message is
				// unwrapped, a fixed four-byte reply is wrapped and sent, and the final tagged
				// result is read.
				imapResponse = ReadResponse(command, ImapResponseKind.CommandOrContinuation, tag, flush: false);
				ProcessResponse(command, imapResponse);
				if (imapResponse.Kind != ImapResponseKind.Command)
				{
					incomingMessage = Convert.FromBase64String(imapResponse.Description);
					sspiAuthentication.Unwrap(incomingMessage, out var _);
					byte[] wrapped = new byte[4]
					{
						1,
						0,
						0,
						0
					};
					wrapped = sspiAuthentication.Wrap(wrapped, -2147483647, out done);
					WriteLine(Convert.ToBase64String(wrapped));
					imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
					ProcessResponse(command, imapResponse);
				}
				return imapResponse;
			}
			finally
			{
				// The SSPI context is disposed on every path, including failures.
				sspiAuthentication?.Dispose();
			}
		}

		/// <summary>
		/// Creates the exception used when access to a file path is denied, with OperationFailure
		/// status and the given inner exception.
		/// </summary>
		private ImapException InstantiateFilePathAccessDeniedException(string message, Exception innerException)
		{
			return new ImapException(message, innerException, ImapExceptionStatus.OperationFailure);
		}

		/// <summary>
		/// Login without credentials. Only Auto, Ntlm, GssApi and External are accepted.
		/// </summary>
		[AsyncMethod]
		public void Login(ImapAuthentication method)
		{
			LoginSync(method);
		}

		private void LoginSync(ImapAuthentication method)
		{
			// The method is checked before locking. Auto picks GssApi, then Ntlm, then External,
			// whichever the server advertises first in that order. OAuth20 and the password
			// methods throw, because they need a token or credentials.
			switch (method)
			{
			case ImapAuthentication.Auto:
				if (Array.IndexOf(_authTypes, ImapAuthentication.GssApi, 0, _authTypes.Length) >= 0)
				{
					method = ImapAuthentication.GssApi;
				}
				else if (Array.IndexOf(_authTypes, ImapAuthentication.Ntlm, 0, _authTypes.Length) >= 0)
				{
					method = ImapAuthentication.Ntlm;
				}
				else
				{
					if (Array.IndexOf(_authTypes, ImapAuthentication.External, 0, _authTypes.Length) < 0)
					{
						throw new ImapException("None of the supported authentication methods is accepted by the server. Try using TLS/SSL connection.", ImapExceptionStatus.OperationFailure);
					}
					method = ImapAuthentication.External;
				}
				break;
			case ImapAuthentication.Ntlm:
			case ImapAuthentication.GssApi:
			case ImapAuthentication.External:
				break;
			case ImapAuthentication.OAuth20:
				throw new ImapException(string.Format("You have to specify token for '{0}' authentication method.", method), ImapExceptionStatus.OperationFailure);
			default:
				throw new ImapException(string.Format("You have to specify username and password for '{0}' authentication method.", method), ImapExceptionStatus.OperationFailure);
			}
			Lock();
			try
			{
				CheckConnected();
				if (_authenticated)
				{
					throw new InvalidOperationException("Already authenticated.");
				}
				// A method named explicitly must also appear in _authTypes.
				if (Array.IndexOf(_authTypes, method, 0, _authTypes.Length) < 0)
				{
					throw new ImapException(StringUtil.Format("Authentication method '{0}' is not supported. Consider using 'Auto' or use another method from the list returned by GetSupportedAuthenticationMethods.", method), ImapExceptionStatus.OperationFailure);
				}
				LoginInternal(null, null, method, null);
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// GSSAPI login with a provider supplied by the caller.
		/// </summary>
		[AsyncMethod]
		public void Login(GssApiProvider provider)
		{
			LoginSync(provider);
		}

		private void LoginSync(GssApiProvider provider)
		{
			Lock();
			try
			{
				CheckConnected();
				if (_authenticated)
				{
					throw new InvalidOperationException("Already authenticated.");
				}
				if (Array.IndexOf(_authTypes, ImapAuthentication.GssApi, 0, _authTypes.Length) < 0)
				{
					// The error blames the server only when Common.IsGssApiSupported reports that
					// GSSAPI is available locally.
					string text = (Common.IsGssApiSupported ? StringUtil.Format("Authentication method '{0}' is not supported by the server. Consider using 'Auto' or use another method from the list returned by GetSupportedAuthenticationMethods.", ImapAuthentication.GssApi) : StringUtil.Format("Authentication method '{0}' is not supported. Consider using 'Auto' or use another method from the list returned by GetSupportedAuthenticationMethods.", ImapAuthentication.GssApi));
					throw new ImapException(text, ImapExceptionStatus.OperationFailure);
				}
				LoginInternal(null, null, ImapAuthentication.GssApi, provider);
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Arguments are validated before locking. userName must not be blank. password must not be
		/// null but may be empty.
		/// </summary>
		[AsyncMethod]
		public void Login(string userName, string password, ImapAuthentication method)
		{
			if (userName == null)
			{
				throw new ArgumentNullException("userName");
			}
			if (userName.Trim().Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "userName");
			}
			if (password == null)
			{
				throw new ArgumentNullException("password");
			}
			LoginSync(userName, password, method);
		}

		private void LoginSync(string userName, string password, ImapAuthentication method)
		{
			Lock();
			try
			{
				CheckConnected();
				if (_authenticated)
				{
					throw new InvalidOperationException("Already authenticated.");
				}
				// Auto tries only the first method in a preference list that the server
				// advertises; a failed attempt does not move on to the next one. CRAM-MD5 leads on
				// unsecured connections, comes after the clear-text methods on secured ones, and
				// is left out in FIPS mode. Plain is skipped for ImapServerType.QQMail. GssApi and
				// Ntlm are added last when Common.IsUsernameSuitableForSspi accepts the name.
				// Example: a TLS session advertising PLAIN and LOGIN uses Plain.
				if (method == ImapAuthentication.Auto)
				{
					bool isSecured = IsSecured;
					bool useFipsAlgorithmsOnly = CryptoHelper.UseFipsAlgorithmsOnly;
					System.Collections.Generic.List<ImapAuthentication> list = new System.Collections.Generic.List<ImapAuthentication>();
					if (!isSecured && !useFipsAlgorithmsOnly)
					{
						list.Add(ImapAuthentication.CramMD5);
					}
					if (_serverType != ImapServerType.QQMail)
					{
						list.Add(ImapAuthentication.Plain);
					}
					list.Add(ImapAuthentication.Login);
					list.Add(ImapAuthentication.ClearText);
					if (isSecured && !useFipsAlgorithmsOnly)
					{
						list.Add(ImapAuthentication.CramMD5);
					}
					if (Common.IsUsernameSuitableForSspi(userName))
					{
						list.Add(ImapAuthentication.GssApi);
						list.Add(ImapAuthentication.Ntlm);
					}
					foreach (ImapAuthentication current in list)
					{
						if (Array.IndexOf(_authTypes, current, 0, _authTypes.Length) >= 0)
						{
							LoginInternal(userName, password, current, null);
							return;
						}
					}
					throw new ImapException("None of the supported authentication methods is accepted by the server. Try using TLS/SSL connection.", ImapExceptionStatus.OperationFailure);
				}
				// DiKerioMasterAuth skips the _authTypes check, so it is tried even when the
				// server does not advertise it.
				if (method != ImapAuthentication.DiKerioMasterAuth && Array.IndexOf(_authTypes, method, 0, _authTypes.Length) < 0)
				{
					throw new ImapException(StringUtil.Format("Authentication method '{0}' is not supported. Consider using 'Auto' or use another method from the list returned by GetSupportedAuthenticationMethods.", method), ImapExceptionStatus.OperationFailure);
				}
				LoginInternal(userName, password, method, null);
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Token login accepts only OAuth20. The token is passed as the password with a null user
		/// name, so LoginSync goes straight to the _authTypes check and LoginInternal.
		/// </summary>
		[AsyncMethod]
		public void Login(string token, ImapAuthentication method)
		{
			if (token == null)
			{
				throw new ArgumentNullException("token");
			}
			if (token.Trim().Length == 0)
			{
				throw new ArgumentException("String cannot have zero length.", "token");
			}
			if (method != ImapAuthentication.OAuth20)
			{
				throw new ImapException($"Authentication method {method} is not token-based.", ImapExceptionStatus.OperationFailure);
			}
			LoginSync(null, token, method);
		}

		/// <summary>
		/// Waits up to duration milliseconds for unsolicited mailbox updates and returns whether
		/// any notification arrived. duration must be at least 1.
		/// </summary>
		[AsyncMethod]
		public bool CheckForUpdates(int duration)
		{
			if (duration < 1)
			{
				throw Messages.CreateArgumentOutOfRangeException("duration", duration, "Argument is out of range of valid values.");
			}
			return CheckForUpdatesSync(duration);
		}

		private bool CheckForUpdatesSync(int duration)
		{
			Lock();
			try
			{
				CheckAuthenticated();
				// Below 10 ms, a single NOOP is sent and only the count of queued notifications is
				// checked; ReportNotifications is not called here.
				if (duration < 10)
				{
					Execute("NOOP");
					return _notifications.Count > 0;
				}
				bool result = false;
				int deadline = Environment.TickCount + duration;
				// Without IDLE, the server is polled with NOOP at least every 5 seconds until the
				// deadline, then once more unless an abort was requested. Example: a duration of
				// 12000 gives NOOPs at about 0, 5 and 10 seconds, then a final one at 12 seconds.
				if ((_supportedExtensions & _enabledExtensions & ImapExtensions.Idle) == 0)
				{
					do
					{
						Execute("NOOP");
						result |= _notifications.Count > 0;
						ReportNotifications();
						// _aborting is read under _sync. When it is set, the wait ends early and
						// the final NOOP is skipped.
						lock (_sync)
						{
							if (_aborting)
							{
								break;
							}
						}
						Thread.Sleep(Math.Max(0, Math.Min(5000, deadline - Environment.TickCount)));
					}
					while (Environment.TickCount < deadline);
					if (!_aborting)
					{
						Execute("NOOP");
						result |= _notifications.Count > 0;
						ReportNotifications();
					}
				}
				else
				{
					// With IDLE, a NOOP first flushes pending notifications, then IDLE is sent and
					// its continuation awaited. Until the deadline, any available untagged
					// response is processed and reported, checking about once per millisecond, and
					// ResetTimeout is called on each pass. On the deadline or an abort, DONE ends
					// IDLE and the tagged completion is read.
					Execute("NOOP");
					if (_notifications.Count > 0)
					{
						ReportNotifications();
					}
					string command = "IDLE";
					string tag = WriteCommand(command);
					ImapResponse imapResponse = ReadResponse(command, ImapResponseKind.Continuation, tag, flush: true);
					ProcessResponse(command, imapResponse);
					result |= _notifications.Count > 0;
					ReportNotifications();
					while (Environment.TickCount < deadline)
					{
						lock (_sync)
						{
							if (_aborting)
							{
								// Marks that IDLE is being left because of an abort. The finally
								// block clears the mark on every exit.
								_abortingIdle = true;
								break;
							}
						}
						imapResponse = ReadResponse(command, ImapResponseKind.Available, tag, flush: true);
						if (imapResponse != null)
						{
							ProcessResponse(command, imapResponse);
							result |= _notifications.Count > 0;
							ReportNotifications();
						}
						Thread.Sleep(1);
						ResetTimeout();
					}
					WriteLine("DONE");
					imapResponse = ReadResponse(command, ImapResponseKind.Command, tag, flush: false);
					ProcessResponse(command, imapResponse);
					result |= _notifications.Count > 0;
					ReportNotifications();
				}
				return result;
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				_abortingIdle = false;
				Unlock();
			}
		}

		[AsyncMethod]
		public bool FolderExists(string folder)
		{
			return FolderExistsSync(folder);
		}

		private bool FolderExistsSync(string folder)
		{
			Lock();
			try
			{
				CheckAuthenticated();
				// A null, empty or root name ("\" or "/") counts as existing without asking the
				// server. Any other name exists when ListFolderInternal finds it, whether or not
				// it is subscribed.
				if (folder == null || folder.Length == 0 || folder == "\\" || folder == "/")
				{
					return true;
				}
				return (ListFolderInternal(folder, throwOnError: false) != null) ? true : false;
			}
			catch (Exception ex)
			{
				ProcessException(ex);
				throw;
			}
			finally
			{
				Unlock();
			}
		}
	}
}
