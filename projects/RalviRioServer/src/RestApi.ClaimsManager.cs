/*
 * Stores per-request values on the current thread's ClaimsPrincipal and reads them back later. The
 * values are an access token from the request's Bearer header or access_token query parameter, a
 * cloud instance id, and the caller's remote IP address. Each Add method takes the principal from
 * Thread.CurrentPrincipal and throws if an identity with its label is already present. Otherwise
 * it attaches a new labelled ClaimsIdentity holding one claim. The matching Get and TryGet methods
 * search the same principal for that label and claim type, so the Add call must run earlier on the
 * same thread context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Security.Claims;
using System.Threading;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;

// ----------------------------------------------------------------------------------------------------
#region [Class: RequestClaimsManager]

// ncrunch: no coverage start
internal sealed class RequestClaimsManager : IRequestTokenProvider
{
	#region [Variables: Class Level]

	/// <summary>
	/// Turns raw token strings into typed tokens, both when reading the request and when reading
	/// the stored claim back.
	/// </summary>
	private readonly ITokenFactory tokenIssuer;

	#endregion

	#region [Constructor: Default]

	public RequestClaimsManager(ITokenFactory tokenIssuer)
	{
		this.tokenIssuer = tokenIssuer;
	}

	#endregion

	#region [Interface Implementation: IRequestTokenProvider]

	/// <summary>
	/// Accepts only a reference token sent in a Bearer header. A missing header or a token of
	/// another kind stores nothing and returns null. A transient token also present in the query
	/// string raises a Conflict ApiException.
	/// </summary>
	public TypedValue AddReferenceToken(HttpRequestMessage request)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		return InternalAddToken(() =>
		{
			return GetReferenceToken(request);
		});
	}

	/// <summary>
	/// Mirror of AddReferenceToken for a transient token in the access_token query parameter, with
	/// the same conflict check against a Bearer reference token.
	/// </summary>
	public TypedValue AddTransientToken(HttpRequestMessage request)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		return InternalAddToken(() =>
		{
			return GetTransientToken(request);
		});
	}

	/// <summary>
	/// Tries the Bearer reference token first, which itself rejects a second token in the query,
	/// then the query transient token without a cross-check. Example: a Bearer header holding a
	/// transient token plus an access_token query holding a transient token gives null from the
	/// header step because the kind is wrong, so the query token is used.
	/// </summary>
	public TypedValue AddToken(HttpRequestMessage request)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		return InternalAddToken(() =>
		{
			return GetReferenceToken(request)
				?? GetTransientToken(request, false);
		});
	}

	/// <summary>
	/// Shared path for the three Add*Token methods. It requires a ClaimsPrincipal and rejects one
	/// that already carries the ZaldeLio-labelled identity. Only then does it run the supplied
	/// function. A non-null token is stored as a new identity with that label and a
	/// ClientAccessToken claim. A null result adds nothing and is returned as is.
	/// </summary>
	private TypedValue InternalAddToken(Func<TypedValue> getAccessTokenFunc)
	{
		if (getAccessTokenFunc == null)
		{
			throw new ArgumentNullException(nameof(getAccessTokenFunc));
		}

		ClaimsPrincipal claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;

		if (claimsPrincipal == null)
		{
			throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
		}

		// Ensure no RalviRioODataToken is transfered twice
		if (claimsPrincipal.Identities.Any(i => (i.Label == JsonConfig.RalviRioLabels.ZaldeLioLabel)))
		{
			throw new InvalidOperationException(string.Concat("ClaimsPrincipal already holds a ZaldeLio (", JsonConfig.RalviRioLabels.ZaldeLioLabel, ") identity."));
		}

		// Runs after the duplicate check, so a principal that already holds a token never triggers
		// header or query parsing.
		TypedValue accessToken = getAccessTokenFunc();

		if (accessToken != null)
		{
			ClaimsIdentity claimsIdentity = new ClaimsIdentity
			{
				Label = JsonConfig.RalviRioLabels.ZaldeLioLabel
			};

			// The claim keeps the raw string, not the typed token; InnerTryGetToken parses it
			// again through the token factory.
			claimsIdentity.AddClaim(new Claim(JsonConfig.ClaimNames.ClientAccessToken, accessToken.Value));

			claimsPrincipal.AddIdentity(claimsIdentity);
		}

		return accessToken;
	}

	/// <summary>
	/// Throwing variant: any gap in the principal, identity or claim chain raises
	/// InvalidOperationException with a message naming the gap.
	/// </summary>
	public TypedValue GetToken()
	{
		TypedValue accessToken;

		InnerTryGetToken(true, out accessToken);

		return accessToken;
	}

	/// <summary>
	/// Non-throwing variant: the same gaps return false with token set to null.
	/// </summary>
	public bool TryGetToken(out TypedValue token)
	{
		return InnerTryGetToken(false, out token);
	}

	/// <summary>
	/// Walks from the thread principal to its non-null primary Identity, then to the first
	/// ZaldeLio-labelled identity, then to that identity's first ClientAccessToken claim. It
	/// reparses the claim value through the factory. HandleError either returns false or throws,
	/// depending on throwException, so every failed check ends the method.
	/// </summary>
	private bool InnerTryGetToken(bool throwException, out TypedValue token)
	{
		token = null;

		ClaimsPrincipal claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;

		if (claimsPrincipal == null)
		{
			return HandleError("Thread does not hold a ClaimsPrincipal.");
		}

		if (claimsPrincipal.Identity == null)
		{
			return HandleError("ClaimsPrincipal misses an Identity.");
		}

		ClaimsIdentity claimsIdentity = claimsPrincipal.Identities.FirstOrDefault(i => (i.Label == JsonConfig.RalviRioLabels.ZaldeLioLabel));

		if (claimsIdentity == null)
		{
			return HandleError("ClaimsPrincipal misses ZaldeLioLabel.");
		}

		IEnumerable<Claim> claims = claimsIdentity.Claims;

		if (claims == null)
		{
			return HandleError("ClaimsPrincipal does not have any claims.");
		}

		Claim claim = claims.FirstOrDefault(cl => (cl.Type == JsonConfig.ClaimNames.ClientAccessToken));

		if (claim == null)
		{
			return HandleError("ClaimsPrincipal does not hold a token.");
		}

		token = tokenIssuer.GetToken(claim.Value);

		return true;

		bool HandleError(string error)
		{
			if (!throwException)
			{
				return false;
			}

			throw new InvalidOperationException(error);
		}
	}

	/// <summary>
	/// Returns the Bearer header token only when the factory classifies it as a reference token;
	/// any other kind gives null. With checkOtherTokenType set, it probes the query string with the
	/// reverse check switched off, which prevents mutual recursion. A transient token found there
	/// raises a Conflict ApiException.
	/// </summary>
	private TypedValue GetReferenceToken(HttpRequestMessage request, bool checkOtherTokenType = true)
	{
		// A missing Authorization header makes the left side null, which is not equal to Bearer.
		// The comparison is case-sensitive, so a lower-case scheme is ignored.
		if (request.Headers.Authorization?.Scheme == "Bearer")
		{
			string accessToken = request.Headers.Authorization.Parameter;

			TypedValue protectedToken = tokenIssuer.GetToken(accessToken);

			if (protectedToken.Type == TokenKind.ReferenceToken)
			{
				if (checkOtherTokenType)
				{
					if (GetTransientToken(request, false) != null)
					{
						// Same token can be provided as Bearer in header and as access_token in URL.

						throw new ApiException("Tokens must be provided either as query parameter or as header field.", ApiErrorCode.Conflict);
					}
				}

				return protectedToken;
			}
		}

		return null;
	}

	/// <summary>
	/// Mirror of GetReferenceToken for the access_token query parameter and transient tokens, with
	/// the same one-level conflict check.
	/// </summary>
	private TypedValue GetTransientToken(HttpRequestMessage request, bool checkOtherTokenType = true)
	{
		if (RequestExtensions.TryGetQueryString(request, "access_token", out string accessToken))
		{
			TypedValue protectedToken = tokenIssuer.GetToken(accessToken);

			if (protectedToken.Type == TokenKind.TransientToken)
			{
				if (checkOtherTokenType)
				{
					if (GetReferenceToken(request, false) != null)
					{
						throw new ApiException("Tokens must be provided either as query parameter or as header field.", ApiErrorCode.Conflict);
					}
				}

				return protectedToken;
			}
		}

		return null;
	}

	/// <summary>
	/// Does nothing outside ServiceProviderEdition and returns null there, before the request is
	/// even checked. Otherwise it reads the cloud instance id from the OWIN environment and stores
	/// it under its own labelled identity. With no OWIN context, or a null stored value, it returns
	/// null and adds nothing. A second call after a successful one throws.
	/// </summary>
	public string AddCloudInstanceIdOrAlias(HttpRequestMessage request)
	{
		if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
		{
			return null;
		}

		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		ClaimsPrincipal claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;

		// ReSharper disable once ConditionIsAlwaysTrueOrFalse
		if (claimsPrincipal == null)
		{
			throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
		}

		// Ensure no RalviRioCloudInstance is transfered twice
		if (claimsPrincipal.Identities.Any(i => (i.Label == JsonConfig.RalviRioLabels.RalviRioCloudInstanceLabel)))
		{
			throw new InvalidOperationException(string.Concat("ClaimsPrincipal already holds a RalviRioCloudInstanceLabel (", JsonConfig.RalviRioLabels.RalviRioCloudInstanceLabel, ") identity."));
		}

		string cloudInstanceId = (string)request.GetOwinContext()?.Environment[JsonConfig.CloudKeys.CloudInstanceId];

		if (cloudInstanceId == null)
		{
			return null;
		}

		ClaimsIdentity claimsIdentity = new ClaimsIdentity
		{
			Label = JsonConfig.RalviRioLabels.RalviRioCloudInstanceLabel
		};

		claimsIdentity.AddClaim(new Claim(JsonConfig.ClaimNames.CloudInstanceId, cloudInstanceId));

		claimsPrincipal.AddIdentity(claimsIdentity);

		return cloudInstanceId;
	}

	/// <summary>
	/// Returns null outside ServiceProviderEdition; otherwise it throws if the id was never stored
	/// on this principal.
	/// </summary>
	public string GetCloudInstanceIdOrAlias()
	{
		if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
		{
			return null;
		}

		string cloudInstanceIdOrAlias;

		InnerTryGetCloudInstanceIdOrAlias(true, out cloudInstanceIdOrAlias);

		return cloudInstanceIdOrAlias;
	}

	/// <summary>
	/// Returns false with a null id outside ServiceProviderEdition, without touching the principal.
	/// </summary>
	public bool TryGetCloudInstanceIdOrAlias(out string cloudInstanceIdOrAlias)
	{
		if (ProductInfo.ProductType != ProductType.ServiceProviderEdition)
		{
			cloudInstanceIdOrAlias = null;

			return false;
		}

		return InnerTryGetCloudInstanceIdOrAlias(false, out cloudInstanceIdOrAlias);
	}

	/// <summary>
	/// Static because it needs only the thread principal. It follows the same lookup chain as
	/// InnerTryGetToken, but for the cloud-instance label and CloudInstanceId claim, and returns
	/// the claim value unparsed.
	/// </summary>
	private static bool InnerTryGetCloudInstanceIdOrAlias(bool throwException, out string cloudInstanceIdOrAlias)
	{
		cloudInstanceIdOrAlias = null;

		ClaimsPrincipal claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;

		if (claimsPrincipal == null)
		{
			return HandleError("Thread does not hold a ClaimsPrincipal.");
		}

		if (claimsPrincipal.Identity == null)
		{
			return HandleError("ClaimsPrincipal misses an Identity.");
		}

		ClaimsIdentity claimsIdentity = claimsPrincipal.Identities.FirstOrDefault(i => (i.Label == JsonConfig.RalviRioLabels.RalviRioCloudInstanceLabel));

		if (claimsIdentity == null)
		{
			return HandleError("ClaimsPrincipal misses RalviRioCloudInstanceLabel.");
		}

		IEnumerable<Claim> claims = claimsIdentity.Claims;

		if (claims == null)
		{
			return HandleError("ClaimsPrincipal does not have any claims.");
		}

		Claim claim = claims.FirstOrDefault(cl => (cl.Type == JsonConfig.ClaimNames.CloudInstanceId));

		if (claim == null)
		{
			return HandleError("ClaimsPrincipal does not hold an instance id.");
		}

		cloudInstanceIdOrAlias = claim.Value;

		return true;

		bool HandleError(string error)
		{
			if (!throwException)
			{
				return false;
			}

			throw new InvalidOperationException(error);
		}
	}

	/// <summary>
	/// Records the OWIN remote address as a string claim under the remote-endpoint label. A missing
	/// address returns quietly and changes nothing, while a second call after success throws.
	/// </summary>
	public void AddRemoteIpAddress(HttpRequestMessage request)
	{
		if (request == null)
		{
			throw new ArgumentNullException(nameof(request));
		}

		ClaimsPrincipal claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;

		// ReSharper disable once ConditionIsAlwaysTrueOrFalse
		if (claimsPrincipal == null)
		{
			throw new InvalidOperationException("Thread does not hold a ClaimsPrincipal.");
		}

		// Ensure no IP address is transfered twice
		if (claimsPrincipal.Identities.Any(i => (i.Label == JsonConfig.RalviRioLabels.RalviRioRemoteEndpoint)))
		{
			throw new InvalidOperationException(string.Concat("ClaimsPrincipal already holds a RalviRioRemoteEndpoint (", JsonConfig.RalviRioLabels.RalviRioRemoteEndpoint, ") identity."));
		}

		string remoteIpAddress = request.GetOwinContext()?.Request.RemoteIpAddress;

		if (remoteIpAddress == null)
		{
			return;
		}

		ClaimsIdentity claimsIdentity = new ClaimsIdentity
		{
			Label = JsonConfig.RalviRioLabels.RalviRioRemoteEndpoint
		};

		claimsIdentity.AddClaim(new Claim(JsonConfig.ClaimNames.RemoteEndpoint, remoteIpAddress));

		claimsPrincipal.AddIdentity(claimsIdentity);
	}

	/// <summary>
	/// Never throws. Every missing piece, and any claim value that IPAddress.TryParse rejects,
	/// falls back to IPAddress.Loopback. Example: a stored value of abc yields 127.0.0.1.
	/// </summary>
	public IPAddress GetRemoteIpAddress()
	{
		ClaimsPrincipal principal = Thread.CurrentPrincipal as ClaimsPrincipal;

		// Covers both a principal that is not a ClaimsPrincipal and one without a primary
		// identity.
		if (principal?.Identity == null)
		{
			return IPAddress.Loopback;
		}

		ClaimsIdentity claimsIdentity = principal.Identities.FirstOrDefault(i => (i.Label == JsonConfig.RalviRioLabels.RalviRioRemoteEndpoint));

		if (claimsIdentity == null)
		{
			return IPAddress.Loopback;
		}

		IEnumerable<Claim> claims = claimsIdentity.Claims;

		if (claims == null)
		{
			return IPAddress.Loopback;
		}

		Claim claim = claims.FirstOrDefault(cl => (cl.Type == JsonConfig.ClaimNames.RemoteEndpoint));

		if (claim == null)
		{
			return IPAddress.Loopback;
		}

		if (!IPAddress.TryParse(claim.Value, out IPAddress ipAddress))
		{
			return IPAddress.Loopback;
		}

		return ipAddress;
	}

	#endregion
}

#endregion
