/*
 * Logs in to IMAP with a user name and password, letting the library choose the mechanism first.
 * If the server answers with a protocol error, it tries once more with clear-text authentication.
 * Any other IMAP failure is rethrown. The cache prefix is the user name followed by "$", so "bob"
 * gives "bob$".
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using Rebex.Net;

internal sealed class PasswordAuthenticator : IImapAuthentication
{
    public string UserName { get; set; }
    public string Password { get; set; }

    public void Validate()
    {
        if (UserName == null)
        {
            throw new ArgumentNullException("userName");
        }

        if (Password == null)
        {
            throw new ArgumentNullException("password");
        }
    }

    public void Login(Imap imap)
    {
        // "(NTLM)" is logged in place of a null user name.
        Logger.Info("Authenticating user $", UserName ?? "(NTLM)");
        try
        {
            imap.Login(UserName, Password, ImapAuthentication.Auto);
        }
        catch (ImapException x)
        {
            // Only ProtocolError leads to the clear-text retry, and a failure of that retry
            // propagates unchanged.
            if (x.Status == ImapExceptionStatus.ProtocolError)
            {
                Logger.Exception("ImapVirtualConnection.Authenticate", x);
                Logger.Info("Unable to authenticate, retrying with clear-text authentication...");
                imap.Login(UserName, Password, ImapAuthentication.ClearText);
            }
            else
            {
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }

    public string RalviRioCachePrefix()
    {
        return UserName + "$";
    }
}
