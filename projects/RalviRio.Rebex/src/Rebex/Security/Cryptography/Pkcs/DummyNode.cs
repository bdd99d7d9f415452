/*
 * A shared, stateless sink for elements that are to be skipped: every call is ignored, children
 * get the same instance back so a whole subtree is discarded, and saving writes nothing.
 */
namespace Rebex.Security.Cryptography.Pkcs
{
    internal sealed class DummyNode : IAsn1Node
    {
        public static readonly DummyNode Value = new DummyNode();

        private DummyNode()
        {
        }

        public void Begin(Asn1Type type, bool constructed, int position)
        {
        }

        public IAsn1Node CreateNode(Asn1Type type, bool constructed, int position)
        {
            return this;
        }

        public void GrowNode(byte[] buffer, int offset, int count)
        {
        }

        public void Finish()
        {
        }

        void IAsn1Node.Save(Asn1Encoder output)
        {
        }
    }
}
