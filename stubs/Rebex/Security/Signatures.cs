// Stands in for the signature parameters of the Rebex security library (Rebex.Security.Cryptography:
// SignatureParameters, HashingAlgorithmId, SignaturePaddingScheme) with which the export profiles sign data
// through Certificate.SignMessage (done by the certificate's RSA key).
namespace Rebex.Security.Cryptography
{
	public enum HashingAlgorithmId
	{
		SHA1 = 0,
		SHA256 = 1,
		SHA384 = 2,
		SHA512 = 3,
	}

	public enum SignaturePaddingScheme
	{
		Pkcs1 = 0,
		Pss = 1,
	}

	public class SignatureParameters
	{
		public HashingAlgorithmId HashAlgorithm { get; set; }

		public SignaturePaddingScheme PaddingScheme { get; set; }
	}
}
