/*
 * Encodes bytes written to it into Base64 text on an underlying stream, or decodes Base64 text
 * read from one. The direction comes from the constructor or, if left open, from the first Read or
 * Write. Encoding collects three bytes into a group and writes four characters, optionally
 * breaking lines with CR LF. Decoding gathers characters until it has 24 bits, skips whitespace
 * and '=', and returns the decoded group one byte at a time. A partial encoded group is written
 * out with padding only when Flush, Close or Dispose runs, so callers must close the stream to get
 * complete output.
 */
namespace CommonIO {
    internal sealed class Base64Stream : System.IO.Stream, System.IDisposable {
        /// <summary>
        /// None means the direction is not yet fixed; Read or Write sets it on first use.
        /// </summary>
        private enum Base64Mode : byte {
            None,
            Decode,
            Encode
        }

        /// <summary>
        /// The 64-entry output alphabet, indexed by a 6-bit value in WriteGroup.
        /// </summary>
        private static byte[] base64Alphabet;
        private byte[] lineBreak;
        private System.IO.Stream baseStream;
        private byte[] readBuffer;
        /// <summary>
        /// Holds up to three raw bytes; when encoding they wait to be encoded, and when decoding
        /// they are the decoded bytes not yet returned.
        /// </summary>
        private byte[] group;
        /// <summary>
        /// Number of bytes in group; -1 means no group is in progress, which both Flush and
        /// ReadDecodedByte test for.
        /// </summary>
        private int groupCount;
        private int groupIndex;
        /// <summary>
        /// Characters read from the base stream for the group, and bytes of it to skip once Flush
        /// has given it back.
        /// </summary>
        private int groupCharCount;
        private int skipCount;
        private Base64Mode mode;
        private bool disposed;
        /// <summary>
        /// Maximum characters per output line when encoding; 0, the default, turns line breaking
        /// off.
        /// </summary>
        private int lineLength;
        /// <summary>
        /// Bytes decoded so far; only Read increases it, and Length uses it once it is nonzero.
        /// </summary>
        private long bytesRead;
        private int currentLineLength;
        private bool throwOnInvalid;

        private Base64Stream() {
            lineBreak = new byte[]{13, 10};
            readBuffer = new byte[4];
            group = new byte[3];
            groupCount = -1;
            throwOnInvalid = true;
        }
        /// <summary>
        /// Leaves the mode as None so the first Read or Write picks the direction.
        /// </summary>
        public Base64Stream(System.IO.Stream baseStream) {
            lineBreak = new byte[]{13, 10};
            readBuffer = new byte[4];
            group = new byte[3];
            groupCount = -1;
            throwOnInvalid = true;
            this.baseStream = baseStream;
        }
        public Base64Stream(System.IO.Stream baseStream, bool decode) {
            lineBreak = new byte[]{13, 10};
            readBuffer = new byte[4];
            group = new byte[3];
            groupCount = -1;
            throwOnInvalid = true;
            this.baseStream = baseStream;
            if (decode) {
                mode = Base64Mode.Decode;
                return;
            }
            mode = Base64Mode.Encode;
        }
        /// <summary>
        /// Always encodes and breaks output lines after lineLength characters.
        /// </summary>
        public Base64Stream(System.IO.Stream baseStream, int lineLength) {
            lineBreak = new byte[]{13, 10};
            readBuffer = new byte[4];
            group = new byte[3];
            groupCount = -1;
            throwOnInvalid = true;
            this.baseStream = baseStream;
            mode = Base64Mode.Encode;
            this.lineLength = lineLength;
        }
        public override void Close() {
            if (!disposed) {
                ((System.IDisposable)this).Dispose();
            }
        }
        ~Base64Stream() {
            disposed = true;
        }
        void System.IDisposable.Dispose() {
            if (!disposed) {
                // Flush writes any pending encoded group with padding before the base stream
                // reference is dropped; the base stream itself is not closed here.
                Flush();
                baseStream = null;
                disposed = true;
            }
        }
        public override bool CanRead {
            get {
                if (mode == Base64Mode.None) {
                    return baseStream.CanRead;
                }
                return mode == Base64Mode.Decode;
            }
        }
        public override bool CanWrite {
            get {
                if (mode == Base64Mode.None) {
                    return baseStream.CanWrite;
                }
                return mode == Base64Mode.Encode;
            }
        }
        public override bool CanSeek {
            get {
                return false;
            }
        }
        public override long Length {
            get {
                // Before any byte is decoded, Length is an estimate from the base stream length:
                // 100 Base64 bytes give 75 when decoding, and 300 raw bytes give 400 when
                // encoding. After that it returns the decoded byte count.
                switch (mode) {
                case Base64Mode.Decode:
                    if (bytesRead == 0) {
                        return baseStream.Length * 3L / 4L;
                    }
                    return bytesRead;
                case Base64Mode.Encode:
                    if (bytesRead == 0) {
                        return baseStream.Length * 4L / 3L;
                    }
                    return bytesRead;
                default:
                    throw new System.NotSupportedException(RalviRio.Messages.en.StringResources.NotSupported);
                }
            }
        }
        public override long Position {
            get {
                throw new System.NotSupportedException(RalviRio.Messages.en.StringResources.NotSupported);
            }
            set {
                throw new System.NotSupportedException(RalviRio.Messages.en.StringResources.NotSupported);
            }
        }
        public override void Flush() {
            if (disposed) {
                throw new System.ObjectDisposedException(RalviRio.Messages.en.StringResources.DisposableObjectDisposed);
            }
            // Nothing is pending, so there is nothing to write or rewind.
            if (groupCount == -1) {
                return;
            }
            Base64Mode currentMode = mode;
            if (currentMode != Base64Mode.Decode) {
                if (currentMode == Base64Mode.Encode) {
                    // Encoding: the partial group is written with '=' padding and the group is
                    // marked empty.
                    FlushGroup();
                    groupCount = -1;
                    return;
                }
            } else if (baseStream.CanSeek) {
                // Decoding with a seekable base stream: moves the base stream back to the
                // characters of the group still held; its bytes already handed out are skipped
                // when it is decoded again.
                baseStream.Position = baseStream.Position - groupCharCount;
                skipCount = groupIndex;
                groupCount = -1;
            }
        }
        public override void Write(byte[] buffer, int offset, int count) {
            if (disposed) {
                throw new System.ObjectDisposedException(RalviRio.Messages.en.StringResources.DisposableObjectDisposed);
            }
            if (mode == Base64Mode.Decode) {
                throw new System.InvalidOperationException(RalviRio.Messages.en.StringResources.BaseStreamNoWriteAllowed);
            }
            if (mode == Base64Mode.None) {
                if (!baseStream.CanWrite) {
                    throw new System.InvalidOperationException(RalviRio.Messages.en.StringResources.BaseStreamNoWriteAccess);
                }
                mode = Base64Mode.Encode;
            }
            // Only the upper bound is checked, so an offset plus count past the array end fails
            // before any byte is encoded.
            if (offset + count > buffer.Length) {
                throw new System.ArgumentException(RalviRio.Messages.en.StringResources.ArgumentOutOfRange);
            }
            int index = offset;
            while (index < offset + count) {
                EncodeByte(buffer[index++]);
            }
        }
        public override int Read(byte[] buffer, int offset, int count) {
            if (disposed) {
                throw new System.ObjectDisposedException(RalviRio.Messages.en.StringResources.DisposableObjectDisposed);
            }
            if (mode == Base64Mode.Encode) {
                throw new System.InvalidOperationException(RalviRio.Messages.en.StringResources.BaseStreamNoReadAllowed);
            }
            if (mode == Base64Mode.None) {
                if (!baseStream.CanRead) {
                    throw new System.InvalidOperationException(RalviRio.Messages.en.StringResources.BaseStreamNoReadAccess);
                }
                mode = Base64Mode.Decode;
            }
            int read = 0;
            // Stops early when ReadDecodedByte returns -1, so a short return means the decoded
            // data has ended.
            while (count > read) {
                int value = ReadDecodedByte();
                if (value == -1) {
                    break;
                }
                buffer[offset + read] = (byte)value;
                read++;
                bytesRead++;
            }
            return read;
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin) {
            throw new System.NotSupportedException(RalviRio.Messages.en.StringResources.NotSupported);
        }
        public override void SetLength(long value) {
            throw new System.NotSupportedException(RalviRio.Messages.en.StringResources.NotSupported);
        }
        private int ReadDecodedByte() {
            // A new group is decoded only after the previous one has been fully handed out.
            if (groupCount == -1) {
                uint bits = 0u;
                int bitCount = 0;
                groupCharCount = 0;
                do {
                    // Asks only for as many characters as are still needed to reach 24 bits, for
                    // example 4 at the start and 1 when 18 bits are held, so the base stream is
                    // never read past the current group.
                    int read = baseStream.Read(readBuffer, 0, (24 - bitCount) / 6);
                    if (read == 0) {
                        break;
                    }
                    groupCharCount += read;
                    for (int i = 0; i < read; i++) {
                        uint value = DecodeChar(readBuffer[i], throwOnInvalid);
                        // The 65535 sentinel marks a skipped character: whitespace, '=' or, when
                        // errors are not thrown, an invalid byte. It adds no bits.
                        if (value != 65535u) {
                            bits <<= 6;
                            bits |= value;
                            bitCount += 6;
                        }
                    }
                } while (bitCount != 24);
                // End of input can leave fewer than 24 bits; shifting left aligns them at the top.
                // With 18 bits, 18 / 8 gives 2 bytes and the leftover bits are dropped.
                bits <<= 24 - bitCount;
                groupCount = bitCount / 8;
                // No full byte was collected, which means end of input; the group stays empty and
                // -1 is returned.
                if (groupCount == 0) {
                    groupCount = -1;
                    return -1;
                }
                for (int i = 0; i < groupCount; i++) {
                    // The mask takes bits 16 to 23, the highest byte of the 24-bit group; shifting
                    // left by 8 then brings the next byte into that place.
                    group[i] = (byte)((bits & 16711680u) >> 16);
                    bits <<= 8;
                }
                groupIndex = skipCount;
                skipCount = 0;
            }
            byte result = group[groupIndex++];
            // Once the last byte of the group is returned, the group is marked empty so the next
            // call reads more input.
            if (groupIndex >= groupCount) {
                groupCount = -1;
            }
            return result;
        }
        private void EncodeByte(byte value) {
            if (groupCount == -1) {
                groupCount = 0;
            }
            group[groupCount++] = value;
            // A full three-byte group is written at once without padding; a shorter group waits
            // for FlushGroup.
            if (groupCount >= 3) {
                WriteGroup(false);
                groupCount = -1;
            }
        }
        private void WriteGroup(bool final) {
            if (groupCount > 0) {
                uint bits = 0u;
                int i;
                // Each loop shifts left by 8, so the group ends up in the top 24 bits of the
                // 32-bit value and missing bytes are zeros.
                for (i = 0; i < 3; i++) {
                    if (i < groupCount) {
                        bits |= group[i];
                    }
                    bits <<= 8;
                }
                byte[] output = new byte[4];
                int charCount = 0;
                // Writes groupCount + 1 characters, each from the top 6 bits: 1 byte gives 2
                // characters, 2 bytes give 3, and 3 bytes give 4.
                for (; charCount <= groupCount; charCount++) {
                    byte index = (byte)(bits >> 26);
                    output[charCount] = base64Alphabet[index];
                    bits <<= 6;
                }
                if (final) {
                    // Pads with '=' (61) to four characters: a 1-byte group gets 2 pad characters
                    // and a 2-byte group gets 1.
                    for (int padding = groupCount == -1 ? 0 : 4 - groupCount - 1, p = 0; p < padding; p++) {
                        output[charCount + p] = 61;
                    }
                }
                // If this block would reach the line limit, CR LF is inserted at the limit.
                // Example: with lineLength 76 and 72 characters on the line, split is 4, so CR LF
                // follows the block and the line count restarts at 0.
                if (lineLength > 0 && currentLineLength + output.Length >= lineLength) {
                    byte[] wrapped = new byte[output.Length + 2];
                    int split = lineLength - currentLineLength;
                    System.Array.Copy(output, 0, wrapped, 0, split);
                    System.Array.Copy(lineBreak, 0, wrapped, split, lineBreak.Length);
                    System.Array.Copy(output, split, wrapped, split + lineBreak.Length, output.Length - split);
                    currentLineLength = output.Length - split;
                    output = wrapped;
                } else {
                    currentLineLength += output.Length;
                }
                baseStream.Write(output, 0, output.Length);
            }
        }
        private void FlushGroup() {
            // Only a group in progress is written; FlushGroup called with nothing pending writes
            // nothing.
            if (groupCount != -1) {
                WriteGroup(true);
                groupCount = -1;
            }
        }
        private static uint DecodeChar(byte value, bool throwOnInvalid) {
            // Bytes 65 to 90 map to 0 to 25, 97 to 122 map to 26 to 51, 48 to 57 map to 52 to 61,
            // 43 maps to 62 and 47 maps to 63.
            if (value >= 65 && value <= 90) {
                return value - 65u;
            }
            if (value >= 97 && value <= 122) {
                return value - 97u + 26u;
            }
            if (value >= 48 && value <= 57) {
                return value - 48u + 52u;
            }
            if (value == 43) {
                return 62u;
            }
            if (value == 47) {
                return 63u;
            }
            // Tab, LF, CR, space and '=' are skipped while decoding, so padding and line breaks in
            // the input need no special handling.
            if (value == 9 || value == 10 || value == 13 || value == 32 || value == 61) {
                return 65535u;
            }
            // Every constructor sets throwOnInvalid to true, so any other byte raises
            // FormatException.
            if (throwOnInvalid) {
                throw new System.FormatException(EncodingResources.Base64InvalidCharacter);
            }
            return 65535u;
        }
        static Base64Stream() {
            base64Alphabet = new byte[]{65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 43, 47};
        }
    }
}
