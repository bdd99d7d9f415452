/*
 * Logs in to Outlook.com over IMAP with an OAuth access token obtained through MSAL. The
 * RefreshToken property holds a Base64 copy of a serialized MSAL v3 token cache. Login loads that
 * cache, forces a silent token refresh and then saves the updated cache back into the same
 * property. The caller can therefore read RefreshToken after Login to keep the newest state. The
 * cache hooks must be set before the token request so that both the load and the save happen.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using Microsoft.Identity.Client;
using Rebex.Net;
using RalviRio.Common.Interfaces;
using SR = RalviRio.Connectors.Mailboxes.SR;

internal sealed class OutlookComAuthenticator : IImapAuthentication
{
    private string userName;
    public string UserName { 
        get { 
            return userName;
        } 
        set {
            userName = value;
        } 
    }
    private string refreshToken;
    /// <summary>
    /// Permanent long lived refresh-token.
    /// </summary>
    public string RefreshToken
    {
        get { return refreshToken; }
        set { refreshToken = value; }
    }

    public void Validate()
    {
        if (UserName == null)
        {
            throw new ArgumentNullException(nameof(UserName));
        }

        if (RefreshToken == null)
        {
            throw new ArgumentNullException(nameof(RefreshToken));
        }
    }

    public void Login(Imap imap)
    {
        Logger.Info("Authenticating user $ with Microsoft Outlook.com.", UserName);
        var outlookApplication = PublicClientApplicationBuilder
            .Create(OutlookComSettings.ClientId)
            .WithAuthority(OutlookComSettings.Authority)
            .Build();

        string newRefreshToken = null;

        outlookApplication.UserTokenCache.SetBeforeAccess(args =>
        {
            // The token cache is seeded from the stored Base64 value each time MSAL reads it.
            args.TokenCache.DeserializeMsalV3(Convert.FromBase64String(RefreshToken));
        });

        outlookApplication.UserTokenCache.SetAfterAccess(args =>
        {
            // After MSAL touches the cache, its current contents are captured as Base64 for
            // writing back below.
            newRefreshToken = Convert.ToBase64String(args.TokenCache.SerializeMsalV3());
        });

        AuthenticationResult authenticationResult = null;
        try
        {
            // WithForceRefresh makes MSAL fetch a new token instead of returning a cached one; the
            // async call is run to completion synchronously.
            authenticationResult = AsyncHelper.RunSyncContextFree(() => outlookApplication.AcquireTokenSilent(OutlookComSettings.Scopes, UserName).WithForceRefresh(true).ExecuteAsync());
        }
        catch (MsalUiRequiredException x)
        {
            Logger.Exception("Failed to acquire access token from Microsoft Identity Provider for user " + UserName + ".", x);
            // A refresh that needs user interaction is turned into a user-facing error carrying
            // the MSAL message.
            throw new UserErrorException(SR.OutlookComRefreshTokenRequestFailed(x.Message));
        }

        if (authenticationResult?.AccessToken == null)
        {
            throw new UserErrorException(SR.OutlookComAuthorizationFailed);
        }

        // The property is overwritten only when the serialized cache differs by ordinal
        // comparison.
        if (!newRefreshToken.Equals(RefreshToken, StringComparison.Ordinal))
        {
            RefreshToken = newRefreshToken;
        }

        // The fresh access token is presented as the XOAUTH2 credential.
        imap.Login(UserName, authenticationResult.AccessToken, ImapAuthentication.XOAuth2);
    }

    public string RalviRioCachePrefix()
    {
        return UserName + "$";
    }
}
