/*
 * Write-only sink that counts the bytes written to it and throws them away, so output can be sized
 * without being stored. Length reports the running total, and every read, seek or position call
 * throws.
 */
namespace CommonIO {
    internal sealed class CountingStream : System.IO.Stream {
        private long byteCount;

        public override bool CanRead {
            get {
                return false;
            }
        }
        public override bool CanSeek {
            get {
                return false;
            }
        }
        public override bool CanWrite {
            get {
                return true;
            }
        }
        public override void Flush() {
        }
        /// <summary>
        /// The total written so far; it starts at 0 and grows only through Write and WriteByte.
        /// </summary>
        public override long Length {
            get {
                return byteCount;
            }
        }
        public override long Position {
            get {
                throw new System.InvalidOperationException();
            }
            set {
                throw new System.InvalidOperationException();
            }
        }
        public override int Read(byte[] buffer, int offset, int count) {
            throw new System.InvalidOperationException();
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.InvalidOperationException();
        }
        public override void SetLength(long value) {
            throw new System.InvalidOperationException();
        }
        public override void Write(byte[] buffer, int offset, int count) {
            // Adds the count the caller claims without checking it against the buffer, so only
            // count matters for the total.
            byteCount += count;
        }
        public override void WriteByte(byte value) {
            byteCount++;
        }
    }
}
