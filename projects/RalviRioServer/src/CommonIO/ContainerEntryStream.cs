/*
 * Serves one entry of a container as a read-only, seekable stream. Reads are delegated to the
 * container with an explicit offset, and the stream only tracks its own position. When the stream
 * is disposed, it hands the entry back to the container.
 */
namespace CommonIO {
    internal sealed class ContainerEntryStream : System.IO.Stream {
        private EntryContainer container;
        private ContainerEntry entry;
        private long currentPosition;

        internal ContainerEntryStream(EntryContainer container, ContainerEntry entry) {
            this.container = container;
            this.entry = entry;
        }
        /// <summary>
        /// The entry is returned to the container only on an explicit dispose and only once, since
        /// both references are cleared afterwards.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && container != null && entry != null) {
                container.ReleaseEntryStream(entry);
                container = null;
                entry = null;
            }
            base.Dispose(disposing);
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
        }
        public override long Length {
            get {
                // Length comes from the entry itself and is not cached.
                return entry.Length;
            }
        }
        public override long Position {
            get {
                return currentPosition;
            }
            set {
                Seek(value, System.IO.SeekOrigin.Begin);
            }
        }
        public override int Read(byte[] buffer, int offset, int count) {
            // The container is asked for data at this stream's own position, so no seek on the
            // container is needed; the position then advances by the count actually returned.
            int read = container.ReadEntry(entry, currentPosition, buffer, offset, count);
            currentPosition += read;
            return read;
        }
        /// <summary>
        /// Reads at an absolute position without a separate Seek and leaves the stream positioned
        /// just after the data read. Example: ReadAt(500, ...) returning 100 sets the position to
        /// 600.
        /// </summary>
        public int ReadAt(long position, byte[] buffer, int offset, int count) {
            int read = container.ReadEntry(entry, position, buffer, offset, count);
            currentPosition = position + read;
            return read;
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            long newPosition;
            switch (origin) {
            case System.IO.SeekOrigin.Begin:
                newPosition = offset;
                break;
            case System.IO.SeekOrigin.Current:
                newPosition = currentPosition + offset;
                break;
            case System.IO.SeekOrigin.End:
                // End-relative offsets are measured from the entry length, so Seek(-10, End) on a
                // 1000-byte entry lands at 990.
                newPosition = entry.Length + offset;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
            }
            // Negative targets are rejected, but positions past the end are allowed, and reads
            // there return whatever the container reports.
            if (newPosition < 0L) {
                throw new System.ArgumentOutOfRangeException();
            }
            currentPosition = newPosition;
            return currentPosition;
        }
        public override void SetLength(long value) {
            throw new System.NotSupportedException();
        }
        public override void Write(byte[] buffer, int offset, int count) {
            throw new System.NotSupportedException();
        }
    }
}
