/*
 * Stores encrypted per-message recovery records in append-only files under a base folder, one file
 * per block of 10000 MIDs. Each record is followed by a 16-byte epilogue holding its MID and start
 * offset, and a deletion is an epilogue with no record before it. Readers walk the epilogues
 * backwards from the end, so the newest entry per MID wins. Compaction and rewriting copy the
 * surviving records into a fresh file that replaces the old one. All record-file access goes
 * through FileAccessManager, which hands out one RecoveryRecordFile per path at a time; later
 * callers wait until it is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;


internal sealed class RecoveryRecordStore {

    /// <summary>
    /// Gives exclusive use of a file path to one holder at a time, whatever the access mode, so a
    /// reader and a writer of the same path never overlap.
    /// </summary>
    internal class FileAccessManager {
        /// <summary>
        /// Holds an entry only while its RecoveryRecordFile is undisposed; InternalDispose removes
        /// it through Release.
        /// </summary>
        private readonly ConcurrentDictionary<string, RecoveryRecordFile> filesInUse = new ConcurrentDictionary<string, RecoveryRecordFile>();

        public RecoveryRecordFile Acquire(string fullName, RecoveryRecordFile.FileAccessMode mode, bool ignoreIfNotExists = false) {
            RecoveryRecordFile result = null;

            while (true) {
                RecoveryRecordFile recoveryRecordFile;
                // The lock makes the lookup and the add one atomic step among Acquire callers, so
                // two threads cannot both create a holder for the same path.
                lock (this) {
                    if (!filesInUse.TryGetValue(fullName, out recoveryRecordFile)) {
                        // The constructor already opens the stream, so a failure to open throws
                        // here and nothing is added to the table.
                        result = new RecoveryRecordFile(this, fullName, mode, ignoreIfNotExists);
                        if (!filesInUse.TryAdd(fullName, result)) {
                            throw new Exception("Could not acquire exclusive access to \"" + fullName + "\".");
                        }
                        return result;
                    }
                }
                // The wait runs outside the lock so the holder can still release. The event is
                // manual-reset, so every waiter wakes; the loop retries, one waiter wins and the
                // rest wait on the new holder.
                recoveryRecordFile.WaitForRelease();
            }
        }

        public void Release(RecoveryRecordFile recoveryRecordFile) {
            // Called from InternalDispose before the release event is set, so woken waiters no
            // longer find the old entry.
            if (!filesInUse.TryRemove(recoveryRecordFile.FullName, out RecoveryRecordFile result)) {
                if (result != null) {
                    throw new Exception("Could not release \"" + recoveryRecordFile.FullName + "\".");
                }
            }
        }
    }

    /// <summary>
    /// Owns the open stream for one acquired path and switches it between append-write and read as
    /// needed; disposing it closes the stream, frees the path and wakes waiters.
    /// </summary>
    internal class RecoveryRecordFile : IDisposable {
        public enum FileAccessMode {
            Write,
            Read,
        }

        private FileAccessMode currentMode;
        private string fullName;
        private FileStream stream;
        private FileAccessManager owner;

        /// <summary>
        /// Starts unsignalled and is set once, on disposal; waiters in Acquire block on it.
        /// </summary>
        public EventWaitHandle resetEvent;

        public FileAccessMode Mode { get => currentMode; private set => currentMode = value; }
        public string FullName { get => fullName; private set => fullName = value; }
        public FileStream Stream { get => stream; private set => stream = value; }
        public FileAccessManager Owner { get => owner; private set => owner = value; }

        private RecoveryRecordFile() { }

        internal RecoveryRecordFile(FileAccessManager owner, string fullName, FileAccessMode mode, bool ignoreIfNotExists = false) {
            FullName = fullName;
            Owner = owner;
            // The event is created unsignalled before the stream opens, so a waiter that finds
            // this entry blocks until disposal.
            resetEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            resetEvent.Reset();
            EnsureOpenMode(mode, ignoreIfNotExists);
        }

        /// <summary>
        /// Ensures that the current open mode is the required one.
        /// SeekOrigin.End can be misused for randomly seeking. But since this
        /// element is exclusively acquired from the file table, this is allowed.
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="ignoreIfNotExists"></param>
        internal void EnsureOpenMode(FileAccessMode mode, bool ignoreIfNotExists = false) {

            // Reopening is skipped when the stream is already open in the requested mode; any
            // other case closes the current stream and opens a new one.
            if (Stream != null && mode == Mode) {
                return;
            }

            DisposeAndNullStream();
            Mode = mode;

            if (Mode == FileAccessMode.Write) {
                // Write mode appends, which the epilogue format relies on: offsets recorded
                // earlier stay valid because existing bytes are not moved.
                Stream = FileOperations.OpenAppend(FullName);
            }
            else {
                // With ignoreIfNotExists a missing file is created empty by OpenOrCreate, which
                // lets recreation and auto-compaction work on a block that has no file yet.
                if (!ignoreIfNotExists && !File.Exists(FullName)) {
                    throw new InvalidOperationException("Cannot read from \"" + FullName + "\". File does not exist.");
                }
                // FileShare.None keeps other processes out while the entry is held, matching the
                // in-process exclusivity of the manager.
                Stream = FileOperations.Open(FullName,
                               FileMode.OpenOrCreate,
                               FileAccess.Read,
                               FileShare.None);
            }
        }

        public void Dispose() {
            InternalDispose();
        }

        ~RecoveryRecordFile() {
            InternalDispose();
        }

        public bool IsDisposed { get; private set; }
        /// <summary>
        /// The finally makes sure the path leaves the table even if closing the stream throws; the
        /// event is set only after that, so no woken waiter sees the stale entry.
        /// </summary>
        private void InternalDispose() {
            if (!IsDisposed) {
                try {
                    DisposeAndNullStream();
                }
                finally {
                    Owner.Release(this);
                    IsDisposed = true;
                }
                resetEvent.Set();
                resetEvent.Dispose();
            }
        }

        /// <summary>
        /// Nulling the stream lets EnsureOpenMode tell a closed file from an open one and reopen
        /// it.
        /// </summary>
        private void DisposeAndNullStream() {
            if (Stream != null) {
                Stream.Dispose();
                Stream = null;
            }
        }

        /// <summary>
        /// Waits until the file has been released.
        /// </summary>
        internal void WaitForRelease() {
            // The holder may dispose the event between the table lookup and this wait; the
            // ObjectDisposedException then means the path is already released, and Acquire simply
            // retries.
            try {
                resetEvent.WaitOne(-1);
            }
            catch (ObjectDisposedException) {
                // nothing to do
            }
        }

        /// <summary>
        /// Disposes the recovery file and tries to replace the underlying data file with the "newFile".
        /// There is a small time window, where the underlying data file is missing, but stays consistent
        /// because it is intrinsically versioned (no data is overwritten).
        /// </summary>
        /// <param name="newFile">The replacing file name.</param>
        internal void ReplaceFileAndClose(string newFile) {
            // The stream is closed first so its FileShare.None handle does not block renaming the
            // file it points to.
            DisposeAndNullStream();
            string backupFile = FullName + ".bak";
            try {
                // The old file is moved aside before the new one takes its name, so for a moment
                // neither name holds the data and the .bak copy is the only full version.
                FileOperations.RenameFile(FullName, backupFile);
                FileOperations.RenameFile(newFile, FullName);
            }
            catch (Exception e) {
                Logger.Exception($"Replacing the recovery record file '{FullName}' with the compacted file failed.", e);
                throw;
            }
            finally {
                // try to keep file consistency even on error
                if (System.IO.File.Exists(FullName)) {
                    FileOperations.DeleteFile(backupFile);
                    FileOperations.DeleteFile(newFile);
                }
                else {
                    Logger.Error($"Recovery record file '{FullName}' is missing. Manual repair required.");
                }
            }
        }
    }

    /// <summary>
    /// Offset is where a record's encrypted bytes start; Length counts only those bytes, up to the
    /// start of the record's epilogue.
    /// </summary>
    private readonly struct RecordLocation {
        public readonly long Offset;
        public readonly long Length;
        public RecordLocation(long offset, long length) {
            Offset = offset;
            Length = length;
        }

        /// <summary>
        /// A record with no content bytes still has a 16 bytes header.
        /// </summary>
        /// <returns></returns>
        public bool HasData() {
            // A deletion marker is a bare epilogue whose offset equals its own position, so its
            // Length is 0 and it counts as no data. Only lengths above 16 bytes count as data.
            return Length > RecoveryRecordStore.epilogueSize;
        }
    }

    /// <summary>
    /// 32 * 1024 * 1024 = 33554432 bytes; appends that leave a file larger than this trigger
    /// compaction of that file.
    /// </summary>
    public static int AimedMaxFileLength { get; private set; } = 32 * 1024 * 1024;
    /// <summary>
    /// Filled with the one-based block number from GenerateAbsolutePathForMid, e.g. "3.rr" for MIDs
    /// 20000 to 29999.
    /// </summary>
    private const string fileTemplate = "{0}.rr";
    private const string propertyFileName = "rr.prop";
    private const string baseFolder = "recovery";

    private readonly byte[] encryptionKey;
    private readonly string basePath;
    public string BasePath => basePath;

    public static long MidsPerFile => 10000L;
    /// <summary>
    /// MID + Position == 16 bytes
    /// </summary>
    private const int epilogueSize = 8 + 8;

    private readonly FileAccessManager files = new FileAccessManager();

    /// <summary>
    /// With flatStorage the record files sit directly in basePath; otherwise they go into a
    /// "recovery" subfolder, which is created if missing.
    /// </summary>
    public RecoveryRecordStore(string basePath, string encryptionKey, bool flatStorage) {
        if (string.IsNullOrWhiteSpace(basePath)) {
            throw new ArgumentException("basePath");
        }
        if (string.IsNullOrWhiteSpace(encryptionKey)) {
            throw new ArgumentException("encryptionKey");
        }
        if (!flatStorage) {
            this.basePath = Path.Combine(basePath, baseFolder);
        } else {
            this.basePath = basePath;
        }
        this.encryptionKey = new byte[32];
        // The key string must decode from Base64 to at least 32 bytes; only the first 32 are used,
        // and a shorter key makes BlockCopy throw.
        Buffer.BlockCopy(Convert.FromBase64String(encryptionKey), 0, this.encryptionKey, 0, 32);

        Directory.CreateDirectory(BasePath);
    }

    /// <summary>
    /// Writes the epilogue at the current stream position.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="mid"></param>
    /// <param name="position"></param>
    private static void WriteEpilogue(Stream stream, long mid, long position) {
        // Both values use BitConverter's machine byte order, the same order
        // ReadPreviousMidAndOffset reads them back in.
        byte[] interim;
        interim = BitConverter.GetBytes(mid);
        stream.Write(interim, 0, 8);
        interim = BitConverter.GetBytes(position);
        stream.Write(interim, 0, 8);
    }

    public void WriteEntry(ArchivedMessageRecord recoveryRecord) {
        if (recoveryRecord == null) {
            throw new ArgumentNullException("recoveryRecord");
        }

        using (Aes aes = Aes.Create()) {
            var fullName = GenerateAbsolutePathForMid(recoveryRecord.Mid);
            // The acquired file stays exclusive through the write and any auto-compaction, so no
            // reader sees a half-appended record.
            using (var file = files.Acquire(fullName, RecoveryRecordFile.FileAccessMode.Write)) {
                var newFileSize = WriteEntry(file, recoveryRecord, aes);

                MaybeAutoCompact(file, newFileSize);
            }
        }
    }

    private long WriteEntry(RecoveryRecordFile file, ArchivedMessageRecord recoveryRecord, Aes aes) {
        // The record's start offset is the current file length, taken before anything is written,
        // because writes always append at the end.
        var streamPosition = file.Stream.Length;
        using (var memoryStream = new MemoryStream()) {
            using (var cryptoStream = CryptoStreamFactory.CreateCryptoStreamWrite(memoryStream, encryptionKey, aes)) {
                using (var writer = new BinaryWriter(cryptoStream, Encoding.UTF8, true)) {
                    recoveryRecord.Serialize(writer);
                    writer.Flush();
                }
                // The final block must be flushed before the epilogue is added, so the padding
                // lands in the ciphertext and the epilogue sits right after it. The cryptoStream
                // writes into memoryStream, and the epilogue is written there directly.
                cryptoStream.FlushFinalBlock();
                WriteEpilogue(memoryStream, recoveryRecord.Mid, streamPosition);
                memoryStream.Position = 0;
                // Building the whole record plus epilogue in memory first lets it reach the file
                // in one copy. The returned length drives the compaction check.
                StreamHelper.CopyToEnd(memoryStream, file.Stream);
                return file.Stream.Length;
            }
        }
    }

    public void DeleteEntry(long mid) {
        var fullName = GenerateAbsolutePathForMid(mid);
        using (var file = files.Acquire(fullName, RecoveryRecordFile.FileAccessMode.Write)) {
            var newFileSize = DeleteEntry(file, mid);

            MaybeAutoCompact(file, newFileSize);
        }
    }

    private static long DeleteEntry(RecoveryRecordFile file, long mid) {
        var streamPosition = file.Stream.Length;
        // A deletion appends only an epilogue whose offset is its own start, giving a zero-length
        // location. Readers treat that as the MID's newest state and drop the MID unless deleted
        // messages are being recovered.
        WriteEpilogue(file.Stream, mid, streamPosition);
        return file.Stream.Length;
    }

    public List<FileInfo> GetAllFiles() {
        // Only names that parse as an unsigned integer are kept, and they are sorted numerically,
        // so 2.rr comes before 10.rr; temporary .new and .bak files are skipped.
        return new DirectoryInfo(BasePath).GetFiles("*" + ".rr", SearchOption.TopDirectoryOnly)
                                          .Where(x => uint.TryParse(Path.GetFileNameWithoutExtension(x.Name), out _))
                                          .OrderBy(x => uint.Parse(Path.GetFileNameWithoutExtension(x.Name)))
                                          .ToList();
    }

    public delegate void ErrorCallback(string message, string fileName);
    public delegate void RecordCallback(ArchivedMessageRecord recoveryRecords);

    public IEnumerable<FileInfo> GetFilesForMidBlock(long firstMid, long lastMid) {
        // fail fast
        if (firstMid > lastMid) {
            // Because this method is an iterator, the check runs when enumeration starts, not when
            // the method is called.
            throw new InvalidOperationException("firstMid must be less or equal than lastMid.");
        }
        var fileInfos = GetAllFiles();
        foreach (var fileInfo in fileInfos) {
            if (!int.TryParse(Path.GetFileNameWithoutExtension(fileInfo.Name), out int fileNumber)) {
                continue;
            }
            // File n holds MIDs (n-1)*10000 to n*10000-1; for 3.rr that is 20000 to 29999, which
            // is skipped for a request of 0 to 15000.
            long fileStartMid = (fileNumber - 1) * MidsPerFile;
            long fileEndMid = fileNumber * MidsPerFile - 1;
            if (lastMid < fileStartMid || firstMid > fileEndMid) {
                continue;
            }
            yield return fileInfo;
        }
    }

    public void ReadAllEntries(bool recoverDeletedMessages, ErrorCallback errorCallback, RecordCallback recoverRecordCallback) {
        using (var aes = Aes.Create()) {
            foreach (var fileInfo in GetAllFiles()) {
                IEnumerable<ArchivedMessageRecord> records = null;
                try {
                    // The private overload builds the full list inside the try, so a decryption or
                    // format error in any record sends the whole file to the error callback and no
                    // record from it is delivered.
                    records = ReadAllEntries(fileInfo.FullName, recoverDeletedMessages, aes);
                }
                catch (Exception e) {
                    errorCallback?.Invoke(e.Message, fileInfo.Name);
                    continue;
                }
                foreach (var record in records) {
                    recoverRecordCallback?.Invoke(record);
                }
            }
        }
    }

    public delegate IEnumerable<ArchivedMessageRecord> RecordSource(long firstMid, long lastMid);
    public delegate void TerminalCallback(string terminalMessage, int currentStep, int stepCount, bool hasError);

    /// <summary>
    /// Reads all recovery records for a min and max MID.
    /// The border MIDs are inclusive.
    /// </summary>
    /// <param name="firstMid"></param>
    /// <param name="lastMid"></param>
    /// <param name="recoverDeletedMessages"></param>
    /// <returns></returns>
    public IEnumerable<ArchivedMessageRecord> ReadAllEntries(long firstMid, long lastMid, bool recoverDeletedMessages) {
        // One Aes instance is shared by all files read in this enumeration and is disposed when
        // the enumeration ends or is abandoned.
        using (var aes = Aes.Create()) {
            foreach (var fileInfo in GetFilesForMidBlock(firstMid, lastMid)) {
                foreach (var record in ReadAllEntries(fileInfo.FullName, recoverDeletedMessages, aes)) {
                    // A file covers a whole block of MIDs, so records outside the requested
                    // inclusive range are filtered out here.
                    if (firstMid > record.Mid || record.Mid > lastMid) {
                        continue;
                    }
                    yield return record;
                }
            }
        }
    }

    private IEnumerable<ArchivedMessageRecord> ReadAllEntries(string fullName, bool recoverDeletedMessages, Aes aes) {
        using (var file = files.Acquire(fullName, RecoveryRecordFile.FileAccessMode.Read)) {
            // The list is built completely before the file is released, so callers enumerate it
            // without holding the path.
            return ReadAllEntries(file, recoverDeletedMessages, aes);
        }
    }

    private IEnumerable<ArchivedMessageRecord> ReadAllEntries(RecoveryRecordFile file, bool recoverDeletedMessages, Aes aes) {
        var records = new List<ArchivedMessageRecord>();
        // Entries come from the backward epilogue walk, deletion markers are dropped, and the rest
        // are read in ascending MID order.
        foreach (var mid in GetAllMidsAndOffset(file, recoverDeletedMessages)
                                .Where(x => x.Value.HasData()) //only regard somehow meaningful recovery record data
                                .OrderBy(x => x.Key)) {
            file.Stream.Position = mid.Value.Offset;
            // The segment limits decryption to this record's bytes, so the crypto stream cannot
            // run into the following epilogue.
            using (var limited = new SegmentStream(file.Stream, mid.Value.Length)) {
                using (var cryptoStream = CryptoStreamFactory.CreateCryptoStreamRead(limited, encryptionKey, aes)) {
                    using (var reader = new BinaryReader(cryptoStream, Encoding.UTF8, true)) {
                        try {
                            records.Add(ArchivedMessageRecord.Deserialize(reader));
                        }
                        catch (Exception e) {
                            throw new Exception("Can't read from " + file.FullName, e);
                        }
                    }
                }
            }
        }
        return records;
    }

    /// <summary>
    /// Recreates all recovery record files up to the given MID, one file per MID block,
    /// with the records delivered by the callback for each block.
    /// </summary>
    /// <param name="lastMid"></param>
    /// <param name="recoveryRecordsCallback"></param>
    public void RecreateFromDatabase(long lastMid, RecordSource recoveryRecordsCallback) {

        // For lastMid 25000 this gives 25000 / 10000 + 1 = 3 blocks: 0-9999, 10000-19999 and
        // 20000-29999.
        int fileCount = Convert.ToInt32(lastMid / MidsPerFile) + 1;
        var convert = Enumerable.Range(0, fileCount)
                   .Select(x => new Tuple<long, long>(x * MidsPerFile, ((x + 1) * MidsPerFile) - 1));

        foreach (var block in convert) {
            // Each block's records come from the callback and fully replace that block's file.
            RecreateFromDatabase(block.Item1, block.Item2, recoveryRecordsCallback?.Invoke(block.Item1, block.Item2));
        }
    }

    /// <summary>
    /// Creates a recovery record file for the intervall firstMid to lastMid.
    /// </summary>
    /// <param name="firstMid"></param>
    /// <param name="lastMid"></param>
    /// <param name="recoveryRecords"></param>
    private void RecreateFromDatabase(long firstMid, long lastMid, IEnumerable<ArchivedMessageRecord> recoveryRecords) {
        var subPathFirst = GenerateAbsolutePathForMid(firstMid);
        var subPathLast = GenerateAbsolutePathForMid(lastMid);

        // The two bounds must map to the same file, otherwise records from two files would land in
        // one.
        if (!subPathFirst.Equals(subPathLast, StringComparison.InvariantCultureIgnoreCase)) {
            throw new InvalidOperationException("Recreation of recovery records should be performed on a per file basis.");
        }

        using (var aes = Aes.Create()) {
            // Holding the existing file keeps other users of the path waiting during recreation;
            // ignoreIfNotExists creates an empty file for a new block, so the rename in
            // ReplaceFileAndClose has a target to move aside.
            using (var file = files.Acquire(subPathFirst, RecoveryRecordFile.FileAccessMode.Read, true)) {
                var tmpFile = subPathFirst + ".new";
                // A leftover .new file from an earlier failed run is removed first so the new file
                // starts empty.
                FileOperations.DeleteFile(tmpFile);
                using (RecoveryRecordFile newFile = files.Acquire(tmpFile, RecoveryRecordFile.FileAccessMode.Write)) {
                    foreach (var recoveryRecord in recoveryRecords) {
                        // Records go through the same encrypt-and-append path as normal writes, so
                        // offsets in the new file start again at 0.
                        WriteEntry(newFile, recoveryRecord, aes);
                    }
                }
                file.ReplaceFileAndClose(tmpFile);
            }
        }
    }


    /// <summary>
    /// Rewrites the underlying files into a fresh newly written file, thus it contains the most current data.
    /// </summary>
    /// <param name="terminalCallBack"></param>
    public void Rewrite(TerminalCallback terminalCallBack) {
        // Each file is handled independently; a failure is logged and reported, and the loop goes
        // on with the next file.
        var files = GetAllFiles();
        for (int i = 0; i < files.Count; i++) {
            var file = files[i];
            try {
                Rewrite(file.FullName);
            } catch (Exception e) {
                Logger.ExceptionInContext("RecoveryRecordStore", e, "Rewrite");
                terminalCallBack?.Invoke(" - error while rewriting \"" + file.FullName + "\". Please recreate recovery file.", i, files.Count, true);
                continue;
            }
            terminalCallBack?.Invoke(" - rewritten \"" + file.FullName + "\"", i, files.Count, false);
        }
    }

    private void Rewrite(string fullName) {
        using (RecoveryRecordFile file = files.Acquire(fullName, RecoveryRecordFile.FileAccessMode.Read)) {
            // With recoverDeletedMessages false, a MID whose newest entry is a deletion keeps that
            // zero-length entry and is then dropped by HasData, so deleted messages are not
            // carried over.
            var offsetDict = GetAllMidsAndOffset(file, false);

            var newFileName = fullName + ".new";
            using (var newFile = FileOperations.OpenCreate(newFileName)) {
                //prepare the new file structure
                foreach (var mid in offsetDict
                    .Where(x => x.Value.HasData()) //only regard somehow meaningful recovery record data
                    .OrderBy(x => x.Key)) {
                    // The new epilogue must hold the record's position in the new file, taken
                    // before its bytes are copied, not its old offset.
                    var isNewFilePosition = newFile.Position;
                    file.Stream.Position = mid.Value.Offset;
                    // The encrypted bytes are copied as they are, without decryption, so this pass
                    // does not detect damaged records.
                    StreamHelper.Copy(file.Stream, newFile, mid.Value.Length);
                    WriteEpilogue(newFile, mid.Key, isNewFilePosition);
                }
            }
            file.ReplaceFileAndClose(newFileName);
        }
    }

    /// <summary>
    /// Thread safe file rewriting. The file rewriting uses the file information given in the exclusively
    /// accessed FileInfo once.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="newFileSize"></param>
    private void MaybeAutoCompact(RecoveryRecordFile file, long newFileSize) {

        // Compaction runs only after an append leaves the file above AimedMaxFileLength, e.g. at
        // 33554433 bytes or more.
        if (newFileSize > AimedMaxFileLength) {
            Logger.Info("Auto-compacting file " + file.FullName + ".");
            // a read lock is required only when accessing the entries directly (self implemented thread safety)
            file.EnsureOpenMode(RecoveryRecordFile.FileAccessMode.Read, ignoreIfNotExists: true);
            using (var aes = Aes.Create()) {
                Compact(file, aes);
            }
            // ReplaceFileAndClose leaves the stream closed, so the file is reopened in append mode
            // for the caller, which still owns and later disposes it.
            file.EnsureOpenMode(RecoveryRecordFile.FileAccessMode.Write, ignoreIfNotExists: true);
            Logger.Info("Auto-compacting file " + file.FullName + " finished.");
        }
    }

    /// <summary>
    /// Compacts all recovery record files, so that only the newest entry of each MID is kept.
    /// </summary>
    /// <param name="terminalCallBack"></param>
    public void Compact(RecoveryRecordStore.TerminalCallback terminalCallBack) {
        var files = GetAllFiles();
        using (var aes = Aes.Create()) {
            for (int i = 0; i < files.Count; i++) {
                var file = files[i];
                try {
                    var stopWatch = Stopwatch.StartNew();
                    // A single Aes instance is reused for verifying every file in the loop.
                    Compact(file.FullName, aes);
                    stopWatch.Stop();
                    terminalCallBack?.Invoke(
                        $" - compacted \"{file.FullName}\" in {stopWatch.ElapsedMilliseconds} ms",
                        i, files.Count, false);
                }
                catch (Exception e) {
                    Logger.ExceptionInContext("RecoveryRecordStore",e, "Compact");
                    terminalCallBack?.Invoke(" - error while compacting \"" + file.FullName + "\". Please check data integrity of the archive store.", i, files.Count, true);
                }
            }
        }
    }

    /// <summary>
    /// Compacts single file.
    /// </summary>
    /// <param name="fullName"></param>
    private void Compact(string fullName, Aes aes) {
        using (var file = files.Acquire(fullName, RecoveryRecordFile.FileAccessMode.Read)) {
            Compact(file, aes);
        }
    }

    /// <summary>
    /// Compacts single file. This is used by auto compacting (MaybeAutoCompact) too.
    /// </summary>
    /// <param name="file">A setup file info.</param>
    private void Compact(RecoveryRecordFile file, Aes aes) {
        var newFileName = file.FullName + ".new";
        // FileMode.CreateNew below fails if the file exists, so a leftover from an earlier failed
        // run is deleted first.
        FileOperations.DeleteFile(newFileName);
        var offsetDict = GetAllMidsAndOffset(file, false);

        using (var newFile = new FileStream(newFileName, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
            //prepare the new file structure
            foreach (var mid in offsetDict
                .Where(x => x.Value.HasData()) //only regard somehow meaningful recovery record data
                .OrderBy(x => x.Key)) {
                var isNewFilePosition = newFile.Position;
                // Each record is decrypted before it is copied. A record that cannot be decrypted
                // throws, stops this file's compaction and leaves the original file in place, with
                // the partial .new file removed on the next attempt.
                VerifyEntry(file.Stream, mid, aes);
                file.Stream.Position = mid.Value.Offset;
                StreamHelper.Copy(file.Stream, newFile, mid.Value.Length);
                // As in Rewrite, the epilogue points to the record's new position, so a compacted
                // file can be walked backwards again.
                WriteEpilogue(newFile, mid.Key, isNewFilePosition);
            }
        }
        file.ReplaceFileAndClose(newFileName);
    }

    private void VerifyEntry(FileStream stream, KeyValuePair<long, RecordLocation> mid, Aes aes) {
        // The read is limited to the record's own bytes; reading to the end forces full
        // decryption, including the final padding block, and the text is discarded.
        stream.Position = mid.Value.Offset;
        using (var limited = new SegmentStream(stream, mid.Value.Length)) {
            using (var cryptoStream = CryptoStreamFactory.CreateCryptoStreamRead(limited, encryptionKey, aes)) {
                using (var streamReader = new StreamReader(cryptoStream, Encoding.UTF8)) {
                    streamReader.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Generates an absolute path for MIDs with the given block count.
    /// </summary>
    /// <param name="mid"></param>
    /// <returns></returns>
    public string GenerateAbsolutePathForMid(long mid) {
        // Integer division picks the block: MID 25000 gives 25000 / 10000 + 1 = 3, so "3.rr".
        return System.IO.Path.Combine(BasePath, string.Format(fileTemplate, (mid / MidsPerFile) + 1));
    }

    private Dictionary<long, RecordLocation> GetAllMidsAndOffset(RecoveryRecordFile file, bool recoverDeletedMessages) {
        var dictionary = new Dictionary<long, RecordLocation>();
        // The walk starts at the end because the newest entry for each MID is the last one
        // appended.
        file.Stream.Seek(0, SeekOrigin.End);
        while (ReadPreviousMidAndOffset(file, out long mid, out RecordLocation? offsetAndLength)) {
            // if not contained
            // this magic does the trick of keeping the newest elements only - bye bye log structured storages
            if (!dictionary.ContainsKey(mid)) {//preferably the first inserted entry is the newest one
                // if contained somewhere, the current mid is probably outdated, thus not used
                if (!recoverDeletedMessages || offsetAndLength.Value.HasData()) {
                    dictionary.Add(mid, offsetAndLength.Value);
                }
            }
            // Jumping to the record's start puts the stream right after the previous entry's
            // epilogue, ready for the next backward read.
            file.Stream.Position = offsetAndLength.Value.Offset;
        }
        return dictionary;
    }

    /// <summary>
    /// Reads MID and record length epilogue from current stream position.
    /// </summary>
    /// <param name="file"></param>
    /// <param name="mid"></param>
    /// <param name="offsetAndLength"></param>
    /// <returns></returns>
    static private bool ReadPreviousMidAndOffset(RecoveryRecordFile file, out long mid, out RecordLocation? offsetAndLength) {
        mid = 0;
        offsetAndLength = null;

        // The walk stops once 16 bytes or fewer remain before the position, which includes
        // reaching the start of the file.
        if (file.Stream.Position <= epilogueSize) {
            return false;
        }

        var newPos = file.Stream.Position - epilogueSize;
        file.Stream.Position = newPos;

        var epilogueBytes = new byte[epilogueSize];
        file.Stream.Read(epilogueBytes, 0, epilogueSize);
        mid = BitConverter.ToInt64(epilogueBytes, 0);
        var offset = BitConverter.ToInt64(epilogueBytes, 8);
        // The length runs from the recorded offset up to where this epilogue begins, so it covers
        // only the encrypted record.
        offsetAndLength = new RecordLocation(offset, newPos - offset);

        return true;
    }

    /// <summary>
    /// Writes the recovery properties to disk in an encrypted manner.
    /// </summary>
    /// <param name="propertiesCallBack"></param>
    public void WriteRecoveryProperties(Action<RecoveryProperties> propertiesCallBack) {
        if (propertiesCallBack == null) {
            throw new ArgumentNullException("propertiesCallBack");
        }
        // Read-modify-write: current properties, or defaults when no file exists, are passed to
        // the callback, and the result replaces the whole file.
        RecoveryProperties props = ReadRecoveryProperties();
        propertiesCallBack(props);

        using (var jsonStream = StreamHelper.GetAsStream(props.Serialize())) {
            using (var file = FileOperations.Open(Path.Combine(BasePath, propertyFileName),
                                        FileMode.Create,
                                        FileAccess.Write,
                                        FileShare.None)) {
                // FileMode.Create truncates any existing properties file, so the file holds only
                // the newly encrypted content.
                using (var cryptoStream = CryptoStreamFactory.CreateCryptoStreamWrite(file, encryptionKey, null)) {
                    StreamHelper.CopyToEnd(jsonStream, cryptoStream);
                    cryptoStream.FlushFinalBlock();
                }
            }
        }
    }

    public RecoveryProperties ReadRecoveryProperties() {
        var fileName = Path.Combine(BasePath, propertyFileName);
        if (!File.Exists(fileName)) {
            // A missing properties file yields a default instance instead of an error.
            return new RecoveryProperties();
        }

        RecoveryProperties props;
        using (var file = FileOperations.OpenRead(fileName)) {
            using (var cryptoStream = CryptoStreamFactory.CreateCryptoStreamRead(file, encryptionKey, null)) {
                using (var memoryStream = new MemoryStream()) {
                    // The decrypted content is buffered completely before it is parsed as one
                    // string.
                    StreamHelper.CopyToEnd(cryptoStream, memoryStream);
                    memoryStream.Position = 0;
                    using (var streamReader = new StreamReader(memoryStream)) {
                        props = RecoveryProperties.Deserialize(streamReader.ReadToEnd());
                    }
                }
            }
        }
        return props;
    }
}
