/*
 * Handles web-app sign-in through an external OpenID Connect provider, using the provider type and
 * client settings stored as instance properties in the storage engine. StartAuthentication finds a
 * pending authentication session. BuildOpenIDConnectRequest turns that session's discovery
 * document and nonce into an authorize URL for the configured provider. The provider's reply
 * reaches ProcessOpenIDConnectResponse or ProcessOpenIDConnectErrorResponse, which look up the
 * same session, require it to be in OpenIDConnectInProgress, validate the ID token, extract a
 * lower-cased user name and start a remote session. Every interface entry point here rejects the
 * Home product type, and failures are logged and answered with a redirect to the session's web-app
 * URL.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Communication;
using RalviRio.Common.IO;
using RalviRio.Common.Types;
using RalviRio.Common.UI.MessageComponents;
using RalviRio.Core;
using RalviRio.ServiceFoundation;
using RalviRio.ServiceFoundation.Authentication;
using RalviRio.ServiceFoundation.IO;
using RalviRio.ServiceFoundation.IO.Storage;
using RalviRio.ServiceFoundation.IO.Storage.Engine;
using RalviRio.ServiceFoundation.IO.Storage.Engine.Files;
using RalviRio.ServiceFoundation.IO.Storage.Engine.MemoryMapped;
using RalviRio.ServiceFoundation.IO.Storage.Http;
using RalviRio.ServiceFoundation.Messaging;
using RalviRio.ServiceFoundation.Messaging.Options;
using RalviRio.ServiceFoundation.Search;
using RalviRio.ServiceFoundation.Storage;
using RalviRio.ServiceFoundation.Util;
using RalviRio.Storage.Engine;
using RalviRio.Vss.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Web;
using IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using RalviRio.ServiceFoundation.IOServer;

namespace RalviRio.ServiceFoundation
{
    public sealed partial class RalviRioServiceFoundation : IDisposable, IRalviRioServiceFoundation<AuthenticationStart>, IRalviRioServiceFoundationAuthentication
    {
        /// <summary>
        /// Static fields are shared by every instance of the class and by all threads.
        /// </summary>
        private static bool staticInitialized = false;
        private static object staticInitializationLock = new object();
        private static string[] knownNames = new string[] { "KnownName1", "KnownName2", "KnownName3", "KnownName4" };
        /// <summary>
        /// One generator is shared process-wide and paired with randomNumberGeneratorLock, so uses
        /// of it can be serialized through that lock.
        /// </summary>
        private static RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create();
        private static object randomNumberGeneratorLock = new object();
        /// <summary>
        /// Ignore lets JSON members that have no matching property pass without an error during
        /// deserialization.
        /// </summary>
        private static JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };

        /// <summary>
        /// Entry point for starting an authentication. It checks the product type first, then the
        /// caller's rights, then the session lookup. An unknown session gives a NotFound response
        /// instead of an exception. A known session is handed to StartAuthenticationInternal, which
        /// produces the real response.
        /// </summary>
        AuthenticationStartResponse IRalviRioServiceFoundation<AuthenticationStart>.StartAuthentication(AuthenticationStart authenticationStart, MSBinaryString webAppSaltedSessionId)
        {
            if (this.productOptions.ProductType == ProductType.Home)
            {
                throw new InvalidOperationException("This operation is only available in Business and ServiceProvider products.");
            }

            // The rights check receives a predicate that asks for archive-admin status. It runs
            // before the session lookup, so the lookup never happens for a call that stops here.
            authenticationStart.ValidateRights(u => u.IsArchiveAdmin);

            // getting the session
            if (!this.authenticationManager.GetAuthenticationSessionByUnsaltedInternalSessionId(webAppSaltedSessionId, out AuthenticationSession session))
            {
                return new AuthenticationStartResponse
                {
                    State = AuthenticationSessionState.NotFound
                };
            }

            return this.StartAuthenticationInternal(session);
        }

        /// <summary>
        /// Fills authority, client id and redirect URI for the stored provider type and returns
        /// whether that provider is usable. All three outputs start as null. The "Custom" branch
        /// sets its values and then reports whether a client secret is flagged as set, so it can
        /// return false with values filled in. The "Microsoft365" branch fails when the tenant
        /// settings can't be resolved. "AzureAD" and "Auth0" fail when their service-type flag
        /// isn't set.
        /// </summary>
        private bool GetProviderAuthenticationSettings(IStorageEngineTransaction transaction, out string authority, out string clientId, out string redirectUri)
        {
            authority = null;
            clientId = null;
            redirectUri = null;

            var authenticationProviderType = transaction.Instance.Properties["WebAppAuthenticationProviderType"];

            switch (authenticationProviderType)
            {
                case "Custom":

                    authority = ComputedConstants.CustomProviderApiEndpointAddress;
                    clientId = transaction.Instance.Properties["WebAppAuthenticationCustomClientId"];
                    redirectUri = transaction.Instance.Properties["WebAppAuthenticationCustomRedirectUri"];

                    // Comparison with bool.TrueString is ordinal and case-sensitive, so only the
                    // stored text "True" counts as set; "true" does not.
                    return transaction.Instance.Properties["WebAppAuthenticationCustomClientSecretIsSet"] == bool.TrueString;

                case "Microsoft365":

                    // resolving the tenant settings
                    if (!this.GetWebAppMicrosoft365InstanceTenantSettings(transaction, out var tenantSettings))
                    {
                        return false;
                    }

                    // Authority is the tenant-specific v2.0 endpoint on the Microsoft login host,
                    // built from the tenant id in the resolved settings.
                    authority = $"https://login.microsoftonline.com/{tenantSettings.TenantId}/v2.0";
                    clientId = tenantSettings.ApplicationId;
                    redirectUri = transaction.Instance.Properties["WebAppAuthenticationMicrosoft365RedirectUri"];

                    return true;

                case "AzureAD":

                    // A stored flag other than exactly "True" disables this provider, even when
                    // the endpoint and client id are present.
                    if (transaction.Instance.Properties["WebAppAuthenticationAzureADServiceType"] != bool.TrueString)
                    {
                        return false;
                    }

                    authority = transaction.Instance.Properties["WebAppAzureADAuthenticationEndpoint"];
                    clientId = transaction.Instance.Properties["WebAppAuthenticationAzureADClientId"];
                    redirectUri = transaction.Instance.Properties["WebAppAuthenticationAzureADRedirectUri"];

                    return true;

                case "Auth0":

                    if (transaction.Instance.Properties["WebAppAuthenticationAuth0ServiceType"] != bool.TrueString)
                    {
                        return false;
                    }

                    authority = transaction.Instance.Properties["WebAppAuth0AuthenticationEndpoint"];
                    clientId = transaction.Instance.Properties["WebAppAuthenticationAuth0ClientId"];
                    redirectUri = transaction.Instance.Properties["WebAppAuthenticationAuth0RedirectUri"];

                    return true;
            }

            // Reached for a missing or unrecognised provider type. The method reports failure with
            // null authority and client id.
            clientId = null;
            authority = null;
            return false;
        }
        /// <summary>
        /// Builds the URL the browser is sent to so it can sign in at the provider. An unknown
        /// session gives null. An unknown provider type, unresolved tenant settings or a disabled
        /// service-type flag throws InvalidOperationException. The authorize endpoint comes from
        /// the discovery document already held by the session. The nonce parameter carries the
        /// request's redirect-URL session id, and the state parameter carries session.Nonce. Only
        /// the redirect URIs go through HttpUtility.UrlEncode; the other values are concatenated as
        /// stored.
        /// </summary>
        string IRalviRioServiceFoundationAuthentication.BuildOpenIDConnectRequest(AuthenticationStartRequest authenticationStartRequest)
        {
            if (this.productOptions.ProductType == ProductType.Home)
            {
                throw new InvalidOperationException("This operation is only available in Business and ServiceProvider products.");
            }

            if (!this.authenticationManager.GetAuthenticationSessionByUnsaltedInternalSessionId(authenticationStartRequest.SessionId, out AuthenticationSession session))
            {
                // authentication session id is not known
                return null;
            }

            string authenticateEndpoint;
            // The transaction is used only to read instance properties and is disposed before the
            // URL is returned.
            using (var transaction = this.CreateStorageEngineTransaction("Check2FASettings"))
            {
                var authenticationProviderType = transaction.Instance.Properties["WebAppAuthenticationProviderType"];

                switch (authenticationProviderType)
                {
                    case "Custom":

                        // Asks for account selection and the profile, openid and email scopes. The
                        // provider is told to post the authorization code and the ID token back to
                        // the redirect URI as a form (form_post). The session's user name is sent
                        // as login_hint.
                        authenticateEndpoint = session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?prompt=select_account&nonce=" + authenticationStartRequest.GetRedirectUrlSessionId() + "&state=" + session.Nonce + "&client_id=" + transaction.Instance.Properties["WebAppAuthenticationCustomClientId"] + "&redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationCustomRedirectUri"]) + "&response_type=code id_token&response_mode=form_post&scope=profile openid email&login_hint=" + session.Username;
                        break;

                    case "Microsoft365":

                        // resolving the tenant settings
                        if (!this.GetWebAppMicrosoft365InstanceTenantSettings(transaction, out var tenantSettings))
                        {
                            throw new InvalidOperationException("Unable to resolve tenant settings");
                        }

                        // Same shape as the custom request, but the client id comes from the
                        // tenant settings and the scope asks for the Graph default scope instead
                        // of profile.
                        authenticateEndpoint = session.DiscoveryDocumentResponse.AuthorizeEndpoint + "?prompt=select_account&nonce=" + authenticationStartRequest.GetRedirectUrlSessionId() + "&state=" + session.Nonce + "&client_id=" + tenantSettings.ApplicationId + "&redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationMicrosoft365RedirectUri"]) + "&response_type=code id_token&response_mode=form_post&scope=https://graph.microsoft.com/.default openid email&login_hint=" + session.Username;
                        break;

                    case "AzureAD":

                        if (transaction.Instance.Properties["WebAppAuthenticationAzureADServiceType"] != bool.TrueString)
                        {
                            throw new InvalidOperationException("Unhandled OAuth2 type");
                        }

                        // The URL is collected as ordered fragments and joined with string.Concat.
                        // The first fragment holds no query separator, so the order of the Add
                        // calls decides the URL's shape.
                        var azureADParameters = new List<string>();
                        azureADParameters.Add(session.DiscoveryDocumentResponse.AuthorizeEndpoint);
                        azureADParameters.Add("?prompt=select_account&nonce=" + authenticationStartRequest.GetRedirectUrlSessionId());
                        azureADParameters.Add("&state=" + session.Nonce);
                        azureADParameters.Add("&client_id=" + transaction.Instance.Properties["WebAppAuthenticationAzureADClientId"]);
                        azureADParameters.Add("&redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationAzureADRedirectUri"]));
                        // post_logout_redirect_uri reuses the same stored redirect URI as
                        // redirect_uri.
                        azureADParameters.Add("&post_logout_redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationAzureADRedirectUri"]));
                        azureADParameters.Add("&response_type=code id_token&response_mode=form_post&scope=profile openid email&login_hint=" + session.Username);
                        // Adds "&prompt=login" when this is an authentication test or when
                        // force-reauthentication is set. A missing property counts as false
                        // through GetValueOrDefault. For example, a test context with the flag
                        // unset still ends with "&prompt=login", so the URL then holds two prompt
                        // parameters.
                        azureADParameters.Add((authenticationStartRequest.Context != AuthenticationSessionContext.AuthenticationTest && !transaction.Instance.Properties.GetBoolean("WebAppAuthenticationAzureADForceReauthentication").GetValueOrDefault(false)) ? string.Empty : "&prompt=login");
                        authenticateEndpoint = string.Concat(azureADParameters);
                        break;

                    case "Auth0":

                        if (transaction.Instance.Properties["WebAppAuthenticationAuth0ServiceType"] != bool.TrueString)
                        {
                            throw new InvalidOperationException("Unhandled OAuth2 type");
                        }

                        var auth0Parameters = new List<string>();
                        auth0Parameters.Add(session.DiscoveryDocumentResponse.AuthorizeEndpoint);
                        auth0Parameters.Add("?prompt=select_account&nonce=" + authenticationStartRequest.GetRedirectUrlSessionId());
                        auth0Parameters.Add("&state=" + session.Nonce);
                        auth0Parameters.Add("&client_id=" + transaction.Instance.Properties["WebAppAuthenticationAuth0ClientId"]);
                        auth0Parameters.Add("&redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationAuth0RedirectUri"]));
                        auth0Parameters.Add("&post_logout_redirect_uri=" + HttpUtility.UrlEncode(transaction.Instance.Properties["WebAppAuthenticationAuth0RedirectUri"]));
                        auth0Parameters.Add("&response_type=code id_token&response_mode=form_post&scope=profile openid email&login_hint=" + session.Username);
                        // Same rule as the AzureAD branch, but driven by the Auth0
                        // force-reauthentication property.
                        auth0Parameters.Add((authenticationStartRequest.Context != AuthenticationSessionContext.AuthenticationTest && !transaction.Instance.Properties.GetBoolean("WebAppAuthenticationAuth0ForceReauthentication").GetValueOrDefault(false)) ? string.Empty : "&prompt=login");
                        authenticateEndpoint = string.Concat(auth0Parameters);
                        break;

                    default:

                        // Any other stored value, including an empty one, ends the request build
                        // with an exception rather than a null URL.
                        throw new InvalidOperationException("Unhandled OAuth2 type");
                }
            }

            return authenticateEndpoint;
        }

        /// <summary>
        /// Handles a provider reply that carries only an ID token. Only the "Custom" provider type
        /// is processed here; any other type is logged and redirected. After validation succeeds, a
        /// test session just records the result. A real session gets a remote session started and
        /// recorded, and the caller receives the web-app URL as a direct response.
        /// </summary>
        ProcessOpenIDConnectResponseResult IRalviRioServiceFoundationAuthentication.ProcessOpenIDConnectResponse(MSBinaryString sessionId, string identityToken)
        {
            if (this.productOptions.ProductType == ProductType.Home)
            {
                throw new InvalidOperationException("This operation is only available in Business and ServiceProvider products.");
            }

            // The token is checked before the session lookup, so an empty token throws even for an
            // unknown session.
            if (string.IsNullOrEmpty(identityToken))
            {
                throw new ArgumentException("Argument is null or empty", nameof(identityToken));
            }

            // lookup the session
            if (!this.authenticationManager.GetAuthenticationSessionByUnsaltedInternalSessionId(sessionId, out AuthenticationSession session))
            {
                // The null-conditional read keeps this redirect from throwing if the failed lookup
                // leaves session null.
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} not found");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            // A reply is accepted only while the session is waiting for one. Any other state is
            // refused with a redirect.
            if (session.State != AuthenticationSessionState.OpenIDConnectInProgress)
            {
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} is in unexpected state");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            bool validated;
            string authMgrSessionId;

            using (var transaction = this.CreateStorageEngineTransaction("GetWebAppOAuth2Provider"))
            {
                if (transaction.Instance.Properties["WebAppAuthenticationProviderType"] == "Custom")
                {
                    (validated, authMgrSessionId) = this.ValidateGenericOIDCResponse(transaction, session, identityToken).Result;
                }
                else
                {
                    DebugLog.WriteWarning($"Unhandled OAuth2 type {transaction.Instance.Properties["WebAppAuthenticationProviderType"]}");
                    return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                }

                if (!validated)
                {
                    this.PrintOAuthErrorAndMakeItTechnicallTheSame("Verification of OIDC response failed", session);
                    return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                }

                // A test session gets the validated result stored with no remote session id, and a
                // direct response with a null URL. No remote session is started for it.
                if (session.TestSession)
                {
                    session.SetOpenIDConnectAuthenticationResponse(authMgrSessionId, null);
                    return ProcessOpenIDConnectResponseResult.DirectResponse(null);
                }

                // authMgrSessionId is passed by ref, so the value stored on the session afterwards
                // is whatever StartRemoteSession leaves in it, not necessarily the value returned
                // by validation.
                var remoteMSBinaryStringId = ((IRalviRioServiceFoundationAuthentication)this).StartRemoteSession(session.RemoteInfo, ref authMgrSessionId, null, session.ClientCulture, session.ClientUICulture, session.UserAgent, session.MachineName, RemoteSessionOrigin.WebApp);
                // An empty result means no remote session exists. session is known to be non-null
                // here, so its redirect URL is read directly.
                if (!remoteMSBinaryStringId.HasValue)
                {
                    this.PrintOAuthErrorAndMakeItTechnicallTheSame("Failed to start remote web app authentication session", session);
                    return ProcessOpenIDConnectResponseResult.Redirect(session.WebAppRedirectUrl);
                }

                session.SetOpenIDConnectAuthenticationResponse(authMgrSessionId, remoteMSBinaryStringId.Value);
                return ProcessOpenIDConnectResponseResult.DirectResponse(session.WebAppRedirectUrl);
            }
        }

        /// <summary>
        /// Handles a reply that carries both an ID token and the authorize response. It covers
        /// "Microsoft365", "AzureAD" and "Auth0"; "Custom" and unknown types fall to the default
        /// branch and are redirected. After validation, the test-session and remote-session steps
        /// match the token-only overload.
        /// </summary>
        ProcessOpenIDConnectResponseResult IRalviRioServiceFoundationAuthentication.ProcessOpenIDConnectResponse(MSBinaryString sessionId, string identityToken, string authorizeResponse)
        {
            if (this.productOptions.ProductType == ProductType.Home)
            {
                throw new InvalidOperationException("This operation is only available in Business and ServiceProvider products.");
            }

            if (string.IsNullOrEmpty(identityToken))
            {
                throw new ArgumentException("Argument is null or empty", nameof(identityToken));
            }

            // Both inputs are required and are checked before the session lookup.
            if (string.IsNullOrEmpty(authorizeResponse))
            {
                throw new ArgumentException("Argument is null or empty", nameof(authorizeResponse));
            }

            // lookup the session
            if (!this.authenticationManager.GetAuthenticationSessionByUnsaltedInternalSessionId(sessionId, out AuthenticationSession session))
            {
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} not found");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            if (session.State != AuthenticationSessionState.OpenIDConnectInProgress)
            {
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} is in unexpected state");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            // Stays null unless the "preferred_username" branch or the "Auth0" branch sets it.
            string customUserNameClaimTypeName = null;
            bool validated;
            string authMgrSessionId;

            using (var transaction = this.CreateStorageEngineTransaction("GetWebAppOAuth2Provider"))
            {
                string clientId;
                string redirectUri;

                switch (transaction.Instance.Properties["WebAppAuthenticationProviderType"])
                {
                    case "Microsoft365":

                        (validated, authMgrSessionId) = this.ValidateMicrosoft365OIDCResponse(transaction, session, identityToken, authorizeResponse).Result;
                        break;

                    case "AzureAD":

                        if (transaction.Instance.Properties["WebAppAuthenticationAzureADServiceType"] != bool.TrueString)
                        {
                            DebugLog.WriteWarning($"Authentication session is in unexpected state: {transaction.Instance.Properties["WebAppAuthenticationProviderType"]} / {transaction.Instance.Properties["WebAppAuthenticationAzureADServiceType"]}");
                            return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                        }

                        clientId = transaction.Instance.Properties["WebAppAuthenticationAzureADClientId"];
                        redirectUri = transaction.Instance.Properties["WebAppAuthenticationAzureADRedirectUri"];

                        // Maps the stored identifier setting to a claim choice.
                        // "preferred_username" is looked up as a custom claim, "upn" by
                        // userPrincipalName and "email" by email. Any other value leaves None,
                        // which ValidateMSGraphOIDCResponse answers with failure once the token
                        // itself validates.
                        var userNameClaimType = UserNameClaimType.None;
                        switch (transaction.Instance.Properties["WebAppAuthenticationAzureADEmailIdentifier"])
                        {
                            case "preferred_username":

                                userNameClaimType = UserNameClaimType.useCustom;
                                customUserNameClaimTypeName = "preferred_username";
                                break;

                            case "upn":

                                userNameClaimType = UserNameClaimType.useUserPrincipalName;
                                break;

                            case "email":

                                userNameClaimType = UserNameClaimType.useEmail;
                                break;
                        }

                        (validated, authMgrSessionId) = this.ValidateMSGraphOIDCResponse(transaction, session, identityToken, authorizeResponse, userNameClaimType, customUserNameClaimTypeName, false, clientId, redirectUri);
                        break;

                    case "Auth0":

                        if (transaction.Instance.Properties["WebAppAuthenticationAuth0ServiceType"] != bool.TrueString)
                        {
                            DebugLog.WriteWarning($"Authentication session is in unexpected state: {transaction.Instance.Properties["WebAppAuthenticationProviderType"]} / {transaction.Instance.Properties["WebAppAuthenticationAuth0ServiceType"]}");
                            return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                        }

                        clientId = transaction.Instance.Properties["WebAppAuthenticationAuth0ClientId"];
                        redirectUri = transaction.Instance.Properties["WebAppAuthenticationAuth0RedirectUri"];
                        // An empty or missing custom claim name makes ValidateMSGraphOIDCResponse
                        // throw ArgumentNullException before its try block, so the exception
                        // leaves this method instead of becoming a redirect.
                        customUserNameClaimTypeName = transaction.Instance.Properties["WebAppMappedUserIdFromAuth0EmailIdentifierCustomEndpoint"];
                        // Unlike the service-type flags, this is compared with lower-case "true",
                        // exactly.
                        bool customUserNameClaimTypeMapValue = transaction.Instance.Properties["WebAppAuthenticationAuth0TrimUsernameSuffix"] == "true";

                        (validated, authMgrSessionId) = this.ValidateMSGraphOIDCResponse(transaction, session, identityToken, authorizeResponse,
                            UserNameClaimType.useCustom, customUserNameClaimTypeName, customUserNameClaimTypeMapValue, clientId, redirectUri);
                        break;

                    default:

                        DebugLog.WriteWarning($"Authentication session is in unexpected state: {transaction.Instance.Properties["WebAppAuthenticationProviderType"]}");
                        return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                }

                // Calls the logging helper without error details, so any details stored earlier on
                // the session are replaced with null.
                if (!validated)
                {
                    this.PrintOAuthErrorAndMakeItTechnicallTheSame("Verification of OIDC response failed", session);
                    return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
                }

                if (session.TestSession)
                {
                    session.SetOpenIDConnectAuthenticationResponse(authMgrSessionId, null);
                    return ProcessOpenIDConnectResponseResult.DirectResponse(null);
                }

                var remoteMSBinaryStringId = ((IRalviRioServiceFoundationAuthentication)this).StartRemoteSession(session.RemoteInfo, ref authMgrSessionId, null, session.ClientCulture, session.ClientUICulture, session.UserAgent, session.MachineName, RemoteSessionOrigin.WebApp);
                if (!remoteMSBinaryStringId.HasValue)
                {
                    this.PrintOAuthErrorAndMakeItTechnicallTheSame("Failed to start remote web app authentication session", session);
                    return ProcessOpenIDConnectResponseResult.Redirect(session.WebAppRedirectUrl);
                }

                session.SetOpenIDConnectAuthenticationResponse(authMgrSessionId, remoteMSBinaryStringId.Value);
                return ProcessOpenIDConnectResponseResult.DirectResponse(session.WebAppRedirectUrl);
            }
        }

        /// <summary>
        /// Handles an error reply from the provider. After the same lookup and state checks, it
        /// logs the error code and description and stores the description on the session for later
        /// display. It always answers with a redirect, and the session state is left as it was.
        /// </summary>
        ProcessOpenIDConnectResponseResult IRalviRioServiceFoundationAuthentication.ProcessOpenIDConnectErrorResponse(MSBinaryString sessionId, string errorResponse, string errorDetailsResponse)
        {
            if (this.productOptions.ProductType == ProductType.Home)
            {
                throw new InvalidOperationException("This operation is only available in Business and ServiceProvider products.");
            }

            // lookup the session
            if (!this.authenticationManager.GetAuthenticationSessionByUnsaltedInternalSessionId(sessionId, out AuthenticationSession session))
            {
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} not found");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            if (session.State != AuthenticationSessionState.OpenIDConnectInProgress)
            {
                this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Authentication session {sessionId} is in unexpected state");
                return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
            }

            this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Encountered error: {errorResponse} = {errorDetailsResponse}", session, errorDetailsResponse);

            return ProcessOpenIDConnectResponseResult.Redirect(session?.WebAppRedirectUrl);
        }

        /// <summary>
        /// Fetches the provider's discovery document with a new HttpClient for each call. HTTPS is
        /// required and the endpoint checks are turned off. The call returns true with the
        /// document, or false with a null document and a one-line error description. Because the
        /// whole body sits inside the try, the "Unhandled error type" exception below is also
        /// caught and ends as false with that message.
        /// </summary>
        private bool GetDiscoveryDocument(string authorizeEndpoint, out DiscoveryDocumentResponse discoveryDocumentResponse, out string errorDetailsResponse)
        {
            errorDetailsResponse = null;

            try
            {
                using (var httpClient = new HttpClient())
                {
                    var discoveryDocumentRequest = new DiscoveryDocumentRequest
                    {
                        Address = authorizeEndpoint,
                        Policy = new DiscoveryPolicy { RequireHttps = true, ValidateEndpoints = false }
                    };

                    discoveryDocumentResponse = httpClient.GetDiscoveryDocumentAsync(discoveryDocumentRequest).Result;

                    if (!discoveryDocumentResponse.IsError)
                    {
                        return true;
                    }

                    switch (discoveryDocumentResponse.ErrorType)
                    {
                        // An error flag with ErrorType None is still treated as success, and the
                        // document is returned.
                        case ResponseErrorType.None:

                            return true;

                        case ResponseErrorType.Protocol:
                        case ResponseErrorType.Http:
                        case ResponseErrorType.PolicyViolation:

                            DebugLog.WriteLine(discoveryDocumentResponse.Error);

                            errorDetailsResponse = ExceptionFormatting.UnwrapExceptionToSingleLine(discoveryDocumentResponse.Error);

                            discoveryDocumentResponse = null;
                            return false;

                        case ResponseErrorType.Exception:

                            DebugLog.WriteLine(discoveryDocumentResponse.Exception);

                            // The one-line text comes from the response's Error string. The inner
                            // exception chain is then appended, for example " -> first -> second".
                            errorDetailsResponse = ExceptionFormatting.UnwrapExceptionToSingleLine(discoveryDocumentResponse.Error);

                            if (discoveryDocumentResponse.Exception.InnerException != null)
                            {
                                errorDetailsResponse += ExceptionDetails(discoveryDocumentResponse.Exception.InnerException);
                            }

                            discoveryDocumentResponse = null;
                            return false;
                    }

                    throw new InvalidOperationException("Unhandled error type");
                }
            }
            catch (Exception exception)
            {
                DebugLog.WriteLine(exception);

                errorDetailsResponse = ExceptionFormatting.UnwrapExceptionToSingleLine(exception.Message);

                discoveryDocumentResponse = null;
                return false;
            }
        }

        /// <summary>
        /// Logs the message and, when a session is given, stores the error details on it; a null
        /// argument overwrites earlier details. It always returns false, so callers can return its
        /// result directly as a failed check.
        /// </summary>
        private bool PrintOAuthErrorAndMakeItTechnicallTheSame(string message, AuthenticationSession session = null, string errorDetailsResponse = null)
        {
            DebugLog.WriteLine(message);
            session?.SetErrorDetailsResponse(errorDetailsResponse);
            return false;
        }

        /// <summary>
        /// Builds the token checks from the discovery document. Signing keys come from its key set,
        /// and the token must be signed, carry an expiry, be within its lifetime and name the
        /// document's issuer. The key projection is a lazy LINQ query, so it runs again each time
        /// the keys are enumerated. Only the six listed fields are copied, so a key carries
        /// material only through its RSA modulus and exponent.
        /// </summary>
        private TokenValidationParameters GetTokenValidationParameters(DiscoveryDocumentResponse discoveryDocumentResponse, string[] apiResource = null)
        {
            var validationParameters = new TokenValidationParameters();

            // the discovery endpoint stores the current token signing certificate
            var issuerSigningKeys = discoveryDocumentResponse.KeySet.Keys.Select(k => new JsonWebKey
            {
                Kty = k.Kty,
                Use = k.Use,
                Kid = k.Kid,
                X5t = k.X5t,
                E = k.E,
                N = k.N
            });

            validationParameters.IssuerSigningKeys = issuerSigningKeys;
            validationParameters.RequireSignedTokens = true;
            validationParameters.RequireExpirationTime = true;
            validationParameters.ValidateLifetime = true;
            validationParameters.ValidateIssuer = true;
            validationParameters.ValidIssuer = discoveryDocumentResponse.Issuer;
            // Audience is checked only for a non-null, non-empty array. GetUserClaims always
            // passes a one-element array, so the check is always on there.
            validationParameters.ValidateAudience = apiResource is { Length: > 0 };
            validationParameters.ValidAudiences = apiResource;

            return validationParameters;
        }

        /// <summary>
        /// Validates the ID token and returns its claims. ValidateToken throws on a bad signature,
        /// issuer, audience or lifetime; the only caller shown catches that and turns it into
        /// failure. A validated token must also carry a nonce claim equal to session.Nonce and an
        /// azure_cloud_instance claim with any value. Without either, the result is false.
        /// </summary>
        private bool GetUserClaims(AuthenticationSession session, string token, out Claim[] claims)
        {
            var tokenValidationParameters = this.GetTokenValidationParameters(session.DiscoveryDocumentResponse, new[] { session.TokenAudience });

            // This static switch applies process-wide to handlers created afterwards. With mapping
            // on, short claim names can arrive under longer mapped types, which is why the custom
            // branch below translates names through DefaultInboundClaimTypeMap.
            JwtSecurityTokenHandler.DefaultMapInboundClaims = true;
            JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
            claims = jwtSecurityTokenHandler.ValidateToken(token, tokenValidationParameters, out _).Claims.ToArray();

            var hasNonce = claims.Any(c => "nonce".Equals(c.Type, StringComparison.Ordinal) && session.Nonce == c.Value);
            if (!hasNonce)
            {
                return this.PrintOAuthErrorAndMakeItTechnicallTheSame("Missing nonce field", session);
            }

            var hasExpectedAzureCloudInstance = claims.Any(c => "azure_cloud_instance".Equals(c.Type, StringComparison.Ordinal));
            if (!hasExpectedAzureCloudInstance)
            {
                return this.PrintOAuthErrorAndMakeItTechnicallTheSame("Missing azure_cloud_instance field", session);
            }

            return true;
        }

        /// <summary>
        /// Turns a validated ID token into a user name according to the chosen claim rule. The
        /// tuple's second item is the lower-cased user name on success and null on every failure.
        /// The useCustom precondition is checked before the try block, so it throws to the caller.
        /// Exceptions inside the try, including token-validation failures, are logged and returned
        /// as (false, null).
        /// </summary>
        private (bool Success, string ErrorMessageOrUserName) ValidateMSGraphOIDCResponse(IStorageEngineTransaction transaction, AuthenticationSession session, string token, string authorizeResponse, UserNameClaimType userNameClaimType, string customUserNameClaimTypeName, bool customUserNameClaimTypeMapValue, string clientId, string redirectUri)
        {
            if (userNameClaimType == UserNameClaimType.useCustom && string.IsNullOrEmpty(customUserNameClaimTypeName))
            {
                throw new ArgumentNullException(nameof(customUserNameClaimTypeName));
            }

            try
            {
                if (!this.GetUserClaims(session, token, out var claims))
                {
                    return (false, null);
                }

                switch (userNameClaimType)
                {
                    case UserNameClaimType.useUserPrincipalName:

                        // Takes the first claim whose type is exactly userPrincipalName and
                        // lower-cases it. No suffix is removed in this branch.
                        var userPrincipalNameClaimType = claims.FirstOrDefault(c => "userPrincipalName".Equals(c.Type, StringComparison.Ordinal))?.Value?.ToLowerInvariant();
                        if (string.IsNullOrEmpty(userPrincipalNameClaimType))
                        {
                            return (this.PrintOAuthErrorAndMakeItTechnicallTheSame("Missing userPrincipalName field", session), null);
                        }
                        return (true, userPrincipalNameClaimType);

                    case UserNameClaimType.useEmail:

                        var emailClaimType = claims.FirstOrDefault(c => "email".Equals(c.Type, StringComparison.Ordinal))?.Value?.ToLowerInvariant();
                        if (string.IsNullOrEmpty(emailClaimType))
                        {
                            return (this.PrintOAuthErrorAndMakeItTechnicallTheSame("Missing userPrincipalName field", session), null);
                        }
                        // The email branch always drops everything from the last '@'. For example,
                        // "AB@X" becomes "ab@x" after lower-casing and then "ab".
                        emailClaimType = TrimOffice365UsernameSuffix(emailClaimType);
                        return (true, emailClaimType);

                    case UserNameClaimType.useCustom:

                        // "upn", in any casing, is rewritten to "userPrincipalName" before the map
                        // lookup. A name missing from the inbound map is then matched literally.
                        if (customUserNameClaimTypeName.Equals("upn", StringComparison.InvariantCultureIgnoreCase)) { customUserNameClaimTypeName = "userPrincipalName"; }
                        if (!JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.TryGetValue(customUserNameClaimTypeName, out var claimTypeMapping))
                        {
                            claimTypeMapping = customUserNameClaimTypeName;
                        }

                        // Claim types are matched ordinally against the mapped name, and the first
                        // match wins.
                        var customUserNameClaimType = claims.FirstOrDefault(c => claimTypeMapping.Equals(c.Type, StringComparison.Ordinal))?.Value?.ToLowerInvariant();
                        if (string.IsNullOrEmpty(customUserNameClaimType))
                        {
                            return (this.PrintOAuthErrorAndMakeItTechnicallTheSame($"Missing {customUserNameClaimTypeName} field", session), null);
                        }

                        // Suffix trimming is optional here and comes from the caller. The "Auth0"
                        // path sets it from its trim property; the AzureAD preferred_username path
                        // always passes false.
                        if (customUserNameClaimTypeMapValue)
                        {
                            customUserNameClaimType = TrimOffice365UsernameSuffix(customUserNameClaimType);
                        }

                        return (true, customUserNameClaimType);
                }

                // Reached only for UserNameClaimType.None, which has no branch above.
                return (this.PrintOAuthErrorAndMakeItTechnicallTheSame("Unable to resolve email claim type", session), null);
            }
            catch (Exception exception)
            {
                DebugLog.WriteException("[RalviRioServiceFoundation]", exception, "Exception/RalviRioServiceFoundation.cs", 8003);

                return (false, null);
            }
        }

        /// <summary>
        /// Data shape that maps the sub, email and email_verified members of a JSON payload.
        /// email_verified is typed as a string.
        /// </summary>
        private sealed class OpenIDConnectUserPrincipalNameGraphResponse
        {
            [JsonProperty("sub")]
            public string Subject { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("email_verified")]
            public string EmailVerified { get; set; }
        }

        /// <summary>
        /// Resolves the tenant settings from the id stored in an instance property. An empty value
        /// or a value that isn't a long gives false with null settings; "42" loads record 42, while
        /// "abc" fails. Once the id parses, the method returns true after the lookup.
        /// </summary>
        private bool GetWebAppMicrosoft365InstanceTenantSettings(IStorageEngineTransaction transaction, out TransmitWebAppMicrosoft365InstanceTenantSettings tenantSettings)
        {
            tenantSettings = null;

            var instanceIdRelation = transaction.Instance.Properties["WebAppMicrosoft365InstanceTenantSettingsId"];
            if (string.IsNullOrEmpty(instanceIdRelation)) { return false; }

            if (!long.TryParse(instanceIdRelation, out var instanceId)) { return false; }
            tenantSettings = transaction.Instance.GetWebAppMicrosoft365InstanceTenantSettingsById(instanceId).AsActual<TransmitWebAppMicrosoft365InstanceTenantSettings>();
            return true;
        }

        /// <summary>
        /// Builds " -&gt; message" for this exception and recurses into each inner exception. A
        /// chain of A with inner B gives " -&gt; A -&gt; B".
        /// </summary>
        internal static string ExceptionDetails(Exception exception)
        {
            string details = " -> " + exception.Message;
            if (exception.InnerException != null)
            {
                details += ExceptionDetails(exception.InnerException);
            }
            return details;
        }

        /// <summary>
        /// Cuts the name at the last '@'. A name without one is returned unchanged, and "a@b@c"
        /// becomes "a@b". A null argument throws when LastIndexOf is called.
        /// </summary>
        internal static string TrimOffice365UsernameSuffix(string userName)
        {
            int index = userName.LastIndexOf('@');
            if (index != -1)
            {
                userName = userName.Substring(0, index);
            }
            return userName;
        }

        /// <summary>
        /// Data shape that maps only the sub member of a JSON token payload.
        /// </summary>
        private sealed class OpenIDConnectMicrosoft365UserTokenResponse
        {
            [JsonProperty("sub")]
            public string Subject { get; set; }
        }

        /// <summary>
        /// Data shape that maps only the userPrincipalName member of a JSON profile payload.
        /// </summary>
        private sealed class OpenIDConnectMicrosoft365UserProfileGraphResponse
        {
            [JsonProperty("userPrincipalName")]
            public string UserPrincipalName { get; set; }
        }
    }
}
