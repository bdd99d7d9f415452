using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Certificate = Rebex.Security.Certificates.Certificate;

/// <summary>
/// New self-signed certificates with their private key (RSA 2048, SHA-256) for the credentials the archive signs in
/// or signs with (Microsoft 365 application credentials, signed envelopes). The client calls it CertificateHelper.
/// Made with BouncyCastle (MimeKit's), as Mono has no CertificateRequest.
/// </summary>
internal static class CertificateFactory
{
	/// <param name="subject">A distinguished name ("CN=…"), or a plain name that becomes the common name.</param>
	public static Certificate CreateNewSelfSignedCertificate(string subject, int lifetimeInDays)
	{
		if (subject == null)
		{
			throw new ArgumentNullException(nameof(subject));
		}
		var random = new SecureRandom();
		var keyGenerator = new RsaKeyPairGenerator();
		keyGenerator.Init(new KeyGenerationParameters(random, 2048));
		AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

		var name = new X509Name(subject.Contains("=") ? subject : "CN=" + subject);
		var generator = new X509V3CertificateGenerator();
		generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
		generator.SetIssuerDN(name);
		generator.SetSubjectDN(name);
		generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
		generator.SetNotAfter(DateTime.UtcNow.AddDays(lifetimeInDays));
		generator.SetPublicKey(keys.Public);
		generator.AddExtension(X509Extensions.KeyUsage, false, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
		Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

		Pkcs12Store store = new Pkcs12StoreBuilder().Build();
		store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(certificate) });
		string password = Guid.NewGuid().ToString("N");
		using (var pfx = new MemoryStream())
		{
			store.Save(pfx, password.ToCharArray(), random);
			return new X509Certificate2(pfx.ToArray(), password, X509KeyStorageFlags.Exportable);
		}
	}
}
