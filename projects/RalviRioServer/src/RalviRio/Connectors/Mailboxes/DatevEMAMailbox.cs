/*
 * Reads an XML export of mailboxes into a sorted folder tree, plus a list of mails for each folder
 * path, then hands those mails out one at a time. The caller selects a folder, pulls messages with
 * GetNextMessage, fetches their content through RetrieveMessage and reports archived ones through
 * OnMessageArchived. GetRootFolder must run first, because it loads the tree, the error rules and
 * the ignore list on first use. For each folder, the ids of already archived mails are read from a
 * cache keyed by host and folder when the folder is selected, and written back once the folder is
 * exhausted. Fetch failures are matched against rules from ErrorHandling.json merged with built-in
 * defaults: the mail is then ignored for good, skipped for this run, the run ends, or the
 * exception is rethrown.
 */
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mime;
using RalviRio.Common.Types;
using RalviRio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;

namespace RalviRio.Connectors.Mailboxes
{
    public sealed class DatevEMAMailbox : IDisposable, ISourceMailboxServer
    {
        /// <summary>
        /// Set on first use by LoadIgnoredMails to IgnoredMails.txt in the export file's directory;
        /// AddIgnoredMail appends to the same path.
        /// </summary>
        private string mIgnoredMailsFilePath =
            null;

        /// <summary>
        /// Null until LoadIgnoredMails runs. Mails ignored during this run are appended to the file
        /// but not added to this set.
        /// </summary>
        private HashSet<string> mIgnoredMailIds;
        /// <summary>
        /// Null until LoadErrorHandling runs. HandleException takes the first rule whose type and
        /// message match, so list order decides which action applies.
        /// </summary>
        private List<DatevEMAMailbox.ErrorHandling> mErrorHandling;
        private readonly string mHost;
        private readonly string mXmlFile;
        /// <summary>
        /// Caps the RetrieveMessage exports for the whole instance, across all folders; reaching it
        /// makes GetNextMessage throw SilentServerCancelledException.
        /// </summary>
        private readonly int mMaxMailCount;
        private readonly int mTimeout;
        private IReadOnlyList<string> mSentItemsFolders;
        /// <summary>
        /// Set by Cancel and cleared by GetRootFolder; GetNextMessage checks it once per mail.
        /// </summary>
        private bool mCancelled;
        private GenericFolder mRootFolder;
        private ArchiveCache mCache;
        /// <summary>
        /// State of the folder chosen by SelectFolder; GetNextMessage, GetMessageCount and
        /// OnMessageArchived all work on it.
        /// </summary>
        private DatevEMAMailbox.FolderState mCurrentFolder;
        /// <summary>
        /// Counts export attempts, failed ones included; an Abort rule sets it to mMaxMailCount so
        /// that no further mails are fetched.
        /// </summary>
        private int mRetrievedMailCount;
        /// <summary>
        /// One-mail buffer holding the last exported mail and its id. A second RetrieveMessage for
        /// the same key, after GetNextMessage has read the header, copies from memory instead of
        /// exporting again.
        /// </summary>
        private Stream mCurrentMailStream;
        private string mCurrentMailId;
        private DatevEMAClient mClient;

        /// <summary>
        /// ValidateErrorHandling rejects any other exception type name read from
        /// ErrorHandling.json, compared case-insensitively.
        /// </summary>
        private readonly string[] mAllowedExceptionTypes = new string[]
        {
            typeof(FaultException).Name,
            typeof(TimeoutException).Name
        };

        /// <summary>
        ///     A list of fault exceptions whose occurence can be ignored and the corresponding
        ///     e-mail skipped.
        /// </summary>
        private readonly DatevEMAMailbox.ErrorHandling[] mErrorHandlingDefaults = new DatevEMAMailbox.ErrorHandling[]
        {
            new DatevEMAMailbox.ErrorHandling
            {
                // Messages are matched as case-insensitive substrings, so an empty message matches
                // every exception of that type; here every TimeoutException is skipped.
                ExceptionType = typeof(TimeoutException).Name,
                ExceptionMessage = "",
                Action = ExceptionHandlingAction.Skip
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "No mail found in archive.",
                Action = ExceptionHandlingAction.Ignore
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Found more than one mail with ID",
                Action = ExceptionHandlingAction.Ignore
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Mail export failed: File is empty",
                Action = ExceptionHandlingAction.Skip
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Error while getting mail from archive: System.ArgumentNullException",
                Action = ExceptionHandlingAction.Skip
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Source mail must not be null!\r\nParameter name: sourceMail",
                Action = ExceptionHandlingAction.Abort
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Mail export failed: '465401' Objektreferenz nicht festgelegt auf eine Objektinstanz.",
                Action = ExceptionHandlingAction.Ignore
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Mail export failed: '434902' Der Index war ausserhalb des Bereichs. Er muss nicht negativ und kleiner als die Sammlung sein.",
                Action = ExceptionHandlingAction.Ignore
            },
            new DatevEMAMailbox.ErrorHandling
            {
                ExceptionType = typeof(FaultException).Name,
                ExceptionMessage = "Mail export failed: ",
                Action = ExceptionHandlingAction.Skip
            }
        };

        /// <summary>
        /// Filled by LoadFolderStructure under each folder's Path, which GetOrCreateFolder also
        /// sets as the folder Key; SelectFolder looks mails up by that same string.
        /// </summary>
        private Dictionary<string, List<mail>> mMailsByFolder = new Dictionary<string, List<mail>>();

        /// <summary>
        /// Only stores settings and creates the client; nothing is read from disk until
        /// GetRootFolder.
        /// </summary>
        public DatevEMAMailbox(string host, string xmlFile, int maxMailCount, int timeout, IReadOnlyList<string> sentItemsFolders, ArchiveCache cache)
        {
            mHost = host;
            mXmlFile = xmlFile;
            mMaxMailCount = maxMailCount;
            mTimeout = timeout;
            mCache = cache;
            mSentItemsFolders = sentItemsFolders;
            mClient = new DatevEMAClient(mHost, mTimeout);
        }

        /// <summary>
        /// Only retrieving and folder listing are offered; creating, appending, deleting and
        /// expunging throw NotSupportedException.
        /// </summary>
        public SourceMailboxServerFeatures SupportMask
        {
            get
            {
                return SourceMailboxServerFeatures.Retrieve | SourceMailboxServerFeatures.Folders;
            }
        }

        public bool IsReady
        {
            get
            {
                return true;
            }
        }

        public bool IsReadOnlyFolder
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the rule list once. When ErrorHandling.json exists beside the export file, its
        /// rules come first, each one validated. Every default whose type and message are not
        /// already present (ignoring case) is then appended, so file rules win on first match.
        /// Without the file only the defaults are used.
        /// </summary>
        private void LoadErrorHandling()
        {
            if (mErrorHandling != null)
            {
                return;
            }

            DebugLog.WriteLine("Loading error handling configuration...");
            string errorHandlingFilePath = Path.Combine(Path.GetDirectoryName(mXmlFile), "ErrorHandling.json");
            if (File.Exists(errorHandlingFilePath))
            {
                mErrorHandling = new List<DatevEMAMailbox.ErrorHandling>();
                string json = File.ReadAllText(errorHandlingFilePath, Encoding.UTF8);
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // An unknown JSON property makes deserialization throw instead of being dropped
                // silently.
                settings.MissingMemberHandling = MissingMemberHandling.Error;
                foreach (DatevEMAMailbox.ErrorHandling errorHandling in JsonConvert.DeserializeObject<List<DatevEMAMailbox.ErrorHandling>>(json, settings))
                {
                    ValidateErrorHandling(errorHandling);
                    mErrorHandling.Add(errorHandling);
                }

                foreach (DatevEMAMailbox.ErrorHandling defaultHandling in mErrorHandlingDefaults)
                {
                    // Example: a file rule for FaultException with the message "no mail found in
                    // archive." replaces the default Ignore rule for that text, because the
                    // comparison ignores case; the file rule's own Action then applies.
                    bool exists = mErrorHandling.Exists(h =>
                        defaultHandling.ExceptionType.Equals(h.ExceptionType, StringComparison.OrdinalIgnoreCase) &&
                        defaultHandling.ExceptionMessage.Equals(h.ExceptionMessage, StringComparison.OrdinalIgnoreCase));
                    if (!exists)
                    {
                        mErrorHandling.Add(defaultHandling);
                    }
                }

                DebugLog.WriteLine("Error handling configuration loaded from file.");
                // Custom rules are echoed to the progress log; defaults go only to the debug log.
                ProgressLog.Current.WriteInfo("Using custom error handling configuration:", false);
                string serialized = JsonConvert.SerializeObject(mErrorHandling);
                DebugLog.WriteLine(serialized);
                ProgressLog.Current.WriteInfo(serialized, true);
                return;
            }

            mErrorHandling = mErrorHandlingDefaults.ToList();
            DebugLog.WriteLine("Using default error handling configuration.");
            DebugLog.WriteLine(JsonConvert.SerializeObject(mErrorHandling));
        }

        /// <summary>
        /// Rejects any action other than Ignore, Skip or Abort, so Rethrow cannot be configured.
        /// Also rejects any exception type outside mAllowedExceptionTypes.
        /// </summary>
        private void ValidateErrorHandling(DatevEMAMailbox.ErrorHandling errorHandling)
        {
            if (!Util.IsOneOf(errorHandling.Action, new ExceptionHandlingAction[] { ExceptionHandlingAction.Ignore, ExceptionHandlingAction.Skip, ExceptionHandlingAction.Abort }))
            {
                throw new InvalidOperationException(string.Format("The action '{0}' is not allowed in '{1}'.", errorHandling.Action, "ErrorHandling.json"));
            }

            if (!mAllowedExceptionTypes.Contains(errorHandling.ExceptionType, StringComparer.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("The exception type '" + errorHandling.ExceptionType + "' is not supported.");
            }
        }

        /// <summary>
        /// Maps a fetch failure to the first rule whose type name equals the exception's, ignoring
        /// case, and whose message is contained in the exception message. No match returns Rethrow.
        /// Ignore also appends the mail to the ignore file, so later runs pass it over before
        /// fetching. Skip only logs, so the mail is tried again next run. Abort ends fetching for
        /// this run.
        /// </summary>
        private ExceptionHandlingAction HandleException(Exception exception, mail mail)
        {
            // Generic types have names such as "FaultException`1", so the loop climbs to the first
            // non-generic base; a FaultException<TDetail> is therefore matched as FaultException.
            Type exceptionType = exception.GetType();
            while (exceptionType.IsGenericType)
            {
                exceptionType = exceptionType.BaseType;
            }

            string typeName = exceptionType.Name;
            string message = exception.Message ?? "";
            // Example: the message "Mail export failed: File is empty" hits that Skip default
            // before the broader "Mail export failed: " default, because the first match in list
            // order wins.
            DatevEMAMailbox.ErrorHandling errorHandling = mErrorHandling.FirstOrDefault(h =>
                typeName.Equals(h.ExceptionType, StringComparison.OrdinalIgnoreCase) &&
                StringUtil.Contains(message, h.ExceptionMessage, StringComparison.OrdinalIgnoreCase));

            string mailText = Resources.FormatDatevEMAMail(mail.id);
            string errorText = typeName + ": " + message;

            if (errorHandling == null)
            {
                DebugLog.WriteError(mailText + " - " + errorText, exception);
                return ExceptionHandlingAction.Rethrow;
            }

            switch (errorHandling.Action)
            {
                case ExceptionHandlingAction.Ignore:
                    DebugLog.WriteWarning(mailText + " is ignored: " + errorText);
                    ProgressLog.Current.WriteWarning(mailText + " - " + Resources.DatevEMAMailIgnored + " - " + errorText, false);
                    AddIgnoredMail(mail.id, errorHandling);
                    return errorHandling.Action;
                case ExceptionHandlingAction.Skip:
                    DebugLog.WriteError(mailText + " is skipped: " + errorText, exception);
                    ProgressLog.Current.WriteError(mailText + " - " + Resources.DatevEMAMailSkipped + " - " + errorText, false);
                    return errorHandling.Action;
                case ExceptionHandlingAction.Abort:
                    DebugLog.WriteError(mailText + " aborts: " + errorText, exception);
                    ProgressLog.Current.WriteError(mailText + " - " + Resources.DatevEMAMailAborted + " - " + errorText, false);
                    return errorHandling.Action;
                // Reached only for an action outside the three validated ones; it is treated as
                // Abort.
                default:
                    DebugLog.WriteError(string.Format("Unknown exception handling action '{0}'.", errorHandling.Action), exception);
                    ProgressLog.Current.WriteError(Resources.FormatDatevEMAUnknownAction(errorHandling.Action.ToString()), false);
                    return ExceptionHandlingAction.Abort;
            }
        }

        /// <summary>
        /// Reads the ignore file once. Each non-blank line holds a mail id, optionally followed by
        /// a tab and the fields written by AddIgnoredMail; only the trimmed text before the first
        /// tab is kept. A missing file yields an empty set.
        /// </summary>
        private void LoadIgnoredMails()
        {
            if (mIgnoredMailIds != null)
            {
                return;
            }

            if (mIgnoredMailsFilePath == null)
            {
                mIgnoredMailsFilePath = Path.Combine(Path.GetDirectoryName(mXmlFile), "IgnoredMails.txt");
            }

            mIgnoredMailIds = new HashSet<string>();
            if (!File.Exists(mIgnoredMailsFilePath))
            {
                return;
            }

            DebugLog.WriteLine("Reading ignored mails...");
            using (StreamReader reader = new StreamReader(mIgnoredMailsFilePath, Encoding.UTF8))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        // Example: the line "abc", a tab, and then the quoted type and message
                        // yields the id "abc"; a line "  abc  " with no tab also yields "abc".
                        int separatorIndex = line.IndexOf("\t");
                        string mailId;
                        if (separatorIndex < 0)
                        {
                            mailId = line.Trim();
                        }
                        else
                        {
                            mailId = line.Substring(0, separatorIndex).Trim();
                        }
                        mIgnoredMailIds.Add(mailId);
                    }
                }
            }

            if (mIgnoredMailIds.Count == 0)
            {
                ProgressLog.Current.WriteInfo(Resources.DatevEMANoMailsFromIgnoreFile, false);
            }
            else
            {
                ProgressLog.Current.WriteWarning(Resources.FormatDatevEMAMailsFromIgnoreFile(mIgnoredMailIds.Count), false);
            }

            DebugLog.WriteLine(string.Format("{0} ignored mails read.", mIgnoredMailIds.Count));
        }

        /// <summary>
        /// Writes one line per ignored mail: the id, then the rule's exception type and message,
        /// separated by tabs. Both values are JSON-encoded, so line breaks inside a message become
        /// escapes and the entry stays on one line. The file is reopened in append mode for each
        /// call.
        /// </summary>
        private void AddIgnoredMail(string mailId, DatevEMAMailbox.ErrorHandling errorHandling)
        {
            using (StreamWriter writer = new StreamWriter(mIgnoredMailsFilePath, true, Encoding.UTF8))
            {
                writer.WriteLine(mailId + "\t" + ToJsonString(errorHandling.ExceptionType) + "\t" + ToJsonString(errorHandling.ExceptionMessage));
            }
        }

        private string ToJsonString(string value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Must run before a folder is selected and messages are pulled, since it loads the tree,
        /// the rules and the ignore set that GetNextMessage reads. It also clears a previous
        /// cancellation.
        /// </summary>
        public GenericFolder GetRootFolder()
        {
            mCancelled = false;
            if (mRootFolder == null)
            {
                LoadFolderStructure();
            }
            if (mErrorHandling == null)
            {
                LoadErrorHandling();
            }
            if (mIgnoredMailIds == null)
            {
                LoadIgnoredMails();
            }
            return mRootFolder;
        }

        public object CreateFolder(object parentFolder, string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Expects the folder's Key, which is its Path string. Re-selecting the current folder
        /// keeps its position and cache state. Selecting any other folder builds fresh state from
        /// the cache and the mail list, starting at the first mail. A path with no mails gets an
        /// empty list.
        /// </summary>
        public void SelectFolder(object folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            string folderName = (string)folder;
            if (mCurrentFolder != null && mCurrentFolder.FolderName == folderName)
            {
                DebugLog.WriteLine(string.Format("Folder {0} is already selected.", mCurrentFolder));
                return;
            }

            DebugLog.WriteLine("Reading cache for folder '" + folderName + "'.");
            DateTime lastWriteTimeUtc;
            // Ids archived in earlier runs; lastWriteTimeUtc later decides whether SaveFolderCache
            // has to refresh the entry.
            HashSet<string> archivedMailIds = ReadCachedArchivedMailIds(folderName, out lastWriteTimeUtc);
            DebugLog.WriteLine("Cache read for folder '" + folderName + "'.");

            List<mail> mails;
            if (!mMailsByFolder.TryGetValue(folderName, out mails))
            {
                mails = new List<mail>();
            }

            mCurrentFolder = new DatevEMAMailbox.FolderState(folderName, archivedMailIds, lastWriteTimeUtc, mails);
        }

        /// <summary>
        /// Counts every mail in the selected folder, including those GetNextMessage will pass over
        /// as cached or ignored; returns 0 when no folder is selected.
        /// </summary>
        public int GetMessageCount(MessageCountOptions options)
        {
            int? count = mCurrentFolder?.Mails?.Count;
            if (!count.HasValue)
            {
                return 0;
            }
            return count.GetValueOrDefault();
        }

        /// <summary>
        /// Walks the selected folder, passing over mails already in the archive cache or the ignore
        /// set, fetches the first remaining one and builds its info from the MIME header. Fetch
        /// failures go through HandleException. When the folder is exhausted or the fetch limit is
        /// reached, the folder cache is saved. Reaching the limit then throws
        /// SilentServerCancelledException; otherwise null ends the folder.
        /// </summary>
        public SourceMessageInfo GetNextMessage()
        {
            if (mCurrentFolder == null)
            {
                throw new InvalidOperationException("No folder selected.");
            }

            mail mail;
            // Example: with mMaxMailCount 100 and 100 fetches done, the loop does not start, the
            // cache is saved and the cancellation exception is thrown, even if the folder still
            // has mails.
            while (mRetrievedMailCount < mMaxMailCount && mCurrentFolder.TryGetNextMail(out mail))
            {
                // Returning here on cancel leaves the folder cache unsaved.
                if (mCancelled)
                {
                    return null;
                }

                if (mCurrentFolder.CachedArchivedMailIds.Contains(mail.id))
                {
                    continue;
                }

                if (mIgnoredMailIds.Contains(mail.id))
                {
                    continue;
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    try
                    {
                        // Fills the one-mail buffer, so the caller's later RetrieveMessage with
                        // the same key is served from memory.
                        RetrieveMessage(mail.id, stream);
                    }
                    catch (Exception ex)
                    {
                        switch (HandleException(ex, mail))
                        {
                            case ExceptionHandlingAction.Ignore:
                            case ExceptionHandlingAction.Skip:
                                continue;
                            case ExceptionHandlingAction.Abort:
                                // Raising the count to the limit ends the loop at its next check,
                                // so an Abort finishes with the cache saved and
                                // SilentServerCancelledException thrown.
                                mRetrievedMailCount = mMaxMailCount;
                                continue;
                            case ExceptionHandlingAction.Rethrow:
                            default:
                                throw;
                        }
                    }

                    // RetrieveMessage leaves the stream at its end, so it is rewound before the
                    // header is parsed.
                    stream.Position = 0L;
                    Header header = Header.ReadFrom(stream);
                    SourceMessageInfo messageInfo = new SourceMessageInfo();
                    messageInfo.Key = mail.id;
                    messageInfo.DateUtc = GetMessageDate(header);
                    messageInfo.ArcDateUtc = GetArchiveDate(mail);
                    messageInfo.NormalizedMessageID = header.NormalizedMessageID;
                    messageInfo.NormalizedHeaderHash = header.NormalizedHeaderHash;
                    messageInfo.MustNotDelete = false;
                    messageInfo.DisplayName = header.FastDispSubject;
                    messageInfo.IsRead = true;
                    messageInfo.IsSent = false;
                    messageInfo.OverrideFolder = mCurrentFolder.FolderName;
                    return messageInfo;
                }
            }

            // Reached when the folder is exhausted or the limit is hit; persists the ids marked by
            // OnMessageArchived.
            SaveFolderCache(mCurrentFolder);
            if (mRetrievedMailCount >= mMaxMailCount)
            {
                throw new SilentServerCancelledException();
            }
            return null;
        }

        /// <summary>
        /// Copies a mail into target, exporting it from the service only when the key differs from
        /// the buffered id. Each export attempt counts toward mMaxMailCount, even one that fails.
        /// On failure the buffer is dropped and the id is set to null, so the next call exports
        /// again.
        /// </summary>
        public void RetrieveMessage(object key, Stream target)
        {
            string mailId = (string)key;
            if (mailId != mCurrentMailId)
            {
                mRetrievedMailCount++;
                if (mCurrentMailStream != null)
                {
                    mCurrentMailId = string.Empty;
                    Util.DisposeAndNull<Stream>(ref mCurrentMailStream);
                }

                DebugLog.WriteLine("Retrieving mail '" + mailId + "'.");
                mCurrentMailStream = new MSMemoryStream();
                try
                {
                    using (Stream mailStream = mClient.ExportMail(mailId))
                    {
                        StreamUtil.Copy(mailStream, mCurrentMailStream);
                    }
                    mCurrentMailId = mailId;
                }
                catch (Exception)
                {
                    mCurrentMailId = null;
                    Util.DisposeAndNull<Stream>(ref mCurrentMailStream);
                    throw;
                }
            }

            // Rewound on every call so that each copy of the same mail gets the whole content.
            mCurrentMailStream.Position = 0L;
            StreamUtil.Copy(mCurrentMailStream, target);
        }

        /// <summary>
        /// Records the key in the selected folder's cache set and flags that set for writing; it is
        /// saved under the selected folder's name.
        /// </summary>
        public void OnMessageArchived(object key, string archiveKey)
        {
            if (mCurrentFolder == null)
            {
                throw new InvalidOperationException("No folder selected.");
            }
            mCurrentFolder.MarkArchived((string)key);
        }

        public void Dispose()
        {
            mCurrentMailStream?.Dispose();
            mClient?.Dispose();
        }

        /// <summary>
        /// Deserializes the export XML and places each mail in a folder built from its mailbox
        /// address and parent folder path, then sorts the tree. Throws when no export file was
        /// given.
        /// </summary>
        private void LoadFolderStructure()
        {
            if (mXmlFile == null)
            {
                throw new InvalidOperationException("No export file specified.");
            }

            export exportData = XmlUtil.DeserializeFromFile<export>(mXmlFile, Encoding.UTF8);
            GenericFolder root = new GenericFolder();
            foreach (mailbox mailbox in exportData.mailboxes)
            {
                foreach (mail mail in mailbox.mails)
                {
                    GenericFolder folder = GetOrCreateFolder(mail, mailbox, root);
                    AddMailToFolder(folder.Path, mail);
                }
            }
            root.Sort(true);
            mRootFolder = root;
        }

        /// <summary>
        /// Mails keep their order from the export file, and GetNextMessage serves them in that
        /// order.
        /// </summary>
        private void AddMailToFolder(string folderPath, mail mail)
        {
            List<mail> mails;
            if (!mMailsByFolder.TryGetValue(folderPath, out mails))
            {
                mails = new List<mail>();
                mMailsByFolder.Add(folderPath, mails);
            }
            mails.Add(mail);
        }

        /// <summary>
        /// Creates or reuses the folder for the mail's path and sets its Key to its Path. The
        /// folder becomes SentItems when any path segment equals a configured name; Intersect's
        /// default string comparison is case-sensitive.
        /// </summary>
        private GenericFolder GetOrCreateFolder(mail mail, mailbox mailbox, GenericFolder root)
        {
            string[] path = GetFolderPath(mail, mailbox);
            GenericFolder folder = root.CreatePath(path);
            if (mSentItemsFolders.Intersect(path).Any())
            {
                folder.Purpose = FolderPurpose.SentItems;
            }
            folder.Key = folder.Path;
            return folder;
        }

        /// <summary>
        /// Falls back to the current time when no date can be derived from the header.
        /// </summary>
        private DateTime GetMessageDate(Header header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }

            DateTime? date = new MimeDateAnalyzer { HeaderString = header.ToString() }.SupposedDate;
            if (!date.HasValue)
            {
                return DateTime.UtcNow;
            }
            return date.GetValueOrDefault();
        }

        /// <summary>
        /// A year of "9999", or a date from 9999 onward, is treated as missing and replaced by the
        /// current time. Any other export date is labeled UTC without conversion.
        /// </summary>
        private DateTime GetArchiveDate(mail mail)
        {
            if (mail.archiveYear == "9999" || mail.archiveDate >= new DateTime(9999, 1, 1))
            {
                return DateTime.UtcNow;
            }
            return DateTime.SpecifyKind(mail.archiveDate, DateTimeKind.Utc);
        }

        /// <summary>
        /// Example: mailbox address M, lowercased to m, with parentFolder "Inbox/Projects" yields
        /// [m, m, "Inbox", "Projects"], so the address forms both a top-level node and a child of
        /// the same name.
        /// </summary>
        private string[] GetFolderPath(mail mail, mailbox mailbox)
        {
            List<string> path = mail.parentFolder.Split(new char[] { '/' }).ToList();
            path.InsertRange(0, new string[] { mailbox.userMailAddress.ToLowerInvariant(), mailbox.userMailAddress.ToLowerInvariant() });
            return path.ToArray();
        }

        /// <summary>
        /// Entries are separate per host and folder, so the same folder name under another host
        /// gets its own entry.
        /// </summary>
        private string GetCacheKey(string folderName)
        {
            return "DatevEMA_" + mHost + "_" + folderName;
        }

        /// <summary>
        /// Writes the full id set when something in this folder was archived. Otherwise it only
        /// touches the entry when the cache reports its write time as outdated, so unchanged
        /// folders are not rewritten.
        /// </summary>
        private void SaveFolderCache(DatevEMAMailbox.FolderState folderState)
        {
            if (mCache == null)
            {
                throw new InvalidOperationException("No cache available.");
            }

            if (folderState.CacheInvalidated)
            {
                WriteCachedArchivedMailIds(folderState.FolderName, folderState.CachedArchivedMailIds);
                return;
            }

            if (mCache.IsOutdated(folderState.CacheLastWriteTimeUtc))
            {
                mCache.Touch(GetCacheKey(folderState.FolderName));
            }
        }

        /// <summary>
        /// Serializes the id set as a JSON array in UTF-8 without a BOM. leaveOpen keeps the memory
        /// stream usable after the writer flushes on dispose. Errors are logged and rethrown.
        /// </summary>
        private void WriteCachedArchivedMailIds(string folderName, HashSet<string> mailIds)
        {
            if (mCache == null)
            {
                throw new InvalidOperationException("No cache available.");
            }

            try
            {
                using (MSMemoryStream stream = new MSMemoryStream())
                {
                    using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                    {
                        JsonSerializer.CreateDefault().Serialize(writer, mailIds);
                    }
                    mCache.Write(GetCacheKey(folderName), stream);
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteError("Error writing the cache of archived mails.", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the cached id set. An entry that is missing, holds JSON null or cannot be read
        /// gives an empty set; read errors are only logged, so every mail of the folder is fetched
        /// again. lastWriteTimeUtc starts as MinValue and otherwise holds what TryRead reports.
        /// </summary>
        private HashSet<string> ReadCachedArchivedMailIds(string folderName, out DateTime lastWriteTimeUtc)
        {
            if (mCache == null)
            {
                throw new InvalidOperationException("No cache available.");
            }

            lastWriteTimeUtc = DateTime.MinValue;
            try
            {
                MSMemoryStream stream;
                if (mCache.TryRead(GetCacheKey(folderName), out stream, out lastWriteTimeUtc))
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                        using (JsonTextReader jsonReader = new JsonTextReader(reader))
                        {
                            return JsonSerializer.CreateDefault().Deserialize<HashSet<string>>(jsonReader) ?? new HashSet<string>();
                        }
                    }
                    finally
                    {
                        // Disposed here whether or not deserialization succeeds; the reader was
                        // opened with leaveOpen.
                        stream.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.WriteError("Error reading the cache of archived mails.", ex);
            }
            return new HashSet<string>();
        }

        public void AppendMessage(Stream message, DateTime? date)
        {
            throw new NotSupportedException();
        }

        public void DeleteMessage(object key)
        {
            throw new NotSupportedException();
        }

        public void ExpungeFolder()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only sets a flag: GetNextMessage returns null at its next mail, and the next
        /// GetRootFolder clears the flag.
        /// </summary>
        public void Cancel()
        {
            mCancelled = true;
        }

        /// <summary>
        /// One rule from ErrorHandling.json or the defaults. ExceptionType and Action are required;
        /// a missing ExceptionMessage is populated as empty, which matches every message of that
        /// type.
        /// </summary>
        internal sealed class ErrorHandling
        {
            [JsonProperty("ExceptionType", Required = Required.Always)]
            public string ExceptionType { get; set; }

            [DefaultValue("")]
            [JsonProperty("ExceptionMessage", DefaultValueHandling = DefaultValueHandling.Populate)]
            public string ExceptionMessage { get; set; }

            [JsonProperty("Action", Required = Required.Always)]
            [JsonConverter(typeof(DatevEMAMailbox.ExceptionHandlingActionConverter))]
            public DatevEMAMailbox.ExceptionHandlingAction Action { get; set; }
        }

        /// <summary>
        /// Writes actions by enum name. Reads Ignore, Skip or Abort, ignoring case, after trimming;
        /// any other text, Rethrow included, throws with the JSON path and position.
        /// </summary>
        internal sealed class ExceptionHandlingActionConverter : JsonConverter
        {
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                DatevEMAMailbox.ExceptionHandlingAction action = (DatevEMAMailbox.ExceptionHandlingAction)value;
                writer.WriteValue(Enum.GetName(typeof(DatevEMAMailbox.ExceptionHandlingAction), action));
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                string text = ((string)reader.Value)?.Trim();
                if (text.Equals("Ignore", StringComparison.OrdinalIgnoreCase))
                {
                    return DatevEMAMailbox.ExceptionHandlingAction.Ignore;
                }
                if (text.Equals("Skip", StringComparison.OrdinalIgnoreCase))
                {
                    return DatevEMAMailbox.ExceptionHandlingAction.Skip;
                }
                if (text.Equals("Abort", StringComparison.OrdinalIgnoreCase))
                {
                    return DatevEMAMailbox.ExceptionHandlingAction.Abort;
                }

                IJsonLineInfo lineInfo = reader as IJsonLineInfo;
                throw new JsonSerializationException("Unknown action '" + text + "'.", reader.Path, lineInfo != null ? lineInfo.LineNumber : 0, lineInfo != null ? lineInfo.LinePosition : 0, null);
            }

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(string);
            }
        }

        /// <summary>
        /// Position and archive cache for one selected folder. The mail list is shared with
        /// mMailsByFolder, but the index lives only here, so each new FolderState starts from the
        /// first mail.
        /// </summary>
        private sealed class FolderState
        {
            public string FolderName { get; private set; }

            public HashSet<string> CachedArchivedMailIds { get; private set; }

            public DateTime CacheLastWriteTimeUtc { get; private set; }

            public bool CacheInvalidated { get; set; }

            public List<mail> Mails { get; private set; }

            public int CurrentMailIndex { get; private set; }

            public FolderState(string folderName, HashSet<string> cachedArchivedMailIds, DateTime cacheLastWriteTimeUtc, List<mail> mails)
            {
                FolderName = folderName;
                CachedArchivedMailIds = cachedArchivedMailIds;
                CacheLastWriteTimeUtc = cacheLastWriteTimeUtc;
                Mails = mails;
            }

            public bool TryGetNextMail(out mail mail)
            {
                mail = null;
                if (CurrentMailIndex >= Mails.Count)
                {
                    return false;
                }
                mail = Mails[CurrentMailIndex];
                CurrentMailIndex++;
                return true;
            }

            /// <summary>
            /// Flags the set for a full rewrite in SaveFolderCache; adding an id that is already
            /// present still sets the flag.
            /// </summary>
            public void MarkArchived(string mailId)
            {
                CachedArchivedMailIds.Add(mailId);
                CacheInvalidated = true;
            }
        }

        /// <summary>
        /// Rethrow comes only from HandleException when no rule matches; the converter and
        /// ValidateErrorHandling keep it out of configuration.
        /// </summary>
        internal enum ExceptionHandlingAction
        {
            Ignore = 0,
            Skip = 1,
            Abort = 2,
            Rethrow = 3,
        }
    }
}
