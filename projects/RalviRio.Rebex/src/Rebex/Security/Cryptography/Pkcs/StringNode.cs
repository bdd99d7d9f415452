/*
 * Decodes ASN.1 character string types into .NET strings. Begin checks that the type belongs to
 * the accepted string types and picks a text encoding for it. DataNode then gathers the content
 * bytes, and Finish decodes them with that encoding into StringValue. Types with no listed
 * encoding keep only their raw Value, leaving StringValue null and ToString empty.
 */
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Cryptography.Pkcs
{
    /// <summary>
    /// Represents an ASN.1 string value.
    /// </summary>
    /// <exclude/>
    internal class StringNode : DataNode
    {
        /// <summary>
        /// Chosen per decode in Begin; null means the content is not turned into text.
        /// </summary>
        private Encoding _encoding;
        private string _value;

        /// <summary>
        /// Creates a new instance of the <see cref="StringNode"/> class with the specified type and data.
        /// </summary>
        public StringNode(Asn1Type type, byte[] data) :
            base(type, data)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringNode"/> class.
        /// </summary>
        public StringNode()
        {
        }

        /// <summary>
        /// Begins a node.
        /// </summary>
        /// <param name="type">The ASN.1 universal type of the node.</param>
        /// <param name="constructed">true if the node is a constructed node; otherwise false.</param>
        /// <param name="position">The position of the node in the encoded stream.</param>
        public override void Begin(Asn1Type type, bool constructed, int position)
        {
            Asn1Decoder.CheckType(Asn1Type.AnyString, type, constructed);
            switch (type)
            {
                case Asn1Type.IA5String:
                case Asn1Type.PrintableString:
                    _encoding = Encoding.ASCII;
                    break;
                case Asn1Type.BmpString:
                    _encoding = Encoding.BigEndianUnicode;
                    break;
                case Asn1Type.Utf8String:
                    _encoding = Encoding.UTF8;
                    break;
                case Asn1Type.T61String:
                    // T61String content is read as ISO-8859-1, one byte per character.
                    _encoding = Encoding.GetEncoding("iso-8859-1");
                    break;
                default:
                    // Resetting to null also clears an encoding left over from an earlier decode
                    // of this instance.
                    _encoding = null;
                    break;
            }
            _value = null;
            base.Begin(type, constructed, position);
        }

        /// <summary>
        /// Provides startup and cleanup duties for the node. This
        /// member is called after child nodes have been completed.
        /// </summary>
        public override void Finish()
        {
            // base.Finish must run first because it is what fills Value from the buffer.
            base.Finish();
            if (_encoding != null)
            {
                // Nodes built through the (type, data) constructor never reach this, so their
                // StringValue stays null.
                _value = _encoding.GetString(Value, 0, Value.Length);
            }
        }

        public string StringValue
        {
            get { return _value; }
        }

        /// <summary>
        /// Converts the string to its string representation.
        /// </summary>
        public override string ToString()
        {
            return _value == null ? "" : _value;
        }

        /// <summary>
        /// Creates an instance of the <see cref="StringNode"/> class from array of bytes.
        /// </summary>
        public static StringNode Parse(byte[] buffer)
        {
            StringNode result = new StringNode();
            Asn1Decoder.Decode(result, buffer, 0, buffer.Length);
            return result;
        }
    }
}
