/*
 * Holds an ASN.1 BOOLEAN as a single content byte, 0xFF for true and 0x00 for false when built
 * from a bool. Decoding checks the type and collects content through DataNode, and ToBoolean reads
 * it back.
 */
using System;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 BOOLEAN value.
    /// </summary>
    /// <exclude/>
    internal class BooleanNode : DataNode
    {
        public BooleanNode()
        {
        }

        public BooleanNode(bool value) : base(Asn1Type.Boolean, ToBytes(value))
        {
        }

        private static byte[] ToBytes(bool value)
        {
            return new byte[] { value ? (byte)0xff : (byte)0x00 };
        }

        /// <summary>
        /// Begins a node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the node.</param>
        /// <param name="constructed">true if the node is a constructed node; otherwise false.</param>
        /// <param name="position">The position of the node in the encoded stream.</param>
        public override void Begin(Asn1Type type, bool constructed, int position)
        {
            Asn1Decoder.CheckType(Asn1Type.Boolean, type, constructed);
            base.Begin(type, constructed, position);
        }

        public bool ToBoolean()
        {
            byte[] data = Value;
            // Missing content, or content longer or shorter than one byte, reads as false.
            if (data == null || data.Length != 1)
            {
                return false;
            }
            // Any nonzero byte counts as true; only 0x00 reads as false.
            return data[0] != 0x00;
        }

        /// <summary>
        /// Parses the buffer and creates an instance of the <see cref="BooleanNode"/> class.
        /// </summary>
        public static BooleanNode Parse(byte[] buffer)
        {
            BooleanNode result = new BooleanNode();
            // Decodes the whole buffer into a fresh node; call ToBoolean afterwards to get the
            // value.
            Asn1Decoder.Decode(result, buffer, 0, buffer.Length);
            return result;
        }
    }
}
