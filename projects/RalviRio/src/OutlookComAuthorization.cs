/*
 * Signs a user into Outlook.com interactively through MSAL and returns the resulting token cache,
 * not the access token, as a Base64 string. Two cache hooks do the work. Before each access the
 * cache is loaded with no data, and after each access its serialized bytes are captured into a
 * local variable that the method returns. On an MSAL error or an empty result, the user sees an
 * error message and the method returns null. Other exceptions are logged and rethrown.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Identity.Client;

internal static class OutlookComAuthorization
{
    public static Boolean IsOutlookComServer(String hostName)
    {
        // Compares the host against the Outlook.com IMAP host name, ignoring case.
        return String.Compare(hostName, OutlookComSettings.ImapServerHostname, StringComparison.InvariantCultureIgnoreCase) == 0;
    }

    public static async Task<String> AuthorizeOutlookComAccess(IWin32Window owner, String emailAddress)
    {
        IPublicClientApplication client = PublicClientApplicationBuilder
            .CreateWithApplicationOptions(new PublicClientApplicationOptions()
            {
                ClientId = OutlookComSettings.ClientId,
                EnablePiiLogging = false,
                IsDefaultPlatformLoggingEnabled = true,
            })
            .WithRedirectUri(OutlookComSettings.RedirectUri)
            .WithAuthority(OutlookComSettings.Authority, true)
            .Build();

        byte[] refreshToken = null;
        // Every cache access starts from no stored data, so an earlier session's account is not
        // reused.
        client.UserTokenCache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(null));
        // The cache is serialized after every access, so the value captured last, after the token
        // is acquired, is the one returned.
        client.UserTokenCache.SetAfterAccess(args =>
        {
            try
            {
                refreshToken = args.TokenCache.SerializeMsalV3();
            }
            catch (Exception exception)
            {
                Logger.Exception("Failed to serialize token cache for user " + emailAddress + ".", exception);
                throw;
            }
        });

        AuthenticationResult result;
        try
        {
            // ForceLogin shows the sign-in page even if a session exists, and the login hint fills
            // in the address.
            var builder = client
                .AcquireTokenInteractive(OutlookComSettings.Scopes)
                .WithUseEmbeddedWebView(true)
                .WithExtraScopesToConsent(OutlookComSettings.ExtraScopes)
                .WithPrompt(Prompt.ForceLogin)
                .WithLoginHint(emailAddress);
            // The sign-in window is parented only when the caller supplies an owner window.
            if (owner != null)
                builder = builder.WithParentActivityOrWindow(owner);

            result = await builder.ExecuteAsync();
        }
        catch (MsalException e)
        {
            Logger.Exception("Failed to acquire access token from Microsoft Identity Provider for user " + emailAddress + ".", e);
            MessageDisplay.Show(owner,
                RalviRio.Connectors.OutlookCom.SR.OutlookComAuthorizationFailed,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return null;
        }
        catch (Exception exception)
        {
            Logger.Exception("Unexpected error while acquiring access token from Microsoft Identity Provider for user " + emailAddress + ".", exception);
            throw;
        }

        if (result == null)
        {
            MessageDisplay.Show(owner, RalviRio.Connectors.OutlookCom.SR.OutlookComAuthorizationFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }

        // Returns the captured cache bytes, which carry the refresh token that
        // OutlookComImportProfile later stores in Password.
        return Convert.ToBase64String(refreshToken);
    }
}
