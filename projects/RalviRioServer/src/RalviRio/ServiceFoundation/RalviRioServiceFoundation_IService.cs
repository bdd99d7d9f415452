/*
 * Implements the archive service's storage-group, search-index, user, folder-permission and
 * id-mapping operations for a native session, each as a thin wrapper over a database call. Every
 * operation first validates its arguments, then checks the caller's right through the session,
 * then opens a short-lived database access in a using block, and only after that call returns
 * writes an audit event if that event type is enabled. Long-running index and merge operations
 * bind the caller's terminal id for progress output and always reset it in a finally block. User
 * changes that alter accounts also bump a shared counter through Interlocked so other threads see
 * the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Types;

using DataModel = RalviRio.Common.DataModel.V13;
#pragma warning disable 1591

namespace RalviRio.ServiceFoundation
{
  public sealed partial class RalviRioServiceFoundation
  {
    #region IService
    /// <summary>
    /// Validates the new group's data, requires the file-group-setting right, inserts the group and
    /// then audits it. The null check comes before the permission check, so a null argument fails
    /// with ArgumentNullException whatever the caller's rights. The audit parameters are built by
    /// GetLogParametersForFileGroupBaseData appending name/value pairs to an empty list, and are
    /// only logged when InsertNewFileGroup did not throw.
    /// </summary>
    void IService<NativeSession>.CreateFileGroup(NativeSession session, DataModel.FileGroupBaseData fileGroupData)
    {
      if( fileGroupData == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentFileGroupInfoIsNull);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsFileGroupSettingChangeAllowed);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsCreatingANewFileGroup) )
      {
        database.Instance.InsertNewFileGroup(fileGroupData);
      }

      if( IsLogEventEnabled(session, AuditEventType.FileGroupCreate) )
      {
        var logParameters = new List<object>();
        GetLogParametersForFileGroupBaseData(fileGroupData, logParameters);

        LogEvent(session, AuditEventType.FileGroupCreate, logParameters.ToArray());
      }
    }


    /// <summary>
    /// The id is not validated here and is passed straight to the database layer; the audit records
    /// only the id, and is skipped if DetachFileGroup throws.
    /// </summary>
    void IService<NativeSession>.DetachFileGroup(NativeSession session, int fileGroupId)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsFileGroupSettingChangeAllowed);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsDetachingAFileGroup) )
      {
        database.Instance.DetachFileGroup(fileGroupId);
      }

      if( IsLogEventEnabled(session, AuditEventType.FileGroupDetach) )
      {
        LogEvent(session, AuditEventType.FileGroupDetach,
                 Localization.ManagerLogEntries.LogArgumentFileGroupId, fileGroupId);
      }
    }


    /// <summary>
    /// Needs the server administration right rather than the file-group-setting right, and unlike
    /// the create and detach calls it writes no audit event.
    /// </summary>
    void IService<NativeSession>.FlushFileGroups(NativeSession session)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsFlushingFileGroups) )
      {
        database.Instance.FlushFileGroups();
      }
    }


    /// <summary>
    /// The showIndexInformation flag is only forwarded; the result comes back straight from the
    /// database layer inside the using block, so the access is disposed after the value is
    /// returned.
    /// </summary>
    DataModel.FileGroupInfoAsJson IService<NativeSession>.GetFileGroups(NativeSession session, bool showIndexInformation)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRetrievingFileGroups) )
      {
        return database.Instance.GetFileGroups(showIndexInformation);
      }
    }


    /// <summary>
    /// Reads the group's current requested state before changing it, both to reject an unknown id
    /// and to record the old value in the audit event.
    /// </summary>
    void IService<NativeSession>.SetRequestedState(NativeSession session, int fileGroupId, FileGroupState state)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      FileGroupState? oldState;
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsChangingTheRequestedState) )
      {
        // The null-conditional yields null when Find matches no group with this id, so oldState
        // has no value exactly when the id is unknown; passing false skips index information that
        // this lookup does not need.
        oldState = database.Instance.GetFileGroups(false).Find(fileGroup => fileGroup.Id == fileGroupId)?.RequestedState;
        if( !oldState.HasValue )
        {
          // Thrown inside the using block, so the database access is still disposed and
          // SetRequestedState is never reached for an unknown id.
          throw new ArgumentException(string.Format(Localization.Validation.ArgumentFileGroupIdDoesNotExistTemplate, fileGroupId), Localization.Validation.ArgumentFileGroupId);
        }

        database.Instance.SetRequestedState(fileGroupId, state);
      }

      // oldState.Value is safe here because an unknown id has already thrown; for example a change
      // from one state to another logs the id plus both states as their enum names.
      if( IsLogEventEnabled(session, AuditEventType.FileGroupSetRequestedState) )
      {
        LogEvent(session, AuditEventType.FileGroupSetRequestedState,
                 Localization.ManagerLogEntries.LogArgumentFileGroupId, fileGroupId,
                 Localization.ManagerLogEntries.LogArgumentOldRequestedState, oldState.Value.ToString(),
                 Localization.ManagerLogEntries.LogArgumentNewRequestedState, state.ToString());
      }
    }


    /// <summary>
    /// The description is checked before the permission check, so a description rejected by
    /// CheckArgument fails regardless of the caller's rights; the change is audited under the
    /// rename event type.
    /// </summary>
    void IService<NativeSession>.SetUserFileGroupDescription(NativeSession session, int fileGroupId, string description)
    {
      RalviRioUtilities.CheckArgument(description, Localization.Validation.ArgumentDescription);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsFileGroupSettingChangeAllowed);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsChangingTheUserDescription) )
      {
        database.Instance.SetUserFileGroupDescription(fileGroupId, description);
      }

      if( IsLogEventEnabled(session, AuditEventType.FileGroupRename) )
      {
        LogEvent(session, AuditEventType.FileGroupRename,
                 Localization.ManagerLogEntries.LogArgumentFileGroupId, fileGroupId,
                 Localization.ManagerLogEntries.LogArgumentDescription, description);
      }
    }


    /// <summary>
    /// Same checks as creation, but the audit parameters start with the group id pair and then
    /// append the base data pairs, so the log shows which group received the new properties.
    /// </summary>
    void IService<NativeSession>.SetFileGroupProperties(NativeSession session, int fileGroupId, DataModel.FileGroupBaseData fileGroupData)
    {
      if( fileGroupData == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentFileGroupInfoIsNull);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsFileGroupSettingChangeAllowed);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsChangingTheFileGroupProperties) )
      {
        database.Instance.SetFileGroupProperties(fileGroupId, fileGroupData);
      }

      if( IsLogEventEnabled(session, AuditEventType.FileGroupSetProperties) )
      {
        var logParameters = new List<object>();
        logParameters.Add(Localization.ManagerLogEntries.LogArgumentFileGroupId);
        logParameters.Add(fileGroupId);
        GetLogParametersForFileGroupBaseData(fileGroupData, logParameters);

        LogEvent(session, AuditEventType.FileGroupSetProperties, logParameters.ToArray());
      }
    }


    /// <summary>
    /// Binds the caller's terminal id for the duration of the rebuild so progress output from the
    /// database layer goes to that terminal; the finally block resets it even when the rebuild
    /// throws.
    /// </summary>
    void IService<NativeSession>.RebuildFileGroupIndex(NativeSession session, Guid terminalId, int fileGroupId)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRebuildingIndexDatabases) )
        {
          database.Instance.RebuildFileGroupIndex(fileGroupId);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// A null fileGroupId is passed through unchanged to SetFileGroupsToFullIndexing, the same
    /// value the all-groups variant below passes explicitly.
    /// </summary>
    void IService<NativeSession>.PerformFullIndexingOnFileGroup(NativeSession session, Guid terminalId, int? fileGroupId, bool flush)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSettingFileGroupsToFullIndexing) )
        {
          database.Instance.SetFileGroupsToFullIndexing(fileGroupId, flush);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Identical to the single-group variant except that null is always passed as the group id.
    /// </summary>
    void IService<NativeSession>.PerformFullIndexingOnAllFileGroups(NativeSession session, Guid terminalId, bool flush)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSettingAllFileGroupsToFullIndexing) )
        {
          database.Instance.SetFileGroupsToFullIndexing(null, flush);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Copies every email that exists in the source group but not in the target group, folder by
    /// folder, into the target group. Folder names come from the folder tree, and for each folder
    /// both groups' index entries are read, then each missing source email's MIME stream is added
    /// to the target with its folder entry. A failed copy is logged and counted but does not stop
    /// the merge; only after all folders is an exception raised if anything failed.
    /// </summary>
    void IService<NativeSession>.MergeFileGroup(NativeSession session, Guid terminalId, int fileGroupId, int sourceFileGroupId)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      // Both ids are checked and must differ; merging a group into itself is rejected with
      // ArgumentOutOfRangeException before the terminal id is bound.
      RalviRioUtilities.CheckIdArgument(fileGroupId, Localization.Validation.ArgumentFileGroupId);
      RalviRioUtilities.CheckIdArgument(sourceFileGroupId, Localization.Validation.ArgumentSourceFileGroupId);

      if( sourceFileGroupId == fileGroupId )
      {
        throw new ArgumentOutOfRangeException(Localization.Validation.ArgumentSourceFileGroupId);
      }

      Terminal.SetTerminalId(terminalId);
      try
      {
        Terminal.WriteLine(Localization.Service.FileGroupMergeHeader);

        List<FolderTreeNode> folders;
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsMergingFileGroups) )
        {
          // The folder tree is fetched once and flattened into a list before any copying, and this
          // database access is released before the per-folder loop opens its own.
          folders = database.Instance.GetFolderTree(null, null, int.MaxValue, false).Flatten();
        }

        // Nodes whose FullName is null or empty are dropped, because each remaining name is used
        // both to query the index of both groups and as the folder of the copied entry.
        folders.RemoveAll(folder => string.IsNullOrEmpty(folder.FullName));

        Terminal.WriteLine(string.Format(Localization.Service.FileGroupMergeFoldersFound, folders.Count));

        // Counts copy failures across all folders; it is only inspected after the outer loop
        // finishes.
        int failed = 0;

        // The outer progress reporter covers all folders; a nested one is taken per folder so the
        // per-email progress below is reported through it.
        var above = new AboveMaxCount();
        for( int folderIndex = 0; folderIndex < folders.Count; ++folderIndex )
        {
          // Polled once per folder and again once per email, so a user interrupt is noticed
          // between copies rather than only at the end.
          Terminal.CheckForUserInterrupt();

          string folderName = folders[folderIndex].FullName;

          DataModel.EmailInIndexList sourceEmails;
          // Each read and each copy opens its own database access, so no access is held across the
          // whole folder loop.
          using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsMergingFileGroups) )
          {
            sourceEmails = database.Instance.GetAllEmailInIndex(sourceFileGroupId, folderName, true);
          }

          DataModel.EmailInIndexList targetEmails;
          using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsMergingFileGroups) )
          {
            targetEmails = database.Instance.GetAllEmailInIndex(fileGroupId, folderName, true);
          }

          Terminal.WriteLine(string.Format(Localization.Service.FileGroupMergeFolderEntry,
                                           sourceEmails.Count, folderIndex + 1, folders.Count));
          using( Terminal.Indent() )
          {
            // Taken from this folder's index and the folder count; the outer reporter itself is
            // only advanced after the folder completes.
            var folderAbove = above.Nested(folderIndex, folders.Count);
            for( int i = 0; i < sourceEmails.Count; ++i )
            {
              Terminal.CheckForUserInterrupt();

              var email = sourceEmails[i];
              // An email is copied only when no target entry in the same folder has the same
              // MSS_ID; targetEmails is read once per folder, so this is a linear scan of that
              // snapshot for every source email.
              if( targetEmails.FindIndex(target => target.MSS_ID == email.MSS_ID) == -1 )
              {
                try
                {
                  // The new folder entry carries over the source entry's folder name, manager UID
                  // and validity, UID, and the Read and Flagged bits from its flags.
                  var folderEntry = new DataModel.EmailFolderEntry();
                  folderEntry.FolderName = folderName;
                  folderEntry.ManagerUid = email.ManagerUid;
                  folderEntry.ManagerUidValidity = email.ManagerUidValidity;
                  folderEntry.Uid = email.UID;
                  folderEntry.IsRead = email.Flags.HasFlag(DataModel.EmailFlags.Read);
                  folderEntry.IsFlagged = email.Flags.HasFlag(DataModel.EmailFlags.Flagged);
                  DateTime date = email.Date;

                  using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsMergingFileGroups) )
                  {
                    // The MIME content is read from the group the source entry reports in its own
                    // FileGroupId, not from the sourceFileGroupId argument.
                    using( Stream mimeStream = database.Instance.GetMimeStream(email.FileGroupId, email.MSS_ID, false, false) )
                    {
                      // Rewinds the stream so AddEmail reads the message from its first byte; the
                      // source entry's date is handed to AddEmail alongside it.
                      mimeStream.Seek(0L, SeekOrigin.Begin);
                      database.Instance.AddEmail(fileGroupId, mimeStream, new[] { folderEntry }, DataModel.AddEmailMode.Default, null, date);
                    }
                  }
                }
                catch( Exception ex )
                {
                  // Any exception from building or adding one email is written to the debug log
                  // and to the terminal with both group ids, counted, and the loop moves on to the
                  // next email.
                  DebugLog.WriteException(Localization.Service.FileGroupMergeCopyFailedDebug, ex);
                  Terminal.WriteLine(string.Format(Localization.Service.FileGroupMergeCopyFailed,
                                                   email.MSS_ID, sourceFileGroupId, fileGroupId, ExceptionHelper.GetFullMessage(ex)));
                  failed++;
                }
              }

              Terminal.SetProgress(folderAbove.above(i + 1, sourceEmails.Count));
              // Status text is only refreshed every hundredth email; with 250 emails in a folder
              // it shows 100 and then 200, and is cleared once the folder is finished.
              if( (i + 1) % 100 == 0 )
              {
                Terminal.SetStatusText(string.Format(Localization.Service.FileGroupMergeProcessedCount, i + 1));
              }
            }

            Terminal.SetStatusText(null);
            Terminal.WriteLine(string.Format(Localization.Service.FileGroupMergeFolderFinished, sourceEmails.Count));
          }

          Terminal.SetProgress(above.above(folderIndex + 1, folders.Count));
        }

        // Raised only after every folder has been processed, so successful copies stay in place;
        // with 3 failed copies the message reports 3 and the success line is not written.
        if( failed != 0 )
        {
          throw new Exception(string.Format(Localization.Service.FileGroupMergeErrorCount, failed));
        }

        Terminal.WriteLine(Localization.Service.FileGroupMergeFinishedSuccessfully);
      }
      finally
      {
        // Runs on success, on the failure-count exception and on an interrupt alike, so the
        // terminal binding never outlives the call.
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Binds the terminal like the rebuild calls; the constant false is forwarded to
    /// CancelRebuildingIndex unchanged.
    /// </summary>
    void IService<NativeSession>.CancelRebuildingIndex(NativeSession session, Guid terminalId, int fileGroupId)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsCancellingTheRebuildingOfAnIndex) )
        {
          database.Instance.CancelRebuildingIndex(fileGroupId, false);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Same null and permission checks as creation, but no audit event is written for an attach.
    /// </summary>
    void IService<NativeSession>.AttachFileGroup(NativeSession session, DataModel.FileGroupBaseData fileGroupData)
    {
      if( fileGroupData == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentFileGroupInfoIsNull);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsFileGroupSettingChangeAllowed);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsAttachingAFileGroup) )
      {
        database.Instance.AttachFileGroup(fileGroupData);
      }
    }


    /// <summary>
    /// Validation requires the server administration right, not the file-group-setting right that
    /// attach and create use; the returned strings come straight from the database layer.
    /// </summary>
    string[] IService<NativeSession>.ValidateFileGroup(NativeSession session, DataModel.FileGroupBaseData fileGroupData)
    {
      if( fileGroupData == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentFileGroupInfoIsNull);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsValidatingAFileGroup) )
      {
        return database.Instance.ValidateFileGroup(fileGroupData);
      }
    }


    // index management
    DataModel.IndexInfoListAsJson IService<NativeSession>.GetIndexInfos(NativeSession session)
    {
      // When ujd.ProductType is the service provider edition the call is refused before the
      // permission check runs.
      if( ujd.ProductType == ProductType.ServiceProviderEdition )
      {
        throw new ServerAccessDeniedException();
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRetrievingIndexInformation) )
      {
        return database.Instance.GetIndexInfos();
      }
    }


    void IService<NativeSession>.RebuildFolderIndex(NativeSession session, Guid terminalId, string managerFolderName, int fileGroupId)
    {
      // The folder name is checked first, then the edition, then the caller's right, so an invalid
      // name fails even in the service provider edition.
      RalviRioUtilities.CheckFolderNameArgument(managerFolderName, Localization.Validation.ArgumentManagerFolderName);

      if( ujd.ProductType == ProductType.ServiceProviderEdition )
      {
        throw new ServerAccessDeniedException();
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRebuildingAFolderIndex) )
        {
          // The terminal id is passed on to the database layer as well as bound to the terminal
          // for output.
          database.Instance.RebuildFolderIndex(terminalId, managerFolderName, fileGroupId);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Collects the ids of groups with at least one index flagged for rebuild, each id once.
    /// </summary>
    int[] IService<NativeSession>.GetFileGroupIdsWithIndexRebuildRequired(NativeSession session)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      DataModel.IndexInfoListAsJson indexInfos;
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsDeterminingIndexesToRebuild) )
      {
        indexInfos = database.Instance.GetIndexInfos();
      }

      // A HashSet removes repeats: two index entries of group 3 that both need a rebuild yield 3
      // only once; the resulting array's order is not defined by HashSet.
      var fileGroupIds = new HashSet<int>();
      foreach( IndexInfo indexInfo in indexInfos )
      {
        if( indexInfo.RebuildRequired )
        {
          fileGroupIds.Add(indexInfo.FileGroupID);
        }
      }

      return fileGroupIds.ToArray();
    }


    /// <summary>
    /// Only marks indexes; nothing is rebuilt until RebuildSelectedIndexes is called.
    /// </summary>
    void IService<NativeSession>.SelectAllIndexesForRebuild(NativeSession session)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);
      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSelectingAllIndexesForRebuild) )
      {
        database.Instance.SelectAllIndexesForRebuild();
      }
    }


    void IService<NativeSession>.RebuildSelectedIndexes(NativeSession session, Guid terminalId)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      Terminal.SetTerminalId(terminalId);
      try
      {
        using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRebuildingSelectedIndexes) )
        {
          database.Instance.RebuildSelectedIndexes(terminalId);
        }
      }
      finally
      {
        Terminal.ResetTerminalId(true);
      }
    }


    /// <summary>
    /// Atomically increments ukd with Interlocked, so concurrent user changes are never lost;
    /// called after account add, delete and update succeed.
    /// </summary>
    private void IndicateUsermanagementChange()
    {
      Interlocked.Increment(ref ukd);
    }


    /// <summary>
    /// True only in the service provider edition and only for a non-null name starting with the
    /// prefix under ordinal, case-sensitive comparison; in every other edition it is false for all
    /// names, so the guard using it never refuses there.
    /// </summary>
    private bool IsOwnedByServiceProvider(string userName)
    {
      return ujd.ProductType == ProductType.ServiceProviderEdition && userName != null && userName.StartsWith(Constants.ServiceProviderPrefix, StringComparison.Ordinal);
    }


    // Usermanagement
    void IService<NativeSession>.AddUser(NativeSession session,
                                         string userName,
                                         string pwd,
                                         string emailAddress,
                                         string displayName,
                                         bool isAdmin,
                                         UserRights rights,
                                         UserAuth auth)
    {
      // Arguments are checked before the caller's rights; email address and display name only have
      // to be non-null, and auth must be a valid UserAuth value.
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckPasswordArgument(pwd, Localization.Validation.ArgumentPassword);
      RalviRioUtilities.CheckArgumentNotNull(emailAddress, Localization.Validation.ArgumentEMailAddress);
      RalviRioUtilities.CheckArgumentNotNull(displayName, Localization.Validation.ArgumentDisplayName);
      RalviRioUtilities.CheckEnumArgument<UserAuth>(auth, Localization.Validation.ArgumentAuth);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      // Password requirements are checked after the ownership guard and before the database call,
      // so a weak password never reaches AddUser; the password is not included in the audit event.
      CheckPasswordRequirements(pwd, userName);

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsAddingANewRalviRioUser) )
      {
        database.Instance.AddUser(userName, pwd, emailAddress, displayName, isAdmin, rights, auth, LicenseInfo);
      }

      // Runs only after AddUser returned, so a failed insert leaves the counter unchanged.
      IndicateUsermanagementChange();

      if( IsLogEventEnabled(session, AuditEventType.UserAdd) )
      {
        LogEvent(session, AuditEventType.UserAdd,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName,
                 Localization.ManagerLogEntries.LogArgumentDisplayName, displayName,
                 Localization.ManagerLogEntries.LogArgumentEMailAddress, emailAddress,
                 Localization.ManagerLogEntries.LogArgumentAdmin, isAdmin,
                 Localization.ManagerLogEntries.LogArgumentRights, rights,
                 Localization.ManagerLogEntries.LogArgumentAuth, auth);
      }
    }


    void IService<NativeSession>.DeleteUser(NativeSession session, string userName)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      // An administrator may not delete their own account; the comparison is plain string
      // equality, so it matches only when the names are identical including case.
      if( userName == session.Session.UserName )
      {
        throw new UserErrorException(UserError.UserDeleteAdminsMustNotDeleteThemselves, ApiErrorCode.AdminsMustNotDeleteThemselves);
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsDeletingARalviRioUser) )
      {
        database.Instance.DeleteUser(userName);
      }

      IndicateUsermanagementChange();
      // Runs after the deletion together with the counter increment; the audit event follows both.
      UpdateUserGuideOnInternalServerError();

      if( IsLogEventEnabled(session, AuditEventType.UserDelete) )
      {
        LogEvent(session, AuditEventType.UserDelete,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName);
      }
    }


    UserInfo IService<NativeSession>.GetUserInfo(NativeSession session, string userName, bool showTaggedFolders, bool showStatisticalInfo)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);

      // Unlike the other user calls this checks a per-user right for profile details rather than
      // server administration, and it writes no audit event.
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasUserPrivilegesForProfileDetails(userName));

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRetrievingRalviRioUserProperties) )
      {
        return database.Instance.GetUserInfo(userName, showTaggedFolders, showStatisticalInfo);
      }
    }


    DataModel.UserInfoListAsJson IService<NativeSession>.ListUsers(NativeSession session)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsGettingRalviRioUserList) )
      {
        return database.Instance.ListUsers();
      }
    }

    /// <summary>
    /// Both flags are only forwarded to the database layer; no audit event is written for listing.
    /// </summary>
    DataModel.UserFileGroupListAsJson IService<NativeSession>.ListUserFileGroups(NativeSession session, bool showUidInformation, bool listAll)
    {
      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsGettingRalviRioUserFileGroupList) )
      {
        return database.Instance.ListUserFileGroups(showUidInformation, listAll);
      }
    }

    /// <summary>
    /// The audit records the user, the folder and the new rights value as passed in, after
    /// SetUserFolderAccess returns.
    /// </summary>
    void IService<NativeSession>.SetUserFolderAccess(NativeSession session, string userName, string managerFolderName, FolderAccess newRights)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckFolderNameArgument(managerFolderName, Localization.Validation.ArgumentManagerFolderName);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSettingFolderAccessForRalviRioUser) )
      {
        database.Instance.SetUserFolderAccess(userName, managerFolderName, newRights);
      }

      if( IsLogEventEnabled(session, AuditEventType.UserSetFolderAccess) )
      {
        LogEvent(session, AuditEventType.UserSetFolderAccess,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName,
                 Localization.ManagerLogEntries.LogArgumentFolder, managerFolderName,
                 Localization.ManagerLogEntries.LogArgumentFolderAccess, newRights);
      }
    }


    void IService<NativeSession>.RevokeAllFolderAccess(NativeSession session, string userName)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRevokingAllFolderAccessForARalviRioUser) )
      {
        database.Instance.RevokeAllFolderAccess(userName);
      }

      // Logged under the same event type as a single folder change, with the folder shown as the
      // all value and the access as None, so both calls appear alike in the audit log.
      if( IsLogEventEnabled(session, AuditEventType.UserSetFolderAccess) )
      {
        LogEvent(session, AuditEventType.UserSetFolderAccess,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName,
                 Localization.ManagerLogEntries.LogArgumentFolder, Localization.ManagerLogEntries.LogValueAll,
                 Localization.ManagerLogEntries.LogArgumentFolderAccess, FolderAccess.None);
      }
    }


    void IService<NativeSession>.SetUserPassword(NativeSession session, string userName, string pwd)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckPasswordArgument(pwd, Localization.Validation.ArgumentPassword);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      CheckPasswordRequirements(pwd, userName);

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSettingRalviRioUserSPassword) )
      {
        // Password requirements were checked above against the user name; the constant 0 is
        // forwarded to SetUserPwd unchanged, and the password never appears in the audit event.
        database.Instance.SetUserPwd(userName, pwd, 0);
      }

      if( IsLogEventEnabled(session, AuditEventType.UserSetPassword) )
      {
        LogEvent(session, AuditEventType.UserSetPassword,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName);
      }
    }


    void IService<NativeSession>.RenameUser(NativeSession session, string oldUserName, string newUserName)
    {
      RalviRioUtilities.CheckUserNameArgument(oldUserName, Localization.Validation.ArgumentOldUserName);
      RalviRioUtilities.CheckUserNameArgument(newUserName, Localization.Validation.ArgumentNewUserName);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      // Refused if either the old or the new name carries the service provider prefix, so an
      // account can neither be renamed out of nor into that owned range.
      if( IsOwnedByServiceProvider(oldUserName) || IsOwnedByServiceProvider(newUserName) )
      {
        throw new ServerAccessDeniedException();
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsRenamingARalviRioUser) )
      {
        database.Instance.RenameUser(oldUserName, newUserName);
      }

      // Called after the rename but, unlike delete, without incrementing the user-management
      // counter.
      UpdateUserGuideOnInternalServerError();

      if( IsLogEventEnabled(session, AuditEventType.UserRename) )
      {
        LogEvent(session, AuditEventType.UserRename,
                 Localization.ManagerLogEntries.LogArgumentUserNameOld, oldUserName,
                 Localization.ManagerLogEntries.LogArgumentUserNameNew, newUserName);
      }

    }


    void IService<NativeSession>.UpdateUser(NativeSession session,
                                            string userName,
                                            string emailAddress,
                                            string displayName,
                                            bool isAdmin,
                                            UserRights rights,
                                            UserAuth auth)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgumentNotNull(emailAddress, Localization.Validation.ArgumentEMailAddress);
      RalviRioUtilities.CheckArgumentNotNull(displayName, Localization.Validation.ArgumentDisplayName);
      RalviRioUtilities.CheckEnumArgument<UserAuth>(auth, Localization.Validation.ArgumentAuth);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      // Refused only when administrators update their own account and isAdmin is false; changing
      // other properties of one's own account with isAdmin true goes through.
      if( userName == session.Session.UserName && isAdmin == false )
      {
        throw new UserErrorException(UserError.UserUpdateAdminsMustNotRevokeTheirOwnAdminprivilege, ApiErrorCode.AdminsMustNotRevokeOwnAdminPrivilege);
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSavingChangedRalviRioUserProperties) )
      {
        database.Instance.UpdateUser(userName, emailAddress, displayName, isAdmin, rights, auth);
      }

      IndicateUsermanagementChange();

      if( IsLogEventEnabled(session, AuditEventType.UserUpdate) )
      {
        LogEvent(session, AuditEventType.UserUpdate,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName,
                 Localization.ManagerLogEntries.LogArgumentDisplayName, displayName,
                 Localization.ManagerLogEntries.LogArgumentEMailAddress, emailAddress,
                 Localization.ManagerLogEntries.LogArgumentAdmin, isAdmin,
                 Localization.ManagerLogEntries.LogArgumentRights, rights,
                 Localization.ManagerLogEntries.LogArgumentAuth, auth);
      }
    }


    /// <summary>
    /// Mapping calls check their own per-user rights instead of server administration, skip the
    /// service provider guard and write no audit event.
    /// </summary>
    void IService<NativeSession>.AddMapping(NativeSession session, string userName, string mssId, string foreignId)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgument(mssId, Localization.Validation.ArgumentMssId);
      RalviRioUtilities.CheckArgument(foreignId, Localization.Validation.ArgumentForeignId);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsAllowedToAddIdMappings(userName));

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsAddingAMapping) )
      {
        database.Instance.AddMapping(userName, mssId, foreignId);
      }
    }


    string[] IService<NativeSession>.ListMappings(NativeSession session, string userName, string foreignId)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgument(foreignId, Localization.Validation.ArgumentForeignId);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsAllowedToRequestIdMappings(userName));

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsListingMappingsForAForeignId) )
      {
        // The result of ListMappings is copied into an array while the database access is still
        // open.
        return database.Instance.ListMappings(userName, foreignId).ToArray();
      }
    }


    string IService<NativeSession>.GetMapping(NativeSession session, string userName, string mssId, string foreignId)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgument(mssId, Localization.Validation.ArgumentMssId);
      RalviRioUtilities.CheckArgument(foreignId, Localization.Validation.ArgumentForeignId);

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsAllowedToRequestIdMappings(userName));

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsGettingAMapping) )
      {
        return database.Instance.GetMapping(userName, mssId, foreignId);
      }

    }


    void IService<NativeSession>.UpdateMapping(NativeSession session, string userName, string mssId, string fidOld, string fidNew)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgument(mssId, Localization.Validation.ArgumentMssId);
      RalviRioUtilities.CheckArgument(fidOld, Localization.Validation.ArgumentForeignIdOld);

      // fidNew is only rejected when null; unlike the other ids it is not passed through
      // CheckArgument.
      if( fidNew == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentForeignIdNew);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.IsAllowedToUpdateIdMappings(userName));

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsUpdatingAMapping) )
      {
        database.Instance.UpdateMapping(userName, mssId, fidOld, fidNew);
      }

    }


    /// <summary>
    /// Replaces the mappings of one foreign id for a user with the given item ids; the array itself
    /// must be non-null and needs the server administration right.
    /// </summary>
    void IService<NativeSession>.SetMappingList(NativeSession session, string userName, string foreignId, string[] mssIds)
    {
      RalviRioUtilities.CheckUserNameArgument(userName, Localization.Validation.ArgumentUserName);
      RalviRioUtilities.CheckArgument(foreignId, Localization.Validation.ArgumentForeignId);

      if( mssIds == null )
      {
        throw new ArgumentNullException(Localization.Validation.ArgumentListOfItemIds);
      }

      session.VerifyIfTheCurrentUserHasTheRightToDoThis(x => x.HasServerAdministrationRight);

      if( IsOwnedByServiceProvider(userName) )
      {
        throw new ServerAccessDeniedException();
      }

      using( var database = GetDatabaseAccess(Localization.Progress.DatabaseAccessIsSettingAnArrayOfMappingsForAForeignId) )
      {
        database.Instance.SetMappingList(userName, foreignId, mssIds);
      }

      if( IsLogEventEnabled(session, AuditEventType.UserSetMappings) )
      {
        // The item ids are joined with commas into one audit value; the array was already checked
        // for null above, so the fallback to an empty array is never taken.
        LogEvent(session, AuditEventType.UserSetMappings,
                 Localization.ManagerLogEntries.LogArgumentUserName, userName,
                 Localization.ManagerLogEntries.LogArgumentForeignId, foreignId,
                 Localization.ManagerLogEntries.LogArgumentRalviRioIds, StringUtilities.Join(mssIds ?? new string[0], ',', true));
      }
    }
    #endregion IService
  }
}
