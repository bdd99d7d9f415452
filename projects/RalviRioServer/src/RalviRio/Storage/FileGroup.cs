/*
 * Stores archived mail messages in a file group whose backend is chosen by the type in a
 * descriptor, and keeps its database rows, content blocks, per-top-level-folder search indexes and
 * recovery records in step. Saving parses the stream once and stores header and content blocks
 * through wrd, reusing blocks whose hash matches. It then inserts one row per target folder in a
 * single transaction and indexes each copy outside that transaction. Moves, renames, flag changes
 * and deletions update the database first, then recovery records, then the search index, so an
 * index failure only marks the index for rebuild through wsx. The open indexes in wrf are shared
 * state guarded by the lock object wrm, and the message count is kept with Interlocked.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Threading;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

using az;
using bg;
using bh;
using dl;
using dm;
using eh;
using eq;
using fl;
using hf;
using RalviRio.Core;
using RalviRio.Common;
using RalviRio.Common.IO;
using RalviRio.Common.Types;
using RalviRio.Common.Mail;
using RalviRio.Common.Mime;
using RalviRio.Common.Interfaces;

namespace RalviRio.Storage
{
    public abstract class FileGroup : IDisposable
    {
        /// <summary>
        /// Backend registry keyed by descriptor type, shared by all file groups. wrn fills it, and
        /// the static factory methods below can resolve a type only after that.
        /// </summary>
        static Dictionary<string, bqc> backends = new Dictionary<string, bqc>();

        /// <summary>
        /// Source of host.Properties, from which the space-separated attachment type list used for
        /// indexing is read.
        /// </summary>
        private bqd host;
        private int fileGroupID;
        private string name;
        private string databasePath;
        private string contentPath;
        private string indexPath;
        private bool isCurrent;
        private bool isReadOnly;
        /// <summary>
        /// Returned by EncryptionKey; only derived classes assign it.
        /// </summary>
        protected string wra;
        /// <summary>
        /// Returned by Identity; assigned by derived classes.
        /// </summary>
        protected string wrb;
        private bool disposed;
        /// <summary>
        /// Block store for header and content bytes: a write returns a container and entry pair,
        /// and a read copies the block at such a pair into a stream.
        /// </summary>
        protected bow wrd;
        /// <summary>
        /// Folder registry mapping full names to IDs and IDs back to names; created or refreshed by
        /// wsj.
        /// </summary>
        protected bpc wre;
        /// <summary>
        /// Open search indexes, looked up by top-level folder name or by index ID; the code here
        /// touches it under wrm.
        /// </summary>
        protected bph wrf;
        /// <summary>
        /// When set, ValidateDataBlocks skips the per-container checks and wvc writes no recovery
        /// records.
        /// </summary>
        protected bool wrg;
        private volatile bool needsUpgrade;
        /// <summary>
        /// Raised when any search index needs rebuilding. wsx only ever sets it, while wuq
        /// recomputes it from the stored index rows.
        /// </summary>
        protected volatile bool wri;
        /// <summary>
        /// Recovery record store, written after each change when WriteRecoveryRecords is true.
        /// </summary>
        protected RecoveryRecordStore wrj;
        private long statisticsNumberOfMessages;
        /// <summary>
        /// Lock object for wrf and the search index records. Monitor locks are reentrant, so wsx
        /// and wsu may take it while the same thread already holds it.
        /// </summary>
        protected object wrm;

        // Backend
        public static void wrn<TBackend>(string id) where TBackend : class, bqc, new()
        {
            // Keeps one shared backend instance per id. Registering the same id again with the
            // same backend type is a silent no-op, but a different type under an existing id
            // throws, so an id can never be rebound to another implementation.
            if(string.IsNullOrEmpty(id))
                throw new ArgumentNullException(ctz.Get(183176));
            if(backends.ContainsKey(id))
            {
                if(!(backends[id] is TBackend))
                    throw new InvalidOperationException(ctz.Get(183205));
                return;
            }
            // The new() constraint allows Activator.CreateInstance; the instance is created once
            // per id and reused by every later static call for that type.
            backends.Add(id, Activator.CreateInstance<TBackend>());
        }


        /// <summary>
        /// Resolves the backend from desc.Type and hands it the host plus the path desc.nol derives
        /// from fileGroupsPath. Any failure, including the argument checks, is logged, passed to
        /// qf.hga, and rethrown as a plain Exception whose message comes from bsr.xxp, with the
        /// original kept as InnerException.
        /// </summary>
        internal static void wro(bqd host, string fileGroupsPath, aok desc)
        {
            try
            {
                DebugLog.hbj(ctz.Get(183282));
                if(host == null)
                    throw new ArgumentNullException(ctz.Get(77608));

                if(string.IsNullOrEmpty(fileGroupsPath))
                    throw new ArgumentNullException(ctz.Get(32169));

                if(desc == null)
                    throw new ArgumentNullException(ctz.Get(37668));

                var type = desc.Type;
                // desc.Type must match an id given earlier to wrn; otherwise the type text is
                // appended to the error message.
                if(!backends.ContainsKey(type))
                    throw new InvalidOperationException(ctz.Get(183315) + type);

                backends[type].__n9f6754bdfd523a1bf47122c7(host, desc.nol(fileGroupsPath));
                DebugLog.hbj(ctz.Get(183360));
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(183405), e);
                qf.hga(e);
                throw new Exception(bsr.xxp(qf.hfe(e)), e);
            }
        }

        /// <summary>
        /// Builds a FileGroup through the registered backend for desc.Type, passing the ID,
        /// database path and both flags. Errors are logged and rewrapped with bsr.xxv, which also
        /// receives databasePath so the message names the group that failed to open.
        /// </summary>
        internal static FileGroup wrp(bqd host, int fileGroupID, string databasePath, bool allowAddCurrent, bool readOnly, aok desc)
        {
            try
            {
                if(host == null)
                    throw new ArgumentNullException(ctz.Get(77608));

                if(desc == null)
                    throw new ArgumentNullException(ctz.Get(37668));

                DebugLog.hbj(ctz.Get(183430), new object[] { fileGroupID, databasePath, allowAddCurrent, readOnly });

                var type = desc.Type;
                if(!backends.ContainsKey(type))
                    throw new InvalidOperationException(ctz.Get(183315) + type);

                var fileGroup = backends[type].Get(host, fileGroupID, databasePath, allowAddCurrent, readOnly, desc);
                DebugLog.hbj(ctz.Get(183511));
                return fileGroup;
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(183568), e);
                qf.hga(e);
                throw new Exception(bsr.xxv(databasePath, qf.hfe(e)), e);
            }
        }

        /// <summary>
        /// Passes the descriptor to its backend. Unlike wro and wrp, a backend failure is logged
        /// and rethrown unchanged. The type lookup sits outside the try, so a missing backend
        /// throws without being logged.
        /// </summary>
        internal static void wrq(aok desc)
        {
            if(desc == null)
                throw new ArgumentNullException(ctz.Get(37668));

            var type = desc.Type;
            if(!backends.ContainsKey(type))
                throw new InvalidOperationException(ctz.Get(183315) + type);

            bqc backend = backends[type];

            try
            {
                backend.__n2d9220ba4e9d78adea96ca77(desc);
                DebugLog.hbj(ctz.Get(183601));
            }
            catch(Exception)
            {
                DebugLog.hbj(ctz.Get(183658));
                throw;
            }
        }

        /// <summary>
        /// Returns the backend's string array for the descriptor with no logging or wrapping;
        /// exceptions from the backend reach the caller as they are.
        /// </summary>
        internal static string[] wrr(aok desc)
        {
            if(desc == null)
                throw new ArgumentNullException(ctz.Get(37668));

            var type = desc.Type;
            if(!backends.ContainsKey(type))
                throw new InvalidOperationException(ctz.Get(183315) + type);

            return backends[type].__ne0558b6c575582ba4e89796f(desc);
        }

        /// <summary>
        /// Delegates to the backend with the derived file group path and the caller's path,
        /// properties and option; only the backend fills the four out parameters. Failures are
        /// logged, passed to qf.hga and rewrapped with bsr.xxx, keeping the original as
        /// InnerException.
        /// </summary>
        internal static void wrs(bqd host, string fileGroupsPath, aok desc, string path, PropertySet properties, bool option, out List<string> messages, out List<long> mids, out long count, out List<string> errors)
        {
            try
            {
                if(host == null)
                    throw new ArgumentNullException(ctz.Get(77608));

                if(string.IsNullOrEmpty(fileGroupsPath))
                    throw new ArgumentNullException(ctz.Get(32169));

                if(desc == null)
                    throw new ArgumentNullException(ctz.Get(37668));

                var type = desc.Type;
                if(!backends.ContainsKey(type))
                    throw new InvalidOperationException(ctz.Get(183315) + type);

                backends[type].__n2cd12acf05630e2e8a3ebbfb(host, desc.nol(fileGroupsPath), path, properties, option, out messages, out mids, out count, out errors);
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(183719), e);
                qf.hga(e);
                throw new Exception(bsr.xxx(qf.hfe(e)), e);
            }
        }

        /// <summary>
        /// Returns a stored message count when one is available. wrw uses it to avoid counting rows
        /// and afterwards calls __ndc260557385a3634715603f6.
        /// </summary>
        abstract protected Nullable<long> __n0778f33507aaf004632f261a();
        abstract protected void __ndc260557385a3634715603f6();
        /// <summary>
        /// Called by Dispose and by wrv(true); Dispose logs and swallows its exceptions.
        /// </summary>
        abstract protected void __nfcd42d6c26ef9624ab1ad8fb();
        abstract public long __nc04af90eff42e8981f460f54();
        abstract public void __n016b60b52ff4415706924186(out long databaseSize, out long contentSize, out long indexSize);
        /// <summary>
        /// Gates every recovery record write and check in this class. wsy, wtf, the single and bulk
        /// writers, wuh, wuo and the step count in wun all test it first.
        /// </summary>
        abstract public bool WriteRecoveryRecords {
            get;
        }
        /// <summary>
        /// Pair of a message ID (wvj) and its folder ID (wvk), produced by
        /// __nde1016852461c3c05c1758a3 and used by wtz to attach folder names to search results.
        /// </summary>
        protected struct bpo
        {
            public long wvj;
            public long wvk;
            public bpo(long mid, long folderID)
            {
                wvj = mid;
                wvk = folderID;
            }
        };
        /// <summary>
        /// Maintenance steps for wun, combinable as flags. wvm validates data blocks, wvn runs
        /// __n817c9ba4cad37bdb473a6717 on every open search index, wvo runs
        /// __nc6045989b21942c6f9445225, and wvp rewrites recovery records; wvq selects all four and
        /// wvl none.
        /// </summary>
        [Flags]
        protected enum bpq
        {
            wvl = 0,
            wvm = 1 << 0,
            wvn = 1 << 1,
            wvo = 1 << 2,
            wvp = 1 << 3,
            wvq = wvm | wvn | wvo | wvp
        }
        abstract public long __nc6edaf75c30257c6cd69472c(aaj transaction, string folder);
        abstract public long __n7e05270017079d7138e61e30(aaj transaction, long mid, long container, int entry, byte[] hash);
        /// <summary>
        /// Creates a search index for a top-level folder name. wsw calls it under wrm and adds the
        /// result to wrf, passing an existing index ID when wua needs it reused.
        /// </summary>
        abstract protected SearchIndex __nab38c2d2f71e50e1db414b7a(string folder, Nullable<int> searchIndexID);
        /// <summary>
        /// Opens a transaction, writable when requested. Every database access in this class goes
        /// through one, and even read-only uses commit explicitly before disposal.
        /// </summary>
        abstract public aaj __nce3b6fb5127b588372e5fc4a(bool writable);
        /// <summary>
        /// Checked before a message is parsed; false makes wsy throw an IOException with the
        /// low-disk-space message.
        /// </summary>
        abstract protected bool __n8b789c38ac9cabf109a110eb(long size);
        /// <summary>
        /// Looks up an existing content block by hash within the transaction. TryReuseContentBlock
        /// reuses it only after the decoded flag and the stored block's hash both match.
        /// </summary>
        abstract protected bool __na062a93a7a68f2f82f8e3ffb(aaj transaction, string contentHash, out long container, out int entry, out bool contentIsDecoded);
        /// <summary>
        /// Inserts one message row for a folder and returns the new mid, which wsy writes back into
        /// the caller's apk item.
        /// </summary>
        abstract protected long __n70b398d31d0388e90ecda882(aaj transaction, long folderID, string messageID, string headerHash, DateTime dateUtc, DateTime archiveDateUtc, aqc flags, long size, age mimeEntity, string displaySubject, string displayFromOrTo);
        abstract protected void __n754dceddb65e275ef914e7db(aaj transaction, long mid, Nullable<long> parentID, age mimeEntity, int position);
        /// <summary>
        /// Deletes a message inside the transaction; a true result makes the public wti decrement
        /// the message count.
        /// </summary>
        abstract protected bool wti(aaj transaction, long mid);
        abstract public List<aqe> __na9f9e5e615d2ac193faa24ed(string folder, Nullable<long> mid);
        /// <summary>
        /// Fills folderIDs for a folder ID, optionally with its child folders; the public overload
        /// resolves the folder name first.
        /// </summary>
        abstract protected void wtl(long folderID, bool includeChildFolders, aqf folderIDs);
        abstract protected void wtm(long folderID, List<aod> retentions);
        /// <summary>
        /// Load mode passed to __nab43da6ceaaea0de60174504. This class uses wvg when flags and
        /// display fields are needed, and wvi when the full tree is reindexed or checked.
        /// </summary>
        public enum bpn
        {
            wvg = 0,
            wvh = 1,
            wvi = 2
        }
        /// <summary>
        /// Loads archive info and optionally the MIME tree of a mail. Callers pass the returned
        /// entity to ww.ivu in a finally block once they are done.
        /// </summary>
        abstract public void __nab43da6ceaaea0de60174504(long mid, bool loadMimeEntity, bpn loadMode, out MessageArchiveInfo archiveInfo, out age mimeEntity);
        /// <summary>
        /// Opens a reader over message rows for a mid range; wtn maps its named columns into
        /// RecoveryRecordV2 objects.
        /// </summary>
        abstract protected DbDataReader __n47324d2d4087cd8234f9a7ae(DbCommand command, long fromMid, long toMid);
        /// <summary>
        /// Opens a reader over MIME entity rows. wtn requires them grouped by mid, because it
        /// closes a group whenever the mid changes.
        /// </summary>
        abstract protected DbDataReader __n60227f5d8bf9b3dc4803a642(DbCommand command, long fromMid, long toMid);
        /// <summary>
        /// Yields mid and folder ID pairs for the given mids; wtz uses them after a search.
        /// </summary>
        abstract protected IEnumerable<bpo> __nde1016852461c3c05c1758a3(long[] mids);
        abstract public void __nc6045989b21942c6f9445225(WriteLineCallback writeLine);
        /// <summary>
        /// Runs the per-chunk database search for the public wup. folderIDs is a text list from
        /// __nc8c51afb2fbd04175bbb0c68, or empty to search all folders.
        /// </summary>
        abstract protected List<SearchResultItem> wup(aaj transaction, string folderIDs, Nullable<DateTime> dateFrom, Nullable<DateTime> dateTo, Nullable<DateTime> archiveDateFrom, Nullable<DateTime> archiveDateTo, Nullable<long> rangeFrom, Nullable<long> rangeTo, aqv results, bool option);
        abstract protected void __n3be803ff8f9551d4c4d4a351(List<SearchResultItem> items);
        /// <summary>
        /// Splits IDs into text lists that callers splice into command text. Each list becomes one
        /// query, so large ID sets are issued in chunks.
        /// </summary>
        abstract public IEnumerable<string> __nc8c51afb2fbd04175bbb0c68(List<long> ids);
        abstract public aps __n2e2c9ab1a7c0b6986ceb94e4();
        abstract public void __nb4e082c4d2e25f3260525693();
        /// <summary>
        /// Reads a stored property by key, giving null when it is absent. wus, wuu and wuh treat
        /// null as not yet done and set the key after their work.
        /// </summary>
        abstract public string __n82bc909ae86213eea74475db(string key);
        abstract public void __nfeed027b4e39b44d8e090b04(string key, string value);
        abstract public bool __n1d41e1bb1c129360625acf8c(WriteLineCallback writeLine);
        /// <summary>
        /// Orders search results by mid (osx) so wtz can sort a slice of the results and
        /// binary-search it.
        /// </summary>
        private sealed class MidComparer : IComparer<SearchResultItem>
        {
            public int Compare(SearchResultItem x, SearchResultItem y)
            {
                return x.osx.CompareTo(y.osx);
            }
        }

        /// <summary>
        /// Orders search results by osx exactly like MidComparer, but is visible to derived
        /// classes.
        /// </summary>
        protected sealed class bpr : IComparer<SearchResultItem>
        {
            public int Compare(SearchResultItem x, SearchResultItem y)
            {
                return x.osx.CompareTo(y.osx);
            }
        }
        abstract public void __n823e451f737267a0ee258b4f(WriteLineCallback writeLine);
        // Summary:
        //     Create a new FileGroup instance.
        //
        // Parameters:
        //   host:
        //     A Host object.
        //
        //   fileGroupID:
        //     A file group ID
        //
        //   name:
        //     An optional name.
        //
        //   databasePath:
        //     Path to the database directory.
        //
        //   contentPath:
        //     Path to the content store directory.
        //
        //   indexPath:
        //     Path to the index directory.
        //
        //   isCurrent:
        //     Indicates whether or not this file group is the current one.
        //
        //   isReadOnly:
        //     Indicates whether or not this file group is read only.
        public FileGroup(bqd host, int fileGroupID, string name, string databasePath, string contentPath, string indexPath, bool isCurrent, bool isReadOnly)
        {
            // Only stores the arguments. wrd, wre, wrf and wrj are left null here and must be set
            // before the members that use them run.
            this.host = host;
            this.fileGroupID = fileGroupID;
            this.name = name;
            this.databasePath = databasePath;
            this.contentPath = contentPath;
            this.indexPath = indexPath;
            this.isCurrent = isCurrent;
            this.isReadOnly = isReadOnly;
            // wrm must exist before any index is touched, because every wrf access locks on it.
            wrm = new object();
            disposed = false;
        }

        // Summary:
        //     Releases all resources used by this object.
        public void Dispose()
        {
            // Logs around the actual cleanup in Dispose(bool) and suppresses finalization.
            DebugLog.hbj(ctz.Get(183887), new object[] { fileGroupID });
            Dispose(true);
            DebugLog.hbj(ctz.Get(183920));
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Recounts messages from the database, then optionally closes the database through the
        /// same abstract call that Dispose uses.
        /// </summary>
        public void wrv(bool closeDatabase)
        {
            wrv();

            if(closeDatabase)
                __nfcd42d6c26ef9624ab1ad8fb();
        }

        /// <summary>
        /// Recounts messages with a read-only transaction and overwrites the cached statistic.
        /// </summary>
        protected void wrv()
        {
            DebugLog.hbj(ctz.Get(183744), new object[] { FileGroupID });
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(183801);
                    StatisticsNumberOfMessages = Convert.ToInt32(command.ExecuteScalar());
                }
                transaction.Commit();
            }
            DebugLog.hbj(ctz.Get(183838));
        }

        /// <summary>
        /// Prefers a count the backend already holds; the table is counted through wrv only when
        /// the backend returns null.
        /// </summary>
        protected void wrw()
        {
            var cachedCount = __n0778f33507aaf004632f261a();
            if(cachedCount.HasValue)
            {
                StatisticsNumberOfMessages = cachedCount.Value;
                __ndc260557385a3634715603f6();
            }
            else
                wrv();
        }

        // Parameters:
        //   disposing:
        //     true for public calls, false for internal calls.
        protected virtual void Dispose(bool disposing)
        {
            // disposed makes repeated calls no-ops. Indexes are closed under wrm first, then wrd
            // and wrf are passed to ww.ivu and ww.ivv, and finally the database is closed. A
            // failure there is only logged, so disposal still completes and disposed is set.
            if(!disposed)
            {
                CloseSearchIndexes();
                ww.ivu(ref wrd);
                ww.ivv(ref wrf);

                try
                {
                    __nfcd42d6c26ef9624ab1ad8fb();
                }
                catch(Exception e)
                {
                    DebugLog.hbm(ctz.Get(183965), e);
                }

                disposed = true;
            }
        }

        // Summary:
        //     Gets a Host object.
        //
        // Returns:
        //     The Host object.
        public bqd Host
        {
            get
            {
                return host;
            }
        }
        // Summary:
        //     The ID of the file group.
        //
        // Returns:
        //     A value that represents the FileGroupID.
        public int FileGroupID
        {
            get
            {
                return fileGroupID;
            }
        }
        // Summary:
        //     Gets the encryption key to be used for this file group.
        //
        // Returns:
        //     The encryption key for this file group.
        public string EncryptionKey
        {
            get
            {
                return wra;
            }
        }
        /// <summary>
        /// Backed by a long read and written through Interlocked, so 64-bit reads are never torn
        /// and wsy and wti can adjust it concurrently without a lock.
        /// </summary>
        public long StatisticsNumberOfMessages
        {
            get
            {
                return Interlocked.Read(ref statisticsNumberOfMessages);
            }
            protected set
            {
                Interlocked.Exchange(ref statisticsNumberOfMessages, value);
            }
        }
        // Summary:
        //     Gets the name of the file group.
        //
        // Returns:
        //     Name of the file group.
        public string Name
        {
            get
            {
                return name;
            }
        }
        // Summary:
        //     Gets the database path of the file group.
        //
        // Returns:
        //     The database path of the file group.
        public string DatabasePath
        {
            get
            {
                return databasePath;
            }
        }
        // Summary:
        //     Gets the index path of the file group.
        //
        // Returns:
        //     The index path of the file group.
        public string IndexPath
        {
            get
            {
                return indexPath;
            }
        }
        // Summary:
        //     Gets the content path of the file group.
        //
        // Returns:
        //     The content path of the file group.
        public string ContentPath
        {
            get
            {
                return contentPath;
            }
        }
        // Summary:
        //     Indicates whether or not this file group is the current one.
        //
        // Returns:
        //     true if this file group is the current one, otherwise false.
        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
        }
        // Summary:
        //     Indicates whether or not this file group is read only.
        //
        // Returns:
        //     true if this file group is read only, otherwise false.
        public bool IsReadOnly
        {
            get
            {
                return isReadOnly;
            }
        }
        // Summary:
        //     Gets or sets whether this file group requires an upgrade.
        //
        // Returns:
        //     true if this file group requires an upgrade, otherwise false.
        public bool NeedsUpgrade
        {
            // needsUpgrade is volatile, so a value set by a derived class is seen by wvc and wuv
            // on other threads.
            get
            {
                return needsUpgrade;
            }

            protected set
            {
                needsUpgrade = value;
            }
        }

        public string Identity
        {
            get
            {
                return wrb;
            }
        }

        /// <summary>
        /// Creates the folder registry on the first call and asks the existing one to refresh
        /// through wom on later calls. wre must be set this way before any folder method below
        /// runs.
        /// </summary>
        protected internal void wsj()
        {
            if(wre == null)
            {
                wre = new bpc(this);
            }
            else
            {
                wre.wom();
            }
        }
        /// <summary>
        /// Registers a folder name through wre.wos, the call that elsewhere yields the folder ID,
        /// and discards the ID.
        /// </summary>
        public void wsk(string folderFullName)
        {
            wre.wos(folderFullName);
        }
        /// <summary>
        /// Sets a folder's state in the registry; RenameFolders uses this to mark the old folder
        /// once all its mails have moved.
        /// </summary>
        public void wsl(string folderFullName, boy state)
        {
            wre.wou(folderFullName, state);
        }
        /// <summary>
        /// Collects folder names through the callback overload, which calls AddRange once for each
        /// batch the registry hands back.
        /// </summary>
        public IEnumerable<string> wsm()
        {
            var folders = new List<string>();
            wsm(folders.AddRange);
            return folders;
        }
        public void wsm(Action<IEnumerable<string>> callback)
        {
            wre.woo(callback);
        }
        /// <summary>
        /// Normalizes the name by splitting it with apv.ofv and joining it with apv.ofx, then
        /// reports whether wre.wox finds at least one matching folder ID.
        /// </summary>
        public bool wsn(string folderFullName)
        {
            var normalized = apv.ofx(apv.ofv(folderFullName));
            return wre.wox(normalized).Count > 0;
        }
        /// <summary>
        /// Maps a folder full name to the name of its search index. Only the first part of the
        /// split path is kept and passed to apv.ofy, so all folders below one top-level folder
        /// share one index. A null or empty name throws ArgumentNullException.
        /// </summary>
        protected static string wso(string folderFullName)
        {
            if(string.IsNullOrEmpty(folderFullName))
            {
                throw new ArgumentNullException(ctz.Get(6905));
            }

            return apv.ofy(apv.ofv(folderFullName)[0]);
        }
        /// <summary>
        /// Renames a folder together with every folder below it, moving their mails by folder ID
        /// rather than copying them.
        /// </summary>
        public void wsp(string oldFolderFullName, string newFolderFullName, aaa progress, bool renameSearchIndex)
        {
            if(string.IsNullOrEmpty(oldFolderFullName))
                throw new ArgumentNullException(ctz.Get(7416));

            if(string.IsNullOrEmpty(newFolderFullName))
                throw new ArgumentNullException(ctz.Get(7433));

            Terminal.lwx(string.Format(ctz.Get(184010), fileGroupID, oldFolderFullName, newFolderFullName));

            // Both names are split and rejoined, so two spellings of the same folder compare equal
            // in the check below and the rename becomes a no-op.
            string[] oldParts = apv.ofv(oldFolderFullName);
            string[] newParts = apv.ofv(newFolderFullName);

            string oldFolder = apv.ofx(oldParts);
            string newFolder = apv.ofx(newParts);

            if(oldFolder == newFolder)
                return;

            // apv.ogc is the subtree test wtz uses for folder filtering, so a new name inside the
            // old folder is rejected as a bad request.
            if(apv.ogc(newFolder, oldFolder))
                throw new ServerException(ctz.Get(184051), ApiErrorCode.BadRequest);

            // wre.wox returns the old folder and its descendants with their IDs. When nothing
            // matches, there is nothing to rename.
            var folderIDs = wre.wox(oldFolder);
            if(folderIDs.Count == 0)
                return;

            // optimization for top level folder rename
            bool renameTopLevel = false;
            // The index file can be renamed as a whole only when both names are single-part
            // top-level names and no index exists yet under the new name. Otherwise each mail is
            // reindexed wherever its top-level folder changes.
            if(renameSearchIndex && (oldParts.Length == 1 && newParts.Length == 1) && wsw(newFolder, false, null) == null)
            {
                renameTopLevel = true;
            }

            RenameFolders(oldFolder, folderIDs, newFolder, renameTopLevel, progress);
        }

        /// <summary>
        /// Moves the mails of each matched folder to the folder with the new name, one committed
        /// transaction per folder, then writes recovery records and reindexes as needed. The old
        /// folder's state is set only after every folder has moved.
        /// </summary>
        void RenameFolders(string oldFolder, Dictionary<string, long> folderIDs, string newFolder, bool renameSearchIndex, aaa progress)
        {
            int done = 0;

            foreach(var pair in folderIDs)
            {
                var oldName = pair.Key; // old folder full name
                var oldFolderID = pair.Value; // old folder id

                // new folder full name
                var newName = oldName == oldFolder ? newFolder : newFolder + ctz.Get(7373) + oldName.Substring(oldFolder.Length + 1);

                var newFolderID = wre.wos(newName); // ensure new folderID

                // Mids are read before the update, so the same set drives the recovery records and
                // reindexing after the folder ID changes.
                var mids = GetMidsOfFolder(oldFolderID); // get mids to update index

                using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
                {
                    DebugLog.hbj(string.Format(ctz.Get(184124), fileGroupID, oldName, newName));

                    using(DbCommand command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                    {
                        command.CommandText = ctz.Get(184201);
                        transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(184294), newFolderID);
                        transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(184311), oldFolderID);
                        command.ExecuteNonQuery();
                    }

                    // Each folder commits on its own, so a failure on a later folder leaves
                    // earlier folders already moved.
                    transaction.Commit();

                    DebugLog.hbj(ctz.Get(184332));
                }

                done++;

                DebugLog.hbj(string.Format(ctz.Get(184381), mids?.Count ?? 0));

                WriteRecoveryRecordsForMails(mids, false); // update recovery records

                DebugLog.hbj(ctz.Get(184422));

                // Reindexing is needed only when the index folder changes and the whole index is
                // not being renamed. A move under the same top-level folder keeps the mails in the
                // same index.
                if(!renameSearchIndex && wso(oldName) != wso(newName) && mids != null && mids.Count > 0)
                {
                    DebugLog.hbj(string.Format(ctz.Get(184471), new object[] { fileGroupID, oldName, newName, mids.Count }));
                    ReindexMails(oldName, mids, progress.jom(done - 1, folderIDs.Count));

                    DebugLog.hbj(ctz.Get(184544));
                }

                Terminal.lwy(progress.joo(done, folderIDs.Count));
            }

            // The index file is renamed only after all rows point at the new folders.
            if(renameSearchIndex)
            {
                DebugLog.hbj(string.Format(ctz.Get(184585), fileGroupID, oldFolder, newFolder));
                RenameSearchIndex(oldFolder, newFolder);
            }

            DebugLog.hbj(string.Format(ctz.Get(184646), fileGroupID, oldFolder, newFolder));

            wre.wou(oldFolder, boy.wri);
        }
        /// <summary>
        /// Renames the index of oldFolder and updates its database record. A failed file rename
        /// only marks the index for rebuild, and the record is still updated. All indexes are
        /// closed before the update and reopened in finally, so wrf is rebuilt from the stored
        /// records even if the update throws.
        /// </summary>
        void RenameSearchIndex(string oldFolder, string newFolder)
        {
            var searchIndex = wsw(oldFolder, false, null);
            if(searchIndex != null)
            {
                try
                {
                    searchIndex.__n53eec96594ceb25505dd4d75(newFolder);
                }
                catch(Exception e)
                {
                    DebugLog.hbm(ctz.Get(184719), e);
                    wsx(searchIndex.SearchIndexID, true);
                }

                var searchIndexID = searchIndex.SearchIndexID;

                CloseSearchIndexes();

                try
                {
                    using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
                    {
                        using (var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                        {
                            command.CommandText = ctz.Get(184760);
                            transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(184861), searchIndexID);
                            transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(184882), newFolder);
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();

                    }
                }
                finally
                {
                    wsu();
                }
            }
        }


        /// <summary>
        /// Removes each mail from the old folder's index, then reindexes it through ReindexMail,
        /// which looks up the folder the mail now belongs to. A failure on one mail is logged and
        /// the loop goes on with the rest.
        /// </summary>
        void ReindexMails(string folder, List<long> mids, aaa progress)
        {
            var searchIndex = wsw(folder, false, null);

            for(int i = 0; i < mids.Count; i++)
            {
                Terminal.lxc();

                var mid = mids[i];
                
                // The old folder may have no index; then only the add into the new index happens.
                if(searchIndex != null)
                {
                    try
                    {
                        searchIndex.__n69cac4ee6942f558374587f3(mid);
                    }
                    catch(Exception e)
                    {
                        DebugLog.hbm(ctz.Get(184895), e);
                        wsx(searchIndex.SearchIndexID, true);
                    }
                }

                try
                {
                    ReindexMail(mid, false); // Reindex this mail
                }
                catch(Exception e)
                {
                    DebugLog.hbm(ctz.Get(184932), e);
                }

                Terminal.lwy(progress.joo(i, mids.Count));
            }
        }

        /// <summary>
        /// Wraps a single folder ID in a list for wud and returns the mids stored directly in that
        /// folder, without child folders.
        /// </summary>
        List<long> GetMidsOfFolder(long folderID)
        {
            List<long> folderIDs;
            List<long> mids;
            using (var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                folderIDs = new List<long>();
                folderIDs.Add(folderID);

                mids = wud(transaction, folderIDs);

                transaction.Commit();
            }

            return mids;
        }

        /// <summary>
        /// Reloads the set of open indexes from the stored index records without checking their
        /// files. It is called after indexes were closed or an index record changed.
        /// </summary>
        protected void wsu()
        {
            lock(wrm){
                DebugLog.hbj(ctz.Get(184993));
                var infos = wuq(false);
                wrf.wpl(infos);
            }
        }

        /// <summary>
        /// Calls wrf.wpk under wrm; Dispose and RenameSearchIndex use it before changing or
        /// releasing index state.
        /// </summary>
        void CloseSearchIndexes()
        {
            lock (wrm)
            {
                wrf.wpk();
            }
        }

        /// <summary>
        /// Returns the open index for the folder's top-level name, creating and registering one
        /// only when createIfNotExists is true. Lookup and creation both happen under wrm, so two
        /// callers cannot create an index for the same name twice. localId lets wua reuse the ID of
        /// an index it just dropped.
        /// </summary>
        protected SearchIndex wsw(string folderFullName, bool createIfNotExists, Nullable<int> localId)
        {
            lock (wrm)
            {
                var searchIndexFolder = wso(folderFullName);

                var searchIndex = wrf[searchIndexFolder];

                if (searchIndex != null)
                    return searchIndex;

                if (!createIfNotExists)
                    return null;

                searchIndex = __nab38c2d2f71e50e1db414b7a(searchIndexFolder, localId);

                wrf.Add(searchIndex);

                return searchIndex;
            }
        }

        /// <summary>
        /// Writes the rebuild flag for one index, or for all indexes when searchIndexID is null.
        /// The in-memory flag wri is only raised here, never cleared. Errors are logged and
        /// swallowed, because callers use this inside their own error handling and must not fail a
        /// second time.
        /// </summary>
        public void wsx(Nullable<int> searchIndexID, bool rebuildRequired)
        {
            if(rebuildRequired)
                wri = true;

            try
            {
                lock(wrm)
                {
                    using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
                    {
                        using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                        {
                            if (searchIndexID.HasValue)
                            {
                                command.CommandText = ctz.Get(185030); 
                                transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(185151), searchIndexID.Value);
                                transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(185172), rebuildRequired ? 1 : 0);
                            }
                            else
                            {
                                command.CommandText = ctz.Get(185193);
                                transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(185172), rebuildRequired ? 1 : 0);
                            }
                            command.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                }
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(185262), e);
            }
        }

        // Summary:
        //     Stores a new message to file group.
        //
        // Parameters:
        //   stream:
        //     Message stream.
        //
        //   messages:
        //     Message info list.
        //
        //   dateUtc:
        //     Archive date in UTC.
        //
        // Returns:
        //     new Mids.
        public apj[] wsy(Stream stream, apk[] messages, Nullable<DateTime> dateUtc)
        {
            // dateUtc lets a caller fix the archive date; otherwise the current UTC time is used
            // for every copy stored by this call.
            var utcNow = dateUtc ?? DateTime.UtcNow;

            // Fails before parsing when the backend reports too little space for the stream's
            // length.
            if(!__n8b789c38ac9cabf109a110eb(stream.Length))
                throw new IOException(bsr.FileGroupMessageArchiveLowDiskSpace);

            var parser = new agd();
            // Parsing happens once; the same entity tree and its stored blocks back every target
            // folder in messages.
            using(var mimeEntity = parser.lba(stream, true))
            {
                // The index info is built before the transaction opens, so a conversion failure
                // stops the save before any row is written.
                using(var messageInfo = CreateMessageIndexInfo(mimeEntity))
                {
                    using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
                    {
                        // Blocks are written once per call, and every message row inserted below
                        // refers to them.
                        StoreMimeEntity(transaction, mimeEntity);
                        bqs recoveryMimeEntity = null;

                        // One bqs wrapper is shared by all recovery records written in this call.
                        if (WriteRecoveryRecords)
                            recoveryMimeEntity = new bqs(mimeEntity);
                        var list = new List<apj>();
                        foreach (var messageInfoItem in messages)
                        {
                            // oah decides both the aqc.oih bit and whether the display names come
                            // from recipients or from senders.
                            wur(mimeEntity, messageInfoItem.oah, out string displaySubject, out string displayFromOrTo);

                            aqc flag = 0;
                            if (messageInfoItem.oah)
                                flag |= aqc.oih;

                            if (messageInfo.Attachments != null && messageInfo.Attachments.Length > 0)
                                flag |= aqc.oii;

                            if(messageInfoItem.oai)
                                flag |= aqc.oij;

                            var folderID = wre.wos(messageInfoItem.oad);

                            // The new mid is written back into the caller's item, and the indexing
                            // loop below reads it from there.
                            messageInfoItem.oaj = __n70b398d31d0388e90ecda882(transaction, folderID, messageInfoItem.oae, messageInfoItem.oaf, messageInfoItem.oag, utcNow, flag, stream.Length, mimeEntity, displaySubject, displayFromOrTo);

                            if(WriteRecoveryRecords)
                            {
                                var recoveryRecord = new RecoveryRecordV2(recoveryMimeEntity, messageInfoItem.oaj, utcNow, messageInfoItem.oag, messageInfoItem.oad, messageInfoItem.oae, messageInfoItem.oaf, stream.Length, displaySubject, displayFromOrTo, flag);
                                wrj.wzj(recoveryRecord);
                            }

                            var messageArchivedResultItem = new apj();
                            messageArchivedResultItem.nzz = fileGroupID;
                            messageArchivedResultItem.oaa = messageInfoItem.oaj;

                            list.Add(messageArchivedResultItem);
                        }

                        // Rows and recovery records are committed before any indexing. The count
                        // is raised by the number of rows only after the commit succeeds.
                        transaction.Commit();

                        Interlocked.Add(ref statisticsNumberOfMessages, list.Count);

                        // Indexing runs after commit and outside the transaction. A failure logs
                        // the mid and marks that index for rebuild, but the stored message and the
                        // returned IDs stand.
                        foreach(var messageInfoItem in messages)
                        {
                            var searchIndex = wsw(messageInfoItem.oad, true, null);

                            try
                            {
                                // The flag bits set here mirror the aqc flags written to the
                                // database row, so the index and the database agree.
                                var indexInfo = new MessageArchiveInfo
                                {
                                    oap = fileGroupID,
                                    oaq = messageInfoItem.oaj,
                                    oar = messageInfoItem.oad,
                                    oau = messageInfoItem.oae,
                                    oav = messageInfoItem.oaf,
                                    oaw = messageInfoItem.oag,
                                    oax = utcNow,
                                    oay = stream.Length,
                                    oaz = 0
                                };

                                if (messageInfoItem.oah)
                                    indexInfo.oaz |= (int)aqc.oih;

                                if (messageInfo.Attachments != null && messageInfo.Attachments.Length > 0)
                                    indexInfo.oaz |= (int)aqc.oii;

                                if (messageInfoItem.oai)
                                    indexInfo.oaz |= (int)aqc.oij;


                                searchIndex.__n0bbd80a6d5671f1388d15506(messageInfo, indexInfo);
                            }
                            catch(Exception e)
                            {
                                DebugLog.hbl(ctz.Get(185311), new object[] { fileGroupID, messageInfoItem.oaj });
                                DebugLog.hbm(ctz.Get(185376), e);
                                wsx(searchIndex.SearchIndexID, true);
                            }

                        }

                        // One result per input item, in input order, each carrying this file
                        // group's ID and the new mid.
                        return list.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Builds an aph tree that mirrors the stored entity tree, recursing into every child.
        /// Header container and entry must be set, as StoreMimeEntity does, because .Value is read.
        /// The decoded flag is included only when a content block exists and is null otherwise;
        /// leaf entities get a null child array, not an empty one.
        /// </summary>
        protected aph wsz(age mimeEntity)
        {
            aph[] children;
            int i;
            if(mimeEntity.ChildEntities != null && mimeEntity.ChildEntities.Count > 0)
            {
                children = new aph[mimeEntity.ChildEntities.Count];
                for(i = 0; i < mimeEntity.ChildEntities.Count; i++)
                {
                    children[i] = wsz(mimeEntity.ChildEntities[i]);
                }
            }
            else
            {
                children = null;
            }
            return new aph(mimeEntity.HeaderContainer.Value, mimeEntity.HeaderEntry.Value, vy.iph(mimeEntity.HeaderHash), mimeEntity.ContentContainer, mimeEntity.ContentEntry, vy.iph(mimeEntity.ContentHash), mimeEntity.ContentContainer.HasValue ? new bool?(mimeEntity.ContentIsDecoded) : null, children);
        }

        /// <summary>
        /// Builds the index info for a parsed message from the space-separated attachment type list
        /// in host properties, or the default from ctz.Get(2790). When aft.kzh returns false for
        /// the entity, it is first written to a memory stream with agc.lav and re-read through
        /// aft.kzf.
        /// </summary>
        MessageIndexInfo CreateMessageIndexInfo(age mimeEntity)
        {
            var attachmentTypes = (host.Properties[ctz.Get(147409)] ?? ctz.Get(2790)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if(aft.kzh(mimeEntity))
            {
                return MessageIndexInfo.wyg(new MailMessageOnMimeEntity(mimeEntity), attachmentTypes);
            }
            using(var memoryStream = new MSMemoryStream())
            {
                new agc().lav(memoryStream, mimeEntity, true, null);
                using (var converted = aft.kzf(memoryStream))
                {
                    return MessageIndexInfo.wyg(new MailMessageOnMimeEntity(converted), attachmentTypes);
                }
            }
        }

        void StoreMimeEntity(aaj transaction, age mimeEntity)
        {
            // Location fields are reset first, so stale values from parsing or an earlier store
            // never survive a partial store.
            mimeEntity.HeaderEntry = null;
            mimeEntity.HeaderContainer = null;
            // The header text is encoded with rc.hos, the same encoding wtp uses to read it back,
            // and it is stored with the compression flag set.
            using(var memoryStream = new MSMemoryStream((long)mimeEntity.HeaderString.Length))
            {
                var streamWriter = new StreamWriter(memoryStream, rc.hos);
                streamWriter.Write(mimeEntity.HeaderString);
                streamWriter.Flush();
                memoryStream.Seek(0L, SeekOrigin.Begin);
                long headerContainer;
                int headerEntry;
                wrd.__nb9e7deb740a51cd5e097d2b6(memoryStream, true, out headerContainer, out headerEntry);
                mimeEntity.HeaderContainer = headerContainer;
                mimeEntity.HeaderEntry = headerEntry;
                memoryStream.Seek(0L, SeekOrigin.Begin);
                // The hash is taken over the exact bytes stored, after rewinding, so wtp can check
                // them on read.
                mimeEntity.HeaderHash = xa.ixu(memoryStream);
            }

            mimeEntity.ContentContainer = null;
            mimeEntity.ContentEntry = null;
            if(mimeEntity.Data != null)
            {
                // Content must already carry a hash from parsing; bqe.wxs checks this before the
                // hash is used for reuse.
                bqe.wxs(mimeEntity.ContentHash != null, ctz.Get(185421));
                // A matching existing block is reused. Only on a miss is the content written, with
                // compression decided per entity.
                if(!TryReuseContentBlock(transaction, mimeEntity))
                {
                    bool compress = ShouldCompress(mimeEntity);
                    mimeEntity.Data.Seek(0L, SeekOrigin.Begin);
                    long contentContainer;
                    int contentEntry;
                    wrd.__nb9e7deb740a51cd5e097d2b6(mimeEntity.Data, compress, out contentContainer, out contentEntry);
                    mimeEntity.ContentContainer = contentContainer;
                    mimeEntity.ContentEntry = contentEntry;
                }
                bool stored;
                if(mimeEntity.ContentContainer.HasValue)
                {
                    stored = mimeEntity.ContentEntry.HasValue;
                }
                else
                {
                    stored = false;
                }
                // After either path the entity must have both container and entry set, which
                // bqe.wxs checks.
                bqe.wxs(stored, ctz.Get(185482));
            }
            // Children are stored depth-first after their parent, each with its own header and
            // content block.
            foreach(age child in mimeEntity.ChildEntities)
            {
                StoreMimeEntity(transaction, child);
            }
        }

        /// <summary>
        /// Keys resolved through ctz.Get and compared with the lower-cased file extension; a match
        /// turns compression off for that entity.
        /// </summary>
        static readonly int[] uncompressedExtensionKeys =
        {
            185543, 185548, 185557, 185566, 185571, 185580, 185585, 185594, 185603, 185612,
            185621, 185630, 185635, 89088, 185644, 89070, 89079, 185653, 185662, 185671,
            185680, 185689, 185698, 185707, 185716, 185725, 185734, 185743, 185752, 185761,
            185770, 185779, 185788, 185797, 185806, 185815, 185824
        };

        /// <summary>
        /// Data under 1024 bytes or over 104857600 bytes is stored uncompressed. Otherwise an
        /// entity without a file name, or whose extension cannot be read, is compressed, and one
        /// with a listed extension is not. For example, a 500-byte part gives false, and a 2 MB
        /// part with no file name gives true.
        /// </summary>
        bool ShouldCompress(age mimeEntity)
        {
            if(mimeEntity.Data != null)
            {
                if(mimeEntity.Data.Length < 1024L || mimeEntity.Data.Length > 104857600L)
                {
                    return false;
                }
            }
            string extension = null;
            try
            {
                string fileName = mimeEntity.FileName;
                // Any exception from reading the name or from wf.irg leaves extension null, which
                // counts as compressible.
                extension = ((fileName == null) ? null : wf.irg(fileName).ToLowerInvariant());
            }
            catch
            {

            }
            if(extension == null)
            {
                return true;
            }
            foreach(int key in uncompressedExtensionKeys)
            {
                if(extension == ctz.Get(key))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reuses an existing block only if the lookup by hash succeeds, its decoded flag equals
        /// the entity's, and the stored block's hash still matches. Any mismatch or read error is
        /// logged and gives false, so StoreMimeEntity writes a fresh block; the entity's location
        /// is set only on success.
        /// </summary>
        bool TryReuseContentBlock(aaj transaction, age mimeEntity)
        {
            long container;
            int entry;
            bool contentIsDecoded;
            if(!__na062a93a7a68f2f82f8e3ffb(transaction, mimeEntity.ContentHash, out container, out entry, out contentIsDecoded))
            {
                return false;
            }
            if(contentIsDecoded != mimeEntity.ContentIsDecoded)
            {
                return false;
            }
            try
            {
                if(wrd.__ne11c88bb340939e64f20b794(container, entry) != mimeEntity.ContentHash)
                {
                    DebugLog.hbl(ctz.Get(185833));
                    return false;
                }
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(185938), e);
                DebugLog.hbl(ctz.Get(185983));
                return false;
            }
            mimeEntity.ContentContainer = container;
            mimeEntity.ContentEntry = entry;
            return true;
        }

        // Summary:
        //     Change folder of message.
        //
        // Parameters:
        //   mid:
        //     Mail ID.
        //
        //   newFolder:
        //     Full name of the new folder.
        public void wte(long mid, string newFolder)
        {
            // Moves one mail to newFolder. The update is committed first and a recovery record
            // written. Only when the top-level index folder differs is the mail removed from the
            // old index and added to the new one.
            string oldFolder;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
            {
                // GetFolderID throws for a missing mail, so moving an unknown mid fails before any
                // update.
                oldFolder = wre[GetFolderID(transaction, mid, true)];

                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {

                    command.CommandText = ctz.Get(186084);

                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186165), mid);
                    // wre.wos supplies the target folder ID, the same call RenameFolders uses to
                    // ensure a new folder ID.
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186178), wre.wos(newFolder));
                    command.ExecuteNonQuery();
                }

                transaction.Commit();
            }

            WriteRecoveryRecordForMail(mid, false);

            var oldIndexFolder = wso(oldFolder);
            var newIndexFolder = wso(newFolder);

            // Folders under one top-level folder share an index, so a move within it needs no
            // index change.
            if(oldIndexFolder != newIndexFolder)
            {
                var searchIndex = wsw(oldIndexFolder, false, null);

                if(searchIndex != null)
                {
                    try
                    {
                        searchIndex.__n69cac4ee6942f558374587f3(mid);
                    }
                    catch(Exception e)
                    {
                        DebugLog.hbm(ctz.Get(186191), e);
                        wsx(searchIndex.SearchIndexID, true);
                    }
                }

                ReindexMail(mid, false);
            }
        }

        // Summary:
        //     Set Read or Unread
        //
        // Parameters:
        //   read:
        //     Read -> true , Unread -> false.
        public void wtf(long mid, bool read)
        {
            // Sets or clears the aqc.oih bit on a mail. The display strings are recomputed because
            // wur takes the same flag to choose recipients or senders. The row is updated, a
            // recovery record written, and the mail reindexed with deleteFirst so its old index
            // entry is replaced.
            MessageArchiveInfo indexInfo;
            age mimeRecord;

            __nab43da6ceaaea0de60174504(mid, true, bpn.wvg, out indexInfo, out mimeRecord);

            try
            {
                // Only the oih bit changes: with oaz 0 and read true the flag becomes the oih
                // value, and clearing applies the complement mask to the existing flags.
                var flag =  read? (indexInfo.oaz | (int)aqc.oih) : (indexInfo.oaz & ~(int)aqc.oih);

                wur(mimeRecord, read, out string displaySubject, out string displayFromOrTo);

                wtg(flag, displaySubject, displayFromOrTo, mid);

                if(WriteRecoveryRecords)
                {
                    var recoveryRecord = new RecoveryRecordV2(mimeRecord, mid, indexInfo.oax, indexInfo.oaw, indexInfo.oar, indexInfo.oau, indexInfo.oav, indexInfo.oay, displaySubject, displayFromOrTo, (aqc)flag);
                    wrj.wzj(recoveryRecord);
                }
            }
            finally
            {
                // The loaded tree goes to ww.ivu even when the update or the recovery write
                // throws.
                ww.ivu(ref mimeRecord);
            }

            ReindexMail(mid, true);
        }

        /// <summary>
        /// Updates the flags and both display strings of one mail row in its own committed
        /// transaction.
        /// </summary>
        protected void wtg(int flag, string displaySubject, string displayFromOrTo, long mid)
        {
            using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(186240);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186406), flag);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186415), displaySubject);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186436), displayFromOrTo);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186165), mid);
                    command.ExecuteNonQuery();
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Calls __n80da302059e0113f1910d15d on the index of one folder, or on every open index
        /// when the name is empty. In the all-indexes case the loop runs under wrm, and a failure
        /// marks only that index for rebuild before moving on.
        /// </summary>
        public void wth(string folderFullName)
        {
            if(!string.IsNullOrEmpty(folderFullName))
            {
                var searchIndex = wsw(folderFullName, false, null);
                if(searchIndex != null)
                {
                    try
                    {
                        searchIndex.__n80da302059e0113f1910d15d();
                    }
                    catch(Exception e)
                    {
                        DebugLog.hbm(ctz.Get(184895), e);
                        wsx(searchIndex.SearchIndexID, true);
                    }
                }
            }
            else
            {
                lock (wrm)
                {
                    foreach (var searchIndex in wrf)
                    {
                        try
                        {
                            searchIndex.__n80da302059e0113f1910d15d();
                        }
                        catch(Exception e)
                        {
                            DebugLog.hbm(ctz.Get(184895), e);
                            wsx(searchIndex.SearchIndexID, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes one mail. The folder is looked up first, throwing for an unknown mid, and the
        /// index is created if missing so the later removal has a target. The database delete, the
        /// recovery record and the index removal run in that order; an index failure only marks it
        /// for rebuild. The count drops only when the backend says so.
        /// </summary>
        public void wti(long mid)
        {
            long folderID;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                folderID = GetFolderID(transaction, mid, true);
                transaction.Commit();
            }
            var searchIndex = wsw(wre[folderID], true, null);

            bool needsStatsUpdate;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
            {
                needsStatsUpdate = wti(transaction, mid);
                transaction.Commit();
            }

            WriteRecoveryRecordForMail(mid, true);

            try
            {
                searchIndex.__n69cac4ee6942f558374587f3(mid);
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(186191), e);
                wsx(searchIndex.SearchIndexID, true);
            }

            if(needsStatsUpdate)
                Interlocked.Decrement(ref statisticsNumberOfMessages);
        }
        // Summary:
        //     Gets the folder of the specified mail.
        //
        // Parameters:
        //   mid:
        //     The mail ID to retrieve data for.
        //
        // Returns:
        //     The folder of the specified mail.
        //
        // Exceptions:
        //   ServerException:
        //     Could not find message with given mid.
        public string wtj(long mid, bool throwExceptionForMissingMail)
        {
            // Returns the folder name of a mail. With throwExceptionForMissingMail false, a
            // missing mail gives folder ID -1, and the name is whatever wre returns for that ID.
            long folderID = -1L;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                folderID = GetFolderID(transaction, mid, throwExceptionForMissingMail);

                transaction.Commit();
            }
            return wre[folderID];
        }
        /// <summary>
        /// The scalar is accepted only when it is a long. A null or DBNull result means no row,
        /// which throws ResourceNotFound or returns -1 depending on the flag.
        /// </summary>
        long GetFolderID(aaj transaction, long mid, bool throwExceptionForMissingMail)
        {
            long folderID = -1L;

            using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
            {
                command.CommandText = ctz.Get(186461);

                transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186165), mid);

                var result = command.ExecuteScalar();
                if(result is long)
                {
                    return (long)result;
                }
                if(throwExceptionForMissingMail)
                {
                    throw new ServerException(ctz.Get(186526), ApiErrorCode.ResourceNotFound);
                }
            }

            return folderID;
        }
        // Summary:
        //     Gets the folder IDs of the specified folder.
        //
        // Parameters:
        //   folderFullName:
        //     The folder full name.
        //
        //   includeChildFolders:
        //     Whether or not to include child folders.
        //
        //   folderIDs:
        //     Receives the folder IDs.
        public void wtl(string folderFullName, bool includeChildFolders, aqf folderIDs)
        {
            // An empty name throws; an unknown folder leaves folderIDs unchanged instead of
            // failing.
            if(string.IsNullOrEmpty(folderFullName))
                throw new ArgumentOutOfRangeException(ctz.Get(6905));

            if(wre.wor(folderFullName, out var folderID))
            {
                wtl(folderID, includeChildFolders, folderIDs);
            }
        }

        // Summary:
        //     Set the retentions of the specified folders.
        //
        // Parameters:
        //    folderFullName:
        //     The folder full name.
        //
        //   retentions:
        //     Retentions mapping.
        public void wtm(string folderFullName, List<aod> retentions)
        {
            // Same lookup rule as wtl: an unknown folder is skipped silently.
            if(string.IsNullOrEmpty(folderFullName))
                throw new ArgumentOutOfRangeException(ctz.Get(6905));

            if(wre.wor(folderFullName, out var folderID))
            {
                wtm(folderID, retentions);
            }
        }

        /// <summary>
        /// Rebuilds full recovery records for a mid range from the database. Message rows go into a
        /// dictionary by mid first; then MIME rows up to the largest mid found are grouped by mid,
        /// turned into trees and attached. If any message is left without a tree, the whole range
        /// fails. The result is ordered by mid.
        /// </summary>
        protected IEnumerable<RecoveryRecordV2> wtn(long fromMid, long toMid)
        {
            var mid2record = new Dictionary<long, RecoveryRecordV2>();
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    using(var reader = __n47324d2d4087cd8234f9a7ae(command, fromMid, toMid))
                    {
                        while(reader.Read())
                        {
                            RecoveryRecordV2 record = new RecoveryRecordV2();
                            record.Mid = reader.GetInt64(reader.GetOrdinal(ctz.Get(186551)));
                            record.Folder = wre[reader.GetInt64(reader.GetOrdinal(ctz.Get(186560)))];
                            record.MessageID = (string)reader[ctz.Get(143909)];
                            record.HeaderHash = (string)reader[ctz.Get(186573)];
                            record.DateUtc = (DateTime)reader[ctz.Get(59743)];
                            record.ArchiveDateUtc = (DateTime)reader[ctz.Get(186590)];
                            record.Size = (long)reader[ctz.Get(186603)];
                            record.Flags = (aqc)(int)reader[ctz.Get(186612)];
                            record.DisplaySubject = (string)reader[ctz.Get(186621)];
                            record.DisplayFromOrTo = (string)reader[ctz.Get(186642)];
                            
                            // Dictionary.Add throws on a repeated key, so each mid must appear
                            // only once in the message rows.
                            mid2record.Add(record.Mid, record); 
                        }
                    }
                }

                if (mid2record.Count == 0)
                    return new List<RecoveryRecordV2>();

                // The entity query is bounded by the largest mid actually present, not by toMid.
                long maxMid = mid2record.Max(pair => pair.Key);
                agf mimeEntities = null;
                Dictionary<long, long> id2parentID = null;
                using (var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    using (var reader = __n60227f5d8bf9b3dc4803a642(command, fromMid, maxMid))
                    {
                        long mid = 0L;
                        age rootEntity = null;
                        while (reader.Read())
                        {
                            long currentMid = reader.GetInt64(reader.GetOrdinal(ctz.Get(186551)));
                            // Rows must arrive grouped by mid: a change of mid finishes the
                            // previous group and starts fresh lists. The final group is attached
                            // after the loop.
                            if (currentMid != mid)
                            {
                                if (mid > 0L)
                                {
                                    AttachMimeEntity(mid2record, mimeEntities, id2parentID, mid, rootEntity);
                                }
                                mid = currentMid;
                                rootEntity = null;
                                mimeEntities = new agf();
                                id2parentID = new Dictionary<long, long>();
                            }
                            age mimeEntity = new age();
                            mimeEntities.Add(mimeEntity);
                            mimeEntity.MimeEntityID = (long)reader[ctz.Get(186663)];
                            // An entity with a parent is recorded in id2parentID; one without a
                            // parent is the root of its mail.
                            if (reader[ctz.Get(186680)] != DBNull.Value)
                            {
                                id2parentID.Add(mimeEntity.MimeEntityID.Value, (long)reader[ctz.Get(186680)]);
                            }
                            else
                            {
                                rootEntity = mimeEntity;
                            }
                            mimeEntity.__Position = (int)reader[ctz.Get(186705)];
                            mimeEntity.HeaderContainer = (long)reader[ctz.Get(186718)];
                            mimeEntity.HeaderEntry = (int)reader[ctz.Get(186739)];
                            mimeEntity.HeaderHash = (string)reader[ctz.Get(186573)];
                            // HeaderString is set from ctz.Get(186756) and not loaded from the
                            // block store; the record carries the header block location and hash
                            // instead.
                            mimeEntity.HeaderString = ctz.Get(186756);
                            // Content columns are read only when a content container exists, and
                            // even then the hash may be absent.
                            if (reader[ctz.Get(186769)] != DBNull.Value)
                            {
                                mimeEntity.ContentContainer = (long)reader[ctz.Get(186769)];
                                mimeEntity.ContentEntry = (int)reader[ctz.Get(186794)];
                                mimeEntity.ContentIsDecoded = ((short)reader[ctz.Get(186811)]) == 1;
                                if (!(reader[ctz.Get(186836)] is DBNull))
                                {
                                    mimeEntity.ContentHash = (string)reader[ctz.Get(186836)];
                                }
                            }
                        }
                        if (mid > 0L)
                        {
                            AttachMimeEntity(mid2record, mimeEntities, id2parentID, mid, rootEntity);
                        }
                    }
                }
                // Messages with no entity rows never reach AttachMimeEntity, so this check catches
                // them.
                if (mid2record.Any(pair => pair.Value.MimeEntity == null))
                    throw new Exception(bsr.DBStorageMailNotFound);

                transaction.Commit();
            }
            return (from record in mid2record.Values
                    orderby record.Mid
                    select record).ToList<RecoveryRecordV2>();
        }
        /// <summary>
        /// Links the collected entities under the root with wtu and stores the tree in the mid's
        /// record. A group without a root, or a mid missing from the message rows, throws.
        /// </summary>
        void AttachMimeEntity(Dictionary<long, RecoveryRecordV2> mid2record, agf mimeEntities, Dictionary<long, long> id2parentID, long mid, age rootEntity)
        {
            if(rootEntity == null)
            {
                throw new Exception(bsr.DBStorageMailNotFound);
            }

            wtu(rootEntity, mimeEntities, id2parentID);

            if(!mid2record.TryGetValue(mid, out var record))
            {
                throw new Exception(bsr.DBStorageMailNotFound);
            }
            else
            {
                record.MimeEntity = new bqs(rootEntity);
            }
        }

        /// <summary>
        /// Reads a header block, checks its bytes against the stored hash, and decodes them with
        /// rc.hos. A mismatch throws instead of returning unverified text.
        /// </summary>
        protected string wtp(long container, int entry, string hash)
        {

            using(var memoryStream = new MSMemoryStream())
            {
                wrd.__nd16832e3a573cf73ffb95784(container, entry, memoryStream);

                memoryStream.Seek(0L, SeekOrigin.Begin);
                
                if(xa.ixu(memoryStream) != hash)
                {
                    throw new Exception(ctz.Get(186853));
                }

                memoryStream.Seek(0L, SeekOrigin.Begin);

                using(var reader = new StreamReader(memoryStream, rc.hos))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Loads an entity's header text. On any failure it sets HeaderNotAvailable and uses the
        /// text from ctz.Get(186983), so the entity stays usable and CheckMimeEntity can report it.
        /// </summary>
        protected void wtq(age mimeEntity)
        {
            try
            {
                mimeEntity.HeaderString = wtp(mimeEntity.HeaderContainer.Value, mimeEntity.HeaderEntry.Value, mimeEntity.HeaderHash);
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(186898), e);
                mimeEntity.Errors |= MimeEntityErrors.HeaderNotAvailable;
                mimeEntity.HeaderString = ctz.Get(186983);
            }
        }

        /// <summary>
        /// Loads content for an entity that has a block location but no data yet. The hash is
        /// checked only when one is stored. Any failure sets DataNotAvailable and disposes and
        /// clears the partly loaded data.
        /// </summary>
        protected void wtr(age mimeEntity)
        {
            if(mimeEntity.Data != null)
            {
                return;
            }
            if(!mimeEntity.ContentContainer.HasValue || !mimeEntity.ContentEntry.HasValue)
            {
                return;
            }
            try
            {
                MSMemoryStream memoryStream = new MSMemoryStream();
                wrd.__nd16832e3a573cf73ffb95784(mimeEntity.ContentContainer.Value, mimeEntity.ContentEntry.Value, memoryStream);
                mimeEntity.Data = memoryStream;
                // Ownership moves to mimeEntity.Data here, so the catch block disposes the stream
                // through the entity.
                memoryStream = null;
                
                string hash = xa.ixu(mimeEntity.Data);
                if(mimeEntity.ContentHash != null && hash != mimeEntity.ContentHash)
                {
                    throw new Exception(ctz.Get(187020));
                }
            }
            catch
            {
                mimeEntity.Errors |= MimeEntityErrors.DataNotAvailable;
                if(mimeEntity.Data != null)
                {
                    mimeEntity.Data.Dispose();
                    mimeEntity.Data = null;
                }
            }
        }


        // Summary:
        //     Loads a message for the specified MID.
        //
        // Parameters:
        //   mid:
        //     The MID of the message to load.
        //
        //   mimeEntityID:
        //     The MimeEntityID of the message to load.
        //
        // Returns:
        //     The requested message stream.
        public MSMemoryStream wts(long mid, long mimeEntityID)
        {
            // Reads one entity's content block by mimeEntityID. The row must exist, belong to mid
            // and have a block location, or an exception is thrown; these database checks are not
            // caught. Read or hash failures after the query give null instead of an exception.
            long container;
            int entry;
            string hash;

            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(187065);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(187215), mimeEntityID);
                    using(var reader = command.ExecuteReader())
                    {
                        if(!reader.Read())
                        {
                            throw new Exception(ctz.Get(187236));
                        }
                        // Column 0 holds the owning mid; comparing it stops a caller from reading
                        // another mail's entity by its ID alone.
                        if(reader.GetInt64(0) != mid)
                        {
                            throw new Exception(ctz.Get(187269));
                        }
                        if(reader.IsDBNull(1) || reader.IsDBNull(2))
                        {
                            throw new Exception(ctz.Get(187302));
                        }
                        container = reader.GetInt64(1);
                        entry = reader.GetInt32(2);
                        if(!reader.IsDBNull(3))
                        {
                            hash = reader.GetString(3);
                        }
                        else
                        {
                            hash = null;
                        }
                    }
                }
                transaction.Commit();
            }

            MSMemoryStream memoryStream = new MSMemoryStream();
            try
            {
                wrd.__nd16832e3a573cf73ffb95784(container, entry, memoryStream);
                
                var actualHash = xa.ixu(memoryStream);
                if(hash != null && actualHash != hash)
                {
                    throw new Exception(ctz.Get(187020));
                }
                return memoryStream;
            }
            catch
            {
                ww.ivu(ref memoryStream);
                return null;
            }
        }

        /// <summary>
        /// Same lookup and checks as wts, but returns the long value that
        /// wrd.__n24427b5c86f53e131750358f gives for the block location, without reading the
        /// content.
        /// </summary>
        public long wtt(long mid, long mimeEntityID)
        {
            long container;
            int entry;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(187359);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(187215), mimeEntityID);
                    using(var reader = command.ExecuteReader())
                    {
                        if(!reader.Read())
                        {
                            throw new Exception(ctz.Get(187236));
                        }
                        if(reader.GetInt64(0) != mid)
                        {
                            throw new Exception(ctz.Get(187269));
                        }
                        if(reader.IsDBNull(1) || reader.IsDBNull(2))
                        {
                            throw new Exception(ctz.Get(187302));
                        }
                        container = reader.GetInt64(1);
                        entry = reader.GetInt32(2);
                    }
                }

                transaction.Commit();
            }

            return wrd.__n24427b5c86f53e131750358f(container, entry);
        }
        /// <summary>
        /// Builds the tree top-down: every entity whose recorded parent is parent moves into its
        /// ChildEntities and out of mimeEntities, then each child is handled the same way. Walking
        /// the list backwards keeps RemoveAt from shifting unvisited items. Entities no parent
        /// claims are never attached, and Sort orders siblings by the entity type's own comparison.
        /// </summary>
        protected void wtu(age parent, agf mimeEntities, Dictionary<long, long> id2parentID)
        {
            for(int i = mimeEntities.Count - 1; i >= 0; i--)
            {
                age mimeEntity = mimeEntities[i];
                if(id2parentID.ContainsKey(mimeEntity.MimeEntityID.Value) && id2parentID[mimeEntity.MimeEntityID.Value] == parent.MimeEntityID.Value)
                {
                    parent.ChildEntities.Add(mimeEntity);
                    mimeEntities.RemoveAt(i);
                }
            }
            parent.ChildEntities.Sort();
            foreach(age child in parent.ChildEntities)
            {
                wtu(child, mimeEntities, id2parentID);
            }
        }
        // Summary:
        //     Gets the headers and flags of a mail.
        //
        // Parameters:
        //   mid:
        //     The mail ID to retrieve headers for.
        //
        // Returns:
        //     The headers of the specified mail.
        public string wtv(long mid, out aqc flag)
        {
            // Returns a mail's header and flags. Column 0 holds inline header text; when it is
            // null, the header is read from the block in columns 1 to 3 through wtp, which
            // verifies its hash. Column 4 holds the flags.
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using (var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(187489);
                    transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(186165), mid);
                    using(var reader = command.ExecuteReader())
                    {
                        if(!reader.Read())
                            throw new Exception(bsr.DBStorageMailNotFound);

                        var header = (string)null;
                        flag = (aqc)reader.GetInt32(4);
                        if(!reader.IsDBNull(0))
                        {
                            header = reader.GetString(0);
                        }
                        else
                        {
                            long container = reader.GetInt64(1);
                            int entry = reader.GetInt32(2);
                            string hash = reader.GetString(3);
                            header = wtp(container, entry, hash);
                        }

                        transaction.Commit();
                        return header;
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only version 1 and throws for any other value.
        /// </summary>
        protected void wtw(int version)
        {
            if(version != 1)
            {
                throw new Exception(ctz.Get(187799));
            }
        }
        // Summary:
        //     Loads a message for the specified MID and returns the raw MIME message.
        //
        // Parameters:
        //   mid:
        //     The MID of the message to load.
        //
        //   mimeEntityID:
        //     The MimeEntityID of the message to load.
        //
        // Returns:
        //     The requested raw message stream.
        public MSMemoryStream wtx(long mid, long mimeEntityID)
        {
            // Returns one entity's content stream. An entity without a content block gives an
            // empty stream, and stored bytes are hash-checked when a hash exists. When the decoded
            // flag is true, the bytes are returned directly; otherwise they are wrapped with the
            // header in a temporary entity and written out through ldy.
            string hash = null;
            string header;
            Nullable<long> container;
            Nullable<int> entry;
            Nullable<bool> decoded;
            bool hasData;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                hasData = TryGetMimeEntityData(transaction, mid, mimeEntityID, out header, out container, out entry, out hash, out decoded);
                transaction.Commit();
            }

            MSMemoryStream memoryStream = new MSMemoryStream();
            if(!hasData)
            {
                return memoryStream;
            }

            wrd.__nd16832e3a573cf73ffb95784(container.Value, entry.Value, memoryStream);
            if(hash != null && xa.ixu(memoryStream) != hash)
            {
                throw new Exception(ctz.Get(187836));
            }
            if(decoded.Value)
            {
                return memoryStream;
            }
            using(var mimeEntity = new age())
            {
                mimeEntity.HeaderString = header;
                mimeEntity.ContentIsDecoded = decoded.Value;
                mimeEntity.Data = memoryStream;
                var rawStream = new MSMemoryStream();
                
                mimeEntity.ldy(rawStream);

                return rawStream;
            }
        }

        /// <summary>
        /// Fills the header text, inline or from a block, and returns false when column 4 is null,
        /// meaning there is no content block; container, entry, decoded flag and hash then stay
        /// null. Both IDs are appended to the command text as numbers.
        /// </summary>
        bool TryGetMimeEntityData(aaj transaction, long mid, long mimeEntityID, out string header, out Nullable<long> container, out Nullable<int> entry, out string hash, out Nullable<bool> decoded)
        {
            hash = null;
            container = null;
            entry = null;
            decoded = null;
            using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
            {
                command.CommandText = ctz.Get(187865) + mid.ToString() + ctz.Get(188075) + mimeEntityID.ToString();
                
                using(var reader = command.ExecuteReader())
                {
                    if(!reader.Read())
                    {
                        throw new Exception(ctz.Get(188104));
                    }

                    if(!reader.IsDBNull(0))
                    {
                        header = reader.GetString(0);
                    }
                    else
                    {
                        long headerContainer = reader.GetInt64(1);
                        int headerEntry = reader.GetInt32(2);
                        string headerHash = reader.GetString(3);
                        header = wtp(headerContainer, headerEntry, headerHash);
                    }
                    if(reader.IsDBNull(4))
                    {
                        return false;
                    }
                    container = reader.GetInt64(4);
                    entry = reader.GetInt32(5);
                    decoded = reader.GetInt16(6) == 1;
                    if(!reader.IsDBNull(7))
                    {
                        hash = reader.GetString(7);
                    }
                    return true;
                }
            }
        }

        // Summary:
        //     Searches the search indexes for messages matching the specified criteria
        //     and adds the results with their folders.
        public void wtz(MessageSearchCriteria criteria, aqv results, bool option, int reserved1, int reserved2)
        {
            // Searches every open index, or only the one for the top-level folder of criteria.okk,
            // and appends hits to results. Only the newly appended slice is post-processed, so
            // earlier entries stay untouched. With 10 existing results and 5 new hits, indexes 10
            // to 14 are sorted by mid, given folder names and filtered.
            int firstNew = results.Count;

            List<SearchIndex> list = new List<SearchIndex>();
            lock(wrm)
            {
                // Indexes are picked under wrm but searched outside it, so a long search does not
                // block other index users.
                string indexFolder = !string.IsNullOrEmpty(criteria.okk) ? wso(criteria.okk) : string.Empty;
                foreach(var searchIndex in wrf)
                {
                    if (searchIndex.Folder == indexFolder || string.IsNullOrEmpty(indexFolder))
                    {
                        list.Add(searchIndex);
                    }
                }
            }

            for(int i = 0; i < list.Count; i++)
            {
                SearchIndex searchIndex = list[i];
                try
                {
                    searchIndex.__n6601e7f5cc797f8c017ed7b0(criteria, results, option, false, fileGroupID, null);
                }
                catch(brn e)
                {
                    if(e.NeedsRebuild)
                    {
                        wsx(searchIndex.SearchIndexID, true);
                    }
                    if(e.SearchTooComplex)
                    {
                        throw new UserErrorException(e.Message, ApiErrorCode.SearchTooComplex, e.InnerException);
                    }
                    throw;
                }
            }

            int newCount = results.Count - firstNew;
            long[] mids = new long[newCount];
            for(int j = 0; j < newCount; j++)
            {
                mids[j] = results[firstNew + j].osx;
            }
            MidComparer comparer = new MidComparer();
            SearchResultItem key = new SearchResultItem();
            // Mids are copied before sorting; the slice is sorted so BinarySearch can find each
            // mid the folder lookup returns.
            results.Sort(firstNew, newCount, comparer);
            foreach(var mapping in __nde1016852461c3c05c1758a3(mids))
            {
                key.osx = mapping.wvj;
                int index = results.BinarySearch(firstNew, newCount, key, comparer);
                if(index >= 0)
                {
                    results[index].osy = wre[mapping.wvk];
                }
            }

            // Walking backwards keeps RemoveAt safe for the remaining indexes. Hits without a
            // folder name are dropped. With okn set, folders below okk are kept through apv.ogc;
            // otherwise only exact folder matches survive.
            for(int k = results.Count - 1; k >= firstNew; k--)
            {
                if(string.IsNullOrEmpty(results[k].osy))
                {
                    results.RemoveAt(k);
                }
                else if(!string.IsNullOrEmpty(criteria.okk))
                {
                    if(criteria.okn)
                    {
                        if(!apv.ogc(results[k].osy, criteria.okk)) 
                        {
                            results.RemoveAt(k);
                        }
                    }
                    else if(results[k].osy != criteria.okk)
                    {
                        results.RemoveAt(k);
                    }
                }
            }
        }

        // Summary:
        //     Drops the search index of the specified folder and creates a new one.
        //
        // Parameters:
        //   folderFullName:
        //     Full name of the folder.
        public void wua(string folderFullName)
        {
            // Drops and recreates a folder's index under wrm. All indexes are closed, the index is
            // removed and its record deleted in one committed transaction, then the set is
            // reloaded and a new index is created with the old ID. If no index is open under the
            // name, nothing happens.
            lock(wrm)
            {
                Terminal.lwx(ctz.Get(188133));
                Nullable<int> searchIndexID = null;
                using(var transaction = __nce3b6fb5127b588372e5fc4a(true))
                {
                    // wrf is looked up with the name as given, not through wso, so the caller must
                    // pass the index folder name.
                    var searchIndex = wrf[folderFullName];
                    if(searchIndex == null)
                    {
                        return;
                    }
                    searchIndexID = searchIndex.SearchIndexID;
                    wrf.wpk();

                    searchIndex.__n1b4cb081a8d1ec2ae5bd131a(transaction);
                    DeleteSearchIndexRecord(transaction, folderFullName);

                    transaction.Commit();
                }

                wsu();
                Terminal.lwx(ctz.Get(188170));

                // Create new index immediately
                wsw(folderFullName, true, searchIndexID);
            }
        }

        void DeleteSearchIndexRecord(aaj transaction, string folderFullName)
        {
            using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
            {

                command.CommandText = ctz.Get(188203);

                transaction.__nfccbe1d3483a284116b498db(command, ctz.Get(188264), folderFullName);

                command.ExecuteNonQuery();
            }
        }

        // Summary:
        //     Adds all mails of a folder to its search index again.
        //
        // Parameters:
        //   folderFullName:
        //     Full name of the folder.
        public void wuc(Guid taskID, string folderFullName, aaa progress)
        {
            // Reindexes every mail of a top-level folder and its subfolders into that folder's
            // index. The name must already be an index folder name, or ArgumentException is
            // thrown. Mails go to xe.izi with a degree of parallelism of 4, and afterwards
            // __n817c9ba4cad37bdb473a6717 runs on the index; cancellation or a failure in that
            // final call marks the index for rebuild and rethrows.
            Terminal.lwx(ctz.Get(188277));
            string attachmentTypesText = host.Properties[ctz.Get(147409)] ?? ctz.Get(2790);
            var attachmentTypes = attachmentTypesText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            Terminal.lwx(ctz.Get(188318));

            // The index is looked up without creating it; it is used inside the callback and in
            // the catch block.
            var searchIndex = wsw(folderFullName, false, null);
            try
            {
                if(wso(folderFullName) != folderFullName)
                {
                    throw new ArgumentException(ctz.Get(188347), folderFullName);
                }
                var folderIDs = wre.wow(folderFullName);
                List<long> mids;
                using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
                {
                    mids = wud(transaction, folderIDs);
                    transaction.Commit();
                }
                Terminal.lwx(mids.Count.ToString() + ctz.Get(188404));

                Terminal.lwx(ctz.Get(188465));

                int degreeOfParallelism = 4;
                int processed = 0;
                xe.izi<long>(mids, degreeOfParallelism, mid =>
                {
                    Terminal.lww(taskID); //thread monitoring

                    Terminal.lxc();
                    try
                    {
                        ReindexMail(attachmentTypes, searchIndex, mid, false);
                        // processed is raised through Interlocked, so the count holds even if
                        // callbacks overlap; progress is reported even when a mail fails.
                        Interlocked.Increment(ref processed);
                    }
                    finally
                    {
                        Terminal.lwy(progress.joo(processed, mids.Count));
                        Terminal.lxe(false);
                    }

                });
                Terminal.lwy(progress.joo(mids.Count, mids.Count));
                Terminal.lwx(mids.Count.ToString() + ctz.Get(188482));

                try
                {
                    searchIndex.__n817c9ba4cad37bdb473a6717();
                }
                catch(Exception e)
                {
                    DebugLog.hbm(ctz.Get(188527), e);

                    wsx(searchIndex.SearchIndexID, true); 
                    
                    throw;
                }
            }
            catch(ServerCancelledException)
            {
                wsx(searchIndex.SearchIndexID, true); //re-mark search index for rebuild

                throw;
            }
        }

        /// <summary>
        /// Collects mids for the given folder IDs with one query per ID chunk, the chunk text
        /// placed between two fixed pieces of command text. The result follows chunk and row order
        /// and is not sorted.
        /// </summary>
        protected List<long> wud(aaj transaction, List<long> folderIDs)
        {
            List<long> mids = new List<long>();
            foreach(string idList in __nc8c51afb2fbd04175bbb0c68(folderIDs))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = string.Concat(ctz.Get(188556), idList, ctz.Get(16343));
                    using(var reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            mids.Add(reader.GetInt64(0));
                        }
                    }
                }
            }

            return mids;
        }
        /// <summary>
        /// Reindexes one mail into the index of its current top-level folder, creating that index
        /// if needed. A mail that no longer exists gives false instead of an exception.
        /// </summary>
        bool ReindexMail(long mid, bool deleteFirst)
        {
            string[] attachmentTypes = (host.Properties[ctz.Get(147409)] ?? ctz.Get(2790)).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            long folderID;

            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                folderID = GetFolderID(transaction, mid, false);
                if(folderID < 0L)
                {
                    return false;
                }
                transaction.Commit();
            }
            var folder = wso(wre[folderID]);
            var searchIndex = wsw(folder, true, null);

            return ReindexMail(attachmentTypes, searchIndex, mid, deleteFirst);
        }
        /// <summary>
        /// Loads the full tree in mode wvi and indexes it. If ldz is true, the mail is skipped with
        /// false. A tree for which aft.kzh returns false is converted as in CreateMessageIndexInfo.
        /// An index write failure marks the index for rebuild yet still gives true; other failures
        /// are logged and give false, while cancellation always propagates.
        /// </summary>
        bool ReindexMail(string[] attachmentTypes, SearchIndex searchIndex, long mid, bool deleteFirst)
        {
            try
            {
                MessageArchiveInfo indexInfo;
                age mimeRecord;
                __nab43da6ceaaea0de60174504(mid, true, bpn.wvi, out indexInfo, out mimeRecord);
                try
                {
                    if (mimeRecord.ldz())
                    {
                        Terminal.lwx(ctz.Get(188617));
                        return false;
                    }

                    if(!aft.kzh(mimeRecord))
                    {
                        using(var memoryStream = new MSMemoryStream())
                        {
                            new agc().lav(memoryStream, mimeRecord, true, null);
                            // The original tree goes to ww.ivu before mimeRecord is replaced by
                            // the converted one, so the finally block handles only the current
                            // tree.
                            ww.ivu(ref mimeRecord);
                            mimeRecord = aft.kzf(memoryStream);
                        }
                    }

                    using(var messageIndexInfo = MessageIndexInfo.wyg(new MailMessageOnMimeEntity(fileGroupID, mid, mimeRecord), attachmentTypes))
                    {
                        try
                        {
                            if(deleteFirst)
                            {
                                searchIndex.__n69cac4ee6942f558374587f3(mid);
                            }
                            searchIndex.__n0bbd80a6d5671f1388d15506(messageIndexInfo, indexInfo);
                        }
                        catch(Exception ex)
                        {
                            DebugLog.hbl(ctz.Get(185311), new object[] { fileGroupID, mid });

                            DebugLog.hbm(ctz.Get(185376), ex);
                            wsx(searchIndex.SearchIndexID, true);
                        }
                    }
                }
                finally
                {
                    ww.ivu(ref mimeRecord);
                }

                return true;
            }
            catch(ServerCancelledException)
            {
                throw;
            }
            catch(Exception e)
            {
                DebugLog.hbm(ctz.Get(188686), e);
                return false;
            }
        }
        // Summary:
        //     Returns all message IDs, sorted ascending.
        public List<long> wuf()
        {
            // Returns every mid, sorted in memory after reading, so callers get ascending order
            // regardless of the query.
            var list = new List<long>();
            using (var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using (var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(188715);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetInt64(0));
                        }
                    }
                }
                transaction.Commit();
            }
            list.Sort();
            return list;
        }

        /// <summary>
        /// Checks one mail. Block problems flagged on the loaded tree are written through
        /// writeLine. With checkSearchIndex, the mail's index must exist and contain the mid, or an
        /// exception is thrown; an index error that needs a rebuild marks the index before
        /// rethrowing.
        /// </summary>
        public void wug(long mid, bool checkSearchIndex, Action<string> writeLine)
        {
            MessageArchiveInfo indexInfo;
            age mimeRecord;
            __nab43da6ceaaea0de60174504(mid, true, bpn.wvi, out indexInfo, out mimeRecord);
            try
            {
                CheckMimeEntity(mimeRecord, writeLine);
            }
            finally
            {
                ww.ivu(ref mimeRecord);
            }
            if(checkSearchIndex)
            {
                var searchIndex = wsw(indexInfo.oar, false, null);
                if (searchIndex == null)
                {
                    throw new Exception(ctz.Get(188748));
                }

                try
                {
                    if (!searchIndex.__na65ca8a22c114803a8df2d11(mid))
                    {
                        throw new Exception(ctz.Get(188793));
                    }
                }
                catch(brn e)
                {
                    if(e.NeedsRebuild)
                    {
                        wsx(searchIndex.SearchIndexID, true);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Compares recovery records with the database. It does nothing without recovery records,
        /// or before the key from ctz.Get(188850) is set, which wuu does after a full write. Stored
        /// property values are compared with current ones first; then each range of
        /// RecoveryRecordStore.MidsPerFile mids up to the largest mid is rebuilt from the database
        /// and compared record by record.
        /// </summary>
        public void wuh(Action<string> writeLine)
        {
            if(!WriteRecoveryRecords)
            {
                return;
            }

            if(__n82bc909ae86213eea74475db(ctz.Get(188850)) == null)
            {
                Terminal.lwx(ctz.Get(188907));
                return;
            } 

            var failed = false;

            Terminal.lwx(ctz.Get(189004));

            var propertySet = wrj.wzx();
            string storedTopLevel = propertySet[ctz.Get(189045)];
            string storedMimeEntity = propertySet[ctz.Get(139988)];
            string currentTopLevel = __n82bc909ae86213eea74475db(ctz.Get(189045));
            string currentMimeEntity = __n82bc909ae86213eea74475db(ctz.Get(139988));

            // A missing or differing stored property is reported and sets failed, but the range
            // comparison below still runs.
            if(storedTopLevel == null)
            {
                failed = true;
                writeLine(ctz.Get(189058));
            }
            else
            {
                if(storedTopLevel != currentTopLevel)
                {
                    failed = true;
                    writeLine(ctz.Get(189135) + storedTopLevel + ctz.Get(189200) + currentTopLevel + ctz.Get(87231));
                }
            }
            if(storedMimeEntity == null)
            {
                failed = true;
                writeLine(ctz.Get(189273));
            }
            else
            {
                if(storedMimeEntity != currentMimeEntity)
                {
                    failed = true;
                    writeLine(ctz.Get(189354) + storedMimeEntity + ctz.Get(189427) + currentMimeEntity + ctz.Get(16343));
                }
            }

            if(failed)
            {
                Terminal.lwx(ctz.Get(189508));
            }
            else
            {
                Terminal.lwx(ctz.Get(189678));
            }

            var maxMid = wvd(); // get last valid mid

            // Ranges start at 0 and step by MidsPerFile. With a span of N, the first covers 0 to
            // N-1 and the next N to 2N-1, until the start passes the largest mid.
            for(long fromMid = 0L; fromMid <= maxMid; fromMid += RecoveryRecordStore.MidsPerFile)
            {
                Terminal.lxc();

                var toMid = fromMid + RecoveryRecordStore.MidsPerFile - 1L;

                Terminal.lwx(string.Format(ctz.Get(189715), fromMid, toMid));

                using(Terminal.lxb())
                {
                    List<RecoveryRecordV2> databaseRecords = null;
                    List<RecoveryRecordV2> recoveryRecords = null;
                    try
                    {
                        databaseRecords = wtn(fromMid, toMid).ToList<RecoveryRecordV2>();
                    }
                    catch(Exception e)
                    {
                        writeLine(ctz.Get(189756) + Environment.NewLine + ctz.Get(189817) + e.Message);
                        // A range that cannot be read is reported and skipped; the loop goes on
                        // with the next range.
                        continue;
                    }

                    if(databaseRecords.Count == 0)
                        continue;

                    // toMid is narrowed to the largest mid found, so recovery records past the
                    // last stored mail are not read.
                    toMid = databaseRecords.Max(record => record.Mid);
                    try
                    {
                        recoveryRecords = wrj.wzn(fromMid, toMid, false).ToList<RecoveryRecordV2>();
                    }
                    catch(Exception e)
                    {
                        writeLine(ctz.Get(189838) + Environment.NewLine + ctz.Get(189817) + e.Message);
                        continue;
                    }

                    // Both lists must hold equal records in the same order; wtn returns its
                    // records ordered by mid.
                    if(!databaseRecords.SequenceEqual(recoveryRecords))
                    {
                        writeLine(ctz.Get(189984));
                        continue;
                    }

                    Terminal.lwx(ctz.Get(190122));

                }
            }
        }

        /// <summary>
        /// Builds one aqe per row with this file group's ID, the mid from column 0 and the folder
        /// name for the ID in column 1.
        /// </summary>
        aqf GetMidFolderMappings(aaj transaction)
        {
            var mappings = new aqf();

            using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
            {
                command.CommandText = ctz.Get(190135);

                using(var reader = command.ExecuteReader())
                {
                    while(reader.Read())
                    {
                        var mapping = new aqe();
                        mapping.ois = FileGroupID;
                        mapping.oit = reader.GetInt64(0);
                        mapping.oiu = wre[reader.GetInt64(1)];

                        mappings.Add(mapping);
                    }
                }
            }

            return mappings;
        }

        /// <summary>
        /// Builds a map from container to one bit per entry, marking blocks referenced by any row.
        /// The first query yields one location per row, the second up to two (columns 0 and 1, 2
        /// and 3); null locations are skipped. Each entry must be below entriesPerContainer, the
        /// length of the BitArray.
        /// </summary>
        protected Dictionary<long, BitArray> wuj(int entriesPerContainer)
        {
            var usedEntries = new Dictionary<long, BitArray>();
            long container = 0L;
            int entry = 0;
            long container2 = 0L;
            int entry2 = 0;
            BitArray bits = null;
            long lastContainer = -1L;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(190180);
                    using(var reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            if(!reader.IsDBNull(0))
                            {
                                container = reader.GetInt64(0);
                                entry = reader.GetInt32(1);
                                // lastContainer caches the current bit array, so consecutive rows
                                // in the same container skip the dictionary lookup. bits and
                                // lastContainer stay in step across both queries.
                                if(lastContainer != container)
                                {
                                    if(!usedEntries.TryGetValue(container, out bits))
                                    {
                                        bits = new BitArray(entriesPerContainer);
                                        usedEntries[container] = bits;
                                    }
                                    lastContainer = container;
                                }
                                bits[entry] = true;
                            }
                        }
                    }
                }
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(190233);
                    using(var reader = command.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            if(!reader.IsDBNull(0))
                            {
                                container = reader.GetInt64(0);
                                entry = reader.GetInt32(1);
                                if(lastContainer != container)
                                {
                                    if(!usedEntries.TryGetValue(container, out bits))
                                    {
                                        bits = new BitArray(entriesPerContainer);
                                        usedEntries[container] = bits;
                                    }
                                    lastContainer = container;
                                }
                                bits[entry] = true;
                            }
                            if(!reader.IsDBNull(2))
                            {
                                container2 = reader.GetInt64(2);
                                entry2 = reader.GetInt32(3);
                                if(lastContainer != container2)
                                {
                                    if(!usedEntries.TryGetValue(container2, out bits))
                                    {
                                        bits = new BitArray(entriesPerContainer);
                                        usedEntries[container2] = bits;
                                    }
                                    lastContainer = container2;
                                }
                                bits[entry2] = true;
                            }
                        }
                    }
                }
                transaction.Commit();
            }
            return usedEntries;
        }

        /// <summary>
        /// Reports each entity whose flags include HeaderNotAvailable or DataNotAvailable, with its
        /// ID and block location, then recurses into all children.
        /// </summary>
        void CheckMimeEntity(age mimeEntity, Action<string> writeLine)
        {
            // We are only controlling data and header blocks, not mime tree structure
            if(MimeEntityErrors.HeaderNotAvailable == (mimeEntity.Errors & MimeEntityErrors.HeaderNotAvailable))
            {
                writeLine(string.Format(ctz.Get(190346), mimeEntity.MimeEntityID, mimeEntity.HeaderContainer, mimeEntity.HeaderEntry));
            }
            if(MimeEntityErrors.DataNotAvailable == (mimeEntity.Errors & MimeEntityErrors.DataNotAvailable))
            {
                writeLine(string.Format(ctz.Get(190451), mimeEntity.MimeEntityID, mimeEntity.ContentContainer, mimeEntity.ContentEntry));
            }
            foreach(age child in mimeEntity.ChildEntities)
            {
                CheckMimeEntity(child, writeLine);
            }
        }

        /// <summary>
        /// Runs maintenance for this group: with vacuumOnly only the wvo step, otherwise all four
        /// steps of bpq.wvq, then reports 100.
        /// </summary>
        public void wul(bool vacuumOnly)
        {
            Terminal.lwx(ctz.Get(190552) + fileGroupID + ctz.Get(33841));

            var progress = new aaa();

            using(Terminal.lxb())
            {
                wun(vacuumOnly ? bpq.wvo : bpq.wvq, progress);
            }

            Terminal.lwy(100);

            Terminal.lwx(ctz.Get(190585));
        }

        /// <summary>
        /// Checks every container against the bits of entries that rows still use, passing null
        /// when no row uses the container; wuj is built with 1024 entries per container. When wrg
        /// is set, a single call with container 0 and null bits replaces the per-container loop.
        /// </summary>
        void ValidateDataBlocks(aaa progress)
        {
            if(wrg)
            {
                wrd.__n1d0a121468aeea1324be15ed(0L, null);
                return;
            }
            Terminal.lwx(ctz.Get(190602));

            using(Terminal.lxb())
            {
                var containers = wrd.__n7966255a991099743cef6076();
                var usedEntries = wuj(1024);
                int count = containers.Count<KeyValuePair<long, string>>();
                int processed = 0;
                foreach(long container in containers.Keys)
                {
                    Terminal.lwx(ctz.Get(190643) + container.ToString() + ctz.Get(190680));

                    using(Terminal.lxb())
                    {
                        BitArray bits = null;
                        usedEntries.TryGetValue(container, out bits);
                        wrd.__n1d0a121468aeea1324be15ed(container, bits);
                    }

                    Terminal.lwy(progress.joo(++processed, count));
                }
                Terminal.lwy(progress.joo(1, 1));
            }
        }

        /// <summary>
        /// Counts the selected steps first so each gets an equal share of progress, then runs them
        /// in a fixed order. The wvp step counts only when WriteRecoveryRecords is true. For
        /// example, wvq with recovery records gives 4 steps and without them 3; wvo alone gives 1.
        /// </summary>
        protected void wun(bpq steps, aaa progress)
        {
            int stepCount = 0;
            if(bpq.wvm == (steps & bpq.wvm))
            {
                stepCount++;
            }
            if(bpq.wvn == (steps & bpq.wvn))
            {
                stepCount++;
            }
            if(bpq.wvo == (steps & bpq.wvo))
            {
                stepCount++;
            }
            if(WriteRecoveryRecords && bpq.wvp == (steps & bpq.wvp))
            {
                stepCount++;
            }

            int step = 0; //current step
            if(bpq.wvm == (steps & bpq.wvm))
            {
                ValidateDataBlocks(progress.jom(step++, stepCount));
            }
            if(bpq.wvn == (steps & bpq.wvn))
            {
                aaa indexProgress = progress.jom(step++, stepCount);
                // The search index step holds wrm for the whole loop, so no index is added or
                // closed while it runs. A failing index is marked for rebuild and the loop
                // continues.
                lock(wrm)
                {
                    int indexCount = wrf.Count<SearchIndex>();
                    int done = 0;
                    foreach(SearchIndex searchIndex in wrf)
                    {
                        Terminal.lwx(ctz.Get(190693) + searchIndex.SearchIndexID);

                        using(Terminal.lxb())
                        {
                            try
                            {
                                searchIndex.__n817c9ba4cad37bdb473a6717();
                            }
                            catch(Exception e)
                            {
                                DebugLog.hbm(ctz.Get(190726), e);
                                wsx(searchIndex.SearchIndexID, true);
                            }
                        }

                        Terminal.lwy(indexProgress.joo(++done, indexCount));
                    }
                }
            }
            if(bpq.wvo == (steps & bpq.wvo))
            {
                Terminal.lwx(ctz.Get(190767));

                using (Terminal.lxb())
                {
                    __nc6045989b21942c6f9445225(Terminal.lxf());
                    step++;
                }
                
                Terminal.lwy(progress.joo(step, stepCount));
            }

            if(bpq.wvp == (steps & bpq.wvp))
            {
                wuo(progress.jom(step++, stepCount));
            }

            //count as finished
            Terminal.lwy(progress.joo(1, 1));
        }

        /// <summary>
        /// Rewrites recovery records through wrj.wzr when they are enabled, forwarding each
        /// progress callback to the terminal.
        /// </summary>
        public void wuo(aaa progress)
        {
            if(!WriteRecoveryRecords)
                return;

            Terminal.lwx(ctz.Get(190800));

            using(Terminal.lxb())
            {
                wrj.wzr(delegate(string message, int current, int total, bool flag)
                {
                    Terminal.lwy(progress.joo(current, total));

                    Terminal.lwx(message);

                    Terminal.lxc();
                });
            }
        }

        /// <summary>
        /// Database search without the full-text index. With a folder and includeChildFolders, all
        /// folder IDs below it are used in sorted order; without children only the exact folder is
        /// used, and an unknown folder returns no results. With no folder, one search runs over all
        /// folders with an empty ID list. Each chunk's items go to __n3be803ff8f9551d4c4d4a351 when
        /// not empty.
        /// </summary>
        public void wup(string folderFullName, bool includeChildFolders, Nullable<DateTime> dateFrom, Nullable<DateTime> dateTo, Nullable<DateTime> archiveDateFrom, Nullable<DateTime> archiveDateTo, Nullable<long> rangeFrom, Nullable<long> rangeTo, aqv results, bool option)
        {
            List<long> folderIDs = null;

            if(!string.IsNullOrEmpty(folderFullName))
            {
                if(includeChildFolders)
                {
                    folderIDs = new List<long>(wre.wow(folderFullName));
                    folderIDs.Sort();
                }
                else
                {
                    if(!wre.wop(folderFullName))
                    {
                        return;
                    }
                    folderIDs = new List<long>();
                    folderIDs.Add(wre[folderFullName]);
                }
            }
            List<SearchResultItem> items;
            if(folderIDs != null)
            {
                foreach(string idList in __nc8c51afb2fbd04175bbb0c68(folderIDs))
                {
                    using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
                    {
                        items = wup(transaction, idList, dateFrom, dateTo, archiveDateFrom, archiveDateTo, rangeFrom, rangeTo, results, option);
                        transaction.Commit();
                    }

                    if(items.Count > 0)
                    {
                        __n3be803ff8f9551d4c4d4a351(items);
                    }
                }
            }
            else
            {
                using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
                {
                    items = wup(transaction, string.Empty, dateFrom, dateTo, archiveDateFrom, archiveDateTo, rangeFrom, rangeTo, results, option);
                    transaction.Commit();
                }

                if(items.Count > 0)
                {
                    __n3be803ff8f9551d4c4d4a351(items);
                }
            }
        }


        /// <summary>
        /// Appends the index infos, including the file checks, to the caller's list.
        /// </summary>
        public void wuq(apz infos)
        {
            infos.AddRange(wuq(true));
        }

        // Summary:
        //     Gets information about the search indexes of this file group.
        //
        // Returns:
        //     The search index information.
        public apz wuq(bool fileExists = true)
        {
            // Reads every index record, then with fileExists matches the files in wrf by index ID
            // to set size and existence. An index not yet flagged is flagged for rebuild, and the
            // flag persisted, when its file is missing (checked only with fileExists) or its
            // version is below 2. wri becomes true when any index needs a rebuild; a rebuild is
            // recommended when required or when the version is not 2.
            apz infos = new apz();
            lock(wrm)
            {
                using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
                {
                    using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                    {
                        command.CommandText = ctz.Get(190841);
                        using(var reader = command.ExecuteReader())
                        {
                            while(reader.Read())
                            {
                                IndexInfo item = new IndexInfo();
                                item.FileGroupID = FileGroupID;
                                item.SearchIndexID = reader.GetInt32(0);
                                item.FolderFullName = reader.GetString(1);
                                item.RebuildRequired = reader.GetInt16(2) == 1;
                                item.Version = reader.GetInt16(3);
                                item.FileSize = 0L;
                                item.FileExists = false;
                                // FileName is the wx.iwk result for the index ID plus a fixed
                                // suffix from ctz.Get(58773).
                                item.FileName = wx.iwk(item.SearchIndexID) + ctz.Get(58773);
                                infos.Add(item);
                            }
                        }
                    }
                    transaction.Commit();
                }

                if(fileExists)
                {
                    foreach(apc<int, long> file in wrf.__n3320a7c5cd3fdecf92463e00())
                    {
                        IndexInfo indexInfo = infos.Find(info => info.SearchIndexID == file.First && info.FileGroupID == FileGroupID);
                        if(indexInfo != null)
                        {
                            indexInfo.FileSize = file.Second;
                            indexInfo.FileExists = true;
                        }
                    }
                }

                bool anyRebuildRequired = false;
                foreach(IndexInfo indexInfo in infos)
                {
                    if(!indexInfo.RebuildRequired)
                    {
                        if(fileExists && !indexInfo.FileExists || indexInfo.Version < 2)
                        {
                            indexInfo.RebuildRequired = true;
                            // wsx takes wrm again; the thread already holds it here, and the
                            // reentrant lock allows that.
                            wsx(indexInfo.SearchIndexID, true);
                        }
                    }

                    anyRebuildRequired |= indexInfo.RebuildRequired;
                    indexInfo.RebuildRecommended = (indexInfo.RebuildRequired || indexInfo.Version != 2);
                }
                wri = anyRebuildRequired;
            }
            return infos;
        }

        /// <summary>
        /// Builds the subject and the sender or recipient text, each cut to 255 characters.
        /// Recipients (To) are used when useRecipients is true; otherwise From, falling back to
        /// Sender when From is null or empty. At most the first 3 addresses are used, each as
        /// display name or else e-mail address, joined by the separator from ctz.Get(46832). A
        /// 300-character subject keeps its first 255.
        /// </summary>
        protected static void wur(age mimeEntity, bool useRecipients, out string displaySubject, out string displayFromOrTo)
        {
            displaySubject = (mimeEntity.Subject ?? string.Empty);
            if(displaySubject.Length > 255)
            {
                displaySubject = displaySubject.Substring(0, 255);
            }
            agb addresses;
            if(useRecipients)
            {
                addresses = mimeEntity.To;
            }
            else
            {
                addresses = mimeEntity.From;
                if(addresses == null || addresses.Count == 0)
                    addresses = mimeEntity.Sender;
            }

            int count = (addresses == null) ? 0 : Math.Min(addresses.Count, 3);
            StringBuilder stringBuilder = new StringBuilder();
            for(int i = 0; i < count; i++)
            {
                aga address = addresses[i];

                // A null xb.iyl result is skipped, so an address with neither value adds no text
                // and no extra separator.
                string text = xb.iyl(address.DisplayName);
                if(text == null)
                {
                    text = xb.iyl(address.EmailAddress);
                }
                if(text != null)
                {
                    if(stringBuilder.Length != 0)
                    {
                        stringBuilder.Append(ctz.Get(46832));
                    }
                    stringBuilder.Append(text);
                }
            }
            displayFromOrTo = stringBuilder.ToString();
            if(displayFromOrTo.Length > 255)
            {
                displayFromOrTo = displayFromOrTo.Substring(0, 255);
            }
        }

        /// <summary>
        /// Runs once per file group: while the key from ctz.Get(190930) is missing, wut runs and
        /// the key is set to the wv.ivf value of the current UTC time. The search index step runs
        /// only when wut reports a change.
        /// </summary>
        protected void wus(aaa progress)
        {
            int step = 0;
            int stepCount = 2;
            if(__n82bc909ae86213eea74475db(ctz.Get(190930)) == null)
            {
                bool changed = wut(progress.jom(step++, stepCount));
                __nfeed027b4e39b44d8e090b04(ctz.Get(190930), wv.ivf(DateTime.UtcNow));
                if(changed)
                {
                    wun(bpq.wvn, progress.jom(step++, stepCount));
                }
            }
        }

        /// <summary>
        /// For each folder with an open index that is not flagged for rebuild, ordered by index ID,
        /// passes the folder's own IDs without children to __n2e5dcefccee07bac208155e7 and ORs the
        /// results.
        /// </summary>
        protected bool wut(aaa progress)
        {
            IEnumerable<string> folders = wsm();
            var rebuildRequired = wuq(true).Where(info => info.RebuildRequired).ToList();
            var list = folders
                .Select(folder => new bol<string, SearchIndex>(folder, wrf[apv.ofv(folder)[0]]))
                .Where(pair => pair.s != null && !rebuildRequired.Any(info => info.SearchIndexID == pair.s.SearchIndexID))
                .OrderBy(pair => pair.s.SearchIndexID)
                .Select(pair => new bom<long, int>(wre[pair.f], pair.s.SearchIndexID))
                .ToArray();
            bool result = false;
            int done = 0;
            foreach(bom<long, int> tuple in list)
            {
                Terminal.lwx(string.Format(ctz.Get(190979), tuple.SearchIndexID, tuple.ID));
                SearchIndex searchIndex = wrf[tuple.SearchIndexID];
                aqf folderIDs = new aqf();
                wtl(tuple.ID, false, folderIDs);
                result |= searchIndex.__n2e5dcefccee07bac208155e7(folderIDs);
                Terminal.lwy(progress.joo(done++, list.Length));
            }
            return result;
        }

        /// <summary>
        /// Writes all recovery records once, with force so a pending upgrade does not block it,
        /// then sets the key that wuh checks before comparing.
        /// </summary>
        protected void wuu(aaa progress)
        {
            if(__n82bc909ae86213eea74475db(ctz.Get(188850)) == null)
            {
                wvc(progress, true);
                __nfeed027b4e39b44d8e090b04(ctz.Get(188850), wv.ivf(DateTime.UtcNow));
            }
        }

        /// <summary>
        /// Snapshot of the three state flags; wri is the rebuild flag kept by wsx and wuq.
        /// </summary>
        public void wuv(out bool upgradeRequired, out bool readOnly, out bool rebuildRequired)
        {
            upgradeRequired = needsUpgrade;
            readOnly = isReadOnly;
            rebuildRequired = wri;
        }

        /// <summary>
        /// Looks up retention for one mail in the index of its top-level folder. No policies gives
        /// true with no policy; an expiring policy gives true with that policy; a retaining one
        /// gives false with it; no match gives true and null. The index must be open, or
        /// ServerException is thrown.
        /// </summary>
        public bool wuw(RetentionPolicies policies, long mid, out RetentionPolicy policy)
        {
            if(policies == null || policies.Count == 0)
            {
                policy = null;
                return true;
            }

            string fullpath = wtj(mid, true);

            string topLevelFolder = apv.ofv(fullpath)[0];
            SearchIndex searchIndex = wrf[topLevelFolder];
            if(searchIndex == null)
            {
                throw new ServerException(ctz.Get(191044), ApiErrorCode.SearchIndexNotFound);
            }
            Dictionary<long, RetentionPolicy> retained, expired;

            FindRetentionPolicyMatches(policies, searchIndex, mid, out retained, out expired);
            if(expired.Count > 0)
            {
                policy = expired[mid];
                return true;
            }
            if(retained.Count > 0)
            {
                policy = retained[mid];
                return false;
            }
            policy = null;
            return true;
        }
        /// <summary>
        /// Lists the expired mails of one index across all policies. With no single mid, only
        /// policies with Delete put mails into expired.
        /// </summary>
        public void wux(RetentionPolicies policies, int searchIndexID, out Dictionary<long, RetentionPolicy> expired)
        {
            SearchIndex searchIndex = wrf[searchIndexID];
            if(searchIndex == null)
            {
                throw new ServerException(ctz.Get(191044), ApiErrorCode.SearchIndexNotFound);
            }
            Dictionary<long, RetentionPolicy> retained;
            FindRetentionPolicyMatches(policies, searchIndex, null, out retained, out expired);
        }
        /// <summary>
        /// Loads only the archive info, without the tree, to find the mail's folder and archive
        /// date, then evaluates the policies against that date.
        /// </summary>
        public void wuy(RetentionPolicies policies, long mid, out RetentionPolicy matchingPolicy, out RetentionPolicy longestPolicy, out RetentionPolicy deletePolicy)
        {
            MessageArchiveInfo indexInfo;
            age mimeRecord;
            __nab43da6ceaaea0de60174504(mid, false, bpn.wvg, out indexInfo, out mimeRecord);
            string topLevelFolder = apv.ofv(indexInfo.oar)[0];
            SearchIndex searchIndex = wrf[topLevelFolder];
            if(searchIndex == null)
            {
                throw new ServerException(ctz.Get(191044), ApiErrorCode.SearchIndexNotFound);
            }
            EvaluateRetentionPolicies(policies, searchIndex, mid, indexInfo.oax, out matchingPolicy, out longestPolicy, out deletePolicy);
        }

        /// <summary>
        /// Finds, in policy order, the first policy matching the mail, then keeps looking past it
        /// while a delete policy may still apply. The first match becomes matchingPolicy; if no
        /// remaining policy deletes, the search ends there. Each match updates longestPolicy when
        /// its limit is not later than the current one, and a match with Delete ends the search as
        /// deletePolicy. If no delete policy is found, longestPolicy is cleared.
        /// </summary>
        void EvaluateRetentionPolicies(RetentionPolicies policies, SearchIndex searchIndex, long mid, DateTime archiveDate, out RetentionPolicy matchingPolicy, out RetentionPolicy longestPolicy, out RetentionPolicy deletePolicy)
        {
            matchingPolicy = null;
            deletePolicy = null;
            longestPolicy = null;
            if(policies == null || policies.Count == 0)
            {
                return;
            }
            RetentionPolicies remaining = policies.oon();
            remaining.oor();
            do
            {
                RetentionPolicy policy = GetMatchingRetentionPolicy(remaining);
                if(policy == null)
                {
                    return;
                }

                if(matchingPolicy == null)
                {
                    matchingPolicy = policy;
                    if(!remaining.Any(p => p.Delete))
                    {
                        return;
                    }
                }

                DateTime limit = apm.obe(policy.PeriodInterval, -policy.Period, archiveDate);
                // With no longest policy yet, DateInterval.None and a period of 0 are passed, so
                // the first match is compared against the value apm.obe gives for the archive date
                // itself.
                DateTime longestLimit = apm.obe((longestPolicy != null) ? longestPolicy.PeriodInterval : DateInterval.None, -((longestPolicy != null) ? longestPolicy.Period : 0), archiveDate);
                if(limit <= longestLimit)
                {
                    longestPolicy = policy;
                }

                if(policy.Delete)
                {
                    deletePolicy = policy;
                    return;
                }

                // Drops the matched policy and every policy before it, so the next pass considers
                // only later policies.
                remaining.RemoveRange(0, remaining.IndexOf(policy) + 1);
            }
            while(remaining.Count > 0);
            longestPolicy = null;

            RetentionPolicy GetMatchingRetentionPolicy(RetentionPolicies candidates)
            {
                Dictionary<long, RetentionPolicy> retained, expired;
                FindRetentionPolicyMatches(candidates, searchIndex, mid, out retained, out expired);
                if(expired.Count > 0)
                {
                    return expired[mid];
                }
                if(retained.Count > 0)
                {
                    return retained[mid];
                }
                return null;
            }
        }

        /// <summary>
        /// Runs each enabled policy's criteria against the index in Order. A hit with no otd date,
        /// or with one after the policy limit, is retained by that policy; an older hit is expired
        /// when the policy deletes or a single mid is checked. Each mid keeps the first policy that
        /// claims it, and for a single mid the method returns as soon as the mid is placed.
        /// </summary>
        void FindRetentionPolicyMatches(RetentionPolicies policies, SearchIndex searchIndex, long? mid, out Dictionary<long, RetentionPolicy> retained, out Dictionary<long, RetentionPolicy> expired)
        {
            DateTime utcNow = DateTime.UtcNow;
            retained = new Dictionary<long, RetentionPolicy>();
            expired = new Dictionary<long, RetentionPolicy>();
            foreach(RetentionPolicy retentionPolicy in policies.Where(p => p.Enabled).OrderBy(p => p.Order).ToList<RetentionPolicy>())
            {
                // A policy without criteria uses a new aqu, so it matches whatever an empty
                // criteria set matches.
                MessageSearchCriteria messageSearchCriteria = (retentionPolicy.SearchCriteria ?? new aqu()).osl();
                aqv results = new aqv();
                try
                {
                    searchIndex.__n6601e7f5cc797f8c017ed7b0(messageSearchCriteria, results, false, true, -1, mid);
                }
                catch(brn e)
                {
                    if(e.NeedsRebuild)
                    {
                        wsx(searchIndex.SearchIndexID, true);
                    }
                    throw;
                }
                Terminal.lxc();
                // The limit comes from apm.obe with the policy's interval and negated period
                // relative to now; otd must be later than it for the mail to be retained.
                DateTime limit = apm.obe(retentionPolicy.PeriodInterval, -retentionPolicy.Period, utcNow);
                foreach(SearchResultItem searchResultItem in results)
                {
                    if(!expired.ContainsKey(searchResultItem.osx) && !retained.ContainsKey(searchResultItem.osx))
                    {
                        if(searchResultItem.otd == null || limit < searchResultItem.otd.Value)
                        {
                            retained.Add(searchResultItem.osx, retentionPolicy);
                        }
                        else if(retentionPolicy.Delete || mid != null)
                        {
                            expired.Add(searchResultItem.osx, retentionPolicy);
                        }

                        if(mid != null && (retained.Count > 0 || expired.Count > 0))
                            return;
                    }
                }
            }
        }

        //Writes a recovery record without Mime tree structure for each updated mail.
        void WriteRecoveryRecordsForMails(List<long> mids, bool deleted = false)
        {
            // Sorts the caller's list in place, so records are written in ascending mid order.
            if(!WriteRecoveryRecords)
                return;

            mids.Sort();

            foreach(var mid in mids)
            {
                WriteRecoveryRecordForMail(mid, deleted);
            }
        }

        /// <summary>
        /// A deleted mail only gets a deletion entry by mid. Any other change reloads the mail and
        /// writes a full record, taking display strings from recipients when the oih bit is set, as
        /// wsy and wtf do.
        /// </summary>
        void WriteRecoveryRecordForMail(long mid, bool deleted = false)
        {
            if(!WriteRecoveryRecords)
                return;

            if(deleted)
            {
                wrj.wzk(mid);
            }
            else
            {
                MessageArchiveInfo mainRecord;
                age mimeRecord;
                __nab43da6ceaaea0de60174504(mid, true, bpn.wvg, out mainRecord, out mimeRecord);
                try
                {
                    string displaySubject, displayFromOrTo;
                    wur(mimeRecord, (mainRecord.oaz & (int)aqc.oih) == (int)aqc.oih, out displaySubject, out displayFromOrTo);
                    var recoveryRecord = new RecoveryRecordV2(mimeRecord, mid, mainRecord.oax, mainRecord.oaw, mainRecord.oar, mainRecord.oau, mainRecord.oav, mainRecord.oay, displaySubject, displayFromOrTo, (aqc)mainRecord.oaz);
                    wrj.wzj(recoveryRecord);
                }
                finally
                {
                    ww.ivu(ref mimeRecord);
                }
            }
        }

        // Summary:
        //     Writes a recovery record with Mime tree structure for each mail.
        public void wvc(aaa progress, bool force = false)
        {
            // Writes recovery records for every mail, range by range up to the largest mid, then
            // stores four database properties with them. It is skipped when an upgrade is pending
            // unless forced, and always when wrg is set. wuh later compares two of these stored
            // properties with the database.
            if(!force && NeedsUpgrade)
            {
                Terminal.lwx(ctz.Get(191077));
                return;
            }
            if(wrg)
            {
                Terminal.lwx(ctz.Get(191170));
                return;
            }
            Terminal.lwx(ctz.Get(191263));
            
            wve(out var messageCount, out var maxMid);

            Terminal.lwx(messageCount + ctz.Get(191328));
            
            int count = 0;
            // Each callback builds the range's records through wtn and reports the running total
            // against messageCount.
            wrj.wzo(maxMid, delegate(long fromMid, long toMid)
            {
                Terminal.lxc();
                IEnumerable<RecoveryRecordV2> records = wtn(fromMid, toMid);
                count += records.Count<RecoveryRecordV2>();
                Terminal.lwx(count + ctz.Get(316940));
                Terminal.lwy(progress.joo(count, (int)messageCount));
                return records;
            });
            wrj.wzw(delegate(PropertySet properties)
            {
                properties[ctz.Get(139988)] = __n82bc909ae86213eea74475db(ctz.Get(139988));
                properties[ctz.Get(189045)] = __n82bc909ae86213eea74475db(ctz.Get(189045));
                properties[ctz.Get(270915)] = __n82bc909ae86213eea74475db(ctz.Get(270915));
                properties[ctz.Get(190930)] = __n82bc909ae86213eea74475db(ctz.Get(190930));
            });
        }


        // Summary:
        //     Returns the greatest mid in FileGroup
        public long wvd()
        {
            // Largest mid, or 0 when the query yields null or DBNull, as it does for a group with
            // no messages.
            long result = 0L;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(191381);
                    var value = command.ExecuteScalar();
                    if(value != null && value != DBNull.Value)
                    {
                        result = Convert.ToInt64(value);
                    }
                }
                transaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Message count and largest mid from a single row; null columns or no row leave both at 0.
        /// </summary>
        public void wve(out long messageCount, out long maxMid)
        {
            messageCount = 0L;
            maxMid = 0L;
            using(var transaction = __nce3b6fb5127b588372e5fc4a(false))
            {
                using(var command = transaction.__nc1a4f5d9434a7a1bee5d4fae())
                {
                    command.CommandText = ctz.Get(191422);
                    using(var reader = command.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            messageCount = ((!reader.IsDBNull(0)) ? Convert.ToInt64(reader[0]) : 0L);
                            maxMid = ((!reader.IsDBNull(1)) ? Convert.ToInt64(reader[1]) : 0L);
                        }
                    }
                }
                transaction.Commit();
            }
        }

        public virtual bool IsFirebirdFileGroup
        {
            get
            {
                return false;
            }
        }
    }
}
