/*
 * Recovers archived mail from content storage into standalone .eml files by scanning container
 * files for recovery records. Run checks the input and output directories, opens the log, refuses
 * input that holds .rr files, finds the decryption key, and then prechecks every container; one
 * unreadable container stops the run with an Error result. Otherwise each container entry is
 * deserialized as a RecoveryRecord, its MIME tree is rebuilt by the recursive ReadMimeEntity with
 * optional SHA-1 checks, and it is written out with X-RalviRio headers. Progress goes to an
 * IRecoveryOutput, and the Finished event reports Error or None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common.Types;

internal sealed class RecoveryProcessor
{
	/// <summary>
	/// Sends output to both the console and Recovery.log. CreateLog must be called before Write or
	/// WriteLine, because both use logFile.
	/// </summary>
	public class RecoveryLogWriter : IRecoveryOutput, IDisposable
	{
		private StreamWriter logFile;

		/// <summary>
		/// Closes any log already open, creates the directory if needed, and appends to an existing
		/// Recovery.log rather than overwriting it. AutoFlush keeps the file current with the
		/// console.
		/// </summary>
		public void CreateLog(string logPath)
		{
			logFile?.Close();
			Directory.CreateDirectory(logPath);
			logFile = File.AppendText(Path.Combine(logPath, "Recovery.log"));
			logFile.AutoFlush = true;
		}

		public void Dispose()
		{
			DisposeHelper.DisposeAndNull(ref logFile);
		}

		/// <summary>
		/// Only the log copy gets the HH:mm:ss.fff prefix, and it gets it on every call, even when
		/// several Write calls build one line.
		/// </summary>
		public void Write(string line = "")
		{
			Console.Write(line);
			logFile.Write(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line);
		}

		public void WriteLine(string line = "")
		{
			Console.WriteLine(line);
			logFile.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + line);
		}
	}

	public interface IRecoveryOutput
	{
		void Write(string line = "");
		void WriteLine(string line = "");
		void CreateLog(string logPath);
	}

	public event EventHandler<ResultEventArgs<RecoveryResult>> Finished;

	/// <summary>
	/// inputDir and outputDir are required, and a missing one is turned into a UserErrorException;
	/// the key-related arguments are read with the indexer instead of RequireArgument.
	/// </summary>
	public RecoveryProcessor(ApiCallArguments args, IRecoveryOutput outputWriter, bool flatStorage)
	{
		if (outputWriter == null)
		{
			throw new ArgumentNullException("outputWriter");
		}
		output = outputWriter;
		this.flatStorage = flatStorage;
		try
		{
			inputDir = args.RequireArgument("inputDir");
			outputDir = args.RequireArgument("outputDir");
		}
		catch (Exception e)
		{
			throw new UserErrorException(e.Message);
		}
		this.args = args;
		keyFileName = args["keyFile"];
		legacyEncryptionKey = args["encryptionKey"];
		recoveryKeyPassphrase = args["recoveryKeyPassphrase"];
		masterKeyPassword = args["masterKeyPassword"];
	}

	/// <summary>
	/// Runs only once: later calls return early, so the log under outputDir\log is opened a single
	/// time per processor.
	/// </summary>
	private void InitializeOutput()
	{
		if (isInitialized)
		{
			return;
		}
		isInitialized = true;
		output.CreateLog(Path.Combine(outputDir, "log"));
	}

	/// <summary>
	/// Rebuilds the process command line for the log, replacing the value of any argument whose
	/// text contains encryptionKey, recoveryKeyPassphrase or masterKeyPassword (ignoring case) with
	/// a hidden marker.
	/// </summary>
	private void WriteObfuscatedCommandLineArgsToLog()
	{
		var sensitiveArgs = new[] { "encryptionKey", "recoveryKeyPassphrase", "masterKeyPassword" };
		var args = new ArgumentList();
		foreach (var commandLineArg in Environment.GetCommandLineArgs())
		{
			var sensitiveArg = sensitiveArgs.FirstOrDefault(s => StringNormalizer.Contains(commandLineArg, s, StringComparison.InvariantCultureIgnoreCase));
			if (string.IsNullOrEmpty(sensitiveArg))
			{
				args.Add(commandLineArg);
			}
			else
			{
				args.Add(commandLineArg.Replace(this.args[sensitiveArg], "******** (hidden)"));
			}
		}
		output.WriteLine(string.Join(" ", args.ToArray()));
	}

	public bool Run()
	{
		// Both directories are checked before InitializeOutput, because the log itself is created
		// under outputDir.
		if (!Directory.Exists(inputDir))
		{
			throw new UserErrorException("inputDir '" + inputDir + "' does not exist.");
		}
		if (!Directory.Exists(outputDir))
		{
			throw new UserErrorException("outputDir '" + outputDir + "' does not exist.");
		}
		InitializeOutput();
		WriteObfuscatedCommandLineArgsToLog();
		// Any *.rr file anywhere under inputDir stops the run and sends the user to the in-place
		// recovery function.
		if (Directory.GetFiles(inputDir, "*.rr", SearchOption.AllDirectories).Length != 0)
		{
			throw new UserErrorException("inputDir '" + inputDir + "' contains recovery record files. Please use the in-place recovery function.");
		}
		string encryptionKey = GetEncryptionKey();
		// With flat storage, inputDir itself is the only content directory; otherwise every
		// subdirectory named Content, at any depth, is scanned.
		var contentDirectories = flatStorage ? new[] { new DirectoryInfo(inputDir) } : new DirectoryInfo(inputDir).GetDirectories("Content", SearchOption.AllDirectories);
		output.WriteLine("Precheck container file validity ... ");
		var managedSidStore = new List<long>();
		foreach (var contentDirectory in contentDirectories)
		{
			using (var contentinterface = new ContentFileSystem(contentDirectory.FullName, flatStorage))
			{
				contentinterface.EncryptionKey = encryptionKey;
				var containerLogGuids = new List<long>(contentinterface.GetAllContainers().Keys);
				foreach (var containerId in containerLogGuids)
				{
					try
					{
						// The precheck only tries to read each container's entry count; a failure
						// records the container id and shows its message but does not stop the
						// loop.
						contentinterface.GetContainerEntryCount(containerId);
					}
					catch (Exception ex)
					{
						managedSidStore.Add(containerId);
						output.WriteLine(ex.Message);
					}
				}
			}
		}
		// Broken containers end the run before any mail is written: they are listed in ascending
		// order as file names, for example ids 12 and 3 give "3.dat, 12.dat", then Finished is
		// raised with Error and false is returned.
		if (managedSidStore.Count > 0)
		{
			output.WriteLine("");
			output.WriteLine(string.Format("{0} broken container file(s) found. ", managedSidStore.Count));
			var brokenFiles = string.Join(", ", from x in managedSidStore.OrderBy((long x) => x) select x.ToString() + ".dat");
			output.WriteLine("Summary of broken files : " + brokenFiles);
			output.WriteLine("Please replace these files with their latest backup. Or if not possible remove these files. Then restart the process.");
			EventHandler<ResultEventArgs<RecoveryResult>> finished = this.Finished;
			finished?.Invoke(this, new ResultEventArgs<RecoveryResult>
			{
				Value = RecoveryResult.Error
			});
			return false;
		}

		// Totals over all directories are kept as long values, while per-container counts reset
		// for each container.
		long recoveryRecordsFound = 0L;
		long recoveryMailFilesRecovered = 0L;
		long recoveryMailFailures = 0L;
		foreach (var scanDirectory in contentDirectories)
		{
			output.WriteLine("Scanning " + scanDirectory.FullName + "...");
			using (var contentFileSystem = new ContentFileSystem(scanDirectory.FullName, flatStorage))
			{
				contentFileSystem.EncryptionKey = encryptionKey;
				var containerIds = new List<long>(contentFileSystem.GetAllContainers().Keys);
				output.WriteLine(containerIds.Count.ToString() + " container files found.");
				foreach (var key in containerIds)
				{
					int recordsFound = 0;
					int failures = 0;
					output.WriteLine("Scanning container #" + key.ToString() + "...");
					int containerEntryCount = contentFileSystem.GetContainerEntryCount(key);
					for (int j = 0; j < containerEntryCount; j++)
					{
						RecoveryRecord recoveryRecord = null;
						// An entry that cannot be read or deserialized falls into the empty catch
						// below and is skipped without being counted; a null record is skipped the
						// same way.
						try
						{
							using (var recordStream = new MSMemoryStream())
							{
								contentFileSystem.ReadEntry(key, j, recordStream);
								recordStream.Seek(0L, SeekOrigin.Begin);
								recoveryRecord = RecoveryRecord.Deserialize(new BinaryReader(recordStream));
							}
							if (recoveryRecord != null)
							{
								recoveryRecordsFound += 1L;
								recordsFound++;
								try
								{
									using (var mimeEntity = ReadMimeEntity(contentFileSystem, recoveryRecord.MimeEntity, recoveryRecord.MimeEntityHashesReliable))
									using (var fileStream = new FileStream(Path.Combine(outputDir, Guid.NewGuid().ToString() + ".eml"), FileMode.Create, FileAccess.Write, FileShare.None))
									{
										// The folder name is encoded as UTF-7, whose bytes are all
										// 7-bit, so reading them back as ASCII keeps them
										// unchanged inside a header line.
										string header = "X-RalviRio-Folder-UTF7: " + Encoding.ASCII.GetString(Encoding.UTF7.GetBytes(recoveryRecord.Folder)) + "\r\n";
										header = header + "X-RalviRio-Message-ID: <" + recoveryRecord.MessageID + ">\r\n";
										header = header + "X-RalviRio-Header-Hash: " + recoveryRecord.HeaderHash + "\r\n";
										header = header + "X-RalviRio-Date: " + DateTimeSerializer.Serialize(recoveryRecord.DateUtc) + "\r\n";
										// Flag bits: 1 when the record is sent and 4 when the
										// header hash is MAPI-based, so a sent record with a MAPI
										// hash writes "X-RalviRio-Flags: 5".
										int flags = 0;
										if (recoveryRecord.IsSent)
										{
											flags |= 1;
										}
										if (recoveryRecord.HeaderHashMapi)
										{
											flags |= 4;
										}
										header = header + "X-RalviRio-Flags: " + flags.ToString(CultureInfo.InvariantCulture);
										new MimeBuilder().Build(fileStream, mimeEntity, true, header);
									}
									// Counted only after the file stream and MIME entity are both
									// disposed without error; any exception while building or
									// writing counts as a failure instead.
									recoveryMailFilesRecovered += 1L;
								}
								catch (Exception)
								{
									recoveryMailFailures += 1L;
									failures++;
								}
							}
						}
						catch
						{
						}
					}
					// Counts are right-aligned to width 5, so 12 records and 0 failures print as "
					// 12" and "    0".
					output.WriteLine(string.Format("{0,5} recovery records found. Failed recoveries{1,5}.", recordsFound, failures));
				}
			}
		}
		output.WriteLine("");
		output.WriteLine(string.Format("Count of recovery records  : {0}", recoveryRecordsFound));
		output.WriteLine(string.Format("Count of recovered mails   : {0}", recoveryMailFilesRecovered));
		output.WriteLine(string.Format("Count of failed recoveries : {0}", recoveryMailFailures));
		output.WriteLine("Finished.");
		EventHandler<ResultEventArgs<RecoveryResult>> finished2 = this.Finished;
		finished2?.Invoke(this, new ResultEventArgs<RecoveryResult>
		{
			Value = RecoveryResult.None
		});
		return true;
	}

	private string GetEncryptionKey()
	{
		// An explicit encryptionKey argument is used as given; the key file is read only when the
		// normalized value is null or empty.
		string encryptionKey = StringNormalizer.Normalize(legacyEncryptionKey);
		if (string.IsNullOrEmpty(encryptionKey))
		{
			string keyFilePath = keyFileName;
			if (string.IsNullOrWhiteSpace(keyFilePath))
			{
				// With no keyFile argument, the key path is derived from RalviRioFileGroup.fdb in
				// inputDir.
				keyFilePath = KeyManager.KeyPathFromDatabasePath(Path.Combine(inputDir, "RalviRioFileGroup.fdb"));
			}
			if (!File.Exists(keyFilePath))
			{
				throw new UserErrorException("Either an encryption key or a key file(valid) must be specified.");
			}
			var keyFile = KeyManager.FromKeyFile(keyFilePath);
			// Outside the Home product type, a key file that does not use the product key as
			// passphrase needs the correct recovery passphrase; otherwise the error names the
			// passphrase ID so the user can find the right one.
			if (ProductInfo.ProductType != ProductType.Home && !keyFile.UsesProductKeyAsPassphrase())
			{
				if (string.IsNullOrEmpty(recoveryKeyPassphrase) || !keyFile.IsCorrectPassphrase(recoveryKeyPassphrase))
				{
					var passphraseId = keyFile.GetPassphraseId();
					throw new UserErrorException("You must provide the correct recovery key with ID '" + passphraseId + "' as parameter 'recoveryKeyPassphrase'.");
				}
			}
			// The master key password is optional and applied only when given; the recovery
			// passphrase is always set, even when it is null or empty.
			if (!string.IsNullOrEmpty(masterKeyPassword))
			{
				keyFile.SetPassword(masterKeyPassword);
			}
			keyFile.SetRecoveryPassphrase(recoveryKeyPassphrase);
			if (!keyFile.TryGetBase64EncodedDecryptedEncryptionKey(out encryptionKey))
			{
				throw new UserErrorException("Can't determine a valid encryption key. Please recheck if entered password/recovery key is correct.");
			}
		}
		return encryptionKey;
	}

	/// <summary>
	/// Rebuilds one MIME entity and, recursively, all its children from container entries. On any
	/// failure the partly built entity is disposed and the exception is rethrown, so the caller
	/// gets either a complete tree or an exception.
	/// </summary>
	private static EmailValidator ReadMimeEntity(ContentFileSystem contentfs, MimeEntityInfo recoveryMimeEntity, bool mimeEntityHashesReliable)
	{
		var mimeEntity = new EmailValidator();
		try
		{
			using (var headerStream = new MSMemoryStream())
			{
				contentfs.ReadEntry(recoveryMimeEntity.HeaderContainer, recoveryMimeEntity.HeaderEntry, headerStream);
				headerStream.Seek(0L, SeekOrigin.Begin);
				byte[] computedHeaderHash = new SHA1CryptoServiceProvider().ComputeHash(headerStream);
				// Hashes are always computed but compared only when the record marks them as
				// reliable; a mismatch throws and fails the whole record.
				if (mimeEntityHashesReliable && !ByteArrayUtility.Compare(computedHeaderHash, recoveryMimeEntity.HeaderHash))
				{
					throw new Exception("Header hash doesn't match.");
				}
				mimeEntity.HeaderString = Encodings.Encoding.GetString(headerStream.ToArray()).Trim();
			}
			if (recoveryMimeEntity.ContentContainer.HasValue)
			{
				var contentStream = new MSMemoryStream();
				try
				{
					contentfs.ReadEntry(recoveryMimeEntity.ContentContainer.Value, recoveryMimeEntity.ContentEntry.Value, contentStream);
					contentStream.Seek(0L, SeekOrigin.Begin);
					byte[] computedContentHash = new SHA1CryptoServiceProvider().ComputeHash(contentStream);
					if (mimeEntityHashesReliable && !ByteArrayUtility.Compare(computedContentHash, recoveryMimeEntity.ContentHash))
					{
						throw new Exception("Content hash doesn't match.");
					}
					// The content stream becomes the entity's Data; before that point, the local
					// catch disposes it if reading or checking fails.
					mimeEntity.Data = contentStream;
					mimeEntity.ContentIsDecoded = recoveryMimeEntity.ContentIsDecoded.Value;
				}
				catch
				{
					DisposeHelper.DisposeAndNull(ref contentStream);
					throw;
				}
			}
			if (recoveryMimeEntity.ChildEntities != null)
			{
				foreach (var childEntity in recoveryMimeEntity.ChildEntities)
				{
					// Children are read depth-first in stored order, and one failing child fails
					// the parent through the outer catch.
					mimeEntity.ChildEntities.Add(ReadMimeEntity(contentfs, childEntity, mimeEntityHashesReliable));
				}
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mimeEntity);
			throw;
		}
		return mimeEntity;
	}

	/// <summary>
	/// Readonly settings captured by the constructor; only args and the initialization flag are
	/// assigned outside field declarations.
	/// </summary>
	private readonly IRecoveryOutput output;
	private readonly bool flatStorage;
	private readonly string inputDir;
	private readonly string outputDir;
	private readonly string keyFileName;
	private readonly string recoveryKeyPassphrase;
	private readonly string masterKeyPassword;
	private readonly string legacyEncryptionKey;

	private ApiCallArguments args;
	private bool isInitialized;
}
