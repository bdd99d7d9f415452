/*
 * Converts a signature between the raw bytes used when signing and the encoded form carried in
 * messages, depending on the key algorithm. RSA and GOST R 34.10-2001 signatures pass through
 * unchanged in both directions. Only DSA is wrapped in, or unwrapped from, the DssSigValue ASN.1
 * structure.
 */
using Rebex.Security.Certificates;
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography.Pkcs
{
	internal class SignatureHelper
	{
		public static byte[] DecodeSignature(byte[] encodedSignature, KeyAlgorithm ka)
		{
			switch (ka)
			{
				case Rebex.Security.Certificates.KeyAlgorithm.RSA:
				case Rebex.Security.Certificates.KeyAlgorithm.GOST_R3410_2001:
					return encodedSignature;
				case Rebex.Security.Certificates.KeyAlgorithm.DSA:
					{
						var dss = new DssSigValue();
						// Decoding and then calling GetSignature turns the ASN.1 structure back
						// into raw bytes. EncodeSignature does the reverse, so for DSA the two
						// methods round-trip.
						Asn1Decoder.Decode(dss, encodedSignature);
						return dss.GetSignature();
					}
				default:
					throw new CryptographicException("Unsupported signature algorithm.");
			}
			
		}

		public static byte[] EncodeSignature(byte[] signature, KeyAlgorithm ka)
		{
			switch (ka)
			{
				case Rebex.Security.Certificates.KeyAlgorithm.RSA:
				case Rebex.Security.Certificates.KeyAlgorithm.GOST_R3410_2001:
					return signature;
				case Rebex.Security.Certificates.KeyAlgorithm.DSA:
					{
						var dss = new DssSigValue(signature);
						return Asn1Encoder.Encode(dss);
					}
				default:
					throw new CryptographicException("Unsupported signature algorithm.");
			}
		}
	}
}
