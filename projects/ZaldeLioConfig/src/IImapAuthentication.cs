/*
 * Validates settings, logs an Imap client in and supplies a cache prefix.
 */
using Rebex.Net;

internal interface IImapAuthentication
{
    void Validate();
    void Login(Imap imap);
    string RalviRioCachePrefix();
}
