/*
 * Imports messages from a source mailbox into an archive service. DoWork builds a depth-first list
 * of included folders, ProcessSourceFolders walks it by index, and ProcessSourceFolder enumerates
 * each folder's messages, hands each to ProcessMailboxMessage, and deletes the source copy when
 * the delete condition allows. ProcessMailboxMessage applies the unread and date filters, then
 * either archives into one configured target user's folder (ProcessMailboxMessageNormal) or, with
 * no target user, unwraps gateway and journal reports and maps senders and recipients to users
 * through lazily built SMTP and POP3 dictionaries (ProcessMailboxMessageMultidrop). Counters
 * filled during the run become user messages in DoWork's finally block. Every helper reads
 * _context, so DoWork must set it before any of them runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

/// <summary>
/// Single-use worker: the _dirty flag makes a second DoWork call throw, and all counters, caches
/// and mappings live on the instance for that one run.
/// </summary>
internal sealed class MailboxImportWorker : ImportWorker {
    /// <summary>
    /// Created in DoWork from the import profile and read by every helper method; disposed at the
    /// end of DoWork.
    /// </summary>
    private ArchiveJobConfig _context;
    private bool _dirty;
    /// <summary>
    /// Limits delete and purge failures to one user-visible error per run; later failures are only
    /// logged.
    /// </summary>
    private bool _deleteCurrentMessageErrorReported;
    /// <summary>
    /// Folders to process, in parent-before-child order from InternalBuildFlatFolderList; set to
    /// null in DoWork's finally block, after which ProcessSourceFolders throws.
    /// </summary>
    private List<FolderNode> _mailboxFoldersFlat = new List<FolderNode>();
    /// <summary>
    /// Index into _mailboxFoldersFlat of the folder being processed; ReportProgressInCurrentFolder
    /// uses it as the number of fully finished folders.
    /// </summary>
    private int _currentFolderIndex = -1;

    private int _deletedCount;
    private int _notDeletedFlaggedCount;
    private int _movedCount;
    /// <summary>
    /// These two counters are increased only in the multidrop path; DoWork warns when journal
    /// processing is on, non-journal messages were seen and no journal report was.
    /// </summary>
    private int _processedNonJournalRepCount;
    private int _processedJournalRepCount;
    private int _invalidSignatureCount;
    private int _noUnencryptedMessageFoundCount;
    /// <summary>
    /// Count of messages with no matching user; _unmappableExample holds the deduplicated addresses
    /// of the first such message for the summary text.
    /// </summary>
    private int _unmappableCount;
    private string _unmappableExample;
    /// <summary>
    /// Each of these flags stays null until its error kind first occurs, is then read once from the
    /// global properties (a missing property counts as false) and is reused for the rest of the
    /// run.
    /// </summary>
    private bool? _skipInconvertibleToMime;
    private bool? _skipVirusDetected;
    private bool? _skipEWSErrorItemNotFound;
    private bool? _skipGraphConversionError;
    private bool? _skipGraphErrorItemNotFound;
    private UserInfoList _userList;
    private UserInfo _userInfo;
    /// <summary>
    /// Built on first use from _userList by SmtpMappingsNeeded and Pop3MappingsNeeded; they are
    /// looked up with addresses and POP3 names that must already be lowercase.
    /// </summary>
    private Dictionary<string, UserInfo[]> _smtpMappings;
    private Dictionary<string, UserInfo[]> _pop3Mappings;
    /// <summary>
    /// Keys already sent to the archive service with auto-move requested. HashSet.Add returns false
    /// for a repeat, so auto-move is asked for only the first time a key appears in this run.
    /// </summary>
    private HashSet<string> _skipDoubleAutoMove = new HashSet<string>();
    /// <summary>
    /// Gid from the last archive hit or archive in the normal path; used as the gid hint for a
    /// message that carries no store hint of its own.
    /// </summary>
    private int? _lastMailboxMessageNormalGid;

    /// <summary>
    /// Captured from the first folder whose mailbox has an active signature check and added to the
    /// audit log by AddAdditionalAuditLogEntries.
    /// </summary>
    private string _publicKeyHash;

    public MailboxImportWorker(ImportProfile2 importProfile) : base(importProfile) { }

    protected override void DoWork() {
      WorkerHelper.WorkerStarting(this.ImportProfile);

      // Set before any other step, so a run that fails part way still blocks a second run on the
      // same instance.
      if (_dirty) throw new InvalidOperationException();
      _dirty = true;

      if (this.ImportProfile == null) throw new InvalidOperationException();
      this.SetTitle(this.ImportProfile.Name);

      IOutboundSecurity importProfileArcProfile = this.ImportProfile as IOutboundSecurity;
      if (importProfileArcProfile != null && !importProfileArcProfile.OutboundConnectionSecure) {
        UserMessageList.Current.Warning(ConnectorResources.InsecureConnectionForImportProfile, logToSysLogWriter: false);
      }

      if (this.ImportProfile is IDirectorySyncOption && ((IDirectorySyncOption)this.ImportProfile).PerformDirectorySync) {
        DirectorySynchronizer.Synchronize(this.ImportProfile.ProfileHost.Service);
      }

      // The status text names the host only when the profile defines one.
      if (this.ImportProfile["host"] == null) {
        this.WriteLineAndReportStatus(ConnectorResources.ImportWorkerInitializing);
      } else {
        this.WriteLineAndReportStatus(ConnectorResources.ImportWorkerConnecting(this.ImportProfile["host"]));
      }

      Logger.Info("Initializing...");

      // The local copy is what the outer finally disposes; the field gives the helper methods and
      // CancelAsync access to the same object.
      ArchiveJobConfig context = _context = this.ImportProfile.CreateMailboxImportWorkerContext();
      try {
        // A cancel requested before the context existed could not reach the mailbox through
        // CancelAsync, because _context was still null then, so it is forwarded here.
        if (this.CancellationPending) { _context.SourceMailbox.CancelAsync(); }
        _context.DumpToDebugLog();

        // Inbox-only filtering relies on FolderNode.IsInboxFolder, so a mailbox without that
        // capability is refused before any folder is read.
        if (_context.SourceFoldersInboxAndSubfoldersOnly && !FlagsHelper.IsSet(_context.SourceMailbox.SupportMask, StoreCapabilities.InboxFolderDetection)) {
          throw new InvalidOperationException("IMailbox implementation does not support the IsInboxFolder property.");
        }

        // Only descendants of the source root are collected; the root node itself is never added.
        InternalBuildFlatFolderList(_context.SourceFolders, _mailboxFoldersFlat, _context.SourceFoldersInboxAndSubfoldersOnly, false);

        // A target user name selects the normal path; its UserInfo is fetched once here and later
        // passed to BuildFolderName.
        if (_context.TargetUserName != null) {
          _userInfo = this.InvokeUserGetInfo(_context.TargetUserName, false, true);
        }

        // If the lower bound is at or after the upper bound, every message would fail one of the
        // two date filters, so no folder is processed and the finally block shows a warning
        // instead.
        bool contradictingDates = _context.FilterCutOffBeforeDateUtc != null && _context.FilterCutOffDateUtc != null && _context.FilterCutOffBeforeDateUtc >= _context.FilterCutOffDateUtc;
        try {
          if (!contradictingDates) {
            Logger.Info("Processing folders...");
            this.ProcessSourceFolders();
          }
        } finally {
          // Warns only when journal processing and its warning are on, no journal report was seen,
          // and at least one other message was processed.
          if (_context.SourceProcessExchangeJournalReports && _context.SourceWarnIfNoExchangeJournalReports && _processedJournalRepCount == 0 && _processedNonJournalRepCount != 0) {
            UserMessageList.Current.Warning(RalviRio.Connectors.ExchangeJournal.SR.WarnNotSeenEnvelopeJournalReports, logToSysLogWriter: false);
          }

          // The summary explains what happened to unmappable messages: sent to the catch-all
          // folder, deleted, or skipped, checked in that order, plus the recorded example when
          // there is one.
          if (_unmappableCount > 0) {
            string unmappableWarning = ConnectorResources.ImportWorkerUnmappableMessages(_unmappableCount) + " ";
            if (_context.TargetFolderCatchall != null) {
              unmappableWarning += ConnectorResources.ImportWorkerUnmappableMessagesCatchall(_context.TargetFolderCatchall);
            } else if (_context.DeleteUnmappable) {
              unmappableWarning += ConnectorResources.ImportWorkerUnmappableMessagesDeleted;
            } else {
              unmappableWarning += ConnectorResources.ImportWorkerUnmappableMessagesSkipped;
            }
            if (_unmappableExample != null) {
              unmappableWarning = unmappableWarning + " " + ConnectorResources.ImportWorkerUnmappableExample(_unmappableExample);
            }
            UserMessageList.Current.Information(unmappableWarning, logToSysLogWriter: false);
          }

          if (_deletedCount > 0) {
            UserMessageList.Current.Information(ConnectorResources.ImportWorkerDeletedMessages(_deletedCount, this.ImportProfile.GetDisplayName()), logToSysLogWriter: false);
          }

          if (_notDeletedFlaggedCount > 0) {
            string uri = HomePageLinkBuilder.CreateHomePageGoWithLanguage("flaggednotdeleted", null).ToUrlString();
            UserMessageList.Current.Information(ConnectorResources.ImportWorkerFlaggedMessagesNotDeleted(_notDeletedFlaggedCount, this.ImportProfile.GetDisplayName(), uri), logToSysLogWriter: false);
          }

          if (_movedCount > 0) {
            UserMessageList.Current.Information(ConnectorResources.ImportWorkerMovedMessages(this.ImportProfile.GetDisplayName(), _movedCount), logToSysLogWriter: false);
          }

          if (_invalidSignatureCount > 0) {
            UserMessageList.Current.Error(ConnectorResources.ImportWorkerInvalidSignatureMessagesSkipped(_invalidSignatureCount), logToSysLogWriter: false);
          }

          if (contradictingDates) {
            UserMessageList.Current.Warning(ConnectorResources.ImportWorkerContradictingDateFilters, logToSysLogWriter: false);
          }

          if (_noUnencryptedMessageFoundCount > 0) {
            UserMessageList.Current.Information(ConnectorResources.ImportWorkerMessagesWithoutUnencrytpedJournalReport(_noUnencryptedMessageFoundCount), logToSysLogWriter: false);
          }

          // Runs even after a failure or cancel, so the summary messages and the finished call
          // always follow a started run.
          _mailboxFoldersFlat = null;
          this.ReportProgress(100);
          this.WriteLineAndReportStatus(ConnectorResources.ImportWorkerFinishing);
          // Receives TargetUserName, which is null in the multidrop case.
          this.InvokeMessageArchiveFinished(_context.TargetUserName);
        }
      } finally {
        if (context != null) { ((IDisposable)context).Dispose(); }
      }
    }

    /// <summary>
    /// The lists are created only when a key hash exists; the base method is called in every case
    /// with whatever lists result.
    /// </summary>
    protected override void AddAdditionalAuditLogEntries(ref List<string> additionalAuditKeys, ref List<string> additionalAuditValues) {
      if (!string.IsNullOrEmpty(_publicKeyHash)) {
        if (additionalAuditKeys == null) additionalAuditKeys = new List<string>();
        if (additionalAuditValues == null) additionalAuditValues = new List<string>();
        additionalAuditKeys.Add("PublicKeyHash");
        additionalAuditValues.Add(_publicKeyHash);
      }
      base.AddAdditionalAuditLogEntries(ref additionalAuditKeys, ref additionalAuditValues);
    }

    /// <summary>
    /// Recursive depth-first walk, adding a parent before its children. Folders with a null Key are
    /// never added but their subtrees are visited. isSubfolderOfInbox turns true once an inbox
    /// folder has been passed, so with inbox-only on, an inbox and everything under it is kept:
    /// Inbox/Projects is kept even if Projects is not an inbox folder, while a sibling tree with no
    /// inbox above it is dropped.
    /// </summary>
    private void InternalBuildFlatFolderList(FolderNode rootFolder, List<FolderNode> flatList, bool inboxAndSubfoldersOnly, bool isSubfolderOfInbox) {
      foreach (FolderNode folder in rootFolder.Folders) {
        if (folder.Key != null) { 
          // Include and exclude patterns are matched against the folder path ignoring case;
          // auto-exclusion and inbox-only can then only remove a folder, never add one.
          bool isIncluded = FolderPathHelper.IsFolderIncluded_IgnoreCase(folder.Path, _context.SourceFoldersInclude, _context.SourceFoldersExclude);
          if (isIncluded && _context.SourceFoldersAutoExclude && folder.IsAutoExcluded) {
            isIncluded = false;
          }
          if (isIncluded && inboxAndSubfoldersOnly) {
            if (!folder.IsInboxFolder && (!isSubfolderOfInbox)) {
              isIncluded = false;
            }
          }
          if (isIncluded) flatList.Add(folder);
        }
        // Recurses whether or not the folder itself was included, so an excluded parent does not
        // hide included children.
        InternalBuildFlatFolderList(folder, flatList, inboxAndSubfoldersOnly, folder.IsInboxFolder || isSubfolderOfInbox);
      }
    }

    /// <summary>
    /// Iterates with the field index instead of a local so ReportProgressInCurrentFolder can tell
    /// which folder is running.
    /// </summary>
    private void ProcessSourceFolders() {
      if (_mailboxFoldersFlat == null) throw new InvalidOperationException();

      _currentFolderIndex = 0;
      while (_currentFolderIndex < _mailboxFoldersFlat.Count) {
        this.SafeToCancel();
        this.ProcessSourceFolder(_mailboxFoldersFlat[_currentFolderIndex]);
        _currentFolderIndex++;
      }
    }

    /// <summary>
    /// Each folder owns an equal share of 100 percent. Example: 4 folders, index 1, 30 of 120
    /// messages done gives (1 + 0.25) * 25 = 31.25, cast to 31. The result is clamped to 0..100;
    /// total must be nonzero, and callers pass 1 or a positive count.
    /// </summary>
    private void ReportProgressInCurrentFolder(int completed, int total) {
      double percentPerFolder = 100.0 / (double)_mailboxFoldersFlat.Count;
      int percent = (int)((_currentFolderIndex + (double)completed / (double)total) * percentPerFolder);
      if (percent < 0) {
        percent = 0;
      } else if (percent > 100) {
        percent = 100;
      }
      this.ReportProgress(percent);
    }

    /// <summary>
    /// Why ProcessMailboxMessage returned null; ProcessSourceFolder maps it to a CopyResult, and
    /// None also covers a null result from an archive call that archived nothing.
    /// </summary>
    private enum SkipReason {
      None,
      Unread,
      CutoffDate,
      CutoffBeforeDate
    }

    /// <summary>
    /// Handles one folder: selects it, enumerates and processes its messages, deletes those the
    /// delete condition allows, and purges once if anything was deleted. Per-message errors become
    /// item results and do not stop the folder. Any other error becomes the folder's error through
    /// SetCurrentFolderError, except ServerAbortException and ServerArchivingNotPossibleException,
    /// which propagate and end the whole run.
    /// </summary>
    private void ProcessSourceFolder(FolderNode sourceFolder) {
      Logger.Info("Processing messages in folder $", sourceFolder.Path);
      this.BeginFolder(sourceFolder.Path);

      bool anyMessageDeleted = false;
      bool folderRegistered = false;
      bool readOnlyWarningShown = false;
      try {
        this.WriteLineAndReportStatus(ConnectorResources.ImportWorkerReadingFolder);
        // Reports 0 of 1 in this folder, so the bar shows the folder's starting percentage before
        // enumeration begins.
        this.ReportProgressInCurrentFolder(0, 1);
        this.SafeToCancel();

        // A selection failure is only warned about; folderRegistered stays false, the message loop
        // is skipped and the folder moves on without a folder error.
        try {
          MailboxFactory.RequireReady(_context.SourceMailbox);
          _context.SourceMailbox.SelectFolder(sourceFolder.Key);
          folderRegistered = true;
        } catch (ServerAbortException) {
          throw;
        } catch (Exception ex) {
          Logger.Exception("MailboxImportWorker.ProcessMailboxMessages:SelectFolder", ex);
          UserMessageList.Current.Warning(ConnectorResources.SelectFolderError(sourceFolder.Path, ExceptionHelper.Format(ex)), logToSysLogWriter: false);
        }

        ISignatureVerifier signatureCheck = _context.SourceMailbox as ISignatureVerifier;
        // The public key hash is read once per run, from the first folder where the check is
        // active.
        if (signatureCheck != null && signatureCheck.GetSignatureCheckIsActive() && _publicKeyHash == null) {
          _publicKeyHash = signatureCheck.GetPublicKeyHash();
        }
        // The cast to FolderMapping is made for every folder of a ThunderbirdImportProfile; the
        // warning names the first element of the folder path.
        if (this.ImportProfile is ThunderbirdImportProfile && ((FolderMapping)sourceFolder.Key).IsImapMailbox) {
          string[] imapFolderPath = FolderPathHelper.ToPath(sourceFolder.Path);
          UserMessageList.Current.Warning(ConnectorResources.ImapThunderbirdWarning(imapFolderPath[0]), logToSysLogWriter: false);
        }

        if (folderRegistered) {
          // Deletion is disabled only when the mailbox reports the read-only capability and the
          // selected folder is read-only; without that capability every folder counts as writable.
          bool canDelete = !FlagsHelper.IsSet(_context.SourceMailbox.SupportMask, StoreCapabilities.ReadOnlyFolders) || (!_context.SourceMailbox.IsReadOnlyFolder);
          if (!canDelete) {
            Logger.Info("Message deletion disabled in folder $", sourceFolder.Path);
          }

          MailboxFactory.RequireReady(_context.SourceMailbox);
          // The callback shows a running count unless it receives -1, and returning false asks the
          // enumeration to stop once cancellation is pending. The returned total drives the
          // progress bar.
          int totalMessageCount = _context.SourceMailbox.EnumMessages(delegate (int progressTotal) {
            if (progressTotal != -1) { this.ReportStatus(ConnectorResources.ImportWorkerReadingFolder + " " + progressTotal.ToString()); }
            return !this.CancellationPending;
          });
          // Starts at -1 because it is incremented at the top of the loop, so the first message
          // reports 0 completed.
          int completedMessageCount = -1;

          MailboxFactory.RequireReady(_context.SourceMailbox);
          MailboxMessageInfo message = _context.SourceMailbox.NextMessage();

          this.WriteLineAndReportStatus(ConnectorResources.ImportWorkerProcessing);
          while (message != null) {
            completedMessageCount++;
            // Checked for every message, so losing the ability to run archive profiles mid-folder
            // throws out of the whole run rather than failing one item.
            this.InvokeRequireCanRunArchiveProfiles();
            // A zero total would divide by zero in ReportProgressInCurrentFolder, so progress is
            // not reported then.
            if (totalMessageCount > 0) {
              ReportProgressInCurrentFolder(completedMessageCount, totalMessageCount);
            }
            this.SafeToCancel();

            CopyResult status;
            Exception error = null;

            try {
              DateTime? arc = null;
              // With an active signature check, the signature is verified before processing and
              // the message's ArcDateUtc is passed on as the archive date; otherwise null is
              // passed.
              if (signatureCheck != null && signatureCheck.GetSignatureCheckIsActive()) {
                signatureCheck.CheckSignature(message);
                arc = message.ArcDateUtc;
              }

              bool deleteCurrentMessages;
              SkipReason skipReason;
              ProcessResult result;
              try {
                result = this.ProcessMailboxMessage(sourceFolder, message, arc, out skipReason);
                if (result != null) {
                  status = result.JustArchived ? CopyResult.ProcessedArchive : CopyResult.Processed;
                  // For a message archived in this call the archive date is given to CanDelete as
                  // null; for one already in the archive its existing archive date is used.
                  if (_context.DeleteCondition.CanDelete(result.JustArchived ? null : result.ArcDateUtc, result.MsgDateUtc)) {
                    // Flagged or follow-up messages are kept unless DeleteFlaggedMails is on, and
                    // each kept one is counted for the summary with a link.
                    if (message.IsFlaggedOrFollowUpRequired && !_context.DeleteFlaggedMails) {
                      deleteCurrentMessages = false;
                      Logger.Info("Message will not be deleted because of flagged status.");
                      _notDeletedFlaggedCount++;
                    } else {
                      deleteCurrentMessages = true;
                    }
                  } else {
                    deleteCurrentMessages = false;
                  }
                } else {
                  // A null result maps the skip reason to a status; the message is never deleted
                  // in that case.
                  switch (skipReason) {
                    case SkipReason.Unread: status = CopyResult.SkippedFilterUnread; break;
                    case SkipReason.CutoffDate: status = CopyResult.SkippedFilterCutoffDate; break;
                    case SkipReason.CutoffBeforeDate: status = CopyResult.SkippedFilterCutoffBeforeDate; break;
                    case SkipReason.None: default: status = CopyResult.SkippedFilterGeneric; break;
                  }
                  deleteCurrentMessages = false;
                }
              } catch (ServerUnmappableException ex) {
                Logger.Exception("MailboxImportWorker.ProcessMailboxMessage", ex);
                status = CopyResult.SkippedUnmappable;
                deleteCurrentMessages = !message.IsFlaggedOrFollowUpRequired && _context.DeleteUnmappable;
              }

              if (deleteCurrentMessages) {
                if (canDelete) {
                  Logger.Info("Deleting message...");
                  try {
                    MailboxFactory.RequireReady(_context.SourceMailbox);
                    _context.SourceMailbox.DeleteMessage(message.Key);
                    _deletedCount++;
                    anyMessageDeleted = true;
                  } catch (ServerAbortException) {
                    throw;
                  } catch (Exception ex) {
                    Logger.Exception("MailboxImportWorker.ProcessMailboxMessages:DeleteMessage", ex);
                    // Only the first delete failure of the run is shown to the user; the message
                    // still counts as processed with its earlier status.
                    if (!_deleteCurrentMessageErrorReported) {
                      UserMessageList.Current.Error(ConnectorResources.DeleteError(ExceptionHelper.Format(ex)), logToSysLogWriter: false);
                      _deleteCurrentMessageErrorReported = true;
                    }
                  }
                } else {
                  // The read-only warning appears once per folder, however many messages would
                  // have been deleted.
                  if (!readOnlyWarningShown) {
                    UserMessageList.Current.Warning(ConnectorResources.DeleteReadOnlyWarning(sourceFolder.Path), logToSysLogWriter: false);
                    readOnlyWarningShown = true;
                  }
                }
              }
            } catch (ServerAbortException) {
              throw;
            } catch (Exception ex) {
              Logger.Exception("MailboxImportWorker:ProcessMailboxMessageWrapper", ex);
              ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
              status = CopyResult.Error;
              error = ex;

              // A FilenameException is reported as an invalid signature using its file name and
              // counted for the error summary in DoWork.
              FilenameException sex = ex as FilenameException;
              if (sex != null) {
                status = CopyResult.SkippedInvalidSignature;
                error = new Exception(ConnectorResources.SignatureInvalid(sex.Filename));
                _invalidSignatureCount++;
              }

              if (ex is ResponseException && ((ResponseException)ex).ResponseCode == "ErrorMimeContentConversionFailed") {
                // The ??= means the property is read only on the first occurrence of this response
                // code in the run.
                _skipInconvertibleToMime ??= GlobalProperties.ReadBoolean("public.arcclient.skipMimeContentConversionFailed") ?? false;
                if (_skipInconvertibleToMime == true) {
                  status = CopyResult.SkippedEWSInconvertibleToMime;
                  error = null;
                } else { 
                  error = new Exception(ConnectorResources.EwsErrorMimeContentConversionFailed(HomePageLinkBuilder.CreateHomePageGoWithLanguage("mimeconversionfailed", null).ToUrlString()), ex);
                }
              }

              if (ex is ResponseException && ((ResponseException)ex).ResponseCode == "ErrorVirusDetected") {
                _skipVirusDetected ??= GlobalProperties.ReadBoolean("public.arcclient.skipVirusDetected") ?? false;
                if (_skipVirusDetected == true) {
                  status = CopyResult.SkippedEWSVirusDetected;
                  error = null;
                } else {
                  error = new Exception(ConnectorResources.EwsErrorVirusDetected(HomePageLinkBuilder.CreateHomePageGoWithLanguage("virusdetected", null).ToUrlString()), ex);
                }
              }

              if (ex is ResponseException && ((ResponseException)ex).ResponseCode == "ErrorItemNotFound") {
                _skipEWSErrorItemNotFound ??= GlobalProperties.ReadBoolean("public.arcclient.skipEwsErrorItemNotFound") ?? false;
                if (_skipEWSErrorItemNotFound == true) {
                  status = CopyResult.SkippedEWSItemNotFound;
                  error = null;
                } else {
                  error = new Exception(ConnectorResources.EwsErrorItemNotFound(HomePageLinkBuilder.CreateHomePageGoWithLanguage("itemnotfound", null).ToUrlString()), ex);
                }
              }

              // Every WrappedConnectorException is handled under the content conversion property
              // and also logged separately.
              if (ex is WrappedConnectorException) {
                _skipGraphConversionError ??= GlobalProperties.ReadBoolean("public.arcclient.skipGraphContentConversionFailed") ?? false;
                if (_skipGraphConversionError == true) {
                  status = CopyResult.SkippedGraphConversionFailed;
                  error = null;
                } else {
                  error = new Exception(RalviRio.Connectors.Mailboxes.SR.GraphContentConversionFailed(HomePageLinkBuilder.CreateHomePageGo("help", "graphmimeconversionfailed").Product(ProductInfo.GetFullAppName(ProductInfo.ProductType, false)).ToUrlString()), ex);
                }
                Logger.Exception("MSGraphConversionException", ex);
              }
              // An AuthenticationFailedException is handled under the skipGraphErrorItemNotFound
              // property and reported with the mail-item-not-found message.
              if (ex is AuthenticationFailedException) {
                _skipGraphErrorItemNotFound ??= GlobalProperties.ReadBoolean("public.arcclient.skipGraphErrorItemNotFound") ?? false;
                if (_skipGraphErrorItemNotFound == true) {
                  status = CopyResult.SkippedGraphErrorItemNotFound;
                  error = null;
                } else {
                  error = new Exception(RalviRio.Connectors.Mailboxes.SR.GraphErrorMailItemNotFound(HomePageLinkBuilder.CreateHomePageGo("help", "grapherrormailitemnotfound").Product(ProductInfo.GetFullAppName(ProductInfo.ProductType, false)).ToUrlString()), ex);
                }
                Logger.Exception("MSGraphMailItemNotFoundException", ex);
              }
            }

            Logger.Info("Item Status: $", ItemStatusFormatter.Format(status));

            // The item label is the local short date and time followed by the display name, or the
            // no-subject text when the name is null.
            DateTime localDateWithTime = message.DateUtc.ToLocalTime();
            string subDateWithTime = localDateWithTime.ToShortDateString() + " " + localDateWithTime.ToShortTimeString() + " " + (message.DisplayName ?? ConnectorResources.ImportWorkerNoSubject);
            this.SetItemProcessed(subDateWithTime, status, error);

            // Runs after success or a caught per-message failure alike, so one bad message does
            // not stop the folder; a null result ends the loop.
            MailboxFactory.RequireReady(_context.SourceMailbox);
            message = _context.SourceMailbox.NextMessage();
          }

          // Purge runs once per folder after the loop, only if a delete succeeded and the mailbox
          // supports it; its failure shares the once-per-run error flag with deletes.
          if (anyMessageDeleted && FlagsHelper.IsSet(_context.SourceMailbox.SupportMask, StoreCapabilities.Purge)) {
            Logger.Info("Purging...");
            try {
              MailboxFactory.RequireReady(_context.SourceMailbox);
              _context.SourceMailbox.Purge();
            } catch (ServerAbortException) {
              throw;
            } catch (Exception purgeException) {
              Logger.Exception("MailboxImportWorker.ProcessMailboxMessages:Purge", purgeException);
              if (!_deleteCurrentMessageErrorReported) {
                UserMessageList.Current.Error(ConnectorResources.DeleteError(ExceptionHelper.Format(purgeException)), logToSysLogWriter: false);
                _deleteCurrentMessageErrorReported = true;
              }
            }
          }
        }
      } catch (ServerAbortException) {
        throw;
      } catch (ServerArchivingNotPossibleException) {
        throw;
      } catch (Exception folderException) {
        this.SetCurrentFolderError(folderException);
      }
    }

    /// <summary>
    /// Outcome of a processed message: its date, its archive date and whether it was archived in
    /// this call (true) or was already in the archive (false). ArcDateUtc is typed nullable but
    /// always holds the constructor value.
    /// </summary>
    private class ProcessResult {
      private DateTime _msgDateUtc;
      private DateTime _arcDateUtc;
      private bool _justArchived;

      public ProcessResult(DateTime msgDateUtc, DateTime arcDateUtc, bool justArchived) {
        _msgDateUtc = msgDateUtc;
        _arcDateUtc = arcDateUtc;
        _justArchived = justArchived;
      }

      public DateTime MsgDateUtc { get { return _msgDateUtc; } }

      public DateTime? ArcDateUtc { get { return _arcDateUtc; } }

      public bool JustArchived { get { return _justArchived; } }
    }

    /// <summary>
    /// Returns null with skipReason set when a filter skips the message; otherwise dispatches on
    /// whether a target user is configured. The date filters form a half-open window: a message is
    /// kept if cut-off-before &lt;= date &lt; cut-off, so a message dated exactly at the
    /// cut-off-before time is kept and one exactly at the cut-off time is skipped.
    /// </summary>
    private ProcessResult ProcessMailboxMessage(FolderNode mailboxFolder, MailboxMessageInfo msg, DateTime? arcDateUtc, out SkipReason skipReason) {
      skipReason = SkipReason.None;
      // Messages from a sent-items folder are marked as sent, which selects the sent folder
      // pattern and the sent flag of archive jobs later.
      if (mailboxFolder.Purpose == SentItemsMode.SentItems) {
        msg.IsSent = true;
      }

      Logger.Info("Processing message: $ UTC '$', UID 1: $, UID 2: $", msg.DateUtc, msg.DisplayName, msg.NormalizedMessageID, msg.NormalizedHeaderHash);
      if (msg.HeaderHashMapi) Logger.Info("Client submit time from UID 2: $ UTC", ClientSubmitTimeHelper.GetClientSubmitTime(msg.NormalizedHeaderHash));

      // In the normal path these IDs go unchanged to the archive service as lookup keys, so they
      // are checked for normalized form before any filter runs.
      MessageIdNormalizer.RequireMessageIDNormalized(msg.NormalizedMessageID);
      MessageIdNormalizer.RequireHeaderHashNormalized(msg.NormalizedHeaderHash);

      // Check filter

      if (_context.FilterExcludeUnRead == true && !msg.IsRead) {
        Logger.Info("Message has not been read. Skipping.");
        skipReason = SkipReason.Unread;
        return null;
      }

      if (_context.FilterCutOffBeforeDateUtc != null) {
        if (msg.DateUtc < _context.FilterCutOffBeforeDateUtc) {
          Logger.Info("Message date ($ UTC) is earlier than cut-off-before time ($ UTC). Skipping.", msg.DateUtc, _context.FilterCutOffBeforeDateUtc.Value);
          skipReason = SkipReason.CutoffBeforeDate;
          return null;
        }
      }
      if (_context.FilterCutOffDateUtc != null) {
        if (msg.DateUtc >= _context.FilterCutOffDateUtc) {
          Logger.Info("Message date ($ UTC) is same or later than cut-off time ($ UTC). Skipping.", msg.DateUtc, _context.FilterCutOffDateUtc.Value);
          skipReason = SkipReason.CutoffDate;
          return null;
        }
      }

      if (_context.TargetUserName != null) {
        return this.ProcessMailboxMessageNormal(mailboxFolder, msg, arcDateUtc);
      } else {
        return this.ProcessMailboxMessageMultidrop(mailboxFolder, msg, arcDateUtc);
      }
    }

    /// <summary>
    /// Also forwards the cancel to the source mailbox when a context exists; DoWork forwards a
    /// cancel that arrived before the context was created.
    /// </summary>
    public override void CancelAsync() {
      base.CancelAsync();
      _context?.SourceMailbox?.CancelAsync();
    }

    /// <summary>
    /// Asks the archive service what to do with the message in the target user's folder. None, Move
    /// and MoveDone mean it is already archived and return its existing archive date with
    /// JustArchived false; Import fetches the MIME content and archives it. Store hints of the form
    /// GM:gid:mid are read as lookup hints and written back after a hit or an archive when the
    /// mailbox supports them.
    /// </summary>
    private ProcessResult ProcessMailboxMessageNormal(FolderNode mailboxFolder, MailboxMessageInfo msg, DateTime? arcDateUtc) {
      // An OverrideFolder set on the message takes precedence over the pattern-built folder name.
      string archiveFolder = msg.OverrideFolder ?? BuildFolderName(msg.IsSent, _userInfo, mailboxFolder.Path, null);
      int? archiveStoreGidHint = null;
      long? archiveStoreMidHint = null;
      if (msg.StoreHint != null) {
        try {
          // Example: GM:12:3456 gives gid 12 and mid 3456; any other shape is ignored. Parse
          // errors are logged and swallowed, and because the gid is assigned first, a bad mid
          // leaves a gid hint with no mid hint.
          string[] hintParts = msg.StoreHint.Split(':');
          if (hintParts.Length == 3 && hintParts[0] == "GM") {
            archiveStoreGidHint = int.Parse(hintParts[1], System.Globalization.CultureInfo.InvariantCulture);
            archiveStoreMidHint = long.Parse(hintParts[2], System.Globalization.CultureInfo.InvariantCulture);
          }
        } catch (Exception ex) {
          Logger.Exception("MailboxImportWorker.ProcessMailboxMessageNormal:ParseStoreHint", ex);
        }
      }
      // With no hint from the message, the previous message's gid is reused as the gid hint, with
      // no mid hint.
      if (archiveStoreGidHint == null && archiveStoreMidHint == null) {
        archiveStoreGidHint = _lastMailboxMessageNormalGid;
      }
      // With TargetUseDate off, the date takes no part in the archive lookup.
      DateTime? msgDateUtcOrNull = this._context.TargetUseDate ? msg.DateUtc : (DateTime?)null;

      DateTime? arcDate;
      int? archiveStoreGidReal;
      long? archiveStoreMidReal;
      // Header hash is passed only when TargetUseHeaderHash is on. The auto-move argument is true
      // only when TargetAutoMove is on and the key is new; the key joins header hash, message ID,
      // 1 or 0 for sent and, with TargetUseDate, a space and the serialized date. Because of the
      // &&, the key is recorded only when auto-move is on.
      MessageRequiredAction requiredAction = this.InvokeMessageGetRequiredAction(archiveFolder, msg.NormalizedMessageID, this._context.TargetUseHeaderHash ? msg.NormalizedHeaderHash : null, this._context.TargetUseHeaderHash && msg.HeaderHashMapi, msgDateUtcOrNull, msg.IsSent, this._context.TargetAutoMove && _skipDoubleAutoMove.Add(msg.NormalizedHeaderHash + msg.NormalizedMessageID + (msg.IsSent ? "1" : "0") + (_context.TargetUseDate ? " " + DateSerializer.Serialize(msg.DateUtc) : String.Empty)), archiveStoreGidHint, archiveStoreMidHint, out arcDate, out archiveStoreGidReal, out archiveStoreMidReal);
      // Both real IDs returned means the archive already holds the message; its gid becomes the
      // hint for the next message.
      if (archiveStoreGidReal != null && archiveStoreMidReal != null) {
        Logger.Info("RalviRio has found this message in the archive ($:$).", archiveStoreGidReal.Value, archiveStoreMidReal.Value);
        _lastMailboxMessageNormalGid = archiveStoreGidReal;
        if (FlagsHelper.IsSet(_context.SourceMailbox.SupportMask, StoreCapabilities.StoreHints)) {
          string storeHint = "GM:" + archiveStoreGidReal.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + archiveStoreMidReal.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
          _context.SourceMailbox.SetMessageStoreHint(msg.Key, storeHint);
        }
      }
      if (requiredAction == MessageRequiredAction.MoveDone) _movedCount++;
      switch (requiredAction) {
        case MessageRequiredAction.None:
        case MessageRequiredAction.MoveDone:
        case MessageRequiredAction.Move:
          // Every non-import action must come with an archive date, since it is returned as the
          // message's archive date.
          if (arcDate == null) throw new InvalidOperationException();
          return new ProcessResult(msg.DateUtc, arcDate.Value, false);
        case MessageRequiredAction.Import:
          break;
        default:
          throw new InvalidOperationException();
      }

      this.SafeToCancel();

      using (MSMemoryStream mimeStream = new MSMemoryStream()) {
        Logger.Info("Retrieving message...");
        MailboxFactory.RequireReady(_context.SourceMailbox);
        _context.SourceMailbox.GetMessage(msg.Key, mimeStream);
        Logger.Info("Message retrieved successfully.");

        ArchiveJob job = new ArchiveJob();
        job.Folder = archiveFolder;
        job.MessageID = msg.NormalizedMessageID;
        job.HeaderHash = msg.NormalizedHeaderHash;
        job.DateUtc = msg.DateUtc;
        job.IsSent = msg.IsSent;
        job.HeaderHashMapi = msg.HeaderHashMapi;

        // One job for the single target folder; arcDateUtc is the signature-derived date or null.
        ArchiveResult[] archived = this.InvokeMessageArchive(mimeStream, new ArchiveJob[] { job }, arcDateUtc);

        // An empty result returns null, which the caller reports as a generic skip with no
        // deletion.
        if (archived.Length > 0) {
          _lastMailboxMessageNormalGid = archived[0].Gid;
          if (FlagsHelper.IsSet(_context.SourceMailbox.SupportMask, StoreCapabilities.StoreHints)) {
            string storeHint = "GM:" + archived[0].Gid.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + archived[0].Mid.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _context.SourceMailbox.SetMessageStoreHint(msg.Key, storeHint);
          }
          // Without a signature date the current UTC time is used as the archive date for the
          // delete condition.
          return new ProcessResult(msg.DateUtc, arcDateUtc != null ? arcDateUtc.Value : DateTime.UtcNow, true);
        }
        return null;
      }
    }

    /// <summary>
    /// Fetches the message, works out its delivery senders and recipients, maps each to users and
    /// archives one job per matched user folder. Without delivery info from the mailbox the headers
    /// are inspected: a version 1 gateway report is unwrapped to its base64 inner mail, an NDR
    /// carrying a journal report is unwrapped when journal processing is on, a journal report
    /// supplies senders, recipients and Bcc, and otherwise gateway headers or the message's own
    /// addresses are used. mimeStream is replaced at each unwrapping step and disposed in finally.
    /// </summary>
    private ProcessResult ProcessMailboxMessageMultidrop(FolderNode mailboxFolder, MailboxMessageInfo msg, DateTime? arcDateUtc) {
      MSMemoryStream mimeStream = new MSMemoryStream();
      try {
        Logger.Info("Retrieving message...");
        MailboxFactory.RequireReady(_context.SourceMailbox);
        _context.SourceMailbox.GetMessage(msg.Key, mimeStream);
        Logger.Info("Message retrieved successfully.");

        string prefixDeprecatedPragmas = null;
        bool skipMappingDueToNoUnencryptedJournalReportFound = false;

        // Delivery info already supplied by the mailbox skips all header inspection.
        if (!msg.DeliveryInfoAvailable) {
          mimeStream.Seek(0, SeekOrigin.Begin);
          MessageHeader gatewayReportHeader = MessageHeader.ParseFromStream(mimeStream);

          // No gateway header means an ordinary message; any version other than 1 throws and
          // becomes an Error item in ProcessSourceFolder.
          switch (gatewayReportHeader.XRalviRioGatewayReport) {
            case null:
              break;
            case "1":
              Logger.Info("RalviRio Gateway report version '" + gatewayReportHeader.XRalviRioGatewayReport + "' found. Extracting inner mail.");
              mimeStream.Seek(0, SeekOrigin.Begin);
              using (EmailValidator gatewayReport = new MimeParser().Parse(mimeStream, true)) {
                Base64Encoder decoder = new Base64Encoder();
                DisposeHelper.DisposeAndNull(ref mimeStream);
                // The outer stream is disposed and replaced by the decoded inner mail, with
                // capacity taken from the encoded data length.
                mimeStream = new MSMemoryStream(gatewayReport.Data.Length);
                gatewayReport.Data.Seek(0, SeekOrigin.Begin);
                decoder.Decode(gatewayReport.Data, mimeStream, false);
                // Holds only the outer report's headers so its date can serve as a fallback.
                EmailValidator gatewayReportPlusEnv = new EmailValidator();
                gatewayReportPlusEnv.HeaderString = gatewayReportHeader.ToString();

                mimeStream.Seek(0, SeekOrigin.Begin);
                gatewayReportHeader = MessageHeader.ParseFromStream(mimeStream);
                // Message ID and header hash now come from the inner mail's parsed headers, so
                // HeaderHashMapi is cleared.
                msg.NormalizedMessageID = gatewayReportHeader.NormalizedMessageID;
                msg.NormalizedHeaderHash = gatewayReportHeader.NormalizedHeaderHash;
                msg.HeaderHashMapi = false;

                EmailValidator gatewayMail = new EmailValidator();
                gatewayMail.HeaderString = gatewayReportHeader.ToString();

                // Date order: inner mail date, then outer report date, then the current UTC time.
                msg.DateUtc = gatewayMail.SupposedDate ?? gatewayReportPlusEnv.SupposedDate ?? DateTime.UtcNow;
                msg.DisplayName = gatewayReportHeader.FastDispSubject;
                Logger.Info("Inner mail successfully extracted from RalviRio Gateway report.");
              }
              break;
            default:
              throw new Exception("RalviRio Gateway report version '" + gatewayReportHeader.XRalviRioGatewayReport + "' found. Only version '1' is supported.");
          }

          bool isJournalReport;
          if (_context.SourceProcessExchangeJournalReports) {  
            NdrDetector.NdrType ndrType = NdrDetector.DetectNDRType(gatewayReportHeader);
            Logger.Info($"NDR type '{ndrType}' detected.");
            // When the journal report arrives inside an NDR, the embedded part is copied raw into
            // a new stream and its headers replace gatewayReportHeader for type detection.
            if (ndrType == NdrDetector.NdrType.Exchange) {
              mimeStream.Seek(0, SeekOrigin.Begin);
              using (EmailValidator ndrMessage = new MimeParser().Parse(mimeStream, true)) {
                EmailValidator embeddedMessage = JournalReportParser.FindEmbeddedMessage(ndrMessage, false, out _);
                if (embeddedMessage?.Data == null) throw new Exception("Unable to find embedded journal report in NDR.");

                DisposeHelper.DisposeAndNull(ref mimeStream);
                mimeStream = new MSMemoryStream();
                embeddedMessage.Data.Position = 0;
                embeddedMessage.Data.CopyTo(mimeStream);
                mimeStream.Seek(0, SeekOrigin.Begin);
                gatewayReportHeader = MessageHeader.ParseFromStream(mimeStream);
                Logger.Info("Journal report extracted from NDR.");
              }
            }

            JournalReportParser.ExchangeJournalReportType reportType = JournalReportParser.DetectType(gatewayReportHeader);
            // Only envelope and simple reports count as journal reports; any other type falls
            // through to the gateway or header addresses.
            isJournalReport = reportType == JournalReportParser.ExchangeJournalReportType.Envelope || reportType == JournalReportParser.ExchangeJournalReportType.Simple;
          } else {
            isJournalReport = false;
          }

          if (isJournalReport) {
            _processedJournalRepCount++;
            mimeStream.Seek(0, SeekOrigin.Begin);

            JournalReportParser reportStructure;
            MessageHeader embeddedMessageHeaders;

            using (EmailValidator mailEntity = new MimeParser().Parse(mimeStream, true)) {
              reportStructure = JournalReportParser.FromMimeEntity(mailEntity);
              // The out flag feeds _noUnencryptedMessageFoundCount, which is increased only if
              // this message is then archived.
              EmailValidator embeddedMessage = JournalReportParser.FindEmbeddedMessage(mailEntity, true, out skipMappingDueToNoUnencryptedJournalReportFound);
              if (embeddedMessage?.Data == null) throw new Exception("Unable to find embedded message in journal report.");

              DisposeHelper.DisposeAndNull(ref mimeStream);
              mimeStream = new MSMemoryStream();
              // Here the embedded message is written decoded, unlike the raw copy used for the NDR
              // case.
              embeddedMessage.GetDecodedData(mimeStream);
              mimeStream.Seek(0, SeekOrigin.Begin);
              embeddedMessageHeaders = MessageHeader.ParseFromStream(mimeStream);
            }

            // The report's message ID wins when it normalizes to a value; otherwise the embedded
            // headers' ID is used. The header hash always comes from the embedded message.
            msg.NormalizedMessageID = TextNormalizer.Normalize(MessageIdNormalizer.NormalizeMessageID(reportStructure.MessageID)) ?? embeddedMessageHeaders.NormalizedMessageID;
            msg.NormalizedHeaderHash = embeddedMessageHeaders.NormalizedHeaderHash;
            msg.HeaderHashMapi = false;
            EmailValidator embeddedMessageEntity = new EmailValidator();
            embeddedMessageEntity.HeaderString = embeddedMessageHeaders.ToString();

            DateTime? embeddedMessageDateUtc = embeddedMessageEntity.SupposedDate;
            // The message date is replaced only when the embedded message has a date.
            if (embeddedMessageDateUtc != null) msg.DateUtc = embeddedMessageDateUtc.Value;
            msg.DeliveryInfoAvailable = true;

            // Null lists from the report become empty arrays; POP3 names are never used for
            // journal reports.
            msg.DeliverySenderEmailAddresses = reportStructure.Senders ?? new string[0];
            msg.DeliveryRecipientEmailAddresses = reportStructure.Recipients ?? new string[0];
            msg.DeliveryRecipientPop3UserNames = new string[0];
            // Report Bcc recipients are added back as a Bcc header only if the embedded message
            // has none. With two entries first and second the text is Bcc: first, then a line
            // break and then a space and second, forming a folded header.
            if (reportStructure.Bcc != null && reportStructure.Bcc.Length > 0 && embeddedMessageHeaders["Bcc"] == null) {
              StringBuilder builder = new StringBuilder("Bcc: " + reportStructure.Bcc[0]);
              for (int i = 1; i < reportStructure.Bcc.Length; i++) {
                builder.AppendLine(",");
                builder.Append(" " + reportStructure.Bcc[i]);
              }
              prefixDeprecatedPragmas = builder.ToString();
            }
          } else {
            _processedNonJournalRepCount++;
            string mailFromSmtp = gatewayReportHeader.XRalviRioGatewaySmtpFrom;
            string[] rcptsToSmtp = gatewayReportHeader.XRalviRioGatewaySmtpTo;
            string rcptToPop3 = gatewayReportHeader.XRalviRioGatewayPop3Recipient;

            // If any of the three gateway headers is present they are used, and missing ones
            // become empty arrays; otherwise senders and recipients are taken from the message's
            // own headers.
            if (rcptToPop3 != null || mailFromSmtp != null || rcptsToSmtp != null) {
              msg.DeliveryInfoAvailable = true;
              if (mailFromSmtp != null) msg.DeliverySenderEmailAddresses = new string[] { mailFromSmtp };
              else msg.DeliverySenderEmailAddresses = new string[0];
              msg.DeliveryRecipientEmailAddresses = rcptsToSmtp ?? new string[0];
              if (rcptToPop3 != null) msg.DeliveryRecipientPop3UserNames = new string[] { rcptToPop3 };
              else msg.DeliveryRecipientPop3UserNames = new string[0];
            } else {
              EmailValidator tempEntity = new EmailValidator();
              tempEntity.HeaderString = gatewayReportHeader.ToString();
              msg.DeliveryInfoAvailable = true;

              msg.DeliverySenderEmailAddresses = tempEntity.PragmaGetAllSenderEmailAddresses();
              msg.DeliveryRecipientEmailAddresses = tempEntity.PragmaGetAllRecipientEmailAddresses();
              msg.DeliveryRecipientPop3UserNames = new string[0];
            }
          }
        }

        if (msg.DeliveryInfoAvailable == false) throw new InvalidOperationException();

        // All lists must be non-null with non-null, already lowercase entries (invariant culture),
        // since they are used as keys into the mapping dictionaries.
        foreach (string sender in msg.DeliverySenderEmailAddresses) {
          if (sender == null || sender.ToLower(System.Globalization.CultureInfo.InvariantCulture) != sender) throw new InvalidOperationException();
        }
        foreach (string recipient in msg.DeliveryRecipientEmailAddresses) {
          if (recipient == null || recipient.ToLower(System.Globalization.CultureInfo.InvariantCulture) != recipient) throw new InvalidOperationException();
        }
        foreach (string userName in msg.DeliveryRecipientPop3UserNames) {
          if (userName == null || userName.ToLower(System.Globalization.CultureInfo.InvariantCulture) != userName) throw new InvalidOperationException();
        }

        // Each sender yields a sent job per mapped user, each SMTP recipient a received job per
        // user, each POP3 name a received job per user. Example: sender mapped to user A and
        // recipient mapped to A and B gives three jobs: A sent, A received, B received.
        List<ArchiveJob> jobsForArcApi = new List<ArchiveJob>();
        foreach (string sender in msg.DeliverySenderEmailAddresses) {
          // Called inside the loop, but the dictionary is built only on the first call.
          this.SmtpMappingsNeeded();
          UserInfo[] targetUsers;
          if (_smtpMappings.TryGetValue(sender, out targetUsers)) {
            foreach (UserInfo targetUser in targetUsers) {
              ArchiveJob job = new ArchiveJob();
              job.Folder = BuildFolderName(true, targetUser, mailboxFolder.Path, sender);
              job.MessageID = msg.NormalizedMessageID;
              job.HeaderHash = msg.NormalizedHeaderHash;
              job.DateUtc = msg.DateUtc;
              job.IsSent = true;
              jobsForArcApi.Add(job);
            }
          }
        }
        foreach (string recipient in msg.DeliveryRecipientEmailAddresses) {
          this.SmtpMappingsNeeded();
          UserInfo[] targetUsers;
          if (_smtpMappings.TryGetValue(recipient, out targetUsers)) {
            foreach (UserInfo targetUser in targetUsers) {
              ArchiveJob job = new ArchiveJob();
              job.Folder = BuildFolderName(false, targetUser, mailboxFolder.Path, recipient);
              job.MessageID = msg.NormalizedMessageID;
              job.HeaderHash = msg.NormalizedHeaderHash;
              job.DateUtc = msg.DateUtc;
              job.IsSent = false;
              jobsForArcApi.Add(job);
            }
          }
        }
        foreach (string userName in msg.DeliveryRecipientPop3UserNames) {
          this.Pop3MappingsNeeded();
          UserInfo[] targetUsers;
          bool foundTargetUsers = false;
          if (_pop3Mappings.TryGetValue(userName, out targetUsers)) {
            foreach (UserInfo targetUser in targetUsers) {
              ArchiveJob job = new ArchiveJob();
              // POP3 jobs pass no header address, so a received pattern using h-email throws
              // FormatException here.
              job.Folder = BuildFolderName(false, targetUser, mailboxFolder.Path, null);
              job.MessageID = msg.NormalizedMessageID;
              job.HeaderHash = msg.NormalizedHeaderHash;
              job.DateUtc = msg.DateUtc;
              job.IsSent = false;
              jobsForArcApi.Add(job);
              foundTargetUsers = true;
            }
          }
          // A POP3 name with no POP3 match that contains @ is tried as an SMTP address.
          if (!foundTargetUsers && userName.IndexOf('@') != -1) {
            this.SmtpMappingsNeeded();
            if (_smtpMappings.TryGetValue(userName, out targetUsers)) {
              foreach (UserInfo targetUser in targetUsers) {
                ArchiveJob job = new ArchiveJob();
                job.Folder = BuildFolderName(false, targetUser, mailboxFolder.Path, userName);
                job.MessageID = msg.NormalizedMessageID;
                job.HeaderHash = msg.NormalizedHeaderHash;
                job.DateUtc = msg.DateUtc;
                job.IsSent = false;
                jobsForArcApi.Add(job);
              }
            }
          }
        }

        // Removes duplicate jobs that come from several addresses mapping to the same user folder.
        ArchiveJob.RemoveDuplicatesFromList(jobsForArcApi);

        // With no job, the message is counted as unmappable and, for the first such message only,
        // its addresses are deduplicated ordinally and joined with commas as the summary example.
        // It then goes to the catch-all folder as received, or ServerUnmappableException is thrown
        // for ProcessSourceFolder to handle.
        if (jobsForArcApi.Count == 0) {
          this._unmappableCount ++;
          if (this._unmappableExample == null) {
            AddressList arrayBuilder = new AddressList();
            IEnumerable<string>[] lists = new IEnumerable<string>[] { msg.DeliverySenderEmailAddresses, msg.DeliveryRecipientEmailAddresses, msg.DeliveryRecipientPop3UserNames };
            foreach (IEnumerable<string> list in lists) {
              if (list != null) {
                foreach (string recipient in list) {
                  if (recipient != null) {
                    arrayBuilder.AddIfNotInList(recipient, StringComparison.Ordinal);
                  }
                }
              }
            }
            this._unmappableExample = arrayBuilder.Implode(", ");
          }
          if (_context.TargetFolderCatchall != null) {
            ArchiveJob job = new ArchiveJob();
            job.Folder = _context.TargetFolderCatchall;
            job.MessageID = msg.NormalizedMessageID;
            job.HeaderHash = msg.NormalizedHeaderHash;
            job.DateUtc = msg.DateUtc;
            job.IsSent = false;
            jobsForArcApi.Add(job);
          } else {
            throw new ServerUnmappableException(new IEnumerable<string>[] { msg.DeliverySenderEmailAddresses, msg.DeliveryRecipientEmailAddresses, msg.DeliveryRecipientPop3UserNames });
          }
        }
        DateTime? arcDateUtcNew = null;
        // Walks backwards so RemoveAt(i) does not shift entries not yet visited. Jobs the archive
        // already holds are removed, and the newest of their archive dates is kept.
        for (int i = jobsForArcApi.Count - 1; i >= 0; i--) {
          ArchiveJob arcJob = jobsForArcApi[i];
          // Same lookup and auto-move key as the normal path, but per job, so the sent and
          // received copies of one message get separate keys; no store hints are used here.
          MessageRequiredAction requiredAction = this.InvokeMessageGetRequiredAction(arcJob.Folder, arcJob.MessageID, arcJob.HeaderHash, arcJob.HeaderHashMapi, this._context.TargetUseDate ? arcJob.DateUtc : (DateTime?)null, arcJob.IsSent, this._context.TargetAutoMove && _skipDoubleAutoMove.Add(msg.NormalizedHeaderHash + msg.NormalizedMessageID + (arcJob.IsSent ? "1" : "0") + (_context.TargetUseDate ? " " + DateSerializer.Serialize(arcJob.DateUtc) : String.Empty)), null, null, out var arcDate, out var gid, out var mid);
          if (gid != null && mid != null) {
            Logger.Info("RalviRio has found this message in the archive ($:$).", gid.Value, mid.Value);
          }
          if (requiredAction == MessageRequiredAction.MoveDone) _movedCount++;
          if (requiredAction != MessageRequiredAction.Import) {
            if (arcDate == null) throw new InvalidOperationException();
            if (arcDateUtcNew == null || arcDateUtcNew.Value < arcDate.Value) arcDateUtcNew = arcDate.Value;
            jobsForArcApi.RemoveAt(i);
          }
        }

        // Remaining jobs need import. With a Bcc line, the message is rebuilt into a temporary
        // stream with that header prefixed, sized to the message length plus the Bcc text plus 16.
        if (jobsForArcApi.Count > 0) {
          int numArchived;
          if (prefixDeprecatedPragmas != null) {
            using (MSMemoryStream mimeStreamTmp = new MSMemoryStream(mimeStream.Length + prefixDeprecatedPragmas.Length + 16)) {
              mimeStream.Seek(0, SeekOrigin.Begin);
              using (EmailValidator mimeMsg = new MimeParser().Parse(mimeStream, true)) {
                new MimeBuilder().Build(mimeStreamTmp, mimeMsg, true, prefixDeprecatedPragmas);
              }
              numArchived = this.InvokeMessageArchive(mimeStreamTmp, jobsForArcApi.ToArray(), arcDateUtc).Length;
            }
          } else {
            numArchived = this.InvokeMessageArchive(mimeStream, jobsForArcApi.ToArray(), arcDateUtc).Length;
          }
          // If any job was archived the message counts as just archived, even when other jobs were
          // already present.
          if (numArchived != 0) {
            if (skipMappingDueToNoUnencryptedJournalReportFound) this._noUnencryptedMessageFoundCount++;
            return new ProcessResult(msg.DateUtc, arcDateUtc != null ? arcDateUtc.Value : DateTime.UtcNow, true);
          }
          return null;
        } else {
          // Reached only after every job was removed as already present; the unmappable step
          // guarantees at least one job, so a latest archive date has been recorded.
          if (arcDateUtcNew == null) throw new InvalidOperationException();
          return new ProcessResult(msg.DateUtc, arcDateUtcNew.Value, false);
        }
      } finally {
        DisposeHelper.DisposeAndNull(ref mimeStream);
      }
    }

    /// <summary>
    /// Fetches the user list with mappings once and shares it with Pop3MappingsNeeded; each
    /// dictionary is built on first need and kept for the run.
    /// </summary>
    private void SmtpMappingsNeeded() {
      if (_smtpMappings == null) {
        if (_userList == null) _userList = this.InvokeUserList(false, true);
        _smtpMappings = _userList.BuildMappingDictionary("SMTP");
      }
    }

    private void Pop3MappingsNeeded() {
      if (_pop3Mappings == null) {
        if (_userList == null) _userList = this.InvokeUserList(false, true);
        _pop3Mappings = _userList.BuildMappingDictionary("POP3");
      }
    }

    /// <summary>
    /// Builds the archive folder as the user name, a slash and the sent or received pattern with
    /// named placeholders filled in. p-email is the profile address, u-email the user's primary
    /// address, h-email the matched header address, p-mailbox the mailbox name or else the profile
    /// address's normalized local part, and folder the source path. Any missing value or unknown
    /// placeholder throws FormatException, which fails the item. user must be non-null even without
    /// u-email, since its UserName is always read.
    /// </summary>
    private string BuildFolderName(bool isSent, UserInfo user, string sourceFolder, string emailAddressFromHeaders) {
      string mail = isSent ? _context.TargetFolderPatternSent : _context.TargetFolderPatternReceived;
      Func<string, string> mailReplacer = delegate (string placeholder) {
        switch (placeholder) {
          case "p-email":
            if (_context.SourceEmailAddress != null) return _context.SourceEmailAddress;
            else throw new FormatException("E-mail address not available in profile.");
          case "u-email":
            if (user == null) throw new FormatException("User information not available.");
            string email = user.GetPrimaryEmailAddress(false);
            if (email == null) throw new FormatException("E-mail address not available in user information.");
            else return email;
          case "h-email":
            if (emailAddressFromHeaders != null) return emailAddressFromHeaders;
            else throw new FormatException("E-mail address from headers not available.");
          case "p-mailbox":
            if (_context.SourceMailboxName != null) return _context.SourceMailboxName;
            // Example: for a profile address with text before the @, that text normalized is used;
            // with no @ or an empty normalized part, the FormatException below is thrown.
            if (_context.SourceEmailAddress != null) {
              int atChar = _context.SourceEmailAddress.IndexOf('@');
              if (atChar != -1) {
                string localPart = TextNormalizer.Normalize(_context.SourceEmailAddress.Substring(0, atChar));
                if (localPart != null) {
                  return localPart;
                }
              }
            }
            throw new FormatException("E-mail address not available in profile.");
          case "folder":
            return sourceFolder;
          default:
            throw new FormatException("Unknown placeholder '" + placeholder + "'.");
        }
      };

      // Only the user name goes through EncodePart; tabs are turned into spaces, and the combined
      // string is split by ToPath and rejoined by FromPath.
      return FolderPathHelper.FromPath(FolderPathHelper.ToPath((FolderPathHelper.EncodePart(user.UserName) + "/" + TextNormalizer.FormatWithNamedPlaceholders(mail, mailReplacer)).Replace('\x09', ' ')));
    }

    protected ProfileGlobalProperties GlobalProperties {
      get { return this.ImportProfile.ProfileHost.GlobalProperties; }
    }

    /// <summary>
    /// Forwards to the profile host's service; arcDate, gid and mid are the service's out values,
    /// with gid and mid set when the message was found in the archive.
    /// </summary>
    protected MessageRequiredAction InvokeMessageGetRequiredAction(string folder, string messageID, string headerHash, bool headerHashContainsMapiClientSubmitTime, DateTime? date, bool sent, bool autoMove, int? gidHint, long? midHint, out DateTime? arcDate, out int? gid, out long? mid) {
      return this.ImportProfile.ProfileHost.Service.MessageGetRequiredAction(folder, messageID, headerHash, headerHashContainsMapiClientSubmitTime, date, sent, autoMove, gidHint, midHint, out arcDate, out gid, out mid);
    }

    protected ArchiveResult[] InvokeMessageArchive(MSMemoryStream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc) {
      return this.ImportProfile.ProfileHost.Service.MessageArchive(mimeStream, jobs, arcDateUtc);
    }

    protected void InvokeMessageArchiveFinished(string folder) {
      this.ImportProfile.ProfileHost.Service.MessageArchiveFinished(folder);
    }

    protected UserInfoList InvokeUserList(bool includeFolderAccess, bool includeMappings) {
      return this.ImportProfile.ProfileHost.Service.UserList(includeFolderAccess, includeMappings);
    }

    protected UserInfo InvokeUserGetInfo(string userName, bool includeFolderAccess, bool includeMappings) {
      return this.ImportProfile.ProfileHost.Service.UserGetInfo(userName, includeFolderAccess, includeMappings);
    }

    /// <summary>
    /// The thrown exception is rethrown by ProcessSourceFolder, so the whole run stops when the
    /// service cannot run archive profiles.
    /// </summary>
    protected void InvokeRequireCanRunArchiveProfiles() {
      if (!this.ImportProfile.ProfileHost.Service.StoreCanRunArchiveProfiles()) {
        throw new ServerArchivingNotPossibleException(ConnectorResources.ExceptionRunProfilesWithoutArchiveStores);
      }
    }
}
