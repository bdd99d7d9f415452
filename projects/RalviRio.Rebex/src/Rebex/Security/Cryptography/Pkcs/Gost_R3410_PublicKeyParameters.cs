/*
 * Holds the three object identifiers that describe a GOST R 34.10-2001 public key, and moves them
 * to and from ASN.1. During decoding, the decoder drives the IAsn1Node callbacks in order: Begin
 * checks for a constructed SEQUENCE, CreateNode hands out a fresh OidNode for each element
 * position, and Finish runs at the end. Encoding writes the same SEQUENCE through Save. The
 * properties read whatever OidNode currently fills each slot.
 */
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <remarks>
	/// <para>Definition of ASN.1 structure according to GOST R 34.10-2001.</para>
	/// <code>
	/// Gost-R3410-PublicKeyParameters ::= SEQUENCE {
	///		 publicKeyParamSet           OBJECT IDENTIFIER               -- R 34.10 Public Key Parameter set
	///		 digestParamSet              OBJECT IDENTIFIER               -- R 34.10 Digest Parameter set
	///		 encryptionParamSet          OBJECT IDENTIFIER OPTIONAL      -- Encryption data element
	/// }
	/// </code>
	/// </remarks>
	internal class Gost_R3410_PublicKeyParameters : IAsn1Node
	{
		private OidNode _publicKeyParamSet;
		private OidNode _digestParamSet;
		private OidNode _encryptionParamSet;

		public ObjectIdentifier PublicKeyParamSet
		{
			get
			{
				return _publicKeyParamSet.Oid;
			}
		}

		public ObjectIdentifier DigestParamSet
		{
			get
			{
				return _digestParamSet.Oid;
			}
		}

		public ObjectIdentifier EncryptionParamSet
		{
			get
			{
				return _encryptionParamSet.Oid;
			}
		}

		public Gost_R3410_PublicKeyParameters()
		{
			// These defaults stay in place until a decode replaces them. CreateNode only replaces
			// a field when its position appears in the input, so a decoded two-element SEQUENCE
			// keeps this default encryption set.
			_publicKeyParamSet = new OidNode("1.2.643.2.2.36.0");
			_digestParamSet = new OidNode("1.2.643.2.2.30.1");
			_encryptionParamSet = new OidNode("1.2.643.2.2.31.1");
		}

		void IAsn1Node.Begin(Asn1Type type, bool constructed, int position)
		{
			Asn1Decoder.CheckType(Asn1Type.Sequence, type, constructed);
		}

		IAsn1Node IAsn1Node.CreateNode(Asn1Type type, bool constructed, int position)
		{
			switch (position)
			{
				case 0:
					_publicKeyParamSet = new OidNode();
					return _publicKeyParamSet;
				case 1:
					_digestParamSet = new OidNode();
					return _digestParamSet;
				case 2:
					_encryptionParamSet = new OidNode();
					return _encryptionParamSet;
				default:
					return null;
			}
		}

		void IAsn1Node.GrowNode(byte[] buffer, int offset, int count)
		{ }

		void IAsn1Node.Finish()
		{
			if (_publicKeyParamSet == null)
				throw new CryptographicException("Public key parameter set not found in DSS signature.");
			if (_digestParamSet == null)
				throw new CryptographicException("Digest parameter set not found in DSS signature.");
		}

		void IAsn1Node.Save(Asn1Encoder output)
		{
			// The encryption set is optional and is left out when it equals the constructor
			// default. As a result, a two-element input that is decoded and then saved again still
			// comes out with two elements.
			if (_encryptionParamSet.Oid.Value == "1.2.643.2.2.31.1")
			{
				output.WriteSequence(_publicKeyParamSet, _digestParamSet);
			}
			else
			{
				output.WriteSequence(_publicKeyParamSet, _digestParamSet, _encryptionParamSet);
			}
		}
	}
}
