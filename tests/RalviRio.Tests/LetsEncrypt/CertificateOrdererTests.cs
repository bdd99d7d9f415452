using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

namespace RalviRio.Tests.LetsEncrypt
{
    /// <summary>
    /// The server's Let's Encrypt ordering (CertificateOrderer) against the ACME stand-in, which validates the
    /// http-01 challenges at the orderer's challenge response server on this machine.
    /// </summary>
    [Collection("LetsEncrypt")]
    public class CertificateOrdererTests
    {
        /// <summary>
        /// Runs with no synchronization context, as the server's own threads do (the service's Start, the renewal's
        /// heartbeat): the ordering's awaits then continue on the thread pool, not on the test runner's few worker threads,
        /// which tests blocking at the same time may all hold.
        /// </summary>
        internal static T WithoutSynchronizationContext<T>(Func<T> run)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return run();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        static CertificateOrderer Order(LetsEncryptAccount account, List<byte[]> newAccountKeys)
        {
            int port = TestHttp.FreePort();
            Certes.AcmeStandIn.Http01Port = port;
            return WithoutSynchronizationContext(() => CertificateOrderer.OrderCertificateAsync(null, DeploymentEnvironment.Staging, account, (environment, key) => newAccountKeys.Add(key), port, "localhost")
                .GetAwaiter().GetResult());
        }

        [Fact]
        public void OrdersACertificateForTheDomainAndCreatesTheAccount()
        {
            var account = new LetsEncryptAccount { EmailAddress = "postmaster@localhost" };
            var newAccountKeys = new List<byte[]>();

            var orderer = Order(account, newAccountKeys);
            var certificate = new X509Certificate2(orderer.ExportCertificatePfx("RalviRio Server (Let's Encrypt)", "secret"), "secret");

            Assert.Equal("CN=localhost", certificate.Subject);
            Assert.True(certificate.HasPrivateKey);
            Assert.True(certificate.NotAfter > DateTime.Now.AddDays(80));
            var key = Assert.Single(newAccountKeys);
            Assert.Same(key, account.PrivateKeys[DeploymentEnvironment.Staging]);
        }

        [Fact]
        public void AnAccountWithAStoredKeySignsInWithItAndCreatesNoNewAccount()
        {
            var account = new LetsEncryptAccount { EmailAddress = "postmaster@localhost" };
            var storedKey = Certes.KeyFactory.NewKey(Certes.KeyAlgorithm.ES256).ToDer();
            account.PrivateKeys[DeploymentEnvironment.Staging] = storedKey;
            var newAccountKeys = new List<byte[]>();

            var orderer = Order(account, newAccountKeys);

            Assert.Empty(newAccountKeys);
            Assert.Same(storedKey, account.PrivateKeys[DeploymentEnvironment.Staging]);
            Assert.NotEmpty(orderer.ExportCertificatePfx("RalviRio Server (Let's Encrypt)", "secret"));
        }
    }
}
