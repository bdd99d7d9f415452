// Stands in for the certificate class of the Rebex security library (Rebex.Security.Certificates: Certificate,
// CertificateFormat, KeyAlgorithm). A Certificate here wraps System.Security.Cryptography.X509Certificates.X509Certificate2.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.Security.Certificates
{
	public enum CertificateFormat
	{
		Der = 0,
		Base64Der = 1,
		Pfx = 2,
	}

	public enum KeyAlgorithm
	{
		Unsupported = 0,
		RSA = 1,
		DSA = 2,
		GOST_R3410_2001 = 3,
		ECDsa = 4,
	}

	/// <summary>An X.509 certificate, possibly with its private key.</summary>
	public class Certificate : IDisposable
	{
		private readonly X509Certificate2 _certificate;

		public Certificate(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			_certificate = certificate;
		}

		public Certificate(byte[] data) : this(new X509Certificate2(data))
		{
		}

		public static Certificate LoadDer(byte[] data)
		{
			return new Certificate(new X509Certificate2(data));
		}

		public static Certificate LoadDer(string path)
		{
			return new Certificate(new X509Certificate2(File.ReadAllBytes(path)));
		}

		public static Certificate LoadPfx(byte[] data, string password)
		{
			return new Certificate(new X509Certificate2(data, password, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet));
		}

		public static Certificate LoadPfx(string path, string password)
		{
			return LoadPfx(File.ReadAllBytes(path), password);
		}

		public string Thumbprint { get { return _certificate.Thumbprint; } }

		public string FriendlyName
		{
			get { return _certificate.FriendlyName; }
			set
			{
				try
				{
					_certificate.FriendlyName = value;
				}
				catch (PlatformNotSupportedException)
				{
				}
			}
		}

		public string Subject { get { return _certificate.Subject; } }

		public string Issuer { get { return _certificate.Issuer; } }

		public DateTime GetExpirationDate()
		{
			return _certificate.NotAfter;
		}

		public DateTime GetEffectiveDate()
		{
			return _certificate.NotBefore;
		}

		public bool HasPrivateKey()
		{
			return _certificate.HasPrivateKey;
		}

		public KeyAlgorithm KeyAlgorithm
		{
			get
			{
				switch (_certificate.PublicKey.Oid.Value)
				{
					case "1.2.840.113549.1.1.1": return KeyAlgorithm.RSA;
					case "1.2.840.10040.4.1": return KeyAlgorithm.DSA;
					case "1.2.840.10045.2.1": return KeyAlgorithm.ECDsa;
					case "1.2.643.2.2.19": return KeyAlgorithm.GOST_R3410_2001;
					default: return KeyAlgorithm.Unsupported;
				}
			}
		}

		/// <summary>Signs the data with the certificate's private key.</summary>
		public byte[] SignMessage(byte[] data, Rebex.Security.Cryptography.SignatureParameters parameters)
		{
			// Only an RSA private key can sign in this stub, so a certificate with a DSA or ECDSA
			// key throws here. Rebex's Certificate also signs with DSA and ECDSA keys.
			System.Security.Cryptography.RSA rsa = _certificate.GetRSAPrivateKey();
			if (rsa == null)
				throw new System.Security.Cryptography.CryptographicException("The certificate has no RSA private key.");
			System.Security.Cryptography.HashAlgorithmName hash;
			switch (parameters == null ? Rebex.Security.Cryptography.HashingAlgorithmId.SHA256 : parameters.HashAlgorithm)
			{
				case Rebex.Security.Cryptography.HashingAlgorithmId.SHA1: hash = System.Security.Cryptography.HashAlgorithmName.SHA1; break;
				case Rebex.Security.Cryptography.HashingAlgorithmId.SHA384: hash = System.Security.Cryptography.HashAlgorithmName.SHA384; break;
				case Rebex.Security.Cryptography.HashingAlgorithmId.SHA512: hash = System.Security.Cryptography.HashAlgorithmName.SHA512; break;
				default: hash = System.Security.Cryptography.HashAlgorithmName.SHA256; break;
			}
			if (parameters != null && parameters.PaddingScheme == Rebex.Security.Cryptography.SignaturePaddingScheme.Pss)
			{
				// PSS (MGF1 with the same hash, salt as long as the hash, as .NET's RSASignaturePadding.Pss) through
				// BouncyCastle: the framework's RSACryptoServiceProvider (Mono's too) signs with PKCS#1 v1.5 only
				Org.BouncyCastle.Crypto.IDigest digest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(hash.Name);
				var signer = new Org.BouncyCastle.Crypto.Signers.PssSigner(new Org.BouncyCastle.Crypto.Engines.RsaBlindedEngine(), digest, digest.GetDigestSize());
				var key = Org.BouncyCastle.Security.DotNetUtilities.GetRsaKeyPair(rsa.ExportParameters(true)).Private;
				signer.Init(true, new Org.BouncyCastle.Crypto.Parameters.ParametersWithRandom(key, new Org.BouncyCastle.Security.SecureRandom()));
				signer.BlockUpdate(data, 0, data.Length);
				return signer.GenerateSignature();
			}
			return rsa.SignData(data, hash, System.Security.Cryptography.RSASignaturePadding.Pkcs1);
		}

		public byte[] ToDer()
		{
			return _certificate.Export(X509ContentType.Cert);
		}

		public void Save(Stream output, CertificateFormat format)
		{
			byte[] data;
			switch (format)
			{
				case CertificateFormat.Pfx:
					data = ExportPfx();
					break;
				case CertificateFormat.Base64Der:
					data = System.Text.Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(ToDer(), Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----\r\n");
					break;
				default:
					data = ToDer();
					break;
			}
			output.Write(data, 0, data.Length);
		}

		/// <summary>
		/// The certificate with its key as PKCS #12 with an empty password (LoadPfx(data, null) reads it). An RSA key is
		/// written through BouncyCastle: Mono writes a private exponent shorter than the modulus with a zero byte before
		/// it, and its own reader then drops the key without a word (about one key in fifteen).
		/// </summary>
		private byte[] ExportPfx()
		{
			System.Security.Cryptography.RSA rsa = _certificate.GetRSAPrivateKey();
			if (rsa == null)
				return _certificate.Export(X509ContentType.Pfx, string.Empty);
			var pfx = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
			pfx.SetKeyEntry("key", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(Org.BouncyCastle.Security.DotNetUtilities.GetRsaKeyPair(rsa.ExportParameters(true)).Private),
				new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(_certificate.RawData)) });
			using (var stream = new MemoryStream())
			{
				pfx.Save(stream, new char[0], new Org.BouncyCastle.Security.SecureRandom());
				return stream.ToArray();
			}
		}

		public void Save(string path, CertificateFormat format)
		{
			using (FileStream f = File.Create(path))
				Save(f, format);
		}

		public static explicit operator X509Certificate2(Certificate certificate)
		{
			return certificate == null ? null : new X509Certificate2(certificate._certificate);
		}

		public static implicit operator Certificate(X509Certificate2 certificate)
		{
			return certificate == null ? null : new Certificate(certificate);
		}

		public void Dispose()
		{
			_certificate.Reset();
		}

		public override string ToString()
		{
			return _certificate.Subject;
		}
	}
}
