/*
 * Wraps a stream in an SslStream and runs a mutual-TLS handshake as either server or client, with
 * the TLS versions taken from InfrastructureHttp. On the server side the peer is accepted when the
 * caller's thumbprint predicate accepts its certificate. On the client side it is accepted when
 * the InfrastructureServerCertificateAcceptor matches it. In both cases the decision comes from
 * that check alone, not from sslPolicyErrors or the chain. If the handshake fails, the SslStream
 * is disposed and the exception is rethrown.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Logging;
using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace RalviRio.Cloud.Common
{
    public static class InfrastructureTcpSecurity
    {
        public static SslStream AuthenticateStreamAsServer(Stream server, X509Certificate2 clientCertificate, Predicate<string> acceptClientCertificateThumbprint, bool encryptOnly)
        {
            // Returning false from this callback makes AuthenticateAsServer throw, which the catch
            // below turns into disposal.
            var validateCallback = new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                var certificate2 = certificate as X509Certificate2;

                if (certificate2 != null)
                {
                    DebugLog.hbj(az.ctz.Get(322202));
                    bool isAccepted = acceptClientCertificateThumbprint(certificate2.Thumbprint);
                    DebugLog.hbj(string.Format(az.ctz.Get(322247), certificate2.Thumbprint, certificate2.Subject, certificate2.NotBefore, certificate2.NotAfter));
                    if (isAccepted)
                    {
                        DebugLog.hbj(az.ctz.Get(322377));
                    }
                    else
                    {
                        DebugLog.hbl(az.ctz.Get(322430));
                    }

                    return isAccepted;
                }
                else if (certificate != null)
                {
                    DebugLog.hbl(az.ctz.Get(322483), certificate.GetType().FullName);
                    return false;
                }

                DebugLog.hbl(az.ctz.Get(322548));
                return false;
            });

            // The second SslStream argument is leaveInnerStreamOpen. When encryptOnly is true,
            // disposing the SslStream leaves the server stream open.
            var stream = new SslStream(server, encryptOnly, validateCallback);

            try
            {
                // Here clientCertificate is the local certificate presented to the peer. The true
                // argument requires the peer to send a certificate, and revocation is not checked.
                stream.AuthenticateAsServer(clientCertificate, true, RalviRio.Core.InfrastructureHttp.TransportSecurityTlsVersions, false);
                return stream;
            }
            catch
            {
                Disposer.DisposeAndNullify(ref stream);
                throw;
            }
        }

        public static SslStream AuthenticateStreamAsClient(string targetHost, Stream client, X509Certificate2 clientCertificate, InfrastructureServerCertificateAcceptor acceptServerCertificate, bool encryptOnly)
        {
            var validateCallback = new RemoteCertificateValidationCallback(delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                var certificate2 = certificate as X509Certificate2;

                if (certificate2 != null)
                {
                    DebugLog.hbj(az.ctz.Get(322585));
                    DebugLog.hbj(az.ctz.Get(322630) + acceptServerCertificate.Thumbprint + az.ctz.Get(15477));
                    DebugLog.hbj(string.Format(az.ctz.Get(322687), certificate2.Thumbprint, certificate2.Subject, certificate2.NotBefore, certificate2.NotAfter));
                    // Match alone decides acceptance, and the logging around it does not change
                    // the outcome.
                    var isAccepted = acceptServerCertificate.Match(certificate2);
                    if (isAccepted)
                    {
                        DebugLog.hbj(az.ctz.Get(322817));
                        return isAccepted;
                    }

                    DebugLog.hbl(az.ctz.Get(322870));
                    return isAccepted;
                }

                // Reached when the server sent no certificate or sent one that is not an
                // X509Certificate2.
                DebugLog.hbl(az.ctz.Get(322923) + acceptServerCertificate.Thumbprint + az.ctz.Get(15273));
                return false;
            });

            var localCertificateSelectionCallback = new LocalCertificateSelectionCallback(delegate (object sender, string targetHost2, X509CertificateCollection clientCertificates, X509Certificate serverCertificate, string[] issuers)
            {
                // The candidates are the collection passed to AuthenticateAsClient, which holds
                // only clientCertificate, so that certificate is offered whenever the server asks.
                // An empty or null collection offers none.
                if (clientCertificates != null && clientCertificates.Count > 0)
                {
                    return clientCertificates[0];
                }

                return null;
            });

            var stream = new SslStream(client, encryptOnly, validateCallback, localCertificateSelectionCallback);
            try
            {
                stream.AuthenticateAsClient(targetHost, new X509CertificateCollection(new[] { clientCertificate }), RalviRio.Core.InfrastructureHttp.TransportSecurityTlsVersions, false);
                return stream;
            }
            catch
            {
                Disposer.DisposeAndNullify(ref stream);
                throw;
            }
        }
    }
}
