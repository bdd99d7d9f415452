/*
 * Takes the caller's token, customer id and remote address from each request and stores each one
 * as an extra labelled ClaimsIdentity on the thread's current ClaimsPrincipal. Later code in the
 * same request can then read them back without the request. Each extract method needs a
 * ClaimsPrincipal already on the thread, must run before the matching read, and throws if run
 * twice, because its labelled identity already exists. Token extraction checks both the Bearer
 * Authorization header and the alternate OWIN header, and it rejects a request where both yield
 * tokens of their expected types. Customer handling is active only in the service provider
 * edition.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;

using da;
using fu;
using gy;
using hf;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.RestApi.Managers.Interfaces;

namespace RalviRio.RestApi.Managers
{
	public sealed class ClaimsManager
		:	IClaimsManager
	{
		/// <summary>
		/// Turns header values and stored claim values into Token objects through abmn.
		/// </summary>
		private readonly ITokenIssuer _tokenIssuer;

		public ClaimsManager(ITokenIssuer tokenIssuer)
		{
			_tokenIssuer = tokenIssuer;
		}

		/// <summary>
		/// Accepts only a standard Bearer token. A transient token in the Authorization header
		/// yields null. A transient token that is also in the alternate header causes a Conflict
		/// exception.
		/// </summary>
		Token IClaimsManager.azzl(HttpRequestMessage request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			return ExtractToken(() => { return GetStandardToken(request); });
		}

		/// <summary>
		/// Accepts only a transient token from the alternate header, and throws a Conflict
		/// exception if a standard Bearer token is also present.
		/// </summary>
		Token IClaimsManager.aaat(HttpRequestMessage request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			return ExtractToken(() => { return GetTransientToken(request); });
		}

		Token IClaimsManager.aalk(HttpRequestMessage request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			// The standard lookup still runs its conflict check, so a request carrying both kinds
			// throws rather than falling back. The transient lookup can skip its own check because
			// the standard one has already returned null.
			return ExtractToken(() => { return GetStandardToken(request) ?? GetTransientToken(request, false); });
		}

		/// <summary>
		/// Stores a found token's Value as a claim on a new identity labelled cnb.cne.adon, which
		/// TryGetCurrentToken later reads to rebuild the token. A null token leaves the principal
		/// unchanged and is returned as is.
		/// </summary>
		private Token ExtractToken(Func<Token> func)
		{
			if (func == null)
			{
				throw new ArgumentNullException(nameof(func));
			}

			var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
			{
				if (claimsPrincipal == null)
				{
					throw new InvalidOperationException(@"Something went wrong during the processing of the request");
				}

				// Refuses a second extraction, which would add a second labelled identity that the
				// later FirstOrDefault lookups would never see.
				if (claimsPrincipal.Identities.Any(k => k.Label == cnb.cne.adon))
				{
					throw new InvalidOperationException($@"Request handling: user information was already extracted (has type ""{cnb.cne.adon}"")");
				}
			}

			// The header lookup runs only after the principal checks pass, and the identity is
			// added only after it returns, so a Conflict exception adds nothing.
			var principal = func();

			if (principal != null)
			{
				var identity = new ClaimsIdentity()
				{
					Label = cnb.cne.adon
				};

				identity.AddClaim(new Claim(cnb.cnf.ador, principal.Value));
				claimsPrincipal.AddIdentity(identity);
			}

			return principal;
		}

		/// <summary>
		/// Throwing variant: any missing piece raises InvalidOperationException instead of
		/// returning.
		/// </summary>
		Token IClaimsManager.aacx()
		{
			Token token;
			TryGetCurrentToken(true, out token);
			return token;
		}

		/// <summary>
		/// Non-throwing variant: returns false with a null token when any piece is missing.
		/// </summary>
		bool IClaimsManager.abpd(out Token token) => TryGetCurrentToken(false, out token);

		/// <summary>
		/// Checks, in order, the principal, its Identity, the identity labelled cnb.cne.adon and
		/// its cnb.cnf.ador claim. The first missing step goes to HandleTokenError, which either
		/// throws or returns false depending on throwException.
		/// </summary>
		private bool TryGetCurrentToken(bool throwException, out Token token)
		{
			token = null;

			var principal = Thread.CurrentPrincipal as ClaimsPrincipal;
			if (principal == null)
			{
				return HandleTokenError(@"Something went wrong during the processing of the request", ref throwException);
			}

			if (principal.Identity == null)
			{
				return HandleTokenError(@"Request handling: user information could not be found", ref throwException);
			}

			var identity = principal.Identities.FirstOrDefault(k => k.Label == cnb.cne.adon);
			if (identity == null)
			{
				return HandleTokenError(@"Request handling: user information is missing", ref throwException);
			}

			var claims = identity.Claims;
			if (claims == null)
			{
				return HandleTokenError(@"Request handling: claims information is missing", ref throwException);
			}

			var claim = claims.FirstOrDefault(k => k.Type == cnb.cnf.ador);
			if (claim == null)
			{
				return HandleTokenError(@"Request handling: user name information is missing", ref throwException);
			}

			// The Token is rebuilt from the stored string on every call, not kept from extraction
			// time.
			token = _tokenIssuer.abmn(claim.Value);
			return true;
		}

		/// <summary>
		/// Returns the Bearer parameter as a token only when its Type is Standard. A missing
		/// header, another scheme or a transient token gives null. When throwIfConflicting is set,
		/// it also checks the alternate header and throws if that header holds a transient token.
		/// </summary>
		private Token GetStandardToken(HttpRequestMessage request, bool throwIfConflicting = true)
		{
			if (request.Headers.Authorization?.Scheme == "Bearer")
			{
				var parameter = request.Headers.Authorization.Parameter;

				var principal = _tokenIssuer.abmn(parameter);
				if (principal.Type == TokenType.Standard)
				{
					if (throwIfConflicting)
					{
						// Passing false stops the two header methods from calling each other again
						// and again.
						if (GetTransientToken(request, false) != null)
						{
							throw new RestApiException(@"Conflict in authorization information", ApiErrorCode.Conflict);
						}
					}

					return principal;
				}
			}

			return null;
		}

		/// <summary>
		/// Works like GetStandardToken, but for the X-MS-FD-AccountToken OWIN header, and accepts
		/// only tokens whose Type is Transient.
		/// </summary>
		private Token GetTransientToken(HttpRequestMessage request, bool throwIfConflicting = true)
		{
			var ok = request.TryGetOwinHeader("X-MS-FD-AccountToken", out string encodedToken);
			{
				if (ok)
				{
					var principal = _tokenIssuer.abmn(encodedToken);
					if (principal.Type == TokenType.Transient)
					{
						if (throwIfConflicting)
						{
							if (GetStandardToken(request, false) != null)
							{
								throw new RestApiException(@"Conflict in authorization information", ApiErrorCode.Conflict);
							}
						}

						return principal;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Outside the service provider edition this returns null before the null check, so there
		/// even a null request gives null rather than an exception.
		/// </summary>
		string IClaimsManager.aace(HttpRequestMessage request)
		{
			if (Enterprise.CurrentVersionToBeRemoved != ProductType.ServiceProviderEdition)
			{
				return null;
			}

			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
			{
				if (claimsPrincipal == null)
				{
					throw new InvalidOperationException(@"Something went wrong during the processing of the request");
				}

				if (claimsPrincipal.Identities.Any(k => k.Label == cnb.cne.adoo))
				{
					throw new InvalidOperationException($@"Request handling: customer information was already extracted (has type ""{cnb.cne.adoo}"")");
				}
			}

			// With no OWIN context or a null entry, nothing is recorded and null is returned, so a
			// later aact call throws "customer information is missing".
			var customerId = (string)request.GetOwinContext()?.Environment[cnb.cnl.adpf];
			if (customerId == null)
			{
				return null;
			}

			var identity = new ClaimsIdentity()
			{
				Label = cnb.cne.adoo
			};

			identity.AddClaim(new Claim(cnb.cnf.ados, customerId));
			claimsPrincipal.AddIdentity(identity);

			return customerId;
		}

		/// <summary>
		/// Returns null outside the service provider edition without reading the principal. Inside
		/// it, a missing customer identity throws.
		/// </summary>
		string IClaimsManager.aact()
		{
			if (Enterprise.CurrentVersionToBeRemoved != ProductType.ServiceProviderEdition)
			{
				return null;
			}

			string customerName;
			TryGetCurrentCustomer(true, out customerName);

			return customerName;
		}

		bool IClaimsManager.abpf(out string customerName)
		{
			if (Enterprise.CurrentVersionToBeRemoved != ProductType.ServiceProviderEdition)
			{
				customerName = null;
				return false;
			}

			return TryGetCurrentCustomer(false, out customerName);
		}

		/// <summary>
		/// Does the same checks as TryGetCurrentToken, but over the cnb.cne.adoo identity and its
		/// cnb.cnf.ados claim, and returns the raw string value.
		/// </summary>
		private static bool TryGetCurrentCustomer(bool throwException, out string customerName)
		{
			customerName = null;

			var principal = Thread.CurrentPrincipal as ClaimsPrincipal;
			if (principal == null)
			{
				return HandleCustomerError(@"Something went wrong during the processing of the request", ref throwException);
			}

			if (principal.Identity == null)
			{
				return HandleCustomerError(@"Request handling: user information could not be found", ref throwException);
			}

			var identity = principal.Identities.FirstOrDefault(k => k.Label == cnb.cne.adoo);
			if (identity == null)
			{
				return HandleCustomerError(@"Request handling: customer information is missing", ref throwException);
			}

			var claims = identity.Claims;
			if (claims == null)
			{
				return HandleCustomerError(@"Request handling: claims information is missing", ref throwException);
			}

			var claim = claims.FirstOrDefault(k => k.Type == cnb.cnf.ados);
			if (claim == null)
			{
				return HandleCustomerError(@"Request handling: customer name information is missing", ref throwException);
			}

			customerName = claim.Value;
			return true;
		}

		/// <summary>
		/// Records the OWIN remote address as a string. With no OWIN context or no address, it adds
		/// nothing, and aabh later reports loopback.
		/// </summary>
		void IClaimsManager.aaqq(HttpRequestMessage request)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
			{
				if (claimsPrincipal == null)
				{
					throw new InvalidOperationException(@"Something went wrong during the processing of the request");
				}

				if (claimsPrincipal.Identities.Any(k => k.Label == cnb.cne.adop))
				{
					throw new InvalidOperationException($@"Request handling: requesting host information was already extracted (has type ""{cnb.cne.adop}"")");
				}
			}

			var host = request.GetOwinContext()?.Request.RemoteIpAddress;
			if (host == null)
			{
				return;
			}

			var identity = new ClaimsIdentity()
			{
				Label = cnb.cne.adop
			};

			identity.AddClaim(new Claim(cnb.cnf.adot, host));
			claimsPrincipal.AddIdentity(identity);
		}

		IPAddress IClaimsManager.aabh()
		{
			var claimsPrincipal = Thread.CurrentPrincipal as ClaimsPrincipal;
			if (claimsPrincipal?.Identity == null)
			{
				return IPAddress.Loopback;
			}

			var identity = claimsPrincipal.Identities.FirstOrDefault(k => k.Label == cnb.cne.adop);
			if (identity == null)
			{
				return IPAddress.Loopback;
			}

			var claims = identity.Claims;
			if (claims == null)
			{
				return IPAddress.Loopback;
			}

			var claim = claims.FirstOrDefault(k => k.Type == cnb.cnf.adot);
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

		/// <summary>
		/// Returns false in quiet mode so that callers can return the handler's result directly as
		/// their failure value.
		/// </summary>
		private static bool HandleTokenError(string errorMessage, ref bool throwException)
		{
			if (!throwException)
			{
				return false;
			}

			throw new InvalidOperationException(errorMessage);
		}

		/// <summary>
		/// Behaves like HandleTokenError and is used by the customer lookups.
		/// </summary>
		private static bool HandleCustomerError(string errorMessage, ref bool throwException)
		{
			if (!throwException)
			{
				return false;
			}

			throw new InvalidOperationException(errorMessage);
		}
	}
}
