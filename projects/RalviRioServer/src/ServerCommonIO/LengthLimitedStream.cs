/*
 * Exposes a base stream for reading only up to a fixed absolute position. Each read is cut so that
 * the base stream's position never passes the limit. Length reports the limit itself, and closing
 * flushes the base stream without closing it.
 */
using RalviRio.Messages.en;

namespace ServerCommonIO {
    internal sealed class LengthLimitedStream : System.IO.Stream {
        private System.IO.Stream baseStream;
        private long limit;

        public LengthLimitedStream(System.IO.Stream baseStream, long limit) {
            if (baseStream == null) {
                throw new System.ArgumentNullException(StringResources.ArgumentNull);
            }
            this.baseStream = baseStream;
            this.limit = limit;
        }
        public override bool CanRead {
            get {
                return true;
            }
        }
        public override bool CanSeek {
            get {
                return false;
            }
        }
        public override bool CanWrite {
            get {
                return false;
            }
        }
        /// <summary>
        /// Close only flushes; the base stream stays open and belongs to the caller.
        /// </summary>
        public override void Close() {
            baseStream.Flush();
        }
        public override void Flush() {
            baseStream.Flush();
        }
        public override long Length {
            get {
                // Length is the limit as given, even when the base stream holds fewer bytes.
                return limit;
            }
        }
        public override long Position {
            get {
                return baseStream.Position;
            }
            set {
                // Positions past the limit are clamped to the limit, so the next read returns 0.
                baseStream.Position = System.Math.Min(value, limit);
            }
        }
        public override int Read(byte[] buffer, int offset, int count) {
            // The limit is compared with the base stream's absolute position, not with bytes read
            // through this wrapper. Example: limit 1000, position 900 and count 4096 mean at most
            // 100 bytes are requested.
            long remaining = limit - baseStream.Position;
            if (remaining > count) {
                remaining = count;
            }
            if (remaining <= 0L) {
                return 0;
            }
            return baseStream.Read(buffer, offset, (int)remaining);
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.InvalidOperationException();
        }
        public override void SetLength(long value) {
            throw new System.InvalidOperationException();
        }
        public override void Write(byte[] buffer, int offset, int count) {
            throw new System.InvalidOperationException();
        }
    }
}
