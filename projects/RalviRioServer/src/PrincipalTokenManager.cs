/*
 * Stores per-request data on Thread.CurrentPrincipal and reads it back later: the access token
 * from the Authorization header or the access_token query value, the cloud instance id or alias
 * from the OWIN environment, and the caller's IP address. Each value goes into its own
 * ClaimsIdentity marked by a fixed label, and each Add method throws if that label is already
 * present, so it can run only once per principal. The readers come in pairs: Get throws
 * InvalidOperationException when something is missing and TryGet returns false instead. The remote
 * address falls back to loopback.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Security.Claims;
using System.Threading;

internal sealed class PrincipalTokenManager : IClaimsManager
{
    private readonly ITokenIssuer tokenIssuer;

    public PrincipalTokenManager(ITokenIssuer tokenIssuer)
        => this.tokenIssuer = tokenIssuer;

    /// <summary>
    /// Accepts only a reference token in a Bearer Authorization header; returns null and adds
    /// nothing when there is none.
    /// </summary>
    public AccessToken AddReferenceToken(HttpRequestMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return InternalAddToken(() => GetReferenceToken(request));
    }

    /// <summary>
    /// Accepts only a transient token in the access_token query parameter.
    /// </summary>
    public AccessToken AddTransientToken(HttpRequestMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return InternalAddToken(() => GetTransientToken(request));
    }

    /// <summary>
    /// Prefers a header reference token, which still throws Conflict if a transient token is also
    /// in the query; otherwise takes a transient query token without that check. Example: a header
    /// holding a transient token plus a transient query token yields the query token.
    /// </summary>
    public AccessToken AddToken(HttpRequestMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        return InternalAddToken(() => GetReferenceToken(request) ?? GetTransientToken(request, checkOtherTokenType: false));
    }

    /// <summary>
    /// Checks the principal before calling the delegate, so a token is read only when it can be
    /// stored; a null result leaves the principal unchanged.
    /// </summary>
    private AccessToken InternalAddToken(Func<AccessToken> getAccessTokenFunc)
    {
        if (getAccessTokenFunc == null)
        {
            throw new ArgumentNullException(nameof(getAccessTokenFunc));
        }

        var currentPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
        if (currentPrincipal == null)
        {
            throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
        }

        if (currentPrincipal.Identities.Any(i => i.Label == Constants.IdentityLabels.ZaldeLioLabel))
        {
            throw new InvalidOperationException($"ClaimsPrincipal already holds a ZaldeLio ({Constants.IdentityLabels.ZaldeLioLabel}) identity.");
        }

        var accessToken = getAccessTokenFunc();

        if (accessToken != null)
        {
            var identity = new ClaimsIdentity { Label = Constants.IdentityLabels.ZaldeLioLabel };
            identity.AddClaim(new Claim(Constants.ClaimTypes.ClientAccessToken, accessToken.Value));

            currentPrincipal.AddIdentity(identity);
        }

        return accessToken;
    }

    /// <summary>
    /// Throws InvalidOperationException on any missing piece, whereas TryGetToken returns false
    /// instead.
    /// </summary>
    public AccessToken GetToken() => InnerTryGetToken(throwException: true, out var token) ? token : null;

    public bool TryGetToken(out AccessToken token) => InnerTryGetToken(throwException: false, out token);

    /// <summary>
    /// Walks from the principal to the labelled identity to the claim, then turns the stored claim
    /// value back into an AccessToken through tokenIssuer.
    /// </summary>
    private bool InnerTryGetToken(bool throwException, out AccessToken token)
    {
        // Throws only when throwException is set; otherwise the caller goes on to return false.
        void HandleError(string error)
        {
            if (!throwException)
            {
                return;
            }

            throw new InvalidOperationException(error);
        }

        token = null;

        if (!(Thread.CurrentPrincipal is ClaimsPrincipal claimsPrincipal))
        {
            HandleError("Thread does not hold a ClaimsPrincipal.");
            return false;
        }

        if (claimsPrincipal.Identity == null)
        {
            HandleError("ClaimsPrincipal misses an Identity.");
            return false;
        }

        var identity = claimsPrincipal.Identities.FirstOrDefault(i => i.Label == Constants.IdentityLabels.ZaldeLioLabel);
        if (identity == null)
        {
            HandleError("ClaimsPrincipal misses ZaldeLioLabel.");
            return false;
        }

        var claims = identity.Claims;
        if (claims == null)
        {
            HandleError("ClaimsPrincipal does not have any claims.");
            return false;
        }

        var claim = claims.FirstOrDefault(cl => cl.Type == Constants.ClaimTypes.ClientAccessToken);
        if (claim == null)
        {
            HandleError("ClaimsPrincipal does not hold a token.");
            return false;
        }

        token = tokenIssuer.GetToken(claim.Value);

        return true;
    }

    /// <summary>
    /// The nested calls pass checkOtherTokenType false, so the two methods don't recurse into each
    /// other. A Bearer parameter of any other token type gives null.
    /// </summary>
    private AccessToken GetReferenceToken(HttpRequestMessage request, bool checkOtherTokenType = true)
    {
        if (request.Headers.Authorization?.Scheme == "Bearer")
        {
            var accessToken = request.Headers.Authorization.Parameter;

            var token = tokenIssuer.GetToken(accessToken);

            if (token.Type == TokenType.ReferenceToken)
            {
                // A valid token sent both in the header and in the query is rejected as a
                // conflict.
                if (checkOtherTokenType && GetTransientToken(request, false) != null)
                {
                    throw new RestApiException("Tokens must be provided either as query parameter or as header field.", RalviRio.Common.Interfaces.ApiErrorCode.Conflict);
                }

                return token;
            }
        }

        return null;
    }

    private AccessToken GetTransientToken(HttpRequestMessage request, bool checkOtherTokenType = true)
    {
        if (QueryStringHelper.TryGetQueryString(request, "access_token", out var accessToken))
        {
            var token = tokenIssuer.GetToken(accessToken);

            if (token.Type == TokenType.TransientToken)
            {
                if (checkOtherTokenType && GetReferenceToken(request, false) != null)
                {
                    throw new RestApiException("Tokens must be provided either as query parameter or as header field.", RalviRio.Common.Interfaces.ApiErrorCode.Conflict);
                }

                return token;
            }
        }

        return null;
    }

    /// <summary>
    /// Only the service provider edition tracks instances, so other editions return null before the
    /// request is even checked. A missing OWIN context or a null environment value also returns
    /// null and adds no identity.
    /// </summary>
    public string AddCloudInstanceIdOrAlias(HttpRequestMessage request)
    {
        if (EditionInfo.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            return null;
        }

        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var currentPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
        if (currentPrincipal == null)
        {
            throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
        }

        if (currentPrincipal.Identities.Any(i => i.Label == Constants.IdentityLabels.RalviRioCloudInstanceLabel))
        {
            throw new InvalidOperationException($"ClaimsPrincipal already holds a RalviRioCloudInstanceLabel ({Constants.IdentityLabels.RalviRioCloudInstanceLabel}) identity.");
        }

        var owinContext = request.GetOwinContext();
        var cloudInstanceIdOrAlias = (string)owinContext?.Environment[Constants.OwinKeys.CloudInstanceId];
        if (cloudInstanceIdOrAlias == null)
        {
            return null;
        }

        var identity = new ClaimsIdentity { Label = Constants.IdentityLabels.RalviRioCloudInstanceLabel };
        identity.AddClaim(new Claim(Constants.ClaimTypes.CloudInstanceId, cloudInstanceIdOrAlias));

        currentPrincipal.AddIdentity(identity);

        return cloudInstanceIdOrAlias;
    }

    /// <summary>
    /// Null in other editions; in the service provider edition, throws if the instance claim is
    /// missing.
    /// </summary>
    public string GetCloudInstanceIdOrAlias()
        => EditionInfo.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition ? null : (InnerTryGetCloudInstanceIdOrAlias(throwException: true, out var cloudInstanceIdOrAlias) ? cloudInstanceIdOrAlias : null);

    public bool TryGetCloudInstanceIdOrAlias(out string cloudInstanceIdOrAlias)
    {
        if (EditionInfo.ProductType != RalviRio.Common.Types.ProductType.ServiceProviderEdition)
        {
            cloudInstanceIdOrAlias = null;
            return false;
        }

        return InnerTryGetCloudInstanceIdOrAlias(throwException: false, out cloudInstanceIdOrAlias);
    }

    /// <summary>
    /// Same walk as InnerTryGetToken, but for the instance claim; the raw claim value is returned
    /// as is.
    /// </summary>
    static private bool InnerTryGetCloudInstanceIdOrAlias(bool throwException, out string cloudInstanceIdOrAlias)
    {
        void HandleError(string error)
        {
            if (!throwException)
            {
                return;
            }

            throw new InvalidOperationException(error);
        }

        cloudInstanceIdOrAlias = null;

        var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
        if (claimsPrincipal == null)
        {
            HandleError("Thread does not hold a ClaimsPrincipal.");
            return false;
        }

        if (claimsPrincipal.Identity == null)
        {
            HandleError("ClaimsPrincipal misses an Identity.");
            return false;
        }

        var identity = claimsPrincipal.Identities.FirstOrDefault(i => i.Label == Constants.IdentityLabels.RalviRioCloudInstanceLabel);
        if (identity == null)
        {
            HandleError("ClaimsPrincipal misses RalviRioCloudInstanceLabel.");
            return false;
        }

        var claims = identity.Claims;
        if (claims == null)
        {
            HandleError("ClaimsPrincipal does not have any claims.");
            return false;
        }

        var claim = claims.FirstOrDefault(cl => cl.Type == Constants.ClaimTypes.CloudInstanceId);
        if (claim == null)
        {
            HandleError("ClaimsPrincipal does not hold an instance id.");
            return false;
        }

        cloudInstanceIdOrAlias = claim.Value;

        return true;
    }

    /// <summary>
    /// Does nothing if OWIN reports no remote address, but still throws first if the label is
    /// already present.
    /// </summary>
    public void AddRemoteIpAddress(HttpRequestMessage request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        var currentPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
        if (currentPrincipal == null)
        {
            throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
        }

        if (currentPrincipal.Identities.Any(i => i.Label == Constants.IdentityLabels.RalviRioRemoteEndpoint))
        {
            throw new InvalidOperationException($"ClaimsPrincipal already holds a RalviRioRemoteEndpoint ({Constants.IdentityLabels.RalviRioRemoteEndpoint}) identity.");
        }

        var owinContext = request.GetOwinContext();
        var remoteIpAddress = owinContext?.Request.RemoteIpAddress;
        if (remoteIpAddress == null)
        {
            return;
        }

        var identity = new ClaimsIdentity { Label = Constants.IdentityLabels.RalviRioRemoteEndpoint };
        identity.AddClaim(new Claim(Constants.ClaimTypes.RemoteEndpoint, remoteIpAddress));

        currentPrincipal.AddIdentity(identity);
    }

    /// <summary>
    /// Never throws: a missing principal, identity or claim, or a value that does not parse, each
    /// give IPAddress.Loopback, so callers always get an address.
    /// </summary>
    public IPAddress GetRemoteIpAddress()
    {
        var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
        if (claimsPrincipal?.Identity == null)
        {
            return IPAddress.Loopback;
        }

        var identity = claimsPrincipal.Identities.FirstOrDefault(i => i.Label == Constants.IdentityLabels.RalviRioRemoteEndpoint);
        if (identity == null)
        {
            return IPAddress.Loopback;
        }

        var claims = identity.Claims;
        if (claims == null)
        {
            return IPAddress.Loopback;
        }

        var claim = claims.FirstOrDefault(cl => cl.Type == Constants.ClaimTypes.RemoteEndpoint);
        if (claim == null)
        {
            return IPAddress.Loopback;
        }

        if (!IPAddress.TryParse(claim.Value, out var ipAddress))
        {
            return IPAddress.Loopback;
        }

        return ipAddress;
    }
}
