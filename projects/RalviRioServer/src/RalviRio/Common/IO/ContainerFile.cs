/*
 * Stores up to 1024 variable-length entries in one file and reads them back by slot index. The
 * file starts with a fixed signature, then a table of 1024 Int64 offsets in which -1 marks an
 * unused slot, then the entry data from DataOffset onward. Each entry is an entry marker, an Int64
 * length and the data bytes. OpenStream creates this layout for an empty writable file or
 * validates and loads it otherwise, and WriteEntry writes an entry's data before it updates the
 * table. Compact copies the kept entries into a temporary container and swaps it in for the
 * original, so every slot number stays the same.
 */
using System;
using System.IO;
using System.Text;

#pragma warning disable 1591

namespace RalviRio.Common.IO
{
    /// <summary>
    /// Represents A File that can contain multiple other files and data or that is part of a greater file.
    /// </summary>
    public class ContainerFile : IDisposable
    {
        #region Instance Fields

        // start of the entry data area behind the header and the index table
        private const long DataOffset = 8214;

        /// <summary>
        /// Signature written at the start of every container; a file that does not begin with these
        /// bytes is rejected.
        /// </summary>
        private byte[] signature = Encoding.ASCII.GetBytes("RalviRio Data");
        /// <summary>
        /// Marker written before every entry and checked before reading one, so a wrong offset
        /// fails with ContainerFileException and never returns unrelated bytes.
        /// </summary>
        private byte[] entryMarker = Encoding.ASCII.GetBytes("ENTRY-DATA");
        private string path;
        /// <summary>
        /// Once WriteEntry or Compact needs to write, this becomes true for good and the file is
        /// reopened for writing.
        /// </summary>
        private bool write;
        private FileStream stream;

        /// <summary>
        /// In-memory copy of the table on disk; slots are filled in order from 0, so the first -1
        /// ends the used range.
        /// </summary>
        private long[] indexEntries;
        private object tag;
        private volatile bool isDisposed;

        #endregion

        #region Public Instance Constructors

        public ContainerFile(string path, bool write)
        {
            this.path = path;
            this.write = write;
            // Opening in the constructor means an invalid or unreadable file throws before the
            // caller gets an object.
            OpenStream();
        }

        private void OpenStream()
        {
            // Any previous stream is closed first, so reopening for write does not keep two
            // handles on the file.
            UIHelpers.SafeDispose(ref stream);

            try
            {
                if (write)
                {
                    stream = InstalledFileProvider.OpenWrite(path);
                }
                else
                {
                    stream = InstalledFileProvider.OpenReadOnly(path);
                }

                byte[] signatureCheck;
                signatureCheck = new byte[signature.Length];
                // A zero-byte read on a writable stream means a new empty file, which gets the
                // signature and a table of free slots. An empty file opened read-only falls
                // through to the check below and fails, because the zero-filled buffer does not
                // match the signature.
                if (stream.Read(signatureCheck, 0, signature.Length) == 0 && write)
                {
                    stream.Write(signature, 0, signature.Length);
                    InitializeNewIndex();
                    UpdateIndexTable();
                }
                else
                {
                    //check if the input file is a regular file
                    for (int i = 0; i < signature.Length; i++)
                    {
                        if (signatureCheck[i] != signature[i])
                        {
                            throw new ContainerFileException(path);
                        }
                    }
                    
                    // Loads all 1024 offsets; a file too short to hold the table throws
                    // ContainerFileException.
                    ReadIndexTable();
                }
            }
            catch
            {
                // On any failure the half-open stream is released before the exception propagates,
                // so a failed open holds no file handle.
                UIHelpers.SafeDispose(ref stream);
                throw;
            }
        }
        #endregion

        #region IDisposable Implementations
        public void Dispose()
        {
            // Disposed is raised only while a stream is open, so a second Dispose call does not
            // raise it again.
            if (stream != null)
            {
                UIHelpers.SafeDispose(ref stream);
                EventHandler handler = Disposed;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }

            // The field is volatile, so IsDisposed sees the latest value when read from another
            // thread.
            isDisposed = true;
            GC.SuppressFinalize(this);
        }

        public event EventHandler Disposed;

        public bool IsDisposed
        {
            get { return isDisposed; }
        }
        #endregion



        #region Public Instance Properties

        public string Path
        {
            get { return path; }
        }

        public Object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        #endregion

        #region Instance Methods

        private void InitializeNewIndex()
        {
            indexEntries = new long[ 1024 ];
            // -1 marks a free slot; 0 cannot serve as the marker because it is a valid offset, the
            // position of the first entry.
            for ( int i = 0; i < 1024; ++i )
            {
                indexEntries[i] = -1;
            }
        }

        private void UpdateIndexTable()
        {
            // The table always starts right after the signature and is rewritten in full.
            stream.Seek(signature.Length, SeekOrigin.Begin);
            // The writer is not disposed, because disposing a BinaryWriter closes the stream it
            // writes to.
            BinaryWriter bw = new BinaryWriter(stream);
            foreach (long entry in indexEntries)
            {
                bw.Write(entry);
            }
        }

        private void ReadIndexTable()
        {
            try
            {
                stream.Seek(signature.Length, SeekOrigin.Begin);
                BinaryReader reader = new BinaryReader(stream);
                indexEntries      = new long[1024];
                for (int i = 0; i < indexEntries.Length; i++)
                {
                    indexEntries[i] = reader.ReadInt64();
                }
            }
            catch (EndOfStreamException)
            {
                throw new ContainerFileException(path);
            }
        }

        public void ReadEntry(int index, StreamDelegate d)
        {
            // A free slot counts as out of range for reading, unlike GetEntryLength, which returns
            // -1 for it.
            if (index < 0 || index >= 1024 || indexEntries[index] < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            long offset = indexEntries[index];

            //read to the end of the table plus the offset
            stream.Seek(DataOffset + offset, SeekOrigin.Begin);
            CheckHeader(stream, entryMarker);

            // The length is the byte count WriteEntry stored; SegmentStream gets it together with
            // the stream, which now sits on the first data byte.
            long length = new BinaryReader(stream).ReadInt64();
            using (SegmentStream ps = new SegmentStream(stream, length))
            {
                // The delegate has to finish with the stream during the call, because the partial
                // stream is disposed right after it returns.
                d(ps);
            }
        }

        public long GetEntryLength(int index)
        {
            if (index < 0 || index >= 1024)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            // -1 means a free slot, which differs from 0, an entry added without data such as
            // Compact writes for dropped entries.
            if (indexEntries[index] < 0)
            {
                return -1;
            }
            long pos = indexEntries[index];
            stream.Seek(DataOffset + pos, SeekOrigin.Begin);
            CheckHeader(stream, entryMarker);
            return new BinaryReader(stream).ReadInt64();
        }

        public int WriteEntry(StreamDelegate d)
        {
            // A read-only container reopens itself for writing, which also reloads the table from
            // disk.
            if (!write)
            {
                write = true;
                OpenStream();
            }

            int firstFree = 1023;
            
            //find the index
            int index;
            // Finds the first free slot and leaves firstFree one below it: with slots 0 to 2 used,
            // firstFree is 2 and free is 3. If no slot is free, firstFree stays 1023, free becomes
            // 1024 and the call throws.
            for (index = 0; index < 1024; ++index)
            {
                if (indexEntries[index] == -1)
                {
                    firstFree = index - 1;
                    break;
                }
            }

            int free = firstFree + 1;
            if (free >= 1024)
            {
                throw new InvalidOperationException("The index table is full.");
            }

            // offset of the new entry behind the existing data
            long offset = 0;
            // The first entry starts at offset 0; later ones go at the end of the file, measured
            // from DataOffset, so a file of DataOffset plus 500 bytes puts the new entry at offset
            // 500.
            if (free > 0)
            {
                offset = stream.Length - DataOffset; 
            }

            stream.Seek(DataOffset + offset, SeekOrigin.Begin);
            stream.Write(entryMarker, 0, entryMarker.Length);

            //alloc the length
            new BinaryWriter(stream).Write((long)0);
            // The delegate's writes go through the counting stream and land after the placeholder
            // length; afterwards its BytesWritten supplies the real length.
            using (SizeStream countingStream = new SizeStream(stream))
            {
                d(countingStream);
                // Seeks back past the entry marker to overwrite the placeholder length.
                stream.Seek(DataOffset + offset + entryMarker.Length, SeekOrigin.Begin);

                new BinaryWriter(stream).Write(countingStream.BytesWritten);

                stream.Flush();

                // The slot is filled only after the data and length are written, so a failure
                // inside the delegate leaves the slot free and the partial bytes unreferenced.
                indexEntries[free] = offset;
                UpdateIndexTable();
                stream.Flush();
            }
            
            return free;
        }
        
        public int EntryCount
        {
            get
            {
                // Counts used slots by finding the first -1, which holds because slots are always
                // filled in order.
                for (int i = 0; i < 1024; ++i)
                {
                    if (indexEntries[i] == -1)
                    {
                        return i;
                    }
                }
                return 1024;
            }
        }

        public bool Compact(System.Collections.BitArray marked)
        {
            if (!write)
            {
                write = true;
                OpenStream();
            }

            // The bitmap needs one bit per slot; a set bit keeps that entry.
            if (marked.Length != 1024)
            {
                throw new ArgumentOutOfRangeException("marked");
            }

            bool needsCompressing = false;
            int entryCount = EntryCount;
            // Compaction happens only if some unmarked entry still holds data; if, for example,
            // only slot 4 is unmarked and its length is 0, the method returns false without
            // touching the file.
            for (int i = 0; i < entryCount; i++)
            {
                if (!marked[i] && GetEntryLength(i) > 0)
                {
                    needsCompressing = true;
                    break;
                }
            }

            if (!needsCompressing)
            {
                return false;
            }

            //remove a leftover temp file
            string tempFilePath = path + ".tmp";
            // Removes a temporary file left behind by an earlier run, because the new container is
            // created at that path.
            InstalledFileProvider.Delete(tempFilePath);

            string backupFilePath = path + ".bak";
            try
            {
                //copy the entries
                using (ContainerFile newContainer = new ContainerFile(tempFilePath, true))
                {
                    // Unmarked entries become empty entries instead of being skipped, so each kept
                    // entry keeps its slot number. Copying nests the calls: ReadEntry passes the
                    // source stream to newContainer.WriteEntry, which copies it into the target
                    // stream.
                    for (int i = 0; i < entryCount; ++i)
                    {
                        if (marked[i])
                        {
                            ReadEntry(i, source => newContainer.WriteEntry(target => StreamUtilities.Copy(source, target)));
                        }
                        else
                        {
                            newContainer.WriteEntry(target => { });
                        }
                    }
                }
                
                //close the original file and do the fileswap
                UIHelpers.SafeDispose(ref stream);
                // The original is renamed to the backup before the temp file takes its name, so
                // one complete copy always exists under one of the two names.
                try
                {
                    //move the original file to the backup file
                    InstalledFileProvider.Move(path, backupFilePath);

                    //move the tempfile to the original path
                    InstalledFileProvider.Move(tempFilePath, path);
                }
                catch (Exception e)
                {
                    DebugLog.Error("failed to replace original container file copy: " + path, e);
                    throw;
                }
            }
            finally
            {
                // If the original path exists, because the swap succeeded or failed before moving
                // the original, the temp and backup files are deleted and the stream is reopened,
                // which reloads the table. Otherwise the stream stays closed and the loss is only
                // logged.
                if (File.Exists(path))
                {
                    InstalledFileProvider.Delete(tempFilePath);
                    InstalledFileProvider.Delete(backupFilePath);
                    OpenStream();
                }
                else
                {
                    DebugLog.Error("optimization of container file failed and caused the original file to be lost! Container file: " + path);
                }
            }

            return true;
        }

        private void CheckHeader(Stream inputStream, byte[] data)
        {
            // ReadBytes returns fewer bytes at the end of the file, and the length check turns
            // that into ContainerFileException.
            byte[] tempData = new BinaryReader(inputStream).ReadBytes(data.Length);
            if (tempData.Length != data.Length)
            {
                throw new ContainerFileException(path);
            }

            for (int i = 0; i < data.Length; ++i)
            {
                if (tempData[i] != data[i])
                {
                    throw new ContainerFileException(path);
                }
            }
        }

        public bool IsFull(int numberOfAddCalls)
        {
            return (this.EntryCount + numberOfAddCalls) > 1024;
        }

        #endregion

        #region Public Delegate
        public delegate void StreamDelegate(Stream stream);
        #endregion

        #region Container File Exception
        public sealed class ContainerFileException : IOException
        {
            public ContainerFileException(string path)
                : base(IOUtilities.GetFileIOExceptionMessage(path))
            {
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Reads the size from disk through the path, not from the open stream.
        /// </summary>
        public long Length
        {
            get { return new FileInfo(path).Length; }
        }
        #endregion
    }
}
