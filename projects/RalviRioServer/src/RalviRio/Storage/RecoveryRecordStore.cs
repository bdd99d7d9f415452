/*
 * Stores journal records as encrypted payloads appended to numbered files, each covering 10000
 * Mids, with a 16-byte trailer after every payload that holds the Mid and the payload's start
 * offset. Writes and removals go through StreamDispatcher, which hands out one DispatchedStream
 * per file path and makes a second caller for the same path wait until the first is disposed.
 * Reading walks a file backwards from its end, trailer by trailer, keeps the newest slice per Mid,
 * then decrypts the surviving payloads in Mid order. Compaction, repair and replacement each write
 * a prepared file next to the original and swap it in through DispatchedStream.Rename. A separate
 * encrypted properties file sits in the same directory.
 */
using dy;
using eq;
using fl;
using RalviRio.Common;
using RalviRio.Common.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using static az.ctz;

namespace RalviRio.Storage
{
  /// <summary>
  /// Data provider used to read from and write to data files containing journaling information
  /// about ongoing mail premigration processes.
  /// </summary>
  public sealed class RecoveryRecordStore
  {
    #region Constructors 

    /// <summary>
    /// Data provider used to read from and write to data files containing journaling information
    /// about ongoing mail premigration processes.
    /// </summary>
    public RecoveryRecordStore (string basePath, string encryptionKey, bool flatStorage)
    {
      if (String.IsNullOrWhiteSpace (basePath))
        throw new ArgumentException (Get (32169));
      if (String.IsNullOrWhiteSpace (encryptionKey))
        throw new ArgumentException (Get (7003));

      // Unless flatStorage is set, files live in a fixed subdirectory under basePath rather than
      // in basePath itself.
      if (!flatStorage)
        _BasePath = Path.Combine (basePath, Get (191606));
      else
        _BasePath = basePath;

      // The key must decode from Base64 to at least 32 bytes. Convert.FromBase64String throws
      // FormatException on malformed text, BlockCopy throws ArgumentException when fewer than 32
      // bytes decode, and any bytes past the 32nd are ignored.
      key = new byte[32];
      Buffer.BlockCopy (Convert.FromBase64String (encryptionKey), 0, key, 0, 32);

      // Creates the directory if it is missing and does nothing if it exists, so later GetFiles
      // calls and file opens find it.
      Directory.CreateDirectory (BasePath);
    }

    #endregion
    #region Types

    /// <summary>
    /// Dispatcher for acquiring streams to use for data access.
    /// Ensures data races are handled responsibly.
    /// </summary>
    internal sealed class StreamDispatcher
    {
      /// <summary>
      /// Maps a full file path to the DispatchedStream currently holding it. An entry lives from
      /// Dispatch until that stream's Dispose calls undispatch.
      /// </summary>
      readonly ConcurrentDictionary<string, StreamDispatcher.DispatchedStream> openStreams = 
        new ConcurrentDictionary<string, StreamDispatcher.DispatchedStream> ();

      /// <summary>
      /// Acquires a file stream to the specified <paramref name="fullName"/> and stores it 
      /// for future use. Waits until a stream already dispatched for the same file is released.
      /// </summary>
      /// <param name="allowMissingFile">
      /// Default: <c>false</c> 
      /// 
      /// If <c>true</c>, opening in Read mode does not require the file to exist.
      /// </param>
      public StreamDispatcher.DispatchedStream Dispatch (string fullName, StreamDispatcher.DispatchedStream.Direction mode, bool allowMissingFile = false)
      {
        StreamDispatcher.DispatchedStream ds = null;

        // The wait for a busy file happens outside this lock, so other Dispatch calls on this
        // dispatcher can proceed meanwhile. The lock keeps two callers from both passing the check
        // for the same path.
        while (ds == null)
        {
          StreamDispatcher.DispatchedStream dsOld = null;
          lock (this)
          {
            // A stream still registered for this path makes the caller block until its owner
            // disposes it, and then check again.
            if (!openStreams.TryGetValue (fullName, out dsOld))
            {
              // The stream is opened in the constructor, so a failure to open, such as a missing
              // file in Read mode, throws before anything is registered.
              ds = new StreamDispatcher.DispatchedStream (this, fullName, mode, allowMissingFile);
              if (!openStreams.TryAdd (fullName, ds))
                throw new Exception (Get (316977) + fullName + Get (232131));
            }
          }
          if (ds == null)
            dsOld.waitUntilReleased ();
        }
        return ds;
      }

      /// <summary>
      /// Unregister file stream. Invoked from Dispose()
      /// </summary>
      public void undispatch (StreamDispatcher.DispatchedStream ds)
      {
        StreamDispatcher.DispatchedStream dsOut;
        // Removes the entry by path, so the next Dispatch for the same file can register its own
        // stream.
        if (!openStreams.TryRemove (ds.FullName, out dsOut))
        {
          if (dsOut != null)
            throw new Exception (Get (317030) + ds.FullName + Get (232131));
        }
      }

      /// <summary>
      /// Per file dispatcher containing the unique file path and open streams for a dispatch.
      /// </summary>
      internal sealed class DispatchedStream : IDisposable
      {
        #region Types

        /// <summary>
        /// Direction of a stream.
        /// </summary>
        public enum Direction
        {
          Write = 0,
          Read = 1,
        }

        #endregion
        #region Fields and Properties

        StreamDispatcher.DispatchedStream.Direction _Mode;
        string _FullName;
        FileStream _Stream;
        StreamDispatcher _Owner;
        /// <summary>
        /// Manual-reset event that Dispose sets once to release all waiters in Dispatch. It is
        /// created unsignalled.
        /// </summary>
        public EventWaitHandle mreWaitingForRelease;
        bool _IsDisposed;
        /// <summary>
        /// Direction of the open stream.
        /// </summary>
        public StreamDispatcher.DispatchedStream.Direction Mode
        {
          get { return _Mode; }
          private set { _Mode = value; }
        }
        /// <summary>
        /// Full name to the opened file.
        /// </summary>
        public string FullName
        {
          get { return _FullName; }
          private set { _FullName = value; }
        }
        /// <summary>
        /// Acquired stream to the file in mode <see cref="Mode"/>.
        /// </summary>
        public FileStream Stream
        {
          get { return _Stream; }
          private set { _Stream = value; }
        }
        /// <summary>
        /// Dispatcher for file streams, owner of the scope of thread-safe file stream access.
        /// </summary>
        public StreamDispatcher Owner
        {
          get { return _Owner; }
          private set { _Owner = value; }
        }

        #endregion
        #region Constructors

        private DispatchedStream () { }

        /// <summary>
        /// Opens the stream to <paramref name="fullName"/> in the specified <paramref name="mode"/>.
        /// </summary>
        internal DispatchedStream (StreamDispatcher owner, string fullName, StreamDispatcher.DispatchedStream.Direction mode, 
          bool allowMissingFile = false)
        {
          FullName = fullName;
          Owner = owner;
          mreWaitingForRelease = new EventWaitHandle (false, EventResetMode.ManualReset);

          mreWaitingForRelease.Reset ();

          OpenStream (mode, allowMissingFile);
        }

        /// <summary>
        /// Requests a new mode for the current stream. If the current mode is already the specified
        /// <paramref name="modeToOpenStreamIn"/>, then the function returns immediately.
        /// </summary>
        /// <param name="allowMissingFile">
        /// Default: <c>false</c> 
        /// 
        /// If <c>false</c>, opening in Read mode fails when no file exists at <see cref="FullName"/>.
        /// </param>
        internal void OpenStream (StreamDispatcher.DispatchedStream.Direction modeToOpenStreamIn, 
          bool allowMissingFile = false)
        {
          // An open stream already in the requested mode is kept as it is, including its position.
          // Any other case closes the stream and reopens it, so a mode switch always starts from a
          // fresh stream.
          if (Stream != null)
          {
            if (modeToOpenStreamIn == Mode)
              return;
          }
          CloseStream ();
          Mode = modeToOpenStreamIn;
          if (Mode == Direction.Write)
          {
            Stream = ajl.lvx (FullName);
          }
          else
          {
            // Read mode normally requires the file to exist. With allowMissingFile,
            // FileMode.OpenOrCreate creates an empty file, which then yields no record slices.
            if (!allowMissingFile && !File.Exists (FullName))
              throw new InvalidOperationException (Get (317059) + FullName + Get (317084));

            // FileShare.None keeps other handles, in this process or another, from opening the
            // file while it is being read.
            Stream = ajl.lvz (FullName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
          }
        }

        #endregion
        #region IDisposable

        /// <summary>
        /// Closes and releases the open stream. Signals its availability and removes the dispatch 
        /// from the global StreamDispatcher.
        /// </summary>
        public void Dispose ()
        {
          // Repeated calls do nothing, including the call from the finalizer after an explicit
          // Dispose.
          if (!IsDisposed)
          {
            try
            {
              CloseStream ();
            }
            finally
            {
              // Runs even when closing the stream throws, so the path never stays registered and
              // never blocks later Dispatch calls forever.
              Owner.undispatch (this);
              IsDisposed = true;
            }
            // Signalled only after undispatch, so a thread woken in Dispatch finds the path
            // already unregistered when it calls TryAdd.
            mreWaitingForRelease.Set ();
            mreWaitingForRelease.Dispose ();
          }
        }
        ~DispatchedStream ()
        {
          Dispose ();
        }
        /// <summary>
        /// Status whether this instance has been disposed.
        /// </summary>
        public bool IsDisposed
        {
          get { return _IsDisposed; }
          private set { _IsDisposed = value; }
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Leaves Stream null, which OpenStream treats as needing a fresh open whatever the current
        /// Mode.
        /// </summary>
        private void CloseStream ()
        {
          if (Stream != null)
          {
            Stream.Dispose ();
            Stream = null;
          }
        }

        /// <summary>
        /// Blocks the current thread until Dispose() has been invoked.
        /// 
        /// Warning: This method will produce a deadlock if you try to invoke it by the same thread 
        /// that has invoked Dispose(). This method should not be made public, since it is intended
        /// to only be used to wait for release of a stream that some different thread opened.
        /// 
        /// If the EventWaitHandle is already disposed, ObjectDisposedException will
        /// be swallowed.
        /// </summary>
        internal void waitUntilReleased ()
        {
          try
          {
            mreWaitingForRelease.WaitOne (Timeout.Infinite);
          }
          catch (System.ObjectDisposedException)
          {
          }
        }

        /// <summary>
        /// Replaces the file at <see cref="FullName"/> with the file at dstFullName.
        /// </summary>
        internal void Rename (string dstFullName)
        {
          // The stream must be closed before the file under it can be moved. Afterwards Stream
          // stays null until OpenStream is called again.
          CloseStream ();
          string temporaryMovingPath = FullName + Get (64388);
          try
          {
            // First the current file is moved to a temporary path next to it, then the prepared
            // file at dstFullName is moved onto FullName.
            ajl.lvu (FullName, temporaryMovingPath);
            ajl.lvu (dstFullName, FullName);
          }
          catch (Exception ex)
          {
            DebugLog.hbm (Get (317117) + FullName + Get (64438), ex);
            throw;
          }
          finally
          {
            // When a file ends up at FullName, both the temporary path holding the old file and
            // dstFullName are passed to ajl.lvt. When no file is there, only a log entry is
            // written and the temporary path is left in place.
            if (File.Exists (FullName))
            {
              ajl.lvt (temporaryMovingPath);
              ajl.lvt (dstFullName);
            }
            else
            {
              DebugLog.hbl (Get (317166) + FullName + Get (64504));
            }
          }
        }

        #endregion
      }
    }

    /// <summary>
    /// Slice of a data record, including an offset (Stream Position) and its length.
    /// </summary>
    private struct StreamSlice
    {
      /// <summary>
      /// Offset is the absolute stream position where the payload starts. Length counts payload
      /// bytes only, without the 16-byte trailer that follows.
      /// </summary>
      public readonly long Offset, Length;
      public StreamSlice (long offset, long length)
      {
        Offset = offset;
        Length = length;
      }
      /// <summary>
      /// Returns whether the record holds a payload of more than 16 bytes.
      /// Removal records have an empty payload.
      /// </summary>
      public bool IsValid ()
      {
        // A removal record's trailer points at its own start, so its Length is 0. Any payload of
        // 16 bytes or fewer is treated the same way and is dropped by readers and by compaction.
        return Length > 16;
      }
    }

    #endregion
    #region Fields and Constants

    /// <summary>
    /// Directory containing the record files.
    /// </summary>
    public string BasePath
    {
      get { return _BasePath; }
    }

    /// <summary>
    /// The first 32 bytes of the decoded key text, used for every record payload and for the
    /// properties file.
    /// </summary>
    readonly byte[] key;

    readonly string _BasePath;

    /// <summary>
    /// One dispatcher per store instance. Two store instances on the same directory do not
    /// coordinate through it.
    /// </summary>
    readonly StreamDispatcher streamDispatcher = new StreamDispatcher ();

    /// <summary>
    /// Size above which a file is compacted after writing to it.
    /// </summary>
    public static int AimedMaxFileLength
    {
      get { return aimedMaxFileLength; }
      private set { aimedMaxFileLength = value; }
    }
    static int aimedMaxFileLength = 33554432; // 32 MiB

    /// <summary>
    /// Number of Mids stored per file.
    /// </summary>
    public static long MidsPerFile
    {
      // Fixes the file layout: file n holds Mids (n-1)*10000 through n*10000-1, as computed in
      // getFullName and getSessionFileNamesFrom.
      get { return 10000; }
    }

    #endregion
    #region Custom Methods
    #region Write
    
    /// <summary>
    /// Appends a <see cref="RecoveryRecordV2"/> to the file of its Mid.
    /// </summary>
    public void write (RecoveryRecordV2 recoveryRecord)
    {
      if (recoveryRecord == null) throw new ArgumentNullException (Get (191619));
      using (var caesar = Aes.Create ())
      {
        // The file is chosen from the Mid alone, so every version and removal of one Mid lands in
        // the same file.
        string fullName = getFullName (recoveryRecord.Mid);
        using (var ds = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Write))
        {
          long endOfRecord = write (ds, recoveryRecord, caesar);
          // Compaction runs while the Write dispatch is still held, so no other caller can touch
          // the file between the append and the size check.
          testWriteTargetLength (ds, endOfRecord);
        }
      }
    }
    
    /// <summary>
    /// Writes a <see cref="RecoveryRecordV2"/> into the open <paramref name="ds"/> stream.
    /// </summary>
    private long write (StreamDispatcher.DispatchedStream ds, RecoveryRecordV2 recoveryRecord, Aes caesar)
    {
      // The record's start is taken as the current file length, the position where the appended
      // bytes begin. This value ends up in the trailer.
      long offset = ds.Stream.Length;
      using (MemoryStream dsV = new MemoryStream ())
      using (var crWr = fl.boz.wnw (dsV, key, caesar))
      {
        using (var writer = new BinaryWriter (crWr, System.Text.Encoding.UTF8, true))
        {
          recoveryRecord.xed (writer);
          writer.Flush ();
        }
        crWr.kmg ();

        // The trailer follows the encrypted payload in the same buffer, so payload and trailer
        // reach the file in one copy. For example, a 48-byte payload at offset 1000 occupies
        // 1000..1047, and its trailer occupies 1048..1063.
        WriteStreamPart (dsV, recoveryRecord.Mid, offset);

        // Copy newly created data to destination stream (and reset the read stream)

        dsV.Position = 0;
        xa.ixq (dsV, ds.Stream);
        // The new length is where the next record would start, and it is what
        // testWriteTargetLength compares against AimedMaxFileLength.
        return ds.Stream.Length;
      }
    }

    /// <summary>
    /// Internal help method that writes the Mid and the record offset into the data record.
    /// </summary>
    static void WriteStreamPart (Stream ds, long mid, long offset)
    {
      // Trailer layout is 8 bytes of Mid followed by 8 bytes of offset, both in BitConverter's
      // machine byte order. readRecordHeaderSlice reads them back in the same order.
      byte[] mid128 = BitConverter.GetBytes (mid);
      ds.Write (mid128, 0, 8);
      mid128 = BitConverter.GetBytes (offset);
      ds.Write (mid128, 0, 8);
    }

    #endregion
    #region Delete

    /// <summary>
    /// Deletes a <see cref="RecoveryRecordV2"/> by appending a remove record with an empty payload.
    /// </summary>
    public void delete (long mid)
    {
      string fullName = getFullName(mid);
      using (var ds = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Write))
      {
        long endOfRecord = delete (ds, mid);
        testWriteTargetLength (ds, endOfRecord);
      }
    }
    
    /// <summary>
    /// Internal function to remove a record - writes a record trailer without payload.
    /// </summary>
    static long delete (StreamDispatcher.DispatchedStream ds, long mid)
    {
      long beginOfRecord = ds.Stream.Length;

      // The trailer's offset equals its own position, so readRecordHeaderSlice computes a payload
      // length of 0, which marks the Mid as removed.
      WriteStreamPart (ds.Stream, mid, beginOfRecord);

      return ds.Stream.Length;
    }

    /// <summary>
    /// Gets a list of log files that can contain recovery records within that session. They're
    /// specified as the simple ascending file name list.
    /// </summary>
    public List<FileInfo> getSessionFileNames ()
    {
      // Only files whose name without extension parses as uint are kept. They are sorted by that
      // number, so file 10 comes after file 9 rather than after file 1.
      return new DirectoryInfo (BasePath)
        .GetFiles (Get (142637), SearchOption.TopDirectoryOnly)
        .Where (fi => uint.TryParse (Path.GetFileNameWithoutExtension (fi.Name), out uint parsedUint))
        .OrderBy (fi => uint.Parse (Path.GetFileNameWithoutExtension (fi.Name)))
        .ToList ();
    }

    /// <summary>
    /// Gets an enumerable list of log files that can contain recovery records from the specified mid range.
    /// </summary>
    public IEnumerable<FileInfo> getSessionFileNamesFrom (long firstMid, long lastMid)
    {
      // Because this method is an iterator, the check runs on the first MoveNext rather than at
      // the call.
      if (firstMid > lastMid)
        throw new InvalidOperationException (Get (317199));

      foreach (FileInfo fi in getSessionFileNames ())
      {
        int fileNumericName;
        // Names that parsed as uint but exceed Int32 are skipped here.
        if (!Int32.TryParse (Path.GetFileNameWithoutExtension (fi.Name), out fileNumericName))
          continue;

        // Example: file 3 covers Mids 20000 to 29999. A request for 15000..25000 keeps files 2 and
        // 3 and skips file 1.
        long fileMinMid = (fileNumericName - 1) * MidsPerFile;
        long fileMaxMid = fileNumericName * MidsPerFile - 1;

        if (fileMaxMid < firstMid || fileMinMid > lastMid)
          continue;

        yield return fi;
      }
    }
    #endregion Delete
    #region Read
    /// <summary>
    /// Receives the message and the name of a file that could not be read.
    /// </summary>
    public delegate void FReadStatistics (string message, string fileName);

    /// <summary>
    /// Reads journal files in session folder and returns all journalling events of all
    /// different types in <see cref="RecoveryRecordV2"/> format.
    /// </summary>
    /// <param name="onReadStatistics">
    /// Receives statistics about broken files that couldn’t be read from properly.
    /// </param>
    public void read (bool readDiscardedRecordToo, FReadStatistics onReadStatistics, FReadReturnCandidate onReturnCandidate)
    {
      using (var caesar = Aes.Create ())
      {
        foreach (FileInfo recoveryFile in getSessionFileNames ())
        {
          IEnumerable<RecoveryRecordV2> recoveryRecords = null;
          try
          {
            // read(string, ...) returns a list it has already filled, so decryption and format
            // errors in this file surface here. The file is skipped after the callback, and
            // records from other files are still delivered.
            recoveryRecords = read (recoveryFile.FullName, readDiscardedRecordToo, caesar);
          }
          catch (Exception ex)
          {
            if (onReadStatistics != null)
              onReadStatistics (ex.Message, recoveryFile.Name);
            continue;
          }

          // Records of one file reach onReturnCandidate only after that whole file has been read.
          foreach (var rr in recoveryRecords)
          {
            if (onReturnCandidate != null)
              onReturnCandidate (rr);
          }
        }
      }
    }

    /// <summary>
    /// Delegate that returns a recovery record
    /// </summary>
    public delegate void FReadReturnCandidate (RecoveryRecordV2 recoveryRecords);

    /// <summary>
    /// Reads journal files of a particular Mid range and returns all journalling events of all
    /// different types in <see cref="RecoveryRecordV2"/> format.
    /// </summary>
    /// <param name="firstMid">
    /// Lowest ‚Prototype message id‘ to get recovery records for
    /// </param>
    /// <param name="lastMid">
    /// Highest ‚Prototype message id‘ to get recovery records for
    /// </param>
    public IEnumerable<RecoveryRecordV2> read (long firstMid, long lastMid, bool readDiscardedRecordToo)
    {
      // Because this method is an iterator, nothing is read until enumeration starts, and the Aes
      // instance lives until enumeration ends or is abandoned. Each file is fully read and
      // released before its first record is yielded.
      using (var caesar = Aes.Create ())
      {
        foreach (var recoveryFile in getSessionFileNamesFrom (firstMid, lastMid))
        {
          foreach (var rr in read (recoveryFile.FullName, readDiscardedRecordToo, caesar))
          {
            // A file covers 10000 Mids, so records outside the requested range are dropped one by
            // one.
            if (firstMid > rr.Mid || rr.Mid > lastMid)
              continue;
            yield return rr;
          }
        }
      }
    }

    /// <summary>
    /// Reads journal recovery records.
    /// </summary>
    IEnumerable<RecoveryRecordV2> read (string fullName, bool readDiscardedRecordToo, Aes caesar)
    {
      using (var ds = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Read))
      {
        // Returning from inside the using works only because the callee builds a complete list. A
        // lazy sequence here would be read after the stream is disposed.
        return read (ds, readDiscardedRecordToo, caesar);
      }
    }

    /// <summary>
    /// Reads the valid journal recovery records of an open file, ordered by Mid.
    /// </summary>
    IEnumerable<RecoveryRecordV2> read (StreamDispatcher.DispatchedStream ds, bool readDiscardedRecordToo, Aes caesar)
    {
      var retInRecovery = new List<RecoveryRecordV2> ();

      // Slices are keyed by Mid, so each Mid yields at most one record. Removal markers and
      // payloads of 16 bytes or fewer are dropped by IsValid.
      foreach (var kvp in getDataRecordSlices (ds, readDiscardedRecordToo).Where(s => s.Value.IsValid()).OrderBy(s => s.Key))
      {
        // Positions the file stream at the payload start. The wrapper that follows gets the
        // payload length from the slice.
        ds.Stream.Position = kvp.Value.Offset;
        using (var dR = new ahy (ds.Stream, kvp.Value.Length))
        using(var crRd = fl.boz.wny (dR, key, caesar))
        using (var reader = new BinaryReader (crRd, System.Text.Encoding.UTF8, true))
        {
          try
          {
            retInRecovery.Add (RecoveryRecordV2.xee (reader));
          }
          catch (Exception ex)
          {
            // Wraps any per-record failure with the file's path, so the read(bool, ...) overload
            // can report which file failed.
            throw new Exception (Get (191640) + ds.FullName, ex);
          }
        }
      }

      return retInRecovery;
    }

    #endregion
    #region Replace

    public delegate IEnumerable<RecoveryRecordV2> FGenerateRecordsInMidRange (long firstMid, long lastMid);

    /// <summary>
    /// Replaces all Mid records. I.e. for every file up to <paramref name="maxOfWholeRange"/> writes
    /// the records generated for its Mid range into a new file and switches over to it at the end.
    /// </summary>
    public void refactor (long maxOfWholeRange, FGenerateRecordsInMidRange onGenerateCandidatesInRange)
    {
      // Example: maxOfWholeRange 25000 gives 25000/10000+1 = 3 steps, with ranges 0..9999,
      // 10000..19999 and 20000..29999, which are files 1 to 3.
      int stepsStored = Convert.ToInt32 (maxOfWholeRange / MidsPerFile) + 1;

      foreach (var range in Enumerable.Range (0, stepsStored).Select (step =>
        Tuple.Create (step * MidsPerFile, (step + 1) * MidsPerFile - 1)))
      {
        // The generator is called for each range just before that file is rewritten.
        refactor (range.Item1, range.Item2, 
          onGenerateCandidatesInRange != null ? onGenerateCandidatesInRange (range.Item1, range.Item2) : null);
      }
    }

    void refactor (long firstMid, long lastMid, IEnumerable<RecoveryRecordV2> newRecords)
    {
      string fullName = this.getFullName (firstMid);
      string fullNameSecond = this.getFullName (lastMid);
      // Guards against a range that spans two files. Ranges built by the public refactor always
      // map to one file.
      if (!fullName.Equals (fullNameSecond, StringComparison.InvariantCultureIgnoreCase))
        throw new InvalidOperationException (Get (191665));

      using (var caesar = Aes.Create ())
      {
        // Receives acquired streams
        using (var dsR = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Read, true))
        {
          string preparedFullName = fullName + Get (191762);
          ajl.lvt (preparedFullName);

          // The using covers only the foreach, so the prepared file's stream is closed and
          // unregistered before Rename moves it.
          using (var dsW = streamDispatcher.Dispatch (preparedFullName, StreamDispatcher.DispatchedStream.Direction.Write))
          foreach (var rW in newRecords ?? Enumerable.Empty<RecoveryRecordV2> ())
          {
            write (dsW, rW, caesar);
          }

          // The old file's contents are never read. The file is replaced wholesale by the
          // generated records.
          dsR.Rename (preparedFullName);
        }
      }
    }

    #endregion
    #region Repair

    /// <summary>
    /// Performs a thorough repair on the database.
    /// </summary>
    /// <param name="resultReport">
    /// Receives progress information about all files in database.
    /// </param>
    public void repairAll (FProgressReport resultReport)
    {
      var recoveryFiles = getSessionFileNames ();
      for (int ix = 0; ix < recoveryFiles.Count; ix++)
      {
        var recoveryFile = recoveryFiles[ix];
        try
        {
          // A failure in one file is logged and reported without stopping the loop over the
          // remaining files.
          repairOneFileKeepUnique (recoveryFile.FullName);
        }
        catch (Exception ex)
        {
          DebugLog.hbn (Get (191771), ex, Get (191800), 295);
          if (resultReport != null)
            resultReport (Get (191813) + recoveryFile.FullName + Get (191850), ix, recoveryFiles.Count, true);
          continue;
        }

        // Runs only for files that were repaired without an exception.
        if (resultReport != null)
          resultReport (Get (191895) + recoveryFile.FullName + Get (11637), ix, recoveryFiles.Count, false);
      }
    }

    /// <summary>
    /// Removes duplicates from the specified <paramref name="fullName"/>.
    /// </summary>
    void repairOneFileKeepUnique (string fullName)
    {
      using (var ds = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Read))
      {
        // Passing false makes the newest entry per Mid win, so a removed Mid has a 0-length slice
        // that IsValid drops below.
        var slices = getDataRecordSlices (ds, false);

        string preparedFullName = fullName + Get (191762);

        // Unlike refactoreOneFile, this opens the prepared file through ajl.lvy outside the
        // dispatcher and copies payloads without a decryption check.
        using (var dsW = ajl.lvy (preparedFullName))
        {
          foreach (var kvp in slices.Where (s => s.Value.IsValid()).OrderBy (s => s.Key))
          {
            long posNew = dsW.Position;
            ds.Stream.Position = kvp.Value.Offset;
            xa.ixt (ds.Stream, dsW, kvp.Value.Length);
            // The trailer is rebuilt with the new position, because the payload's offset in the
            // compacted file differs from its original one.
            WriteStreamPart (dsW, kvp.Key, posNew);
          }
        }

        // dsW is already closed here because its using block has ended.
        ds.Rename (preparedFullName);
      }
    }

    #endregion
    #region Split

    /// <summary>
    /// Compacts the file if it has grown beyond <see cref="AimedMaxFileLength"/>.
    /// </summary>
    void testWriteTargetLength (StreamDispatcher.DispatchedStream ds, long endOfRecord)
    {
      // Example: an append that brings the file to 33554500 bytes exceeds 33554432 and triggers
      // compaction. Reaching exactly 33554432 does not.
      if (endOfRecord > AimedMaxFileLength)
      {
        DebugLog.hbj (Get (191916) + ds.FullName + Get (9607));

        // The same dispatched stream is switched to Read, so compaction runs under the Write
        // dispatch already held. A second Dispatch on this path would wait on itself.
        ds.OpenStream (StreamDispatcher.DispatchedStream.Direction.Read, true);
        using (Aes caesar = Aes.Create ())
        {
          refactoreOneFile (ds, caesar);
        }
        // Rename inside the compaction closed the stream, so this reopens the replaced file in
        // Write mode.
        ds.OpenStream (StreamDispatcher.DispatchedStream.Direction.Write, true);
      }
    }

    /// <summary>
    /// Delegate for reporting progress on processing all files. 
    /// </summary>
    /// <param name="hasError">
    /// Boolean flag reported together with the step.
    /// </param>
    public delegate void FProgressReport (string terminalMessage, int currentStep,
      int stepCount, bool hasError);

    /// <summary>
    /// Performs a thorough refactore on the database.
    /// </summary>
    /// <param name="resultReport">
    /// Receives progress information about all files in database.
    /// </param>
    public void refactoreAll (FProgressReport resultReport)
    {
      var recoveryFiles = getSessionFileNames ();
      using (var caesar = Aes.Create ())
      {
        for (int ix = 0; ix < recoveryFiles.Count; ix++)
        {
          var recoveryFile = recoveryFiles[ix];
          try
          {
            var w = System.Diagnostics.Stopwatch.StartNew ();
            // Each file is timed on its own, and the elapsed milliseconds go into the progress
            // message.
            refactoreOneFile (recoveryFile.FullName, caesar);
            w.Stop ();
            if (resultReport != null)
              resultReport (String.Format (Get (191945), recoveryFile.FullName, w.ElapsedMilliseconds),
                ix, recoveryFiles.Count, false);
          }
          catch (Exception ex)
          {
            DebugLog.hbn (Get (191771), ex, Get (191986), 354);
            if (resultReport != null)
              resultReport (Get (191999) + recoveryFile.FullName + Get (192036), ix, recoveryFiles.Count, true);
          }
        }
      }
    }

    void refactoreOneFile (string fullName, Aes caesar)
    {
      // Opens in Read mode without allowMissingFile, so a file deleted since it was listed throws
      // and is reported by refactoreAll.
      using (var ds = streamDispatcher.Dispatch (fullName, StreamDispatcher.DispatchedStream.Direction.Read))
      {
        refactoreOneFile (ds, caesar);
      }
    }

    /// <summary>
    /// Removes duplicates and removed records from the file opened by <paramref name="ds"/>.
    /// </summary>
    void refactoreOneFile (StreamDispatcher.DispatchedStream ds, Aes caesar)
    {
      string preparedFullName = ds.FullName + Get (191762);
      ajl.lvt (preparedFullName);
      
      // Built with false, so only the newest entry per Mid is kept and removed Mids drop out at
      // IsValid.
      var slices = getDataRecordSlices (ds, false);

      using (var dsW = streamDispatcher.Dispatch (preparedFullName, StreamDispatcher.DispatchedStream.Direction.Write))
      {
        foreach (var kvp in slices.Where (s => s.Value.IsValid()).OrderBy (s => s.Key))
        {
          // Captured before the copy, as the start offset that the rebuilt trailer will carry.
          long posNew = dsW.Stream.Position;
          // Decrypts the slice as a check. A slice that cannot be read throws here, and the
          // original file stays in place because Rename is never reached.
          repairOneFileKeepUnique (ds.Stream, kvp, caesar);
          // The check moved the stream position, so it is reset to the payload start before the
          // encrypted bytes are copied unchanged.
          ds.Stream.Position = kvp.Value.Offset;
          xa.ixt (ds.Stream, dsW.Stream, kvp.Value.Length);
          // Example: Mids 5 and 7 with 48- and 32-byte payloads become payload 0..47, trailer (5,
          // 0) at 48..63, payload 64..95 and trailer (7, 64) at 96..111.
          WriteStreamPart (dsW.Stream, kvp.Key, posNew);
        }
      }

      // Called after dsW's using block has closed the prepared file. Rename closes ds.Stream as
      // part of the swap.
      ds.Rename (preparedFullName);
    }

    /// <summary>
    /// Reads and decrypts the slice to make sure it can be read.
    /// </summary>
    void repairOneFileKeepUnique (FileStream sourceStream, KeyValuePair<long, StreamSlice> kvp, Aes caesar)
    {
      sourceStream.Position = kvp.Value.Offset;
      using (var dSlice = new ahy (sourceStream, kvp.Value.Length))
      using (Stream cryptoStream = fl.boz.wny (dSlice, key, caesar))
      using (StreamReader streamReader = new StreamReader(cryptoStream, System.Text.Encoding.UTF8))
      {
        // The text is discarded. Only reading to the end matters, since that drives decryption
        // through the whole payload.
        streamReader.ReadToEnd ();
      }
    }

    #endregion
    #region Properties File

    /// <summary>
    /// Reads the stored properties, lets <paramref name="onUpdate"/> change them and stores them encrypted.
    /// </summary>
    public void updateProperties (Action<PropertySet> onUpdate)
    {
      if (onUpdate == null) throw new ArgumentNullException (Get (192118));
      // Read-modify-write: the callback sees the stored values, and anything it does not change is
      // written back as it was.
      PropertySet properties = readProperties ();
      onUpdate (properties);
      // FileMode.Create truncates any existing properties file, so the whole set is rewritten each
      // time. This file is not opened through the dispatcher.
      using (Stream source = xa.iye (properties.omz ()))
      using (FileStream target = ajl.lvz (Path.Combine (BasePath, Get (142646)), FileMode.Create, FileAccess.Write, FileShare.None))
      using (var crWr = fl.boz.wnw (target, key, null))
      {
        xa.ixq (source, crWr);
        crWr.kmg ();
      }
    }

    /// <summary>
    /// Reads the stored properties. Returns an empty set if none are stored.
    /// </summary>
    public PropertySet readProperties ()
    {
      string fullName = Path.Combine (BasePath, Get (142646));
      // A missing properties file is not an error: callers get an empty set, and the first
      // updateProperties call creates the file.
      if (!File.Exists (fullName))
        return new PropertySet ();

      using (FileStream source = ajl.lvv (fullName))
      using (var crRd = fl.boz.wny (source, key, null))
      using (var ms = new MemoryStream ())
      {
        // The decrypted content is buffered in memory and then read as text from the start.
        xa.ixq (crRd, ms);
        ms.Position = 0;
        using (var reader = new StreamReader (ms))
        {
          return PropertySet.omy (reader.ReadToEnd ());
        }
      }
    }

    #endregion
    #region Internal Helpers

    /// <summary>
    /// Builds a path with base directory and the file searched.
    /// </summary>
    public string getFullName (long mid)
    {
      // Example: Mid 25000 gives 25000/10000+1 = 3, the file whose range getSessionFileNamesFrom
      // computes as 20000..29999. Mid 9999 gives file 1 and Mid 10000 gives file 2.
      return Path.Combine (BasePath, string.Format (Get (192109), (mid / MidsPerFile + 1)));
    }

    /// <summary>
    /// Gets all data record slices from the specified opened (by <param name="ds"/>) <see cref="FileStream"/>.
    /// </summary>
    Dictionary<long, StreamSlice> getDataRecordSlices (StreamDispatcher.DispatchedStream ds, bool readDiscardedRecordToo)
    {
      var ret = new Dictionary<long, StreamSlice>();

      // Scanning starts at the end and moves backwards, so the first slice met for a Mid is its
      // most recent append.
      ds.Stream.Seek (0, SeekOrigin.End);
      long mid;
      StreamSlice? streamSlice0;
      while (readRecordHeaderSlice (ds, out mid, out streamSlice0))
      {
        // Older entries for a Mid already seen are skipped, so duplicates resolve to the newest
        // write.
        if (!ret.ContainsKey (mid))
        {
          // Example: Mid 42 is written and later removed, and scanning backwards meets the
          // 0-length removal first. With readDiscardedRecordToo false, the removal is stored and
          // readers drop it through IsValid, so Mid 42 disappears. With true, it is skipped and
          // the scan goes on to store the older payload, so Mid 42 is returned.
          if (!readDiscardedRecordToo || streamSlice0.Value.IsValid ())
            ret.Add (mid, streamSlice0.Value);
        }

        // Jumping to the payload start puts the position right after the previous record's
        // trailer, ready for the next backwards read.
        ds.Stream.Position = streamSlice0.Value.Offset;
      }

      return ret;
    }

    /// <summary>
    /// Reads <paramref name="mid"/> and the slice. Reads in reverse order with dataStream.Position seeking 16 bytes back. Hence, the stream position will be changed if the return value is <c>true</c>.
    /// </summary>
    /// <returns><c>True</c> if the slice has been created.</returns>
    static bool readRecordHeaderSlice (StreamDispatcher.DispatchedStream ds, out long mid, out StreamSlice? streamSlice)
    {
      mid = 0;
      streamSlice = null;
      // The scan stops once the position is 16 or less, which includes reaching offset 0. A file
      // consisting only of one 16-byte removal trailer therefore yields no slices.
      if (ds.Stream.Position <= 16)
        return false;

      long pos = ds.Stream.Position - 16;
      ds.Stream.Position = pos;

      byte[] mid128 = new byte[16];
      ds.Stream.Read (mid128, 0, 16);
      mid = BitConverter.ToInt64 (mid128, 0);
      long offset = BitConverter.ToInt64 (mid128, 8);
      // Payload length is the distance from the payload start to the trailer: a trailer at 1048
      // with offset 1000 gives a 48-byte slice.
      streamSlice = new StreamSlice (offset, pos - offset);
      return true;
    }

    #endregion
    #endregion
  }
}
