/*
 * Wraps another decoding and encoding node so that an implicitly tagged value is handled as its
 * underlying type. Begin accepts only a tagged element and then starts the inner node with the
 * type given at construction. CreateNode, GrowNode and Finish pass straight through, and saving
 * writes the inner node under the stored tag.
 */
using System;


namespace Rebex.Security.Cryptography.Pkcs
{
    #region ImplicitNode definition 	

    #region internal class ImplicitNode
    internal class ImplicitNode : IAsn1Node
    {
        readonly int _tag;
        readonly Asn1Type _type;
        IAsn1Node _inner;

        internal IAsn1Node Inner
        {
            get
            {
                return _inner;
            }
        }
        public int Tag	
        {
            get { return _tag; }
        }
        public ImplicitNode(IAsn1Node inner, int tag, Asn1Type type)
        {
            // A null inner node is refused at once, since every member forwards to it.
            if (inner == null)
                throw new ArgumentNullException("inner");
            _inner = inner;
            _tag = tag;
            _type = type;
        }
        public void Begin(Asn1Type type, bool constructed, int position)
        {
            Asn1Decoder.CheckType(Asn1Type.Tagged, type, constructed);
            _inner.Begin(_type, constructed, position);
        }
        public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
        {
            return _inner.CreateNode(type, constructed, position);
        }
        public void GrowNode(byte[] buffer, int offset, int count)
        {
            _inner.GrowNode(buffer, offset, count);
        }
        public void Finish()
        {
            _inner.Finish();
        }
	
        void IAsn1Node.Save(Asn1Encoder output)
        {
            output.WriteImplicit(_tag, _inner);
        }
    }
	
    #endregion		
	
    #endregion
}
