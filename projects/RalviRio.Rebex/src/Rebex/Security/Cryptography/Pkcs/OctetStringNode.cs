/*
 * Holds an ASN.1 OCTET STRING as a byte array. The public constructors copy the caller's bytes,
 * whole or a slice, except when clone is false, in which case the array itself is shared. The
 * internal parameterless constructor serves Parse, which fills the node by decoding.
 */
using System;
namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 OCTET STRING value.
    /// </summary>
    /// <exclude/>
    internal class OctetStringNode : DataNode
    {
        internal OctetStringNode()
        {
        }
        /// <summary>
        /// Creates a new instance of the <see cref="OctetStringNode"/> class.
        /// </summary>
        public OctetStringNode(byte[] data)
            : this(data, true)
        {
        }
        /// <summary>
        /// Creates a new instance of the <see cref="OctetStringNode"/> class.
        /// </summary>
        public OctetStringNode(byte[] data, int offset, int count) :
            this(ToBytes(data, offset, count), true)
        {
        }
        /// <summary>
        /// Creates a new instance of the <see cref="OctetStringNode"/> class.
        /// </summary>
        public OctetStringNode(byte[] data, bool clone) :
            base(Asn1Type.OctetString, clone ? ToBytes(data, 0, data.Length) : data)
        {
        }

        private static byte[] ToBytes(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Copies exactly count bytes starting at offset; for example, offset 2 and count 3 on
            // a 10-byte array take bytes 2 to 4. Array.Copy throws if that range runs past the end
            // of data.
            byte[] value = new byte[count];
            Array.Copy(data, offset, value, 0, count);
            return value;
        }
        /// <summary>
        /// Begins a node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the node.</param>
        /// <param name="constructed">true if the node is a constructed node; otherwise false.</param>
        /// <param name="position">The position of the node in the encoded stream.</param>
        public override void Begin(Asn1Type type, bool constructed, int position)
        {
            // Only an OCTET STRING type is expected; base.Begin then also accepts a constructed
            // encoding and joins its segments.
            Asn1Decoder.CheckType(Asn1Type.OctetString, type, constructed);
            base.Begin(type, constructed, position);
        }

        /// <summary>
        /// Creates an instance of the <see cref="OctetStringNode"/> class from array of bytes.
        /// </summary>
        public static OctetStringNode Parse(byte[] buffer)
        {
            // Uses the internal constructor, whose Value stays null until decoding finishes.
            OctetStringNode result = new OctetStringNode();
            Asn1Decoder.Decode(result, buffer, 0, buffer.Length);
            return result;
        }
    }
}
