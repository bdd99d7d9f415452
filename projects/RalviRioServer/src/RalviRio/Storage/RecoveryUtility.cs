/*
 * Drives a recovery run: it checks the folders, obtains the decryption password, then walks each
 * database and writes every stored message as a standalone .eml file. Recover first opens each
 * database and counts the message references of every volume purely as a load check. If any volume
 * fails that check, nothing is written and Finished reports DecryptionError. Otherwise each
 * database is reopened, every record is deserialized, its MIME tree is rebuilt recursively from
 * header and content entries with optional SHA-1 checks, and the result is written with a custom
 * header block. All progress text goes through an IRecoveryOutputWriter whose log folder is set
 * once, before anything is written.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using RalviRio.Common;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using dc = RalviRio.Storage.Primitives;


namespace RalviRio.Storage
{
  public sealed class RecoveryUtility
  {
    #region nested types

    /// <summary>
    /// Writes each text to the console and appends a copy prefixed with the local time to
    /// Recovery-Output.txt; SetOutputFolder must be called before Write or WriteLine, because the
    /// log writer is null until then.
    /// </summary>
    public sealed class ConsoleRecoveryOutputWriter : IRecoveryOutputWriter, IDisposable
    {
      StreamWriter writer;

      public void Write(string text = "")
      {
        Console.Write(text);
        // Each call adds its own timestamp, so a Write followed by a WriteLine puts two timestamps
        // on one log line.
        writer.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text);
      }

      public void WriteLine(string text = "")
      {
        Console.WriteLine(text);
        writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + text);
      }

      /// <summary>
      /// Closes any previous log first, so calling this again switches to a new folder; the folder
      /// is created if missing, and the file is appended to, so repeated runs add to the same log.
      /// </summary>
      public void SetOutputFolder(string outputFolder)
      {
        if (writer != null)
          writer.Close();

        Directory.CreateDirectory(outputFolder);

        writer = File.AppendText(Path.Combine(outputFolder, "Recovery-Output.txt"));
        // Flushes after every write so log lines reach disk even if the process ends without
        // Dispose.
        writer.AutoFlush = true;
     }

      /// <summary>
      /// Nulls the writer after disposing, so a second Dispose does nothing; writing afterwards
      /// needs another SetOutputFolder.
      /// </summary>
      public void Dispose()
      {
        if (writer != null)
        {
          writer.Dispose();
          writer = null;
        }
      }
    }

    public interface IRecoveryOutputWriter
    {
      void Write(string text = "");
      void WriteLine(string text = "");
      void SetOutputFolder(string outputFolder);
    }

    #endregion

    #region constructors

    /// <summary>
    /// The input and output folders are required, and any validation failure is rethrown as
    /// UserErrorException carrying only the original message; the password, key file and provider
    /// settings are read without validation.
    /// </summary>
    public RecoveryUtility(IArgumentDictionary args, IRecoveryOutputWriter outputWriter, bool flatStorage)
    {
      if (outputWriter == null)
        throw new ArgumentNullException("outputWriter");

      this.outputWriter = outputWriter;
      this.flatStorage = flatStorage;

      try
      {
        inputFolder = args.GetAndValidateStringValue(CommandLineArguments.InFolder);
        outputFolder = args.GetAndValidateStringValue(CommandLineArguments.OutFolder);
      }
      catch (Exception exception)
      {
        throw new UserErrorException(exception.Message);
      }

      commandLineArgs = args;

      keyFile = args[CommandLineArguments.KeyFile];
      commandLinePassword = args[CommandLineArguments.RecoveryPassword];
      keyFilePassword = args[CommandLineArguments.KeyFilePassword];
      commandLineProviderConfigurationString = args[CommandLineArguments.ProviderConfigurationString];
    }

    #endregion

    #region events

    // the error code will be 0 on success
    public event EventHandler<ValueEventArgs<ErrorCode>> Finished;

    #endregion

    #region allocation & deallocation

    /// <summary>
    /// Guarded so the log is opened only once per instance, in a log subfolder of outputFolder,
    /// even if Recover runs again.
    /// </summary>
    void InitializeOutput()
    {
      if (outputInitialized)
        return;

      outputInitialized = true;

      outputWriter.SetOutputFolder(Path.Combine(outputFolder, "log"));
    }

    /// <summary>
    /// Echoes the process arguments to the output; an argument that contains the value stored for
    /// one of the hidden keys has that value replaced by an asterisk.
    /// </summary>
    void WriteCommandLineArguments()
    {
      string[] hideArguments = new[]
      {
        CommandLineArguments.RecoveryPassword,
        CommandLineArguments.KeyFilePassword,
        CommandLineArguments.ProviderConfigurationString,
    };

      var arguments = new List<string>();
      var commandLineArguments = Environment.GetCommandLineArgs();

      for (int i = 0; i < commandLineArguments.Length; i++)
      {
        var commandLineArg = commandLineArguments[i];
        // An argument matches a key when it contains the non-empty value stored for that key.
        string matchingArgKey = hideArguments.FirstOrDefault(argKey => !string.IsNullOrEmpty(commandLineArgs[argKey]) && commandLineArg.Contains(commandLineArgs[argKey]));
        if (string.IsNullOrEmpty(matchingArgKey))
          arguments.Add(commandLineArg);
        else
          // replace the password from the command line args with asterisks
          arguments.Add(commandLineArg.Replace(commandLineArgs[matchingArgKey], "*"));
      }

      outputWriter.WriteLine(string.Join(" ", arguments.ToArray()));
    }

    #endregion

    #region methods

    // returns false if some databases could not be loaded
    public bool Recover()
    {
      // The log is opened and the arguments are echoed before any folder check, so the log exists
      // even when a check below throws.
      InitializeOutput();
      WriteCommandLineArguments();

      // inputFolder and outputFolder are already validated in the constructor
      if (!Directory.Exists(inputFolder))
        throw new UserErrorException("Input folder '" + inputFolder + "' does not exist.");
      if (!Directory.Exists(outputFolder))
        throw new UserErrorException("Output folder '" + outputFolder + "' does not exist.");
      // Recovery stops with a user error if any file exists directly in outputFolder.
      if (Directory.GetFiles(outputFolder, "*.*", SearchOption.TopDirectoryOnly).Length > 0)
        throw new UserErrorException("Output folder '" + outputFolder + "' must not contain any files.");

      // The password is resolved once and used for every database.
      string password = GetRecoveryPasswordFromEnvironmentVariableOrKeyFile();

      // get the databases
      var databaseDirectories = flatStorage ?
        new DirectoryInfo[] { new DirectoryInfo(inputFolder) } :
        new DirectoryInfo(inputFolder).GetDirectories("*.msds", SearchOption.AllDirectories);

      outputWriter.WriteLine("Loading databases...");

      // load the databases
      var loadExceptionsForVolumeIDs = new List<long>();
      // First pass, load check only: the reference count is requested just to surface failures,
      // and its value is discarded.
      foreach (var databaseDirectory in databaseDirectories)
      {
        using (var database = new RecoveryDatabase(databaseDirectory.FullName, flatStorage))
        {
          database.EncryptionKey = password;

          // The keys are copied into a list first, so the loop runs over a snapshot rather than
          // over the dictionary returned by the database.
          foreach (long volumeID in new List<long>(database.GetMessageReferenceFolders().Keys))
          {
            try
            {
              database.GetNumberOfMessageReferences(volumeID);
            }
            catch (Exception exception)
            {
              loadExceptionsForVolumeIDs.Add(volumeID);
              outputWriter.WriteLine(exception.Message);
            }
          }
        }
      }

      // With any failed volume, the IDs are listed in ascending order with a .msds suffix (for
      // failures in 12 and 3: "3.msds,12.msds"), Finished gets DecryptionError, and no message is
      // written.
      if (loadExceptionsForVolumeIDs.Count > 0)
      {
        outputWriter.WriteLine();
        outputWriter.WriteLine(string.Format("Databases that could not be loaded: {0}", loadExceptionsForVolumeIDs.Count));
        string volumeIDList = string.Join(",", loadExceptionsForVolumeIDs.OrderBy(i => i).Select(i => i.ToString() + ".msds"));
        outputWriter.WriteLine("Database files:" + volumeIDList);
        outputWriter.WriteLine("Please contact RalviRio Support to recover these messages.");
        if (Finished != null)
          Finished(this, new ValueEventArgs<ErrorCode>() { Value = ErrorCode.DecryptionError });
        return false;
      }
      else
      {
        // the number of messages that were recovered
        long numberOfRecoveredMessages = 0;

        // the number of messages that were recovered successfully
        long numberOfSucceededMessagesRecoveries = 0;

        // the number of messages that could not be recovered
        long numberOfFailedMessageRecoveries = 0;

        // Second pass: each database is reopened and decrypted again, this time to export its
        // messages.
        foreach (var databaseDirectory in databaseDirectories)
        {
          outputWriter.WriteLine("Processing database at '" + databaseDirectory.FullName + "'...");

          using (var database = new RecoveryDatabase(databaseDirectory.FullName, flatStorage))
          {
            database.EncryptionKey = password;

            var allVolumeIDs = new List<long>(database.GetMessageReferenceFolders().Keys);

            outputWriter.WriteLine(allVolumeIDs.Count.ToString() + " volume(s) will be processed");

            foreach (long volumeID in allVolumeIDs)
            {
              int numberOfMessagesRecoveredForThisFolder = 0;
              int numberOfMessageReferencesFailedForThisFolder = 0;

              outputWriter.WriteLine(StringTable.Get(192937) + volumeID.ToString() + "'...");

              int numberOfMessageReferencesInThisVolume = database.GetNumberOfMessageReferences(volumeID);

              // Message references are addressed by index from 0 to the count reported for this
              // volume.
              for (int messageReferenceIndex = 0; messageReferenceIndex < numberOfMessageReferencesInThisVolume; messageReferenceIndex++)
              {
                RecoveryRecord recoveryRecord = null;

                // A failure to read or deserialize a record is swallowed by the outer catch, so
                // that record appears in no counter and the loop moves on.
                try
                {
                  // get the message from the database
                  using (var memoryStream = new MSMemoryStream())
                  {
                    // The stream is rewound after reading, because deserialization starts at the
                    // current position.
                    database.ReadMessageReference(volumeID, messageReferenceIndex, memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    recoveryRecord = RecoveryRecord.Deserialize(new BinaryReader(memoryStream));
                  }

                  // A null record is skipped without being counted.
                  if (recoveryRecord == null)
                    continue;

                  // A record counts as attempted before the rebuild; the rebuild and write below
                  // then add it to either the succeeded or the failed count.
                  numberOfRecoveredMessages++;
                  numberOfMessagesRecoveredForThisFolder++;

                  try
                  {
                    // rebuild the original message from the recovery record
                    var recoveredMessageMimeEntity = ConstructMimeMessageFromMimeEntity(database, recoveryRecord.MimeEntity, recoveryRecord.MimeEntityHashesReliable);

                    // write a new message
                    string outputFileName = Path.Combine(outputFolder, Guid.NewGuid().ToString() + ".eml");
                    // Each message gets a new GUID file name in outputFolder, so names never
                    // collide with earlier exports.
                    using (var fileStream = new FileStream(outputFileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                      // The folder name is encoded as UTF-7 and those bytes are read back as
                      // ASCII, so a non-ASCII folder name still fits in one header line.
                      string header = StringTable.Get(192966) + Encoding.ASCII.GetString(Encoding.UTF7.GetBytes(recoveryRecord.Folder)) + " -->\r\n";
                      header += "X-RalviRio-MessageID:" + recoveryRecord.MessageID + StringTable.Get(193040);
                      header += "X-RalviRio-HeaderHash:" + recoveryRecord.HeaderHash + " -->\r\n";
                      header += "X-RalviRio-MessageDateUtc:" + DateTimeHelper.DateTimeToTimestamp(recoveryRecord.DateUtc) + " -->\r\n";
                      // Flag bits: 0x01 when the message was sent, 0x04 when HeaderHashMapi is
                      // set; a sent message with HeaderHashMapi gives 5.
                      int flags = 0;
                      if (recoveryRecord.IsSent)
                        flags |= 0x01;
                      if (recoveryRecord.HeaderHashMapi)
                        flags |= 0x04;
                      header += "X-RalviRio-Flags:" + flags.ToString(CultureInfo.InvariantCulture);

                      // create a MIME message with custom header fields + the recovered MIME message for each message
                      var mimeGenerator = new dc::MimeGenerator();
                      mimeGenerator.WriteMIMEMessage(fileStream, recoveredMessageMimeEntity, true, header);
                    }

                    numberOfSucceededMessagesRecoveries++;
                  }
                  catch (Exception)
                  {
                    // Any failure while rebuilding or writing counts against both the total and
                    // the per-volume failure counts.
                    numberOfFailedMessageRecoveries++;
                    numberOfMessageReferencesFailedForThisFolder++;
                  }
                }
                catch
                {
                }
              }

              // Per-volume summary; the folder counters are reset at the start of every volume.
              outputWriter.WriteLine(string.Format("Messages recovered: {0}, Messages for which the recovery failed: {1}", numberOfMessagesRecoveredForThisFolder, numberOfMessageReferencesFailedForThisFolder));
            }

            outputWriter.WriteLine();
            // These totals are declared outside the database loop, so they accumulate across all
            // databases processed so far.
            outputWriter.WriteLine(string.Format("Messages recovery attempted: {0}", numberOfRecoveredMessages));
            outputWriter.WriteLine(string.Format("Messages recovered successfully: {0}", numberOfSucceededMessagesRecoveries));
            outputWriter.WriteLine(string.Format("Messages that could not be recovered: {0}", numberOfFailedMessageRecoveries));
          }
        }

        outputWriter.WriteLine("Messages will now be imported into RalviRio Server.");

        // Success is raised only after every database has been processed.
        if (Finished != null)
          Finished(this, new ValueEventArgs<ErrorCode>() { Value = ErrorCode.Success });

        return true;
      }
    }

    /// <summary>
    /// Uses the command-line password after expanding environment variables in it; only when that
    /// is empty does it fall back to a key file. The key file is the one given on the command line,
    /// or else a default path under inputFolder, and it must exist. It is then loaded, checked
    /// against the product type, unlocked with the key file password if one was given, and must
    /// yield a decrypted password.
    /// </summary>
    string GetRecoveryPasswordFromEnvironmentVariableOrKeyFile()
    {
      string password = StringHelper.ExpandEnvironmentVariables(commandLinePassword);
      if (string.IsNullOrEmpty(password))
      {
        string actualKeyFile = keyFile;
        if (string.IsNullOrWhiteSpace(actualKeyFile))
          actualKeyFile = KeyManagement.GetKeyFilePath(Path.Combine(inputFolder, "ZaldeLioCentral.mseck"));

        if (!File.Exists(actualKeyFile))
          throw new UserErrorException(StringTable.Get(193377));

        var centralKey = KeyManagement.LoadAndDecryptKeyFile(actualKeyFile);

        // For products other than Home, a key that is not product-independent requires a provider
        // configuration string that matches the key's type; otherwise the error names the key
        // type.
        if (ProductInfo.CurrentProductType != ProductType.Home && !centralKey.IsProductIndependent())
        {
          if (string.IsNullOrEmpty(commandLineProviderConfigurationString) || !centralKey.CheckForKeyType(commandLineProviderConfigurationString))
          {
            string keyType = centralKey.GetKeyType();
            throw new UserErrorException(StringTable.Get(193466) + keyType + StringTable.Get(193535));
          }
        }

        if (!string.IsNullOrEmpty(keyFilePassword))
          centralKey.DecryptCentralKeys(keyFilePassword);

        centralKey.SetProviderConfigurationString(commandLineProviderConfigurationString);

        if (!centralKey.GetDecryptedPassword(out password))
          throw new UserErrorException(StringTable.Get(193588));
      }

      return password;
    }

    /// <summary>
    /// Rebuilds one entity and all its children recursively; when validateFingerprint is set, the
    /// SHA-1 hash of each header and content entry must match the stored hash. Any failure disposes
    /// whatever this call has built so far and rethrows, ending the rebuild of the whole message.
    /// </summary>
    static dc::MimeEntity ConstructMimeMessageFromMimeEntity(RecoveryDatabase database, RecoveryMimeEntity mimeEntity, bool validateFingerprint)
    {
      var resultMimeEntity = new dc::MimeEntity();

      try
      {
        // get the header
        using (var memoryStream = new MSMemoryStream())
        {
          // The header entry is read and rewound, then hashed over the whole stream.
          database.ReadMessageReference(mimeEntity.HeaderContainer, mimeEntity.HeaderEntry, memoryStream);
          memoryStream.Seek(0, SeekOrigin.Begin);

          byte[] actualFingerprint = (new SHA1CryptoServiceProvider()).ComputeHash(memoryStream);

          // The hash is checked only when validateFingerprint is set, which Recover takes from the
          // record's MimeEntityHashesReliable.
          if (validateFingerprint && !ByteArrayHelper.AreEqual(actualFingerprint, mimeEntity.HeaderHash))
            throw new Exception("Fingerprint for header does not match.");

          // The header text is decoded with EncodingHelper.Default and trimmed of surrounding
          // whitespace.
          resultMimeEntity.HeaderString = EncodingHelper.Default.GetString(memoryStream.ToArray()).Trim();
        }

        // get the content
        if (mimeEntity.ContentContainer.HasValue)
        {
          // Not in a using block: on success the stream becomes the entity's Data, so it is
          // disposed here only on failure.
          var memoryStream = new MSMemoryStream();
          try
          {
            database.ReadMessageReference(mimeEntity.ContentContainer.Value, mimeEntity.ContentEntry.Value, memoryStream);

            memoryStream.Seek(0, SeekOrigin.Begin);

            byte[] actualFingerprint = (new SHA1CryptoServiceProvider()).ComputeHash(memoryStream);

            if (validateFingerprint && !ByteArrayHelper.AreEqual(actualFingerprint, mimeEntity.ContentHash))
              throw new Exception("Fingerprint for content does not match.");

            resultMimeEntity.Data = memoryStream;
            // When ContentContainer has a value, ContentEntry and ContentIsDecoded must have one
            // too; reading .Value on an empty nullable throws InvalidOperationException.
            resultMimeEntity.ContentIsDecoded = mimeEntity.ContentIsDecoded.Value;
          }
          catch
          {
            DisposeHelper.Dispose<MSMemoryStream>(ref memoryStream); // Dispose this stream
            throw;
          }
        }

        // add child entities
        if (mimeEntity.ChildEntities != null)
        {
          // Children are rebuilt depth-first in their stored order; a failing child disposes the
          // partly built parent in the catch below.
          foreach (var child in mimeEntity.ChildEntities)
            resultMimeEntity.ChildEntities.Add(ConstructMimeMessageFromMimeEntity(database, child, validateFingerprint));
        }

        return resultMimeEntity;
      }
      catch
      {
        // dispose everything that was allocated so far
        DisposeHelper.Dispose(ref resultMimeEntity);
        // Rethrows so Recover counts the whole message as failed.
        throw;
      }
    }

    #endregion

    #region private

    // command line args
    string inputFolder;
    string outputFolder;
    string keyFile;
    string commandLinePassword;
    string keyFilePassword;
    string commandLineProviderConfigurationString;

    // the raw args dictionary needed in order to hide passwords from any command line echo
    IArgumentDictionary commandLineArgs;

    /// <summary>
    /// Receives all progress and summary text for the run.
    /// </summary>
    IRecoveryOutputWriter outputWriter;

    /// <summary>
    /// When set, inputFolder itself is the only database; otherwise every directory named *.msds
    /// below it is treated as one.
    /// </summary>
    bool flatStorage;
    /// <summary>
    /// Set by InitializeOutput so the log folder is configured only once.
    /// </summary>
    bool outputInitialized;

    #endregion
  }
}
