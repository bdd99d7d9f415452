/*
 * Gives several independent readers one shared native storage stream, each through its own
 * read-only view with a private position. The native stream is wrapped in ComStreamAdapter, which
 * turns .NET Read, Write, Seek and Length calls into native calls. SharedStreamView objects each
 * hold that one adapter and lock it while they seek and read. The owning SharedComStream hands out
 * views and gets the adapter back through ReleaseStream when a view is closed. The adapter commits
 * and releases the native object when it is itself closed.
 */
using RalviRio.Messages.en;

namespace CommonIO {
    internal sealed partial class SharedComStream : System.IDisposable {
        private sealed partial class SharedStreamView : System.IO.Stream {
            private SharedComStream owner;
            private SharedComStream.ComStreamAdapter stream;
            /// <summary>
            /// This view's own offset into the shared stream; it is applied to the adapter before
            /// every read because other views may have moved the adapter since.
            /// </summary>
            private long position;

            internal SharedStreamView(SharedComStream owner, SharedComStream.ComStreamAdapter stream) {
                this.owner = owner;
                this.stream = stream;
                position = 0L;
            }
            public override void Close() {
                // Release happens once: both fields are cleared afterwards, so a second Close only
                // reaches base.Close.
                if (owner != null && stream != null) {
                    owner.ReleaseStream(stream);
                    owner = null;
                    stream = null;
                }
                base.Close();
            }
            public override bool CanRead {
                get {
                    return true;
                }
            }
            public override bool CanSeek {
                get {
                    return true;
                }
            }
            public override bool CanWrite {
                get {
                    return false;
                }
            }
            public override void Flush() {
                // Locks on the shared adapter, the same lock Read uses, so a flush never runs
                // between another view's seek and read.
                lock (stream) {
                    stream.Flush();
                }
            }
            public override long Position {
                get {
                    return position;
                }
                set {
                    // No range check; a position past the end simply makes the next Read return
                    // whatever the adapter returns there.
                    position = value;
                }
            }
            public override int Read(byte[] buffer, int offset, int count) {
                // Seek and read must happen under one lock: without it another view could move the
                // shared adapter between the two calls and this view would read from the wrong
                // place. Example: a view at 100 seeks to 100, reads 50 bytes, and stores 150 for
                // next time.
                lock (stream) {
                    stream.Seek(position, System.IO.SeekOrigin.Begin);
                    int read = stream.Read(buffer, offset, count);
                    position += read;
                    return read;
                }
            }
            public override void SetLength(long value) {
                throw new System.InvalidOperationException();
            }
            public override void Write(byte[] buffer, int offset, int count) {
                throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// Wraps a native stream object and carries the read and write flags given at construction;
        /// every call goes straight through to the native object.
        /// </summary>
        private sealed class ComStreamAdapter : System.IO.Stream {
            private SharedComStream.NativeStream nativeStream;
            private bool canRead;
            private bool canWrite;
            /// <summary>
            /// Scratch buffer for calls with a nonzero offset, since the native Read and Write take
            /// only an array and a count; it grows to the largest count seen and is kept for reuse.
            /// </summary>
            private byte[] transferBuffer;

            internal ComStreamAdapter(SharedComStream.NativeStream nativeStream, bool canRead, bool canWrite) {
                if (nativeStream == null) {
                    throw new System.ArgumentNullException(StringResources.ArgumentNull);
                }
                this.nativeStream = nativeStream;
                this.canRead = canRead;
                this.canWrite = canWrite;
            }
            /// <summary>
            /// Commits pending changes before releasing the native object, then clears the
            /// reference so a repeated Close does nothing more.
            /// </summary>
            public override void Close() {
                if (nativeStream != null) {
                    nativeStream.Commit(0);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(nativeStream);
                    nativeStream = null;
                }
                base.Close();
            }
            public override int Read(byte[] buffer, int offset, int count) {
                int read = 0;
                // With offset 0 the native call fills the caller's array directly; otherwise it
                // reads into the scratch buffer and copies only the bytes actually read to
                // buffer[offset]. Example: offset 10, count 20, 15 bytes read means 15 bytes are
                // copied to positions 10 through 24.
                if (offset == 0) {
                    nativeStream.Read(buffer, count, ref read);
                } else {
                    if (transferBuffer == null || transferBuffer.Length < count) {
                        transferBuffer = new byte[count];
                    }
                    nativeStream.Read(transferBuffer, count, ref read);
                    if (read != 0) {
                        System.Buffer.BlockCopy(transferBuffer, 0, buffer, offset, read);
                    }
                }
                return read;
            }
            public override void Write(byte[] buffer, int offset, int count) {
                // Loops until every byte is accepted, moving offset and count forward by what each
                // native call reports; after a partial write offset is nonzero, so the rest goes
                // through the scratch buffer.
                while (count > 0) {
                    int written = 0;
                    if (offset == 0) {
                        nativeStream.Write(buffer, count, ref written);
                    } else {
                        if (transferBuffer == null || transferBuffer.Length < count) {
                            transferBuffer = new byte[count];
                        }
                        System.Buffer.BlockCopy(buffer, offset, transferBuffer, 0, count);
                        nativeStream.Write(transferBuffer, count, ref written);
                    }
                    offset += written;
                    count -= written;
                }
            }
            public override bool CanRead {
                get {
                    return canRead;
                }
            }
            public override bool CanSeek {
                get {
                    return true;
                }
            }
            public override bool CanWrite {
                get {
                    return canWrite;
                }
            }
            public override void Flush() {
                nativeStream.Commit(0);
            }
            public override long Length {
                get {
                    System.Runtime.InteropServices.ComTypes.STATSTG stat;
                    nativeStream.Stat(out stat, 1);
                    // The size comes from the stat structure the native stream fills in.
                    return stat.cbSize;
                }
            }
            public override long Position {
                get {
                    long position;
                    // A seek of 0 from origin 1, which is the current position in Seek's mapping,
                    // reports the position without moving it.
                    nativeStream.Seek(0L, 1, out position);
                    return position;
                }
                set {
                    long newPosition;
                    // Origin 0 means from the beginning, as in Seek's mapping; the resulting
                    // position is not used.
                    nativeStream.Seek(value, 0, out newPosition);
                }
            }
            public override long Seek(long offset, System.IO.SeekOrigin origin) {
                int seekOrigin;
                // Maps SeekOrigin to the native numeric origins 0, 1 and 2; any other value is
                // rejected before the native stream is touched.
                switch (origin) {
                case System.IO.SeekOrigin.Begin:
                    seekOrigin = 0;
                    break;
                case System.IO.SeekOrigin.Current:
                    seekOrigin = 1;
                    break;
                case System.IO.SeekOrigin.End:
                    seekOrigin = 2;
                    break;
                default:
                    throw new System.InvalidOperationException();
                }
                long newPosition;
                nativeStream.Seek(offset, seekOrigin, out newPosition);
                return newPosition;
            }
            public override void SetLength(long value) {
                nativeStream.SetSize(value);
            }
        }
    }
}
