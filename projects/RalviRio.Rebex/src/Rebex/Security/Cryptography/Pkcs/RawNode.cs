/*
 * Captures an ASN.1 element as opaque bytes instead of interpreting it. The decoder calls Begin,
 * then CreateNode for each child and GrowNode with data, then Finish. Every child request gets one
 * shared InnerRawNode that forwards its data back to the outer buffer, so bytes from any nesting
 * depth end up in one stream. Finish turns that stream into Value, and Save writes it back out
 * unchanged through WriteRawData.
 */
using System;
using System.IO;

namespace Rebex.Security.Cryptography.Pkcs
{
    internal class RawNode : IAsn1NodeRaw
    {
        private byte[] _value;
        private MemoryStream _buffer;
        private IAsn1NodeRaw _inner;

        public RawNode(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The caller's array is kept, not copied, so later changes to it show in Value and in
            // the saved output.
            _value = data;
        }

        internal RawNode()
        {
        }

        public RawNode Clone()
        {
            RawNode copy = new RawNode();
            if (_value != null)
            {
                // Only the collected bytes are copied; a clone made during decoding has no buffer
                // and no inner node.
                copy._value = (byte[])_value.Clone();
            }
            return copy;
        }

        #region IAsn1Node Members

        public void Begin(Asn1Type type, bool constructed, int position)
        {
            _buffer = new MemoryStream();
        }
        public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
        {
            if (_inner == null)
            {
                // Created once per decode and reused for every nested element, whatever its depth.
                _inner = new InnerRawNode(this);
            }
            return _inner;
        }

        public void GrowNode(byte[] buffer, int offset, int count)
        {
            _buffer.Write(buffer, offset, count);
        }

        public virtual void Finish()
        {
            _value = _buffer.ToArray();
            _buffer = null;
            // Dropping the inner node makes the next decode start with a fresh one.
            _inner = null;
        }

        #endregion

        public byte[] Value
        {
            get { return _value; }
        }

        void IAsn1Node.Save(Asn1Encoder output)
        {
            output.WriteRawData(_value);
        }

        private class InnerRawNode : IAsn1NodeRaw
        {
            private readonly RawNode _outer;

            public void Begin(Asn1Type type, bool constructed, int position)
            {
            }

            public InnerRawNode(RawNode outer)
            {
                _outer = outer;
            }

            public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
            {
                return this;
            }
            public void GrowNode(byte[] buffer, int offset, int count)
            {
                _outer.GrowNode(buffer, offset, count);
            }

            public void Finish()
            {
            }

            void IAsn1Node.Save(Asn1Encoder output)
            {
            }
        }
    }
}
