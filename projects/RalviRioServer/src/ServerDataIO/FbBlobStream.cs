/*
 * Reads one blob column of the current Firebird data reader row as a forward-only stream. The blob
 * length is fetched once at construction. Each read asks the reader for bytes at the stream's own
 * offset, so the reader must stay open on the same row for as long as the stream is used.
 */
using FirebirdSql.Data.FirebirdClient;

namespace ServerDataIO {
    internal sealed class FbBlobStream : System.IO.Stream {
        private FbDataReader reader;
        private int ordinal;
        private long length;
        private long position;

        public FbBlobStream(FbDataReader reader, int ordinal) {
            this.reader = reader;
            this.ordinal = ordinal;
            // Calling GetBytes with a null buffer returns the total field length instead of
            // copying data, so the size is known before any read.
            length = reader.GetBytes(this.ordinal, 0L, null, 0, 0);
            position = 0L;
        }
        public override int Read(byte[] buffer, int offset, int count) {
            // At the end of the blob, or when nothing is asked for, 0 is returned without calling
            // the reader.
            if (position == length) {
                return 0;
            }
            if (count == 0) {
                return 0;
            }
            // Caps the request at the bytes left, so with 1000 bytes in the blob, position 900 and
            // count 4096, only 100 are requested.
            if (count > length - position) {
                count = (int)(length - position);
            }
            // The offset passed is this stream's position; it advances only by the count the
            // reader reports copied.
            int read = (int)reader.GetBytes(ordinal, position, buffer, offset, count);
            position += read;
            return read;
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
        public override void Flush() {
        }
        public override long Length {
            get {
                return length;
            }
        }
        public override long Position {
            get {
                return position;
            }
            set {
                // Setting the position is not supported, so reading is strictly forward from the
                // start.
                throw new System.NotSupportedException();
            }
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.NotSupportedException();
        }
        public override void SetLength(long value) {
            throw new System.NotSupportedException();
        }
        public override void Write(byte[] buffer, int offset, int count) {
            throw new System.NotSupportedException();
        }
    }
}
