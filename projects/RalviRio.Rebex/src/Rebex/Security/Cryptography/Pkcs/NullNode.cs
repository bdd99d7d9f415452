/*
 * Represents an ASN.1 NULL. The constructor supplies empty content, so the node encodes as just a
 * tag and a zero length, two bytes by Length. Decoding checks the type, then collects content like
 * any DataNode.
 */
namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 NULL value.
    /// </summary>
    /// <exclude/>
    internal class NullNode : DataNode
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullNode"/> class.
        /// </summary>
        public NullNode() : base(Asn1Type.Null, new byte[0])
        {
        }

        public override void Begin(Asn1Type type, bool constructed, int position)
        {
            Asn1Decoder.CheckType(Asn1Type.Null, type, constructed);
            base.Begin(type, constructed, position);
        }

        public override string ToString()
        {
            return "NULL";
        }
    }
}
