/*
 * Connection details for a mail server: host, protocol, credentials, a settable timeout, debug
 * logging, two certificate-check hooks and a mailbox cache.
 */
using System.Net.Security;
using Rebex.Net;

internal interface IServerConnectionSettings
{
    string Host { get; }
    string Protocol { get; }
    string UserName { get; }
    string Password { get; }
    int Timeout { get; set; }
    bool WriteConnectionDebugLog { get; }
    RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; }
    ICertificateVerifier CertificateVerifier { get; }
    MailboxCache MailboxCache { get; }
}
