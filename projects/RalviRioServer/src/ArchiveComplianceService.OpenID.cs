/*
 * Handles the server side of the OpenID Connect ID token and authorization code flow for an
 * authentication session, along with a few backup and terminal output helpers. The ServiceHost
 * entry point checks the session, then reads the store's LDAP type and protocol settings to pick
 * either the Office 365 path or the federation services path. Each path first validates the ID
 * token against the discovery document, audience and nonce kept on the session. A helper failure
 * comes back as (false, null) and the entry point marks the session failed; on success it logs the
 * user in and records the account on the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using RalviRio.AI.Summarization;
using RalviRio.Arc;
using RalviRio.Common.Exceptions;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.Helper;
using RalviRio.High;
using RalviRio.Json;
using RalviRio.Logging;
using RalviRio.ServiceFoundation;
using RalviRio.Types;
using RalviRio.Web;
using RalviRioSettings;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Rebex;
using Rebex.Net;
using AuthenticationSessionState2 = RalviRio.Common.Communication.AuthenticationSessionState;

#pragma warning disable CA1506

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
    #region Private Data

    /// <summary>
    /// Static, so this flag and the object below are shared by every instance of the service in the
    /// process.
    /// </summary>
    private static bool storeRenewMasterKeyRunning = false;
    private static readonly object storeRenewMasterKeySync = new object();

    /// <summary>
    /// Only the array reference is read-only; the elements themselves could still be reassigned.
    /// </summary>
    private static readonly string[] publicReadableProperties = new string[] {
        "public.arcclient.skipMimeContentConversionFailed",
        "public.arcclient.skipVirusDetected",
        "public.arcclient.skipEwsErrorItemNotFound",
        "public.arcclient.skipGraphContentConversionFailed",
        "public.arcclient.skipGraphErrorItemNotFound",
        "msuid"
    };

    /// <summary>
    /// A single cryptographic generator shared across the process, paired with a lock object.
    /// </summary>
    private static readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();
    private static readonly object _rngLock = new object();

    /// <summary>
    /// Ignore makes JSON members with no matching property be skipped instead of raising an error,
    /// so full user-info payloads deserialize into the small classes declared below.
    /// </summary>
    private static readonly JsonSerializerSettings OpenIDJsonSerializerSettings = new JsonSerializerSettings {
        MissingMemberHandling = MissingMemberHandling.Ignore
    };

    #endregion

    #region ServiceHost Implementation

    /// <summary>
    /// Runs once the provider has redirected back with an ID token and an authorization code. The
    /// order matters: the arguments and session state are checked before any store handle is taken,
    /// the LDAP-type branch identifies the user, and only then is the server login attempted. Test
    /// sessions stop after identification and never log in.
    /// </summary>
    OpenIdAuthenticationResult ServiceHost.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        // The Home product type rejects this call with an exception rather than returning a failed
        // result.
        if (_host.ProductType == ProductType.Home)
        {
            throw new InvalidOperationException("Function not supported in RalviRio Home");
        }

        if (string.IsNullOrEmpty(idToken))
        {
            throw new ArgumentException("Parameter required.", "idToken");
        }

        if (string.IsNullOrEmpty(authorizationCode))
        {
            throw new ArgumentException("Parameter required.", "authorizationCode");
        }

        // After a failed lookup authSession is null, so the result carries a null redirect URL and
        // no session is marked failed.
        if (!_authenticationSessionManager.TryGetSession(sessionId, out var authSession))
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. Authentication session '{sessionId}' not found.");
            return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
        }

        // Any state other than OpenIDConnectInProgress is refused; as with a missing session,
        // nothing is marked failed.
        if (authSession.State != AuthenticationSessionState2.OpenIDConnectInProgress)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. Authentication session '{sessionId}' is not in the correct state.");
            return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
        }

        bool authenticationSucceeded;
        string username;

        // The store handle is disposed when the using block ends, which covers every return inside
        // it.
        using (var handle = GetStoreHandle("AuthenticationSessionAuthenticateOpenID"))
        {
            // Set only by the ActiveDirectory branch, when the username format is samAccountName.
            bool useSamAccountName = false;

            var ldapType = handle.Instance.Properties["public.ldap.type"];
            // LDAP types that are not listed fall to default and are only logged as a warning; on
            // those returns the session itself is not set to failed.
            switch (ldapType)
            {
                case "Office365OpenIDConnect":
                case "Office365ChinaOpenIDConnect":
                    (authenticationSucceeded, username) = AsyncHelper.RunSyncContextFree(AuthenticateOpenIDOffice365(handle, authSession, idToken, authorizationCode, AuthSettings.GetEnvironmentFromLdapType(ldapType)));
                    break;

                case "ActiveDirectory":
                    // For Active Directory only the ADFS OpenID Connect protocol is handled; any
                    // other protocol ends with a warning and a failed result.
                    if (handle.Instance.Properties["public.ldap.authenticationProtocol"] != "adfsOpenIdConnect")
                    {
                        Logger.Warn($"The ID token/code flow for OpenID Connect is not implemented for '{handle.Instance.Properties["public.ldap.type"]}' using {handle.Instance.Properties["public.ldap.authenticationProtocol"]}.");
                        return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
                    }

                    var clientId = handle.Instance.Properties["public.ldap.openId.clientId"];
                    var redirectUrl = handle.Instance.Properties["public.ldap.openId.redirectUrl"];

                    var username_handling = UserNameFormat.Unknown;
                    var msUserNameFormat = handle.Instance.Properties["public.ldap.msUserNameFormat"];
                    // An unrecognized or empty format leaves username_handling at Unknown, which
                    // AuthenticateOpenIDFederationServices rejects in its default case.
                    switch (msUserNameFormat)
                    {
                        case "samAccountName":
                            username_handling = UserNameFormat.Custom;
                            useSamAccountName = true;
                            break;
                        case "userPrincipalName":
                            username_handling = UserNameFormat.UserPrincipalName;
                            break;
                        case "userPrincipalNameLocal":
                            username_handling = UserNameFormat.UserPrincipalNameLocalPart;
                            break;
                    }

                    (authenticationSucceeded, username) = AuthenticateOpenIDFederationServices(handle, authSession, idToken, authorizationCode, username_handling, useSamAccountName ? "samAccountName" : null, false, clientId, redirectUrl);
                    break;

                case "LdapGeneric":
                    // The generic LDAP branch reads the same kinds of settings from its own
                    // generic property names.
                    if (handle.Instance.Properties["public.ldap.generic.authenticationProtocol"] != "adfsOpenIdConnect")
                    {
                        Logger.Warn($"The ID token/code flow for OpenID Connect is not implemented for '{handle.Instance.Properties["public.ldap.type"]}' using {handle.Instance.Properties["public.ldap.generic.authenticationProtocol"]}.");
                        return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
                    }

                    clientId = handle.Instance.Properties["public.ldap.generic.openId.clientId"];
                    redirectUrl = handle.Instance.Properties["public.ldap.generic.openId.redirectUrl"];
                    var userNameProperty = handle.Instance.Properties["public.ldap.generic.attr.userName"];
                    // Only the exact value "1" turns on stripping the domain; any other value
                    // keeps the full claim value.
                    var localPartOnly = handle.Instance.Properties["public.ldap.generic.attr.userNameUseLocalPartOnly"] == "1";

                    (authenticationSucceeded, username) = AuthenticateOpenIDFederationServices(handle, authSession, idToken, authorizationCode, UserNameFormat.Custom, userNameProperty, localPartOnly, clientId, redirectUrl);
                    break;

                default:
                    Logger.Warn($"The ID token/code flow for OpenID Connect is not implemented for '{handle.Instance.Properties["public.ldap.type"]}'.");
                    return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
            }

            // Whichever helper produced the false result, the session is set to failed here, even
            // when that helper only logged.
            if (!authenticationSucceeded)
            {
                HandleOpenIDAuthenticationError($"OpenID Connect authentication failed.", authSession);
                return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
            }

            // A test session records the name with no account id and skips the login; its success
            // result carries no redirect URL.
            if (authSession.TestSession)
            {
                authSession.SetOpenIDAuthenticated(username, null);
                return OpenIdAuthenticationResult.Successful();
            }

            // Login user
            var accountId = ((ServiceHost)this).SessionLogin(authSession.RemoteInfo, ref username, null, authSession.ClientCulture, authSession.ClientUICulture, authSession.UserAgent, authSession.MachineName, LoginFlags.ExternalAuthentication, null, out _, out _);
            // A null account id means the login did not map the external identity to a known user.
            if (!accountId.HasValue)
            {
                HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. User unknown.", authSession);
                return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
            }

            // SessionLogin may have changed username through the ref parameter, so the name stored
            // here is the value after login.
            authSession.SetOpenIDAuthenticated(username, accountId.Value);
            return OpenIdAuthenticationResult.Successful(authSession.WebAppRedirectUrl);
        }
    }

    /// <summary>
    /// Called when the provider redirected back with an error instead of tokens. After the same
    /// session checks, it records errorDescription on the session and returns a failed result on
    /// every path that does not throw.
    /// </summary>
    OpenIdAuthenticationResult ServiceHost.AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
    {
        if (_host.ProductType == ProductType.Home)
        {
            throw new InvalidOperationException("Function not supported in RalviRio Home");
        }

        if (!_authenticationSessionManager.TryGetSession(sessionId, out var authSession))
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. Authentication session '{sessionId}' not found.");
            return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
        }

        if (authSession.State != AuthenticationSessionState2.OpenIDConnectInProgress)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. Authentication session '{sessionId}' is not in the correct state.");
            return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
        }

        HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. OpenID provider returned an error. {error}: {errorDescription}", authSession, errorDescription);
        return OpenIdAuthenticationResult.Failed(authSession?.WebAppRedirectUrl);
    }

    #endregion

    #region Basic Authentication

    /// <summary>
    /// Fetches the provider's discovery document synchronously, requiring HTTPS but not checking
    /// that the endpoints share the authority. On success, document is set and errorMessage stays
    /// null. On failure, document is null and errorMessage holds the text built by
    /// SR.OpenIDConnectDiscoveryError, with inner exception messages appended for exception-type
    /// errors.
    /// </summary>
    private bool TryDiscoverOpenIDInformation(string url, out DiscoveryDocumentResponse document, out string errorMessage)
    {
        errorMessage = null;

        try
        {
            using var httpClient = new HttpClient();

            var request = new DiscoveryDocumentRequest {
                Address = url,
                Policy = new DiscoveryPolicy {
                    RequireHttps = true,
                    ValidateEndpoints = false
                }
            };

            document = AsyncHelper.RunSyncContextFree(httpClient.GetDiscoveryDocumentAsync(request));

            if (!document.IsError)
            {
                // no error
                return true;
            }

            // The throw for an unknown error type sits inside the try, so it is caught and becomes
            // a false return like any other exception.
            switch (document.ErrorType)
            {
                case ResponseErrorType.None:
                    // The response is not flagged with an error, but IsError returned true. This shouldn't happen.
                    return true;
                case ResponseErrorType.Protocol:
                case ResponseErrorType.Http:
                case ResponseErrorType.PolicyViolation:
                    Logger.Error(document.Error);
                    errorMessage = SR.OpenIDConnectDiscoveryError(document.Error);
                    document = null;
                    return false;
                case ResponseErrorType.Exception:
                    Logger.Exception(document.Exception);
                    errorMessage = SR.OpenIDConnectDiscoveryError(document.Error);
                    // document.Error stands for the outer exception, so the chain appended after
                    // it starts at the inner exception.
                    if (document.Exception.InnerException != null)
                    {
                        errorMessage += GetExceptionChainMessage(document.Exception.InnerException);
                    }

                    document = null;
                    return false;
                default:
                    throw new InvalidOperationException("Unknown value for ResponseErrorType in document.ErrorType.");
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);

            errorMessage = SR.OpenIDConnectDiscoveryError(ex.Message);
            document = null;
            return false;
        }
    }

    /// <summary>
    /// Walks the InnerException chain recursively and puts a space before each message. Example:
    /// "A" wrapping "B" wrapping "C" gives " A B C", ready to append to an existing sentence.
    /// </summary>
    internal static string GetExceptionChainMessage(Exception ex)
    {
        var result = $" {ex.Message}";
        if (ex.InnerException != null)
        {
            result += GetExceptionChainMessage(ex.InnerException);
        }

        return result;
    }

    /// <summary>
    /// Logs the error and returns an error (<c>false</c>) that can be used directly.
    /// If an authentication session is given, the session is set to failed.
    /// </summary>
    /// <param name="message">Error message to log.</param>
    /// <param name="authSession">Open authentication session or <c>null</c> if no session is open.</param>
    // we always return false so that the return value can be used directly
    private bool HandleOpenIDAuthenticationError(string message, AuthenticationSession3 authSession = null, string openIDError = null)
    {
        Logger.Error(message);
        // Only AuthenticationSessionOpenIDFailed passes openIDError; every other caller leaves it
        // null.
        authSession?.SetOpenIDFailed(openIDError);
        return false;
    }

    /// <summary>
    /// Builds the validation rules from a discovery document. Each key in its key set is
    /// re-serialized into a JsonWebKey that is accepted as a signing key, and signed tokens and an
    /// expiry are required. Lifetime and issuer are always checked, and the audience is checked
    /// only when at least one audience is given.
    /// </summary>
    private TokenValidationParameters GetTokenValidationParameters(DiscoveryDocumentResponse openIdConfiguration, string[] validAudiences = null)
    {
        var tokenValidationParameters = new TokenValidationParameters();
        // Select is lazy, so the keys are converted when validation enumerates them, not at this
        // point.
        var validationKeys = openIdConfiguration.KeySet.Keys.Select(x => new JsonWebKey(JsonConvert.SerializeObject(x)));
        tokenValidationParameters.IssuerSigningKeys = validationKeys;
        tokenValidationParameters.RequireSignedTokens = true;
        tokenValidationParameters.RequireExpirationTime = true;
        tokenValidationParameters.ValidateLifetime = true;
        tokenValidationParameters.ValidateIssuer = true;
        tokenValidationParameters.ValidIssuer = openIdConfiguration.Issuer;
        tokenValidationParameters.ValidateAudience = validAudiences != null && validAudiences.Length > 0;
        tokenValidationParameters.ValidAudiences = validAudiences;
        return tokenValidationParameters;
    }

    /// <summary>
    /// Validates the signature, issuer, lifetime and audience against the discovery document and
    /// audience stored on the session; ValidateToken throws on any of these failures, and the
    /// callers catch it. The nonce claim must then equal the session nonce and a subject claim must
    /// be present. If either of these last two checks fails, it returns false and the session is
    /// set to failed.
    /// </summary>
    private bool VerifyIDToken(AuthenticationSession3 session, string idToken, out Claim[] claims)
    {
        // Sets a process-wide static. With mapping on, the JWT "sub" claim appears as
        // ClaimTypes.NameIdentifier and "upn" as ClaimTypes.Upn, and both the checks here and
        // those in the callers rely on that.
        JwtSecurityTokenHandler.DefaultMapInboundClaims = true;
        var handler = new JwtSecurityTokenHandler();
        claims = handler.ValidateToken(idToken, GetTokenValidationParameters(session.DiscoveryDocumentResponse, new[] { session.TokenAudience }), out _).Claims.ToArray();

        if (!claims.Any(x => x.Type == JwtRegisteredClaimNames.Nonce && x.Value == session.Nonce))
        {
            return HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. The nonce did not match.", session);
        }

        // The || turns a missing subject into a false return that also marks the session failed.
        return claims.Any(x => x.Type == ClaimTypes.NameIdentifier) ||
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. The subject claim is missing.", session);
    }

    #pragma warning disable CA1069
    /// <summary>
    /// Unknown is the default value, and it is what an unrecognized username-format setting leaves
    /// behind; it is handled as unsupported.
    /// </summary>
    private enum UserNameFormat
    {
        Unknown = 0,
        UserPrincipalName,
        UserPrincipalNameLocalPart,
        Custom
    }
    #pragma warning restore CA1069

    /// <summary>
    /// Redeems the authorization code at the session's token endpoint with the Google client
    /// settings, then reads user info using the returned access token. After the subject check, the
    /// username is the email from user info. It is accepted only when present and when
    /// email_verified is exactly "true", and it is not lowercased.
    /// </summary>
    private async Task<(bool authenticationSucceeded, string username)> AuthenticateOpenIDGoogle(InstanceLease handle, AuthenticationSession3 session, string code)
    {
        using (var client = new HttpClient())
        {
            var request = new AuthorizationCodeTokenRequest
            {
                Address = session.DiscoveryDocumentResponse.TokenEndpoint,
                ClientId = handle.Instance.Properties[SettingNames.PublicLdapGoogleOpenIDClientId],
                ClientSecret = handle.Instance.Properties[SettingNames.GlobalLdapGoogleOpenIDClientSecret],
                RedirectUri = handle.Instance.Properties[SettingNames.PublicLdapGoogleOpenIDRedirectUrl],
                Code = code
            };

            var response = await client.RequestAuthorizationCodeTokenAsync(request);
            if (response.IsError)
            {
                HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {response.Error}", session);
                return (false, null);
            }

            var userInfoRequest = new UserInfoRequest
            {
                Address = session.DiscoveryDocumentResponse.UserInfoEndpoint,
                Token = response.AccessToken
            };

#pragma warning disable CA1505
            var userInfoResponse = await client.GetUserInfoAsync(userInfoRequest);
#pragma warning restore CA1505
            // The raw JSON is kept as a string so it can be deserialized twice below, once for the
            // subject and once for the email fields.
            var json = userInfoResponse.Json.ToString();
            if (userInfoResponse.IsError)
            {
                HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {userInfoResponse.Error}", session);
                return (false, null);
            }

            // verify that subject is identical
            var success = await AuthenticateOpenIDOffice365_CheckSubject(client, session, JsonConvert.DeserializeObject<OpenIdSubject>(json, OpenIDJsonSerializerSettings).Subject);
            if (!success)
                return (false, null);

            // Google doesn't provide the UPN
            try
            {
                var info = JsonConvert.DeserializeObject<OpenIdUserInfo>(json, OpenIDJsonSerializerSettings);
                // A missing email or an unverified status returns failure without marking the
                // session failed here.
                if (String.IsNullOrEmpty(info.Email))
                {
                    return (false, null);
                }

                if (info.EmailVerified != "true")
                {
                    return (false, null);
                }

                return (true, info.Email);
            }
            catch (Exception ex)
            {
                HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {ex.Message}.", session);
                return (false, null);
            }
        }
    }

    /// <summary>
    /// Validates the ID token, then requires its subject to equal the subject reported by an access
    /// token helper. That helper is built from the stored Office 365 credentials, or from null
    /// settings when none are configured. Its access token goes to AccessTokenHttpClientHandler for
    /// the client used by the user-info subject check and the UPN lookup. Any exception, including
    /// a token validation error, ends as (false, null) with the session set to failed.
    /// </summary>
    private async Task<(bool authenticationSucceeded, string username)> AuthenticateOpenIDOffice365(InstanceLease handle, AuthenticationSession3 session, string idToken, string authorizationCode, AuthSettings.AuthEnvironment environment)
    {
        var accessTokenHelper = new Office365AccessTokenHelper(TryGetOffice365Credentials(handle, out var settings, environment) ? settings : null, environment, anonymousResponse: false);
        try
        {
            if (!VerifyIDToken(session, idToken, out var claims))
            {
                return (false, null);
            }

            // First cannot throw here, because VerifyIDToken already required a NameIdentifier
            // claim.
            var idTokenSubject = claims.First(x => x.Type == ClaimTypes.NameIdentifier).Value;
            // The comparison is ordinal, so subjects that differ only in case do not match.
            if (!string.Equals(idTokenSubject, accessTokenHelper.GetSubjectIdentifier(), StringComparison.Ordinal))
            {
                return (HandleOpenIDAuthenticationError("OpenID Connect authentication failed. The subject claim does not match (ID token).", session), null);
            }

            var accessToken = accessTokenHelper.GetAccessToken();

            using (var client = new HttpClient(new AccessTokenHttpClientHandler(accessToken)))
            {
                // verify that subject is identical
                var success = await AuthenticateOpenIDOffice365_CheckSubject(client, session, idTokenSubject);
                if (!success)
                    return (false, null);

                // retrieve the UPN
                return await AuthenticateOpenIDOffice365_GetUPN(client, session, environment);
            }
        }
        catch (Exception ex)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {ex.Message}", session);
            return (false, null);
        }
    }

#pragma warning disable CA1506
    /// <summary>
    /// Maps a validated ID token to a local username according to usernameHandling.
    /// UserPrincipalName uses the upn claim, UserPrincipalNameLocalPart uses it without the domain,
    /// and Custom looks up the configured claim name. Results are lowercased. Any exception,
    /// including one from token validation, is logged and gives (false, null) without marking the
    /// session failed here.
    /// </summary>
    private (bool authenticationSucceeded, string username) AuthenticateOpenIDFederationServices(InstanceLease handle, AuthenticationSession3 session, string idToken, string authorizationCode, UserNameFormat usernameHandling, string customUsernameProperty, bool customUsernameLocalPartOnly, string clientId, string redirectUrl)
    {
        // This check sits outside the try, so its exception reaches the caller instead of the
        // catch below.
        if (usernameHandling == UserNameFormat.Custom && string.IsNullOrEmpty(customUsernameProperty))
        {
            throw new ArgumentNullException(nameof(customUsernameProperty));
        }

        try
        {
            if (!VerifyIDToken(session, idToken, out var claims))
            {
                return (false, null);
            }

            // UPN from the ADFS is sometimes in different case than UPN on our side, e.g. ADFS gives user1@example.com but
            // LDAP query on server with case insensitive UPN would return User1@example.com - that's why we change everything to lowercase here
            switch (usernameHandling)
            {
                case UserNameFormat.UserPrincipalName:
                    var upn = claims.FirstOrDefault(x => x.Type == ClaimTypes.Upn)?.Value?.ToLowerInvariant();
                    if (string.IsNullOrEmpty(upn))
                    {
                        return (HandleOpenIDAuthenticationError("OpenID Connect authentication failed. The 'upn' claim is missing.", session), null);
                    }

                    return (true, upn);

                case UserNameFormat.UserPrincipalNameLocalPart:
                    var upn_localPart = claims.FirstOrDefault(x => x.Type == ClaimTypes.Upn)?.Value?.ToLowerInvariant();
                    if (string.IsNullOrEmpty(upn_localPart))
                    {
                        return (HandleOpenIDAuthenticationError("OpenID Connect authentication failed. The 'upn' claim is missing.", session), null);
                    }

                    upn_localPart = StripUpnDomain(upn_localPart);
                    return (true, upn_localPart);

                case UserNameFormat.Custom:
                    // "userPrincipalName" is rewritten to the JWT name "upn" so that the map below
                    // turns it into ClaimTypes.Upn.
                    if (customUsernameProperty.Equals("userPrincipalName", StringComparison.InvariantCultureIgnoreCase))
                        customUsernameProperty = "upn";

                    // Short JWT names are translated through the inbound map, for example "email"
                    // becomes ClaimTypes.Email; names not in the map are matched as written,
                    // ignoring case.
                    if (!JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.TryGetValue(customUsernameProperty, out var claimType))
                        claimType = customUsernameProperty;

                    var custom = claims.FirstOrDefault(x => x.Type.Equals(claimType, StringComparison.InvariantCultureIgnoreCase))?.Value?.ToLowerInvariant();
                    if (string.IsNullOrEmpty(custom))
                    {
                        return (HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. The '{customUsernameProperty}' claim is missing.", session), null);
                    }

                    if (customUsernameLocalPartOnly)
                        custom = StripUpnDomain(custom);

                    return (true, custom);

                default:
                    return (HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. Unsupported username handling.", session), null);
            }
        }
        catch (Exception ex)
        {
            // The session is not set to failed here; the caller does that when it sees the false
            // result.
            Logger.ExceptionInContext("RalviRioServiceFoundation", ex, nameof(AuthenticateOpenIDFederationServices), 8756);

            return (false, null);
        }
    }
#pragma warning restore CA1506

    /// <summary>
    /// Cuts off the part after the "@" sign in a username to return only the user's name and drops the domain part.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <returns>The local part of the username.</returns>
    internal static string StripUpnDomain(string username)
    {
        var index = username.LastIndexOf('@');
        if (index != -1)
        {
            username = username.Substring(0, index);
        }

        return username;
    }

#pragma warning disable CA1506
    /// <summary>
    /// Resolves the user-info endpoint from AuthSettings.DiscoveryUrl with the given client and
    /// calls it with a token from a new default Office365AccessTokenHelper. The returned sub must
    /// equal subject under an ordinal comparison. Each failure marks the session failed and returns
    /// false.
    /// </summary>
    private async Task<bool> AuthenticateOpenIDOffice365_CheckSubject(HttpClient client, AuthenticationSession3 session, string subject)
    {
        var request = new DiscoveryDocumentRequest
        {
            Address = AuthSettings.DiscoveryUrl,
            Policy = new DiscoveryPolicy
            {
                RequireHttps = true,
                ValidateEndpoints = false
            }
        };

        var discoveryDocumentResponse = await client.GetDiscoveryDocumentAsync(request);
        if (discoveryDocumentResponse.IsError)
        {
            HandleOpenIDAuthenticationError("OpenID Connect authentication failed. Unable to retrieve the well-known endpoint of Office 365.", session);
            return false;
        }

        var userInfoRequest = new UserInfoRequest
        {
            Address = discoveryDocumentResponse.UserInfoEndpoint,
            Token = new Office365AccessTokenHelper().GetAccessToken()
        };

        var userInfoResponse = await client.GetUserInfoAsync(userInfoRequest);
        var json = userInfoResponse.Json.ToString();
        if (userInfoResponse.IsError)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {userInfoResponse.Error}", session);
            return false;
        }

        // Malformed JSON makes deserialization throw; there is no local catch, so the exception
        // reaches the calling method.
        var userInfo = JsonConvert.DeserializeObject<OpenIdUserInfo>(json, OpenIDJsonSerializerSettings);

        var subjectClaim = userInfo.Subject;
        if (string.IsNullOrEmpty(subjectClaim))
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. The subject claim is missing.", session);
            return false;
        }

        if (!subjectClaim.Equals(subject))
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. The subject claim does not match (user info).", session);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Looks up the user-info endpoint the same way as the subject check, calls it with a token
    /// from a helper built for the given environment, and reads userPrincipalName from the
    /// response. The UPN is lowercased. An empty one gives (false, null) without marking the
    /// session, and the top-level caller then does that.
    /// </summary>
    private async Task<(bool authenticationSucceeded, string username)> AuthenticateOpenIDOffice365_GetUPN(HttpClient client, AuthenticationSession3 session, AuthSettings.AuthEnvironment environment)
    {
        var accessTokenHelper = new Office365AccessTokenHelper(environment: environment);
        var request = new DiscoveryDocumentRequest
        {
            Address = AuthSettings.DiscoveryUrl,
            Policy = new DiscoveryPolicy
            {
                RequireHttps = true,
                ValidateEndpoints = false
            }
        };

        var discoveryDocumentResponse = await client.GetDiscoveryDocumentAsync(request);
        if (discoveryDocumentResponse.IsError)
        {
            HandleOpenIDAuthenticationError("OpenID Connect authentication failed. Unable to retrieve the well-known endpoint of Office 365.", session);
            return (false, null);
        }

        var userInfoRequest = new UserInfoRequest
        {
            Address = discoveryDocumentResponse.UserInfoEndpoint,
            Token = accessTokenHelper.GetAccessToken()
        };

        var userInfoResponse = await client.GetUserInfoAsync(userInfoRequest);
        var json = userInfoResponse.Json.ToString();
        if (userInfoResponse.IsError)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {userInfoResponse.Error}", session);
            return (false, null);
        }

        try
        {
            var userPrincipalName = JsonConvert.DeserializeObject<Office365Principal>(json, OpenIDJsonSerializerSettings);
            if (String.IsNullOrEmpty(userPrincipalName.UserPrincipalName))
            {
                return (false, null);
            }

            return (true, userPrincipalName.UserPrincipalName.ToLowerInvariant());
        }
        catch (Exception ex)
        {
            HandleOpenIDAuthenticationError($"OpenID Connect authentication failed. {ex.Message}.", session);
            return (false, null);
        }
    }

    /// <summary>
    /// Reads the credential id from the global property whose name depends on the environment, then
    /// loads the stored Office365Credentials. It returns false with settings null when the property
    /// is empty or not a valid long, such as "abc"; otherwise it returns true with the loaded
    /// settings.
    /// </summary>
    private bool TryGetOffice365Credentials(InstanceLease handle, out Office365Credentials settings, AuthSettings.AuthEnvironment environment)
    {
        settings = null;

        var propertyName = AuthSettings.GetCredentialGlobalPropertyName(environment);

        var instanceValue = handle.Instance.Properties[propertyName];
        if (string.IsNullOrEmpty(instanceValue))
        {
            return false;
        }

        if (!long.TryParse(instanceValue, out long credentialId))
        {
            return false;
        }

        settings = handle.Instance.CredentialGet(credentialId).SettingAs<Office365Credentials>();
        return true;
    }
    #pragma warning restore CA1506

    #endregion

    #region Additional Methods

    /// <summary>
    /// File Masks concept used to backup only files that match the criteria
    /// </summary>
    /// <param name="source">Source folder on server side</param>
    /// <param name="absoluteTarget">Scrubbed target folder on backup target</param>
    /// <param name="relativeTarget">Target folder on backup target relative to backup target root folder</param>
    /// <param name="recurse">Copy subfolders</param>
    /// <param name="fileMasks">List of file masks</param>
    /// <param name="status">Class that holds global variables</param>
    /// <param name="context">Class that holds local variables</param>
    private void CopyBackupFiles(
        string source,
        string absoluteTarget,
        string relativeTarget,
        bool recurse,
        string[] fileMasks,
        ref BackupStatus status,
        ref BackupContext context)
    {
        // Progress is nested in two levels: this call takes slot context.currentProgress out of
        // progressCount and then advances the counter, and inside it each mask gets slot i out of
        // fileMasks.Length.
        var progressEventFileSystemSearch = context.progressContext;
        var progressEventCopy = progressEventFileSystemSearch.GetChildContext(context.currentProgress++, context.progressCount);
        for (int i = 0; i < fileMasks.Length; i++)
        {
            // Errors from every mask accumulate in status.errors through the ref.
            InternalStoreBackup(source, absoluteTarget, absoluteTarget, recurse, ref status.errors, fileMasks[i], progressEventCopy.GetChildContext(i, fileMasks.Length));
        }

        // register files/folders for restore
        if (recurse)
        {
            // A recursive copy registers one 'D' entry for the whole folder with an empty mask. A
            // non-recursive copy registers one 'F' entry per mask, so the masks "*.log" and
            // "*.txt" give two entries. With no masks nothing is copied, yet a recursive call
            // still adds its 'D' entry.
            context.restoreDatabase.Add(new Tuple<char, string, string, string>('D', relativeTarget, source, string.Empty));
        }
        else
        {
            foreach (var fileMask in fileMasks)
            {
                context.restoreDatabase.Add(new Tuple<char, string, string, string>('F', relativeTarget, source, fileMask));
            }
        }
    }

    /// <summary>
    /// When deletedOnly is true it keeps entries without an exception; otherwise it keeps entries
    /// with one, and joins them as bare file names. Example: if x.txt succeeded and y.txt failed,
    /// true gives "x.txt" and false gives "y.txt".
    /// </summary>
    internal static string JoinFileNames(IEnumerable<(string filename, Exception exception)> results, bool deletedOnly)
    {
        return string.Join(", ", results.Where(r => deletedOnly ? r.exception == null : r.exception != null).Select(r => Path.GetFileName(r.filename)).ToArray());
    }

    /// <summary>
    /// Writes the abort text at most once per state, and only while terminal output is on. If
    /// output is off the flag stays unset, so a later call with output on still writes. The state
    /// is passed by ref so the flag persists for the caller.
    /// </summary>
    private static void WriteAbortOnce(string text, ref TerminalOutputState state)
    {
        if (!state.abortWritten & state.doTerminalOutput)
        {
            ProgressReporter.WriteLine(text);
            state.abortWritten = true;
        }
    }

    /// <summary>
    /// Holds a subset of the user-info response; EmailVerified is a string, which the Google path
    /// compares to "true".
    /// </summary>
    private class OpenIdUserInfo
    {
        [JsonProperty("sub")]
        public string Subject { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("email_verified")]
        public string EmailVerified { get; set; }
    }

    /// <summary>
    /// Holds only the sub member, which the Google path uses for its subject check.
    /// </summary>
    private class OpenIdSubject
    {
        [JsonProperty("sub")]
        public string Subject { get; set; }
    }

    /// <summary>
    /// Holds the userPrincipalName field read from the Office 365 user-info response.
    /// </summary>
    private class Office365Principal
    {
        [JsonProperty("userPrincipalName")]
        public string UserPrincipalName { get; set; }
    }

    #endregion
}
