/*
 * Holds an ASN.1 BIT STRING as its data bytes plus a separate count of unused bits in the last
 * byte. In encoded form the count is the first content byte: GrowNode strips it off the first
 * chunk into Padding, and Save puts it back in front of Value. Constructed input is handled by an
 * InnerDataNode that buffers each segment, takes its first byte as the padding and passes the
 * rest on to the outer node. Length adds that one extra byte to the size estimate.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 BIT STRING value.
    /// </summary>
    /// <exclude/>
    internal class BitStringNode : IAsn1Node
    {
        private byte[] _value;
        private int _padding;
        private MemoryStream _buffer;
        private InnerDataNode _inner;

        public BitStringNode()
        {
        }

        public BitStringNode(byte[] data, int padding)
        {
            _value = data;
            // The data array is kept as given, without a copy.
            _padding = padding;
        }

        /// <summary>
        /// Gets the data contained in this node.
        /// </summary>
        public byte[] Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets or sets the count of trailing, unused bits in the <see cref="T:Value"/> field.
        /// </summary>
        public int Padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        #region IAsn1Node Members

        /// <summary>
        /// Begins a node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the node.</param>
        /// <param name="constructed">true if the node is a constructed node; otherwise false.</param>
        /// <param name="position">The position of the node in the encoded stream.</param>
        public virtual void Begin(Asn1Type type, bool constructed, int position)
        {
            _buffer = new MemoryStream();
            if (constructed)
            {
                // As in DataNode, only constructed input gets the inner node; primitive input
                // leaves it null.
                _inner = new InnerDataNode(this);
            }
        }

        /// <summary>
        /// Begins an unknown child node of a constructed node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the subsequent node.</param>
        /// <param name="constructed">true if the subsequent node will be a constructed node; otherwise false.</param>
        /// <param name="position">The position of the subsequent node in the encoded stream.</param>
        public virtual IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
        {
            return _inner;
        }

        /// <summary>
        /// Appends data to a node.
        /// </summary>
        public virtual void GrowNode(byte[] buffer, int offset, int count)
        {
            // The first byte of a fresh buffer is the unused-bit count, so it goes to Padding
            // rather than to the data. For example, content {03, A8, F0} leaves Padding 3 and data
            // {A8, F0}. Later chunks are written whole.
            if (count > 0 && _buffer.Length == 0)
            {
                _padding = buffer[offset];
                offset++;
                count--;
            }
            _buffer.Write(buffer, offset, count);
        }

        /// <summary>
        /// Provides startup and cleanup duties for the node. This
        /// member is called after child nodes have been completed.
        /// </summary>
        public virtual void Finish()
        {
            _value = _buffer.ToArray();
            _buffer = null;
        }

        #endregion

        /// <summary>
        /// Gets length of the node in number of bytes as it would be encoded.
        /// </summary>
        public int Length
        {
            get
            {
                // One extra content byte holds the unused-bit count. For example, 127 data bytes
                // make 128 content bytes, which need a two-byte length header: 128 + 3 = 131.
                int valueLength = _value.Length + 1;
                if (valueLength < 128)
                {
                    return valueLength + 2;
                }
                if (valueLength < 256)
                {
                    return valueLength + 3;
                }
                if (valueLength < (256 * 256))
                {
                    return valueLength + 4;
                }
                if (valueLength < (256 * 256 * 256))
                {
                    return valueLength + 5;
                }
                return valueLength + 6;
            }
        }

        /// <summary>
        /// Writes the node through the specified encoder.
        /// </summary>
        protected virtual void Save(Asn1Encoder output, byte type)
        {
        }

        #region IAsn1Node Members

        void IAsn1Node.Save(Asn1Encoder output)
        {
            // Rebuilds the content as the padding byte followed by the data; for example, Padding
            // 3 and {A8, F0} give {03, A8, F0}.
            byte[] data = new byte[_value.Length + 1];
            data[0] = (byte)_padding;
            _value.CopyTo(data, 1);
            output.WriteDataNode(Asn1Type.BitString, data);
        }
        #endregion

        /// <summary>
        /// Serializes the node to byte array.
        /// </summary>
        public byte[] ToBytes()
        {
            return Asn1Encoder.Encode(this);
        }

        private class InnerDataNode : IAsn1Node
        {
            private readonly BitStringNode _outer;
            private MemoryStream _buffer;

            public void Begin(Asn1Type type, bool constructed, int position)
            {
                // A segment may only follow one whose padding was zero, so only the last segment
                // can have unused bits.
                if (_outer.Padding != 0)
                {
                    throw new CryptographicException("Invalid constructed bit string.");
                }
                // Each segment gets its own buffer, so segments are handled one at a time.
                _buffer = new MemoryStream();
            }

            public InnerDataNode(BitStringNode outer)
            {
                _outer = outer;
            }

            public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
            {
                // Segments must be primitive; deeper nesting ends decoding with this exception.
                throw new CryptographicException("Constructed node encountered within constructed primitive node.");
            }

            public void GrowNode(byte[] buffer, int offset, int count)
            {
                _buffer.Write(buffer, offset, count);
            }

            public void Finish()
            {
                // A segment needs at least its unused-bit byte, so an empty one is rejected.
                if (_buffer.Length == 0)
                {
                    throw new CryptographicException("Invalid constructed bit string.");
                }
                // GetBuffer returns the stream's underlying array, which may be longer than the
                // data, so only Length bytes are passed on.
                byte[] buf = _buffer.GetBuffer();
                // The segment's first byte is recorded as the current padding, which the next
                // segment's Begin then checks.
                _outer.Padding = buf[0];
                _outer._buffer.Write(buf, 1, (int)_buffer.Length - 1);
            }

            void IAsn1Node.Save(Asn1Encoder output)
            {
            }
        }
    }
}
