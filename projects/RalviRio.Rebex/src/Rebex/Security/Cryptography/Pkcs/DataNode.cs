/*
 * Base for primitive ASN.1 values that holds a type and a content byte array. Decoding runs Begin,
 * which records the type and opens a buffer, then GrowNode appends content, and Finish freezes the
 * buffer into Value. A constructed encoding of a primitive type is accepted one level deep: its
 * segments go through an InnerDataNode that appends them to the same buffer, so Value holds their
 * concatenation. Saving writes the stored type with Value through the encoder, and Length predicts
 * the encoded size.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 node containing simple type values.
    /// </summary>
    /// <exclude/>
    internal abstract class DataNode : IAsn1Node
    {
        private Asn1Type _type;
        private byte[] _value;
        private MemoryStream _buffer;
        private InnerDataNode _inner;

        protected DataNode()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DataNode"/> class with the specified type and data.
        /// </summary>
        protected DataNode(Asn1Type type, byte[] data)
        {
            _type = type;
            // The array is stored as given; subclasses decide whether to copy it first.
            _value = data;
        }

        /// <summary>
        /// Gets the type of node content.
        /// </summary>
        public Asn1Type Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Returns the data of this node.
        /// </summary>
        public byte[] Value
        {
            get { return _value; }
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
            _type = type;
            _buffer = new MemoryStream();
            // Only constructed input gets an inner node; for primitive input _inner stays null.
            if (constructed)
            {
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
            // Every child of a constructed node gets the same inner node, which feeds the shared
            // buffer in stream order.
            return _inner;
        }

        /// <summary>
        /// Appends data to a node.
        /// </summary>
        public virtual void GrowNode(byte[] buffer, int offset, int count)
        {
            _buffer.Write(buffer, offset, count);
        }

        /// <summary>
        /// Provides startup and cleanup duties for the node. This
        /// member is called after child nodes have been completed.
        /// </summary>
        public virtual void Finish()
        {
            // Value changes only here; until Finish runs it keeps the constructor's data or its
            // earlier value.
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
                // Counts one tag byte, a length header and the content. The header is one byte
                // below 128 and otherwise one byte plus one to four length bytes. For example, 100
                // bytes give 102, 200 bytes give 1 + 2 + 200 = 203, and 300 bytes give 1 + 3 + 300
                // = 304.
                int valueLength = _value.Length;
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

        void IAsn1Node.Save(Asn1Encoder output)
        {
            output.WriteDataNode(_type, _value);
        }

        /// <summary>
        /// Serializes the node to byte array.
        /// </summary>
        public byte[] ToBytes()
        {
            return Asn1Encoder.Encode(this);
        }

        private class InnerDataNode : IAsn1Node
        {
            private readonly DataNode _outer;

            public void Begin(Asn1Type type, bool constructed, int position)
            {
            }

            public InnerDataNode(DataNode outer)
            {
                _outer = outer;
            }

            public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
            {
                // Segments of a constructed primitive must themselves be primitive; a nested
                // constructed element aborts decoding with this exception.
                throw new CryptographicException("Constructed node encountered within constructed primitive node.");
            }

            public void GrowNode(byte[] buffer, int offset, int count)
            {
                // Segment content is appended to the outer node's buffer, so segments join in
                // arrival order.
                _outer.GrowNode(buffer, offset, count);
            }

            /// <summary>
            /// The outer node's Finish, not this one, turns the joined bytes into Value.
            /// </summary>
            public void Finish()
            {
            }

            void IAsn1Node.Save(Asn1Encoder output)
            {
            }
        }
    }
}
