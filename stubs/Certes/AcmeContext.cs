// Stand-in for the ACME client of the package Certes (not served here) together with the ACME server it talks to:
// AcmeContext and the account, order, authorization and challenge contexts answer as an ACME (RFC 8555) server
// would, in this process: accounts by key, orders with one http-01 challenge per domain name, validation by fetching
// http://<domain>/.well-known/acme-challenge/<token> — sent to AcmeStandIn.Http01Host:Http01Port on this machine —,
// which as at an ACME server runs on its own after Validate (the challenge is processing until its Resource shows the
// result), and a certificate for the CSR key signed by the stand-in's own issuer once every authorization is valid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Certes.Acme;
using Certes.Acme.Resource;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Certes
{
	/// <summary>Where the stand-in ACME server sends its http-01 validation requests (this machine).</summary>
	public static class AcmeStandIn
	{
		public static string Http01Host { get; set; } = "localhost";

		public static int Http01Port { get; set; } = 80;

		/// <summary>The certificates the stand-in has issued, by serial number, and whether they were revoked.</summary>
		public static Dictionary<string, bool> Issued { get; } = new Dictionary<string, bool>();
	}

	public class AcmeException : Exception
	{
		public AcmeException(string message) : base(message)
		{
		}
	}

	public class AcmeContext
	{
		private static int nextId;

		public AcmeContext(Uri directoryUri, IKey accountKey = null)
		{
			DirectoryUri = directoryUri ?? throw new ArgumentNullException(nameof(directoryUri));
			AccountKey = accountKey ?? KeyFactory.NewKey(KeyAlgorithm.ES256);
		}

		public Uri DirectoryUri { get; }

		public IKey AccountKey { get; }

		internal Uri NewLocation(string kind) => new Uri(DirectoryUri, "/acme/" + kind + "/" + System.Threading.Interlocked.Increment(ref nextId));

		internal string Thumbprint => ((Key)AccountKey).Thumbprint();

		/// <summary>
		/// This stub ignores the email and sends no request, unlike Certes, which sends a
		/// new-account request to the directory's server. Refusing the terms throws here at once.
		/// </summary>
		public Task<IAccountContext> NewAccount(string email, bool termsOfServiceAgreed = false)
		{
			if (!termsOfServiceAgreed)
				throw new AcmeException("urn:ietf:params:acme:error:malformed: the terms of service must be agreed to");
			return Task.FromResult<IAccountContext>(new AccountContext(NewLocation("acct")));
		}

		/// <summary>
		/// Certes asks the server for the account registered under the account key, which gives the
		/// same location each time. This stub returns a new location on every call.
		/// </summary>
		public Task<IAccountContext> Account()
		{
			// The account key was registered when the account was created; the stand-in keeps no accounts across runs.
			return Task.FromResult<IAccountContext>(new AccountContext(NewLocation("acct")));
		}

		/// <summary>
		/// notBefore and notAfter are ignored here. Certes sends them in the new-order request.
		/// </summary>
		public Task<IOrderContext> NewOrder(IList<string> identifiers, DateTimeOffset? notBefore = null, DateTimeOffset? notAfter = null)
		{
			if (identifiers == null || identifiers.Count == 0)
				throw new AcmeException("urn:ietf:params:acme:error:malformed: an order needs at least one identifier");
			return Task.FromResult<IOrderContext>(new OrderContext(this, identifiers.ToList()));
		}

		/// <summary>
		/// The reason and certificatePrivateKey are ignored, and only certificates this stub issued
		/// are known. Certes sends the revocation to the server instead.
		/// </summary>
		public Task RevokeCertificate(byte[] certificate, RevocationReason reason = RevocationReason.Unspecified, IKey certificatePrivateKey = null)
		{
			string serial = new X509CertificateParser().ReadCertificate(certificate).SerialNumber.ToString(16);
			lock (AcmeStandIn.Issued)
			{
				if (!AcmeStandIn.Issued.ContainsKey(serial))
					throw new AcmeException("urn:ietf:params:acme:error:malformed: unknown certificate");
				if (AcmeStandIn.Issued[serial])
					throw new AcmeException("urn:ietf:params:acme:error:alreadyRevoked: certificate already revoked");
				AcmeStandIn.Issued[serial] = true;
			}
			return Task.CompletedTask;
		}

		private sealed class AccountContext : IAccountContext
		{
			public AccountContext(Uri location)
			{
				Location = location;
			}

			public Uri Location { get; }
		}

		private sealed class OrderContext : IOrderContext
		{
			private readonly AcmeContext context;
			private readonly Order order;
			private readonly List<AuthorizationContext> authorizations;

			public OrderContext(AcmeContext context, List<string> identifiers)
			{
				this.context = context;
				Location = context.NewLocation("order");
				order = new Order
				{
					Status = OrderStatus.Pending,
					Expires = DateTimeOffset.UtcNow.AddDays(7),
					Identifiers = identifiers.Select(x => new Identifier { Type = "dns", Value = x }).ToList()
				};
				authorizations = identifiers.Select(x => new AuthorizationContext(context, x)).ToList();
			}

			public Uri Location { get; }

			public Task<Order> Resource()
			{
				if (order.Status == OrderStatus.Pending && authorizations.All(x => x.Status == AuthorizationStatus.Valid))
					order.Status = OrderStatus.Ready;
				else if (authorizations.Any(x => x.Status == AuthorizationStatus.Invalid))
					order.Status = OrderStatus.Invalid;
				return Task.FromResult(order);
			}

			public Task<IEnumerable<IAuthorizationContext>> Authorizations() => Task.FromResult<IEnumerable<IAuthorizationContext>>(authorizations);

			/// <summary>
			/// preferredChain and retryCount are ignored here. The chain is always the stub
			/// issuer's certificate alone.
			/// </summary>
			public async Task<CertificateChain> Generate(CsrInfo csr, IKey key, string preferredChain = null, int retryCount = 1)
			{
				if ((await Resource()).Status != OrderStatus.Ready)
					throw new AcmeException("Fail to finalize order: the order is " + order.Status + ", not ready.");
				if (!order.Identifiers.Any(x => x.Value == csr.CommonName))
					throw new AcmeException("urn:ietf:params:acme:error:badCSR: the common name is not an identifier of the order");
				order.Status = OrderStatus.Valid;
				return Issuer.Issue(order.Identifiers.Select(x => x.Value).ToList(), csr.CommonName, (Key)key);
			}
		}

		private sealed class AuthorizationContext : IAuthorizationContext
		{
			private readonly ChallengeContext challenge;

			public AuthorizationContext(AcmeContext context, string domainName)
			{
				Location = context.NewLocation("authz");
				challenge = new ChallengeContext(context, domainName);
			}

			public Uri Location { get; }

			public AuthorizationStatus Status => challenge.Status == ChallengeStatus.Valid ? AuthorizationStatus.Valid
				: challenge.Status == ChallengeStatus.Invalid ? AuthorizationStatus.Invalid : AuthorizationStatus.Pending;

			public Task<IChallengeContext> Http() => Task.FromResult<IChallengeContext>(challenge);
		}

		private sealed class ChallengeContext : IChallengeContext
		{
			private readonly string domainName;

			public ChallengeContext(AcmeContext context, string domainName)
			{
				this.domainName = domainName;
				Location = context.NewLocation("chall");
				Token = Key.Base64Url(new SecureRandom().GenerateSeed(32));
				KeyAuthz = Token + "." + context.Thumbprint;
			}

			public Uri Location { get; }

			public string Type => ChallengeTypes.Http01;

			public string Token { get; }

			public string KeyAuthz { get; }

			public ChallengeStatus Status { get; private set; } = ChallengeStatus.Pending;

			public Task<Challenge> Validate()
			{
				if (Status == ChallengeStatus.Pending)
				{
					Status = ChallengeStatus.Processing;
					string url = $"http://{AcmeStandIn.Http01Host}:{AcmeStandIn.Http01Port}/.well-known/acme-challenge/{Token}";
					Task.Run(() => Fetch(url));
				}
				return Resource();
			}

			private async Task Fetch(string url)
			{
				// an ACME server queues its validations: the client sees the challenge processing for a while
				await Task.Delay(TimeSpan.FromSeconds(2));
				string response;
				try
				{
					var request = (HttpWebRequest)WebRequest.Create(url);
					request.Host = domainName;
					using (var webResponse = await request.GetResponseAsync())
					using (var reader = new System.IO.StreamReader(webResponse.GetResponseStream()))
						response = (await reader.ReadToEndAsync()).Trim();
				}
				catch (Exception)
				{
					response = null;
				}
				Status = response == KeyAuthz ? ChallengeStatus.Valid : ChallengeStatus.Invalid;
			}

			public Task<Challenge> Resource() => Task.FromResult(new Challenge { Type = Type, Token = Token, Status = Status });
		}

		/// <summary>The stand-in's certificate authority.</summary>
		private static class Issuer
		{
			private static readonly Lazy<(Key Key, X509Certificate Certificate)> ca = new Lazy<(Key, X509Certificate)>(() =>
			{
				var key = (Key)KeyFactory.NewKey(KeyAlgorithm.RS256);
				var name = new X509Name("CN=ACME Stand-in Issuer");
				var generator = new X509V3CertificateGenerator();
				generator.SetSerialNumber(BigInteger.One);
				generator.SetIssuerDN(name);
				generator.SetSubjectDN(name);
				generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
				generator.SetNotAfter(DateTime.UtcNow.AddYears(5));
				generator.SetPublicKey(key.KeyPair.Public);
				generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
				return (key, generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", key.KeyPair.Private)));
			});

			public static CertificateChain Issue(List<string> domainNames, string commonName, Key key)
			{
				var generator = new X509V3CertificateGenerator();
				var serial = new BigInteger(64, new SecureRandom()).Add(BigInteger.Two);
				generator.SetSerialNumber(serial);
				generator.SetIssuerDN(ca.Value.Certificate.SubjectDN);
				generator.SetSubjectDN(new X509Name("CN=" + commonName));
				generator.SetNotBefore(DateTime.UtcNow.AddHours(-1));
				generator.SetNotAfter(DateTime.UtcNow.AddDays(90));
				generator.SetPublicKey(key.KeyPair.Public);
				generator.AddExtension(X509Extensions.SubjectAlternativeName, false,
					new GeneralNames(domainNames.Select(x => new GeneralName(GeneralName.DnsName, x)).ToArray()));
				generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
				var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Value.Key.KeyPair.Private));
				lock (AcmeStandIn.Issued)
					AcmeStandIn.Issued[serial.ToString(16)] = false;
				return new CertificateChain(new CertificateContent(certificate), new List<CertificateContent> { new CertificateContent(ca.Value.Certificate) });
			}
		}
	}
}

namespace Certes.Acme
{
	public static class WellKnownServers
	{
		public static Uri LetsEncryptV2 { get; } = new Uri("https://acme-v02.api.letsencrypt.org/directory");

		public static Uri LetsEncryptStagingV2 { get; } = new Uri("https://acme-staging-v02.api.letsencrypt.org/directory");
	}

	public interface IAccountContext
	{
		Uri Location { get; }
	}

	public interface IOrderContext
	{
		Uri Location { get; }

		Task<Order> Resource();

		Task<IEnumerable<IAuthorizationContext>> Authorizations();

		Task<CertificateChain> Generate(CsrInfo csr, IKey key, string preferredChain = null, int retryCount = 1);
	}

	public interface IAuthorizationContext
	{
		Uri Location { get; }

		Task<IChallengeContext> Http();
	}

	public interface IChallengeContext
	{
		Uri Location { get; }

		string Type { get; }

		string Token { get; }

		string KeyAuthz { get; }

		Task<Challenge> Validate();

		Task<Challenge> Resource();
	}
}

namespace Certes.Acme.Resource
{
	public enum OrderStatus
	{
		Pending,
		Ready,
		Processing,
		Valid,
		Invalid
	}

	public enum AuthorizationStatus
	{
		Pending,
		Valid,
		Invalid
	}

	public enum ChallengeStatus
	{
		Pending,
		Processing,
		Valid,
		Invalid
	}

	public enum RevocationReason
	{
		Unspecified = 0,
		KeyCompromise = 1,
		CACompromise = 2,
		AffiliationChanged = 3,
		Superseded = 4,
		CessationOfOperation = 5
	}

	public static class ChallengeTypes
	{
		public const string Http01 = "http-01";
	}

	public class Identifier
	{
		public string Type { get; set; }

		public string Value { get; set; }
	}

	public class Order
	{
		public OrderStatus? Status { get; set; }

		public DateTimeOffset? Expires { get; set; }

		public IList<Identifier> Identifiers { get; set; }
	}

	public class Challenge
	{
		public string Type { get; set; }

		public string Token { get; set; }

		public ChallengeStatus? Status { get; set; }
	}
}
