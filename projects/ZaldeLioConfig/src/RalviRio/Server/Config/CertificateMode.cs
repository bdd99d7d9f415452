/*
 * Certificate choices: none, self-signed, an existing certificate or one from Let's Encrypt.
 */
namespace RalviRio.Server.Config
{
    public enum CertificateMode
    {
        None = 0,
        SelfSigned = 1,
        ExistingCertificate = 2,
        LetsEncrypt = 3
    }
}
