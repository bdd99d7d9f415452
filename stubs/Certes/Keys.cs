// Stand-in for the key, CSR and certificate types of the ACME client package Certes (not served here): account and
// certificate keys (KeyFactory, IKey), CsrInfo, the issued CertificateChain and its PFX export, built on BouncyCastle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Certes
{
	public enum KeyAlgorithm
	{
		RS256,
		ES256
	}

	public interface IKey
	{
		KeyAlgorithm Algorithm { get; }

		byte[] ToDer();
	}

	public static class KeyFactory
	{
		public static IKey NewKey(KeyAlgorithm algorithm)
		{
			var random = new SecureRandom();
			if (algorithm == KeyAlgorithm.RS256)
			{
				var rsa = new RsaKeyPairGenerator();
				rsa.Init(new KeyGenerationParameters(random, 2048));
				return new Key(rsa.GenerateKeyPair());
			}
			var ec = new ECKeyPairGenerator();
			ec.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, random));
			return new Key(ec.GenerateKeyPair());
		}

		public static IKey FromDer(byte[] der)
		{
			var privateKey = PrivateKeyFactory.CreateKey(der);
			if (privateKey is RsaPrivateCrtKeyParameters rsa)
				return new Key(new AsymmetricCipherKeyPair(new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent), rsa));
			var ec = (ECPrivateKeyParameters)privateKey;
			return new Key(new AsymmetricCipherKeyPair(new ECPublicKeyParameters(ec.AlgorithmName, ec.Parameters.G.Multiply(ec.D).Normalize(), ec.PublicKeyParamSet), ec));
		}
	}

	internal sealed class Key : IKey
	{
		public Key(AsymmetricCipherKeyPair keyPair)
		{
			KeyPair = keyPair;
		}

		public AsymmetricCipherKeyPair KeyPair { get; }

		public KeyAlgorithm Algorithm => KeyPair.Private is RsaKeyParameters ? KeyAlgorithm.RS256 : KeyAlgorithm.ES256;

		public byte[] ToDer() => PrivateKeyInfoFactory.CreatePrivateKeyInfo(KeyPair.Private).GetDerEncoded();

		/// <summary>The JWK thumbprint (RFC 7638) that key authorizations end with.</summary>
		public string Thumbprint()
		{
			string jwk;
			if (KeyPair.Public is RsaKeyParameters rsa)
				jwk = "{\"e\":\"" + Base64Url(rsa.Exponent.ToByteArrayUnsigned()) + "\",\"kty\":\"RSA\",\"n\":\"" + Base64Url(rsa.Modulus.ToByteArrayUnsigned()) + "\"}";
			else
			{
				var q = ((ECPublicKeyParameters)KeyPair.Public).Q;
				jwk = "{\"crv\":\"P-256\",\"kty\":\"EC\",\"x\":\"" + Base64Url(q.AffineXCoord.GetEncoded()) + "\",\"y\":\"" + Base64Url(q.AffineYCoord.GetEncoded()) + "\"}";
			}
			using (var sha = SHA256.Create())
				return Base64Url(sha.ComputeHash(Encoding.UTF8.GetBytes(jwk)));
		}

		public static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
	}

	public class CsrInfo
	{
		public string CountryName { get; set; }

		public string State { get; set; }

		public string Locality { get; set; }

		public string Organization { get; set; }

		public string OrganizationUnit { get; set; }

		public string CommonName { get; set; }
	}

	public class CertificateContent
	{
		internal CertificateContent(X509Certificate certificate)
		{
			X509 = certificate;
		}

		internal X509Certificate X509 { get; }

		public byte[] ToDer() => X509.GetEncoded();

		public string ToPem() => "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(ToDer(), Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n";
	}

	public class CertificateChain
	{
		internal CertificateChain(CertificateContent certificate, IList<CertificateContent> issuers)
		{
			Certificate = certificate;
			Issuers = issuers;
		}

		public CertificateContent Certificate { get; }

		public IList<CertificateContent> Issuers { get; }
	}

	public static class CertificateChainExtensions
	{
		public static Pkcs.PfxBuilder ToPfx(this CertificateChain certificateChain, IKey certKey) => new Pkcs.PfxBuilder(certificateChain, certKey);
	}
}

namespace Certes.Pkcs
{
	public class PfxBuilder
	{
		private readonly CertificateChain chain;
		private readonly IKey key;

		internal PfxBuilder(CertificateChain chain, IKey key)
		{
			this.chain = chain;
			this.key = key;
		}

		/// <summary>
		/// The leaf and the given issuers go into the store as they are, with no chain built or
		/// checked. Certes' PfxBuilder instead completes the chain from issuer certificates it
		/// holds or is given, and throws when an issuer can't be found.
		/// </summary>
		public byte[] Build(string friendlyName, string password)
		{
			var entries = new List<X509CertificateEntry> { new X509CertificateEntry(chain.Certificate.X509) };
			foreach (var issuer in chain.Issuers)
				entries.Add(new X509CertificateEntry(issuer.X509));
			var store = new Pkcs12StoreBuilder().Build();
			store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(((Key)key).KeyPair.Private), entries.ToArray());
			using (var stream = new MemoryStream())
			{
				store.Save(stream, password.ToCharArray(), new SecureRandom());
				return stream.ToArray();
			}
		}
	}
}
