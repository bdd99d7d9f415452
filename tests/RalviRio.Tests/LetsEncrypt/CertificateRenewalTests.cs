using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace RalviRio.Tests.LetsEncrypt
{
    /// <summary>
    /// The server's Let's Encrypt renewal as WindowsService.Start sets it up from the server's settings (account, callback
    /// for the new thumbprint, account key handler, challenge port, the configured certificate and host name): the heartbeat finds the certificate
    /// due, orders a new one from the ACME stand-in and installs it in the machine store in place of the old one.
    /// </summary>
    [Collection("LetsEncrypt")]
    public class CertificateRenewalTests
    {
        /// <summary>A self-signed certificate for the domain with its private key, valid for the given days.</summary>
        internal static X509Certificate2 Certificate(string domain, int days, out Org.BouncyCastle.X509.X509Certificate certificate)
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair keyPair = generator.GenerateKeyPair();
            var name = new X509Name("CN=" + domain);
            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certificateGenerator.SetIssuerDN(name);
            certificateGenerator.SetSubjectDN(name);
            certificateGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificateGenerator.SetNotAfter(DateTime.UtcNow.AddDays(days));
            certificateGenerator.SetPublicKey(keyPair.Public);
            certificate = certificateGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keyPair.Private));
            var pfx = new Pkcs12StoreBuilder().Build();
            pfx.SetKeyEntry("old", new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });
            using (var stream = new MemoryStream())
            {
                pfx.Save(stream, "secret".ToCharArray(), new SecureRandom());
                return new X509Certificate2(stream.ToArray(), "secret", X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>
        /// Mono's machine store keeps only the certificate; it gives it back with its private key when the key is in the
        /// machine key container named by the hash of the certificate's signed part.
        /// </summary>
        internal static RSACryptoServiceProvider KeepPrivateKeyForMonoStore(X509Certificate2 certificate, Org.BouncyCastle.X509.X509Certificate bcCertificate)
        {
            if (Type.GetType("Mono.Runtime") == null)
                return null;
            string container = BitConverter.ToString(SHA256.Create().ComputeHash(bcCertificate.GetTbsCertificate())).Replace("-", "");
            var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container, Flags = CspProviderFlags.UseMachineKeyStore });
            key.ImportParameters(((RSA)certificate.PrivateKey).ExportParameters(true));
            key.PersistKeyInCsp = true;
            return key;
        }

        /// <summary>
        /// Makes a certificate for the domain and installs it in the machine store with its key. Mono's store gives a
        /// certificate its key only when its TLS layer reads the key, and Mono writes a private exponent shorter than the
        /// modulus with a zero byte before it, which that reader refuses (about one key in fifteen): such a certificate
        /// is taken out again and a new one made.
        /// </summary>
        internal static X509Certificate2 InstallWithKey(string domain, int days, out RSACryptoServiceProvider key)
        {
            for (int attempt = 1; ; attempt++)
            {
                var certificate = Certificate(domain, days, out var bcCertificate);
                key = KeepPrivateKeyForMonoStore(certificate, bcCertificate);
                CertificateStore.InstallCertificate(certificate);
                if (attempt == 20 || CertificateStore.GetEffectiveCertificateFromStore(false, certificate.Thumbprint) != null)
                    return certificate;
                Uninstall(certificate, key);
            }
        }

        /// <summary>Takes the certificate out of the machine store and its key out of the machine key set.</summary>
        internal static void Uninstall(X509Certificate2 certificate, RSACryptoServiceProvider key)
        {
            if (certificate != null)
                CertificateStore.UninstallCertificate(certificate.Thumbprint);
            if (key != null)
            {
                key.PersistKeyInCsp = false;
                key.Clear();
            }
        }

        static bool InStore(string thumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).Count > 0;
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void ACertificateDueForRenewalIsReplacedByOneFromTheAcmeServerEvenBesideAMissingOne()
        {
            var old = InstallWithKey("localhost", 10, out var oldKey);
            string renewedThumbprint = null;
            var renewed = new ManualResetEventSlim();
            bool configurationFileExisted = File.Exists(ServerConfiguration.FilePath);
            try
            {
                // the settings Start reads, and the manager built from them as Start builds it
                var configuration = ServerConfiguration.Instance;
                configuration.LetsEncryptEnabled = true;
                configuration.LetsEncryptEmailAddress = "postmaster@localhost";
                configuration.LetsEncryptHostname = "localhost";
                configuration.TlsCertificateThumbprint = old.Thumbprint;
                configuration.EndpointLetsEncryptHTTP01Challenge.Port = TestHttp.FreePort();
                Certes.AcmeStandIn.Http01Port = configuration.EndpointLetsEncryptHTTP01Challenge.GetEffectivePort();
                ArgumentValidator.EmailAddress(configuration.LetsEncryptEmailAddress, "Lets Encrypt Email Address");
                var account = new LetsEncryptAccount();
                account.EmailAddress = configuration.LetsEncryptEmailAddress;
                using (CertificateOrdererTests.WithoutSynchronizationContext(() => new LetsEncryptCertificateManager(
                        account,
                        thumbprint => { renewedThumbprint = thumbprint; renewed.Set(); },
                        new EnvironmentKeyHandler(RalviRio.Server.WindowsService.SaveLetsEncryptAccountKey),
                        configuration.EndpointLetsEncryptHTTP01Challenge.GetEffectivePort())
                    .AddManagedCertificate("0000000000000000000000000000000000000000", "missing.localhost")
                    .AddManagedCertificate(configuration.TlsCertificateThumbprint, new string[] { configuration.LetsEncryptHostname })))
                {
                    // the heartbeat's first check comes after 15 s; ordering makes RSA keys, which takes long on a loaded
                    // machine (37 s of a full run with the CPUs busy), so the wait allows minutes, not seconds; the manager
                    // is made with no synchronization context, as in the service, so its heartbeat doesn't queue for the
                    // test runner's worker threads
                    Assert.True(renewed.Wait(TimeSpan.FromMinutes(5)));
                    for (int i = 0; i < 600 && InStore(old.Thumbprint); i++)
                        Thread.Sleep(100);
                }

                Assert.NotEqual(old.Thumbprint, renewedThumbprint);
                Assert.True(InStore(renewedThumbprint));
                Assert.False(InStore(old.Thumbprint));
                Assert.Same(account.PrivateKeys[DeploymentEnvironment.Production], ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyProduction);
            }
            finally
            {
                ServerConfiguration.Instance.LetsEncryptEnabled = false;
                ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyProduction = null;
                if (!configurationFileExisted)
                    File.Delete(ServerConfiguration.FilePath);
                Uninstall(old, oldKey);
                if (renewedThumbprint != null)
                    CertificateStore.UninstallCertificate(renewedThumbprint);
            }
        }
    }
}
