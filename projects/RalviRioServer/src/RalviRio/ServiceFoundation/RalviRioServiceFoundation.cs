/*
 * Provides administrative service operations: rebuilding a file group's store from its recovery
 * records, incremental backup with a restore list, session entry, licence queries and folder
 * tools. Most operations first check privileges through executionContext.ugy and reach the
 * instance returned by ukk inside a using block. Long-running operations call
 * Terminal.lww(connectionID) before their work and Terminal.lxe(true) in a finally block, so the
 * terminal is always released. Backup calls ujg.vps(true) before copying and ujg.vpt() in a
 * finally block, so a failed copy still ends that state. Licence data is cached in ujy under the
 * lock ujz, and uks clears it.
 */
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.IO;
using RalviRio.Common.Security;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

#nullable disable
namespace RalviRio.ServiceFoundation
{
  public sealed partial class RalviRioServiceFoundation : IDisposable, bu.aku<fz.bjs>, bu.akq
  {
    /// <summary>
    /// Rebuilds one file group's store from its recovery records, then write-protects the group.
    /// Any early exit writes a terminal message and returns without changing the store. A rebuild
    /// that reports deleted files, dependent groups or missing hash-log items ends with an
    /// exception instead of running xnz.
    /// </summary>
    void bu.aku<fz.bjs>.__nb086c645bc7130334742b14a(
      fz.bjs executionContext,
      Guid connectionID,
      int fileGroupID,
      string databasePassphrase,
      bool collectGarbage)
    {
      // Sets the UI culture of the current thread for the rest of this call, whatever culture the
      // client session uses.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(az.ctz.Get(10062));
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      // Pairs with Terminal.lxe(true) in the outer finally block, which runs on every return and
      // exception below.
      Terminal.lww(connectionID);
      try
      {
        using (fz.bkc instance1 = this.ukk(az.ctz.Get(69176)))
        {
          // Looks the group up by ID in the list returned by xnq(false); a null result means the
          // ID is unknown and is reported as ResourceNotFound.
          FileGroupInfo fileGroup = instance1.Instance.xnq(false).odl(fileGroupID);
          if (fileGroup == null)
            throw new ServerException(fl.bsr.xxu(fileGroupID), ApiErrorCode.ResourceNotFound);
          // External file groups are not rebuilt here; only a message is written.
          if (fileGroup.Properties.IsExternalFileGroup)
          {
            Terminal.lwx(az.ctz.Get(140785));
          }
          else
          {
            // Recovery goes ahead only when the requested state is Online or an error is recorded
            // for the group. A healthy group whose requested state is not Online is left alone.
            if (!new FileGroupState[1]
            {
              FileGroupState.Online
            }.Contains<FileGroupState>(fileGroup.RequestedState) && fileGroup.ErrorKind == FileGroupErrorKind.NoError)
            {
              Terminal.lwx(az.ctz.Get(140866));
              return;
            }
            // str1 is a path derived from the database file path, and its existence decides where
            // the passphrase comes from. Exactly one source is accepted.
            string str1 = KeyManagement.kgl(fileGroup.Properties.DatabaseFilePath);
            // With no passphrase given, it must be read from the file at str1, and a missing file
            // ends the call.
            if (string.IsNullOrEmpty(databasePassphrase))
            {
              if (!File.Exists(str1))
              {
                Terminal.lwx(az.ctz.Get(140971));
                return;
              }
              databasePassphrase = KeyManagement.kfa(str1).kfv(fileGroup.Properties.DatabaseFilePath);
            }
            else if (File.Exists(str1))
            {
              // A passphrase supplied by the caller is refused when the file at str1 also exists.
              Terminal.lwx(az.ctz.Get(141052));
              return;
            }
            string contentPath = fileGroup.Properties.ContentPath;
            string str2 = databasePassphrase;
            // The flag passed to RecoveryRecordStore is true only when the group's Type equals the
            // literal read here.
            int num1 = fileGroup.Properties.Type == az.ctz.Get(6682) ? 1 : 0;
            RecoveryRecordStore recoveryRecordStore1 = new RecoveryRecordStore(contentPath, str2, num1 != 0);
            // A null property set means the recovery records could not supply the store's
            // properties, so nothing is rebuilt.
            PropertySet properties = recoveryRecordStore1.wzx();
            if (properties == null)
            {
              Terminal.lwx(az.ctz.Get(139879));
              return;
            }
            // The rebuild also needs this one property; it is printed and audited below.
            string str3 = properties[az.ctz.Get(139988)];
            if (str3 == null)
            {
              Terminal.lwx(az.ctz.Get(140013));
              return;
            }
            Terminal.lwx(az.ctz.Get(140094));
            Terminal.lwx(string.Format(az.ctz.Get(140147), (object) fileGroupID));
            Terminal.lwx(az.ctz.Get(140164) + fileGroup.Name);
            Terminal.lwx(az.ctz.Get(140177) + fileGroup.Properties.DatabaseFilePath);
            Terminal.lwx(az.ctz.Get(141218) + fileGroup.Properties.IndexPath);
            Terminal.lwx(az.ctz.Get(141239) + fileGroup.Properties.ContentPath);
            Terminal.lwx(az.ctz.Get(141264) + recoveryRecordStore1.BasePath);
            Terminal.lwx(az.ctz.Get(140202) + str3);
            Terminal.lwx(az.ctz.Get(2790));
            // The start event is written only when ulj reports that this event type is audited.
            // The arguments alternate between a label and a value.
            if (this.ulj(executionContext, AuditEventType.RecoverStoreStart))
              this.ulk(executionContext, AuditEventType.RecoverStoreStart, (object) az.ctz.Get(78191), (object) fileGroupID, (object) az.ctz.Get(141297), (object) fileGroup.Name, (object) az.ctz.Get(141318), (object) fileGroup.Properties.DatabaseFilePath, (object) az.ctz.Get(141347), (object) fileGroup.Properties.IndexPath, (object) az.ctz.Get(141372), (object) fileGroup.Properties.ContentPath, (object) az.ctz.Get(141401), (object) recoveryRecordStore1.BasePath, (object) az.ctz.Get(141438), (object) str3);
            List<string> deletedFilePaths;
            List<long> dependentFileGroupIDs;
            long fileGroupSize;
            List<string> missingMD5HashLogItemFilePaths;
            // Performs the rebuild and returns, through out parameters, three lists and the group
            // size. The lists decide below whether the run counts as clean.
            instance1.Instance.xsw(fileGroupID, str2, fileGroup.Properties, properties, collectGarbage, out deletedFilePaths, out dependentFileGroupIDs, out fileGroupSize, out missingMD5HashLogItemFilePaths);
            Terminal.lwx(az.ctz.Get(2790));
            Terminal.lwx(az.ctz.Get(140239));
            Terminal.lwx(az.ctz.Get(2790));
            if (this.ulj(executionContext, AuditEventType.RecoverStoreFinish))
            {
              string str4;
              // Each list is joined with one separator for the audit entry, or replaced by a fixed
              // placeholder text when it is empty.
              if (deletedFilePaths.Count > 0)
                str4 = string.Join(az.ctz.Get(5695), (IEnumerable<string>) deletedFilePaths);
              else
                str4 = az.ctz.Get(141463);
              string str5;
              if (dependentFileGroupIDs.Count > 0)
                str5 = string.Join<long>(az.ctz.Get(5695), (IEnumerable<long>) dependentFileGroupIDs);
              else
                str5 = az.ctz.Get(141463);
              string str6;
              if (missingMD5HashLogItemFilePaths.Count > 0)
                str6 = string.Join(az.ctz.Get(5695), (IEnumerable<string>) missingMD5HashLogItemFilePaths);
              else
                str6 = az.ctz.Get(141463);
              this.ulk(executionContext, AuditEventType.RecoverStoreFinish, (object) az.ctz.Get(141472), (object) fileGroupSize, (object) az.ctz.Get(141493), (object) str4, (object) az.ctz.Get(141538), (object) str5, (object) az.ctz.Get(141567), (object) str6);
            }
            Terminal.lwx(az.ctz.Get(141604));
            Terminal.lwx(az.ctz.Get(2790));
            ((bu.aku<fz.bjs>) this).__ne26147d72c37b699a312664c(executionContext, fileGroupID, FileGroupState.WriteProtected);
            instance1.Instance.xob();
            // Clean run: all three lists are empty. For example, one missing hash-log item skips
            // xnz and leads to the exception below.
            if (deletedFilePaths.Count == 0 && dependentFileGroupIDs.Count == 0 && missingMD5HashLogItemFilePaths.Count == 0)
            {
              Terminal.lwx(az.ctz.Get(141661) + (collectGarbage ? az.ctz.Get(2790) : az.ctz.Get(141702)) + az.ctz.Get(9607));
              try
              {
                // xnz gets the group ID and the inverse of collectGarbage, inside the scope
                // returned by Terminal.lxb().
                using (Terminal.lxb())
                  instance1.Instance.xnz(new int?(fileGroupID), !collectGarbage);
              }
              finally
              {
                // The finally block prints the extra message block whenever collectGarbage is
                // true, even if xnz threw.
                if (collectGarbage)
                {
                  Terminal.lwx(az.ctz.Get(2790));
                  Terminal.lwx(az.ctz.Get(2790));
                  Terminal.lwx(az.ctz.Get(141735));
                  Terminal.lwx(az.ctz.Get(141844));
                  Terminal.lwx(az.ctz.Get(141953));
                  Terminal.lwx(az.ctz.Get(142062));
                  Terminal.lwx(az.ctz.Get(142171));
                  Terminal.lwx(az.ctz.Get(142280));
                  Terminal.lwx(az.ctz.Get(141735));
                  Terminal.lwx(az.ctz.Get(2790));
                  Terminal.lwx(az.ctz.Get(2790));
                }
              }
              Terminal.lxa();
              return;
            }
            // Reached only when at least one of the three lists is non-empty; the rebuild has
            // already run and the group is already write-protected.
            throw new Exception(az.ctz.Get(142389) + Environment.NewLine + az.ctz.Get(140539));
          }
        }
      }
      finally
      {
        Terminal.lxe(true);
      }
    }

    /// <summary>
    /// Admin-only call that passes the file group ID to xsx inside a paired lww/lxe terminal
    /// session.
    /// </summary>
    void bu.aku<fz.bjs>.__nc515333e652ebeed98569f50(
      fz.bjs executionContext,
      Guid connectionID,
      int fileGroupID)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      Terminal.lww(connectionID);
      try
      {
        using (fz.bkc instance = this.ukk(az.ctz.Get(69218)))
          instance.Instance.xsx(fileGroupID);
      }
      finally
      {
        Terminal.lxe(true);
      }
    }

    /// <summary>
    /// Admin-only; returns the result of xtv from a scoped instance.
    /// </summary>
    dm.amm bu.aku<fz.bjs>.__nd7d8f6eafe13eda09aa43447(fz.bjs executionContext)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      using (fz.bkc instance = this.ukk(az.ctz.Get(69247)))
        return instance.Instance.xtv();
    }

    void bu.aku<fz.bjs>.__nbc73e3579bff752359ac463c(fz.bjs executionContext, dm.aml statistics)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      // statistics.mob is called before the instance is acquired, so it runs even if ukk or xtw
      // fails.
      statistics.mob(az.ctz.Get(7024));
      using (fz.bkc instance = this.ukk(az.ctz.Get(69292)))
        instance.Instance.xtw(statistics);
    }

    /// <summary>
    /// Reports whether the passphrase is accepted for the group. Only the KeyManagement.acv
    /// exception turns into false; any other exception reaches the caller.
    /// </summary>
    bool bu.aku<fz.bjs>.__n972fa04a95d51d9c2451b65e(
      fz.bjs executionContext,
      int fileGroupID,
      string databasePassphrase)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      using (fz.bkc instance = this.ukk(az.ctz.Get(66311)))
      {
        try
        {
          instance.Instance.xni(fileGroupID, databasePassphrase, false);
          return true;
        }
        catch (Common.Security.KeyManagement.acv ex)
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Runs without a ugy privilege check and returns xnj's result for the group.
    /// </summary>
    dm.anw bu.aku<fz.bjs>.__n4190f82fc2b5cc34b40af4c4(
      fz.bjs executionContext,
      int fileGroupID)
    {
      using (fz.bkc instance = this.ukk(az.ctz.Get(66356)))
        return instance.Instance.xnj(fileGroupID);
    }

    /// <summary>
    /// Incremental backup of all file groups into targetDirectory. Copy errors do not stop the run:
    /// they set flag, and one exception is thrown after the archive is thawed.
    /// </summary>
    void bu.aku<fz.bjs>.__n8c86346dd288772e9e5b25cb(
      fz.bjs executionContext,
      Guid connectionID,
      string targetDirectory,
      bool generateIndexBackups)
    {
      hf.rb.hon(targetDirectory, az.ctz.Get(99646));
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      Terminal.lww(connectionID);
      try
      {
        Terminal.lwx(fz.bni.BackupCollectingList);
        Terminal.lwy(new int?(0));
        string objectFiles;
        dm.apq fileGroups;
        // The instance is needed only to read the base path and the file group list, and it is
        // disposed before any copying starts.
        using (fz.bkc instance = this.ukk(az.ctz.Get(66088)))
        {
          objectFiles = instance.Instance.FullPath;
          fileGroups = instance.Instance.xnq(false);
        }
        // The whole backup is refused if any group has the literal Type shown, before freezing.
        if (fileGroups.Exists((Predicate<FileGroupInfo>) (mx => mx.Properties.Type == "YSY2Q5")))
          throw new Exception(fz.bni.StoreBackupUnsupportedArchiveStoreType);
        // Sorting by FileGroupID fixes the order of copying, progress steps and restore list
        // entries.
        fileGroups.Sort((Comparison<FileGroupInfo>) ((x, y) => x.FileGroupID.CompareTo(y.FileGroupID)));
        Terminal.lwx(fz.bni.vxc(fileGroups.Count));
        Terminal.lwx(fz.bni.BackupFreezingArchive);
        // Pairs with vpt in the finally block below, so every exit path after this line thaws the
        // archive.
        this.ujg.vps(true);
        bool flag = false;
        try
        {
          dl.aaa progressState = new dl.aaa();
          // Restore list entries: kind ('F' file or 'D' whole directory), destination folder
          // relative to targetDirectory, source directory, and file name (empty for 'D').
          List<Tuple<char, string, string, string>> tupleList = new List<Tuple<char, string, string, string>>();
          // One step for the files in uje, one for the audit log folder, and three per group
          // (database, content, index). For 4 groups that is 3*4+1+1 = 14 steps.
          int totalProgressSteps = 3 * fileGroups.Count + 1 + 1;
          int count = 0;
          // Copies the files of uje flat into the target root. No subfolders are followed because
          // intoSubfolder is false.
          this.ukp(this.uje, targetDirectory, targetDirectory, false, ref flag, az.ctz.Get(1771), progressState.jom(count++, totalProgressSteps));
          foreach (FileSystemInfo file in new DirectoryInfo(this.uje).GetFiles())
            tupleList.Add(new Tuple<char, string, string, string>('F', az.ctz.Get(9607), this.uje, file.Name));
          // The audit log folder is copied, including subfolders, only for a file-system audit
          // log; it gets a single 'D' entry.
          if (this.uji != null && this.uji.Type == AuditLogType.FileSystem)
          {
            string targetDirectoryPath = Path.Combine(targetDirectory, az.ctz.Get(142506));
            this.ukp(this.uji.Path, targetDirectoryPath, targetDirectoryPath, true, ref flag, az.ctz.Get(142519), progressState.jom(count++, totalProgressSteps));
            tupleList.Add(new Tuple<char, string, string, string>('D', az.ctz.Get(142506), this.uji.Path, string.Empty));
          }
          else
            ++count;
          for (int index = 0; index < fileGroups.Count; ++index)
          {
            FileGroupInfo fileGroupInfo = fileGroups[index];
            // The relative folder name is a fixed name when ixb's result for the database path
            // equals the literal shown. Otherwise it is formatted from the group ID, which keeps
            // group folders distinct.
            string str1 = eq.wy.ixb(objectFiles, fileGroupInfo.Properties.DatabasePath, false) == az.ctz.Get(142528) ? az.ctz.Get(142574) : string.Format(az.ctz.Get(142553), (object) fileGroupInfo.FileGroupID);
            string path2 = str1;
            string destinationRelativeDir = Path.Combine(targetDirectory, path2);
            this.ukp(fileGroupInfo.Properties.DatabasePath, destinationRelativeDir, destinationRelativeDir, false, ref flag, az.ctz.Get(142599), progressState.jom(count++, totalProgressSteps));
            // Entries are taken from the destination after copying, so files left there by an
            // earlier backup run are listed too.
            foreach (FileSystemInfo file in new DirectoryInfo(destinationRelativeDir).GetFiles(az.ctz.Get(142599)))
              tupleList.Add(new Tuple<char, string, string, string>('F', str1, fileGroupInfo.Properties.DatabasePath, file.Name));
            // Content is copied through umd with three name patterns. count is passed by reference
            // so umd can advance the step counter.
            this.umd(fileGroupInfo.Properties.ContentPath, Path.Combine(destinationRelativeDir, az.ctz.Get(77108)), Path.Combine(str1, az.ctz.Get(77108)), true, new string[3]
            {
              az.ctz.Get(142628),
              az.ctz.Get(142637),
              az.ctz.Get(142646)
            }, ref flag, progressState, ref count, totalProgressSteps, tupleList);
            // The index path is always passed to umd; generateIndexBackups only chooses which
            // single pattern is used.
            if (generateIndexBackups)
              this.umd(fileGroupInfo.Properties.IndexPath, Path.Combine(destinationRelativeDir, az.ctz.Get(31883)), Path.Combine(str1, az.ctz.Get(31883)), false, new string[1]
              {
                az.ctz.Get(142659)
              }, ref flag, progressState, ref count, totalProgressSteps, tupleList);
            else
              this.umd(fileGroupInfo.Properties.IndexPath, Path.Combine(destinationRelativeDir, az.ctz.Get(31883)), Path.Combine(str1, az.ctz.Get(31883)), false, new string[1]
              {
                az.ctz.Get(76572)
              }, ref flag, progressState, ref count, totalProgressSteps, tupleList);
          }
          Terminal.lwx(fz.bni.BackupCreatingRestoreCsv);
          // Writes the restore list as UTF-8 text, overwriting any earlier copy: first a header
          // line, then one formatted line per entry.
          using (FileStream fileStream = dy.ajl.lvz(Path.Combine(targetDirectory, az.ctz.Get(142680)), FileMode.Create, FileAccess.Write, FileShare.None))
          {
            using (StreamWriter streamWriter = new StreamWriter((Stream) fileStream, Encoding.UTF8))
            {
              streamWriter.WriteLine(az.ctz.Get(142697));
              foreach (Tuple<char, string, string, string> tuple in tupleList)
              {
                // Trailing backslashes are removed from the source directory. 'D' entries have no
                // file name and use the three-field format.
                string str2 = tuple.Item3.TrimEnd('\\');
                if (!string.IsNullOrEmpty(tuple.Item4))
                  streamWriter.WriteLine(az.ctz.Get(142794), (object) tuple.Item1, (object) tuple.Item2, (object) str2, (object) tuple.Item4);
                else
                  streamWriter.WriteLine(az.ctz.Get(142827), (object) tuple.Item1, (object) tuple.Item2, (object) str2);
              }
            }
          }
          Terminal.lwx(fz.bni.BackupCreatingRestoreBat);
          // The restore script is the embedded manifest resource of this assembly, copied
          // unchanged into the target folder.
          using (FileStream destination = dy.ajl.lvz(Path.Combine(targetDirectory, az.ctz.Get(142852)), FileMode.Create, FileAccess.Write, FileShare.None))
          {
            using (Stream manifestResourceStream = typeof (RalviRioServiceFoundation).Assembly.GetManifestResourceStream(az.ctz.Get(142869)))
              eq.xa.ixq(manifestResourceStream, (Stream) destination);
          }
        }
        finally
        {
          Terminal.lwx(fz.bni.BackupThawingArchive);
          this.ujg.vpt();
          try
          {
            // Calls ukk again with the same argument as before the copy and disposes the result at
            // once. Failures are only logged, so they cannot hide an exception from the copy.
            this.ukk(az.ctz.Get(66088)).Dispose();
          }
          catch (Exception ex)
          {
            DebugLog.hbm(az.ctz.Get(138827), ex);
          }
        }
        Terminal.lwy(new int?(100));
        // Raised only after thawing and after progress reaches 100, when any file or folder copy
        // failed.
        if (flag)
          throw new Exception(fz.bni.vxd(fileGroups.Count));
        // ujv is updated only after a backup without copy errors.
        this.ujv = DateTime.UtcNow;
        Terminal.lwx(fz.bni.vxe(fileGroups.Count));
      }
      finally
      {
        Terminal.lxe(true);
      }
    }

    /// <summary>
    /// Recursively copies files matching fileNameFilter from currentSourceDir to
    /// relativeDestinationDir, skipping files that look unchanged. The same filter applies at every
    /// depth. Errors set hadErrors and are reported, except ServerAbortException, which always
    /// propagates.
    /// </summary>
    private void ukp(
      string currentSourceDir,
      string relativeDestinationDir,
      string relativeDestinationDirRoot,
      bool intoSubfolder,
      ref bool hadErrors,
      string fileNameFilter,
      dl.aaa progressState)
    {
      Terminal.lxc();
      Terminal.lwx(fz.bni.vxf(currentSourceDir, relativeDestinationDir, intoSubfolder));
      // progressState maps local positions onto this call's share of the overall progress; joo(0,
      // 100) marks its start.
      Terminal.lwy(new int?(progressState.joo(0, 100)));
      try
      {
        // Creates the destination folder, including missing parents, even when the source turns
        // out to be empty.
        Directory.CreateDirectory(relativeDestinationDir);
        List<FileSystemInfo> fileSystemInfoList = new List<FileSystemInfo>();
        DirectoryInfo directoryInfo = new DirectoryInfo(currentSourceDir);
        fileSystemInfoList.AddRange((IEnumerable<FileSystemInfo>) directoryInfo.GetFiles(fileNameFilter));
        // Subfolders are followed only with intoSubfolder. The folder whose full path equals
        // relativeDestinationDirRoot (case-insensitive) is excluded, so a destination inside the
        // source is not copied into itself.
        if (intoSubfolder)
        {
          DirectoryInfo dir = new DirectoryInfo(relativeDestinationDirRoot);
          IEnumerable<DirectoryInfo> collection = ((IEnumerable<DirectoryInfo>) directoryInfo.GetDirectories()).Where<DirectoryInfo>((Func<DirectoryInfo, bool>) (mt => string.Compare(dir.FullName, mt.FullName, StringComparison.OrdinalIgnoreCase) != 0));
          fileSystemInfoList.AddRange((IEnumerable<FileSystemInfo>) collection);
        }
        for (int index = 0; index < fileSystemInfoList.Count; ++index)
        {
          Terminal.lxc();
          Terminal.lwy(new int?(progressState.joo(index, fileSystemInfoList.Count)));
          FileSystemInfo fileSystemInfo = fileSystemInfoList[index];
          if (fileSystemInfo is FileInfo)
          {
            FileInfo fileInfo1 = (FileInfo) fileSystemInfo;
            string path2 = Path.Combine(relativeDestinationDir, fileInfo1.Name);
            bool flag = false;
            if (File.Exists(path2))
            {
              FileInfo fileInfo2 = new FileInfo(path2);
              // A file is copied when it is missing at the destination, differs in length, or its
              // write time differs by at least one second. For example, 10:00:00.2 against
              // 10:00:00.9 with equal length is 0.7 s, so the copy is skipped.
              flag = fileInfo2.Length != fileInfo1.Length || (fileInfo2.LastWriteTimeUtc - fileInfo1.LastWriteTimeUtc).Duration() >= new TimeSpan(0, 0, 1);
            }
            else
              flag = true;
            if (flag)
            {
              Terminal.lwx(fz.bni.vxg(fileInfo1.Name));
              try
              {
                File.Copy(fileInfo1.FullName, path2, true);
                // The source's write time is copied onto the destination so the next run sees the
                // file as unchanged.
                File.SetLastWriteTimeUtc(path2, fileInfo1.LastWriteTimeUtc);
              }
              catch (ServerAbortException ex)
              {
                throw;
              }
              catch (Exception ex)
              {
                DebugLog.hbm(az.ctz.Get(142938), ex);
                hadErrors = true;
                Terminal.lwx(fz.bni.vxi(fileInfo1.FullName, hf.qf.hfe(ex)));
              }
            }
            else
              Terminal.lwx(fz.bni.vxj(fileInfo1.Name));
          }
          else if (fileSystemInfo is DirectoryInfo)
            this.ukp(fileSystemInfo.FullName, Path.Combine(relativeDestinationDir, fileSystemInfo.Name), relativeDestinationDirRoot, intoSubfolder, ref hadErrors, fileNameFilter, progressState.jom(index, fileSystemInfoList.Count));
        }
        Terminal.lwy(new int?(progressState.joo(fileSystemInfoList.Count, fileSystemInfoList.Count)));
      }
      catch (ServerAbortException ex)
      {
        // Failures listing or creating a folder abandon only that folder, while an abort still
        // ends the whole backup.
        throw;
      }
      catch (Exception ex)
      {
        DebugLog.hbm(az.ctz.Get(142938), ex);
        hadErrors = true;
        Terminal.lwx(fz.bni.vxh(currentSourceDir, hf.qf.hfe(ex)));
      }
    }

    /// <summary>
    /// Builds the execution context for a connection and passes a service wrapper to enterCallback.
    /// With empty connection parameters, Service Provider and Home editions use a preset session;
    /// every other case needs a session found by vrs.
    /// </summary>
    void bu.akq.__n3332cfa4d1f027d674623cde(
      dm.aqn connectionHeader,
      MSBinaryString connectionParameters,
      System.Action<IRalviRioService> enterCallback)
    {
      if (connectionHeader == null)
        throw new ArgumentNullException(az.ctz.Get(137267));
      fz.bng session = (fz.bng) null;
      if (this.ujd.ProductType == ProductType.ServiceProviderEdition && connectionParameters.Length == 0)
      {
        // The preset session ujj must exist for Service Provider Edition; otherwise the call fails
        // before the callback.
        if (this.ujj == null)
          throw new InvalidOperationException(az.ctz.Get(143003));
        session = this.ujj;
        eq.xe.izh(az.ctz.Get(10062), az.ctz.Get(10062));
      }
      else if (this.ujd.ProductType == ProductType.Home && connectionParameters.Length == 0)
      {
        if (this.ujk == null)
          throw new InvalidOperationException(az.ctz.Get(143044));
        session = this.ujk;
      }
      else
      {
        // A null result means no session matches the parameters, and login fails.
        session = fz.bnh.vrm.vrs(connectionParameters, true);
        if (session == null)
          throw new ServerLoginFailedException();
        // Stored user data is refreshed only when its version differs from ukd, which is read
        // atomically each time.
        if (session.UserInfoVersion != Interlocked.Read(ref this.ukd))
        {
          using (fz.bkc instance = this.ukk(az.ctz.Get(143073)))
          {
            UserInfo userInfo = instance.Instance.xpz(session.UserName, false, false);
            // A non-admin user without the Login right has the session removed by vrr before the
            // login failure is raised.
            if (!userInfo.IsAdmin && (userInfo.Rights & UserRights.Login) != UserRights.Login)
            {
              fz.bnh.vrm.vrr(session.SessionID);
              throw new ServerLoginFailedException();
            }
            session.UserFullName = userInfo.FullName;
            session.UserIsAdmin = userInfo.IsAdmin;
            session.UserRights = userInfo.Rights;
            // Recording the current version means later calls skip the reload until ukd changes.
            session.UserInfoVersion = Interlocked.Read(ref this.ukd);
          }
        }
      }
      // Applies the session's cultures on every path, after the preset call made for the Service
      // Provider branch.
      eq.xe.izh(session.ClientCulture, session.ClientUICulture);
      // The last argument is true only when the session is the same object as ujj.
      fz.bjs executionContext = new fz.bjs(this.ujd.ProductType, connectionHeader, session, (object) session == (object) this.ujj);
      enterCallback((IRalviRioService) new bu.akv<fz.bjs>(this, executionContext));
    }

    /// <summary>
    /// Loaded once from hdm and cached in ujy. Loading and reading hold the lock ujz, so concurrent
    /// callers share one load.
    /// </summary>
    internal hf.py LicenseInfo
    {
      get
      {
        lock (this.ujz)
        {
          if (this.ujy == null)
          {
            try
            {
              this.ujy = hf.pz.hdm(this.ujd.ProductType);
            }
            catch (CryptographicException ex)
            {
              throw new UserErrorException(hf.rh.LicenseFileInvalid);
            }
          }
          return this.ujy;
        }
      }
    }

    private hf.py ukr() => this.LicenseInfo;

    /// <summary>
    /// Clears the cache under the same lock, so the next LicenseInfo access loads again.
    /// </summary>
    private void uks()
    {
      lock (this.ujz)
        this.ujy = (hf.py) null;
    }

    /// <summary>
    /// Admin-only; returns the full Info text and its validity.
    /// </summary>
    string bu.aku<fz.bjs>.__n093ea00fccd2932c77ac969b(fz.bjs executionContext, out bool isValid)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      hf.py licenseInfo = this.LicenseInfo;
      isValid = licenseInfo.IsValid;
      return licenseInfo.Info;
    }

    /// <summary>
    /// Makes no ugy call and returns BasicInfo instead of Info.
    /// </summary>
    string bu.aku<fz.bjs>.__n7cd8fe54606edeaaf385b2a1(
      fz.bjs executionContext,
      out bool isValid)
    {
      hf.py licenseInfo = this.LicenseInfo;
      isValid = licenseInfo.IsValid;
      return licenseInfo.BasicInfo;
    }

    string bu.aku<fz.bjs>.__n9d60648392e104b7dca7d8bc(fz.bjs executionContext)
    {
      // The predicate method ume decides whether the caller may read the machine name.
      executionContext.ugy(new Predicate<IUserPrivileges>(this.ume));
      return Environment.MachineName;
    }

    string bu.aku<fz.bjs>.__n4c8328ec59fdf8885001ad11(fz.bjs executionContext)
    {
      executionContext.ugy(new Predicate<IUserPrivileges>(this.umf));
      return MSEnv.AppVersion;
    }

    string bu.aku<fz.bjs>.__n7ad5f83b8dca799d281a856e(fz.bjs executionContext)
    {
      executionContext.ugy(new Predicate<IUserPrivileges>(this.umg));
      return MSEnv.OperatingSystemDisplayName;
    }

    /// <summary>
    /// Stores the key unless it equals the literal shown. It then reloads licence data, reports its
    /// validity and passes the product key to kfp before xth runs.
    /// </summary>
    void bu.aku<fz.bjs>.__n76f5fff5213d0591160af596(fz.bjs executionContext, string key, out bool keyValid)
    {
      executionContext.ugy(new Predicate<IUserPrivileges>(this.umh));
      if (key != az.ctz.Get(1771))
        hf.pz.hdt(key);
      // Without clearing the cache, IsValid and ProductKey would still come from the licence
      // loaded before hdt.
      this.uks();
      keyValid = this.LicenseInfo.IsValid;
      using (fz.bkc instance = this.ukk(az.ctz.Get(67535)))
      {
        ((fl.bqd) instance.Instance).KeyManagement.kfp(this.LicenseInfo.ProductKey);
        instance.Instance.xth();
      }
    }

    bool bu.akq.LicenseIsValid => this.LicenseInfo.IsValid;

    ProductType bu.akq.ProductType => this.ujd.ProductType;

    KeyManagement bu.akq.KeyManagement
    {
      get
      {
        using (fz.bkc instance = this.ukk(az.ctz.Get(143094)))
          return ((fl.bqd) instance.Instance).KeyManagement;
      }
    }

    bool bu.aku<fz.bjs>.__n1846f97c546d49a7fe80def4(fz.bjs executionContext) => this.LicenseInfo.EffectiveIsLimitedTrial;

    /// <summary>
    /// True when the folder exists and is empty, or when it is missing and creation is allowed. An
    /// existing folder with one file gives false.
    /// </summary>
    bool bu.aku<fz.bjs>.__n4f231e1d1890d74585a28886(
      fz.bjs executionContext,
      string path,
      bool allowCreateNewDirectory)
    {
      hf.rb.hnn(path, az.ctz.Get(88565));
      // Needs both admin rights and MayPrepareInstallation.
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin && mt.MayPrepareInstallation));
      bool flag = Directory.Exists(path);
      return (flag && Directory.GetFileSystemEntries(path).Length == 0) || (!flag & allowCreateNewDirectory);
    }

    void bu.aku<fz.bjs>.__nacada8ec6d096a875e788b50(fz.bjs executionContext, string path)
    {
      hf.rb.hnn(path, az.ctz.Get(88565));
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      Directory.CreateDirectory(path);
    }

    /// <summary>
    /// An empty path lists drives; any other path lists immediate subfolder names, one per line.
    /// Failures are logged and whatever text was built is returned, possibly empty.
    /// </summary>
    string bu.aku<fz.bjs>.__n9e3905326e5e88f00cab1bb7(fz.bjs executionContext, string path)
    {
      hf.rb.hno(path, az.ctz.Get(88565));
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      StringBuilder stringBuilder = new StringBuilder();
      try
      {
        if (string.IsNullOrEmpty(path))
        {
          foreach (DriveInfo drive in DriveInfo.GetDrives())
          {
            try
            {
              string str = drive.Name + az.ctz.Get(143115);
              // Free space is shown in whole MiB by integer division. For example, 5,368,709,120
              // bytes shows as 5120.
              str += string.Format(az.ctz.Get(143120), (object) drive.Name, (object) drive.DriveFormat, (object) (drive.AvailableFreeSpace / 1024L / 1024L));
              stringBuilder.AppendLine(str);
            }
            catch (Exception ex)
            {
              DebugLog.hbm(az.ctz.Get(143161), ex);
            }
          }
        }
        else
        {
          foreach (DirectoryInfo directory in new DirectoryInfo(path).GetDirectories())
            stringBuilder.AppendLine(directory.Name);
        }
      }
      catch (Exception ex)
      {
        DebugLog.hbm(az.ctz.Get(143234), ex);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Tests write access by writing a small file and deleting it. Any failure in writing or
    /// deleting reaches the caller as the test result.
    /// </summary>
    void bu.aku<fz.bjs>.__nca1cd582902c87b10c40f323(fz.bjs executionContext, string path)
    {
      hf.rb.hon(path, az.ctz.Get(88565));
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      if (!Directory.Exists(path))
        throw new DirectoryNotFoundException();
      // A new GUID in the file name keeps the test file from clashing with existing files or
      // concurrent tests.
      string path2 = Path.Combine(path, az.ctz.Get(143307) + Guid.NewGuid().ToString() + az.ctz.Get(36029));
      File.WriteAllText(path2, az.ctz.Get(143320), Encoding.UTF8);
      File.Delete(path2);
    }

    /// <summary>
    /// Admin-only call that runs xrl inside a paired lww/lxe terminal session.
    /// </summary>
    void bu.aku<fz.bjs>.__n0e3924ed7e71e543d094f3ac(fz.bjs executionContext, Guid connectionID)
    {
      executionContext.ugy((Predicate<IUserPrivileges>) (mt => mt.IsAdmin));
      Terminal.lww(connectionID);
      try
      {
        using (fz.bkc instance = this.ukk(az.ctz.Get(69354)))
          instance.Instance.xrl();
      }
      finally
      {
        Terminal.lxe(true);
      }
    }
  }
}
