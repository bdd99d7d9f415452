/*
 * Checks message signatures when checking is active, and reports a public key hash.
 */
using Rebex.Net;
using Rebex.Mail;

internal interface ISignatureChecker
{
    bool GetSignatureCheckIsActive();
    void CheckSignature(MailInfo mailInfo);
    string GetPublicKeyHash();
}
