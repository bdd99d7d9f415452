using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Certes;
using Certes.Acme;
using Certes.Acme.Resource;
using RalviRio.LetsEncrypt;
using Microsoft.Owin.Hosting;
using Owin;

internal sealed class CertificateOrderer
{
    private readonly DeploymentEnvironment environment;
    private readonly LetsEncryptAccount account;
    private readonly List<string> domainNames = new List<string>();
    private readonly int httpChallengePort;

    private AcmeContext acmeContext;
    private IOrderContext orderContext;
    private IEnumerable<IAuthorizationContext> authorizationContextList;
    private List<IChallengeContext> challengeContextList;
    private CertificateChain certificateChain;
    private IKey certificatePrivateKey;

    private CertificateOrderer(DeploymentEnvironment environment, LetsEncryptAccount account, int httpChallengePort, params string[] domainNames)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account));
        }
          
        this.environment = environment;
        this.account = account;
        this.httpChallengePort = httpChallengePort;
        if (domainNames != null) this.domainNames.AddRange(domainNames);
    }

    /// <summary>
    /// Requests a certificate from the Let's Encrypt API. This method uses the
    /// ACME HTTP-01 method to verify ownership of the domains.
    /// With the HTTP-01 method, during verification a local response server answers
    /// the challenge requests of the ACME server.
    /// </summary>
    /// <param name="progress">Receives progress information during the request.</param>
    /// <param name="environment">Whether to request the certificate from the LetsEncrypt production server or the staging server.</param>
    /// <param name="account">The ACME account information under which the certificate should appear in the Let's Encrypt API.</param>
    /// <param name="httpChallengePort">The HTTP port number on which the challenge responses are served.</param>
    /// <param name="domainNames">The domain names for which the certificate should be valid.</param>
    /// <param name="newAccountCreatedDelegate">The delegate will be called when a new account has been created. Can be used
    /// to save the private key of the new account before certificate ordering continues.</param>
    /// <returns>A CertificateOrderer instance that can be used to export or revoke the certificate.</returns>
    public static async Task<CertificateOrderer> OrderCertificateAsync(
        IProgress<string> progress,
        DeploymentEnvironment environment,
        LetsEncryptAccount account,
        EnvironmentKeyHandler newAccountCreatedDelegate,
        int httpChallengePort,
        params string[] domainNames)
    {
        // initialize a new session object
        var session = new CertificateOrderer(environment, account, httpChallengePort, domainNames);

        // start ordering
        await session.Connect(progress, newAccountCreatedDelegate);
        var orderStatus = await session.CreateOrder(progress);
        await session.CreateChallenges(progress);
        using (session.StartupChallengeResponseServer(progress))
        {
            await session.InitiateValidation(progress);
            await session.RequestCertificate(progress);
        }
        return session;
    }

    /// <summary>
    /// Connects to the Let's Encrypt ACME API and creates a new account if needed.
    /// </summary>
    /// <param name="progress">Receives progress information.</param>
    /// <param name="newAccountCreatedDelegate">Called when a new account has been created.</param>
    /// <returns>a Task object</returns>
    private async Task Connect(IProgress<string> progress, EnvironmentKeyHandler newAccountCreatedDelegate)
    {
        Uri acmeUri = environment.ToUrl();
        if (account.PrivateKeys.TryGetValue(environment, out var accountKeyPem))
        {
            progress?.Report(RalviRio.LetsEncrypt.SR.ProgressSigningIn(environment == DeploymentEnvironment.Production ? "Production" : "Staging"));
            Logger.Info($"Let's Encrypt: Connecting with {account.EmailAddress} to {acmeUri.ToString()}");
            acmeContext = new AcmeContext(acmeUri, KeyFactory.FromDer(accountKeyPem));
            await acmeContext.Account();
        }
        else
        {
            progress?.Report(RalviRio.LetsEncrypt.SR.ProgressCreatingNewAccount(environment == DeploymentEnvironment.Production ? "Production" : "Staging"));
            Logger.Info($"Let's Encrypt: Private key not available; creating new account with {account.EmailAddress} for {acmeUri.ToString()}");
            acmeContext = new AcmeContext(acmeUri);
            await acmeContext.NewAccount(account.EmailAddress, true);
            accountKeyPem = acmeContext.AccountKey.ToDer();
            account.PrivateKeys[environment] = accountKeyPem;
            newAccountCreatedDelegate?.Invoke(environment, accountKeyPem);
        }
    }

    /// <summary>
    /// Creates a new order with the specified domain names.
    /// </summary>
    /// <returns>A task object</returns>
    private async Task<OrderStatus> CreateOrder(IProgress<string> progress)
    {
        progress?.Report(RalviRio.LetsEncrypt.SR.ProgressInitializeEnrollment(string.Join(", ", domainNames)));
        Logger.Info($"Let's Encrypt: Creating a new order for {string.Join(", ", domainNames)}");
        orderContext = await acmeContext.NewOrder(domainNames);
        var order = await orderContext.Resource();
        Logger.Info($"Let's Encrypt: Order details - Location: {orderContext.Location.ToString()}, Expires: {order.Expires}, Status = {order.Status}");
        return order.Status.GetValueOrDefault();
    }

    private async Task CreateChallenges(IProgress<string> progress)
    {
        progress?.Report(RalviRio.LetsEncrypt.SR.ProgressCreatingChallenges);
        Logger.Info($"Let's Encrypt: Requesting authorization contexts for order {orderContext.Location.ToString()}");
        authorizationContextList = await orderContext.Authorizations();
        challengeContextList = new List<IChallengeContext>();
        foreach (var authorizationContext in authorizationContextList)
        {
            Logger.Info($"Let's Encrypt: Requesting http-01 challenge context for authorization {authorizationContext.Location.ToString()}");
            var httpChallengeContext = await authorizationContext.Http();
            if (httpChallengeContext == null)
            {
                throw new InvalidOperationException($"Let's Encrypt: There is no http-01 challenge available for authorization {authorizationContext.Location.ToString()}.");
            }
            Logger.Info($"Let's Encrypt: http-01 challenge context received ({httpChallengeContext.Location.ToString()})");
            challengeContextList.Add(httpChallengeContext);
        }
    }

    private IDisposable StartupChallengeResponseServer(IProgress<string> progress)
    {
        progress?.Report(RalviRio.LetsEncrypt.SR.ProgressStartingValidationServer(httpChallengePort));
        Logger.Info("Let's Encrypt: Starting validation response server ...");
        var startOptions = new StartOptions();
        foreach (var challengeContext in challengeContextList)
        {
            var challengeUrl = $"http://+:{httpChallengePort}/.well-known/acme-challenge/{challengeContext.Token}";
            Logger.Info("Let's Encrypt: Preparing challenge/response endpoint on " + challengeUrl);
            startOptions.Urls.Add(challengeUrl);
        }
        var disposableServer = WebApp.Start(startOptions, Configuration); 
        Logger.Info("Let's Encrypt: Challenge response server started");
        return disposableServer;
    }

    private void Configuration(Owin.IAppBuilder appBuilder)
    {
        appBuilder.Run(async context =>
        {
            var token = context.Request.PathBase.Value.Split('/').Last();
            Logger.Info(@"Let's Encrypt: Response for challenge """ + token + @""" requested.");

            var response = GetChallengeResponse(token);

            if (response != null)
            {
                Logger.Info(@"Let's Encrypt: Sending response for challenge """ + token + @""".");
                await context.Response.WriteAsync(response);
            }
            else
            {
                Logger.Warn(@"Let's Encrypt: Response for challenge """ + token + @""" not found.");
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync("Not found");
            }
        });
    }

    private string GetChallengeResponse(string token)
    {
        var challenge = challengeContextList.FirstOrDefault(x => x.Token == token);
        return challenge?.KeyAuthz;
    }

    /// <summary>
    /// Starts processing of all open challenges.
    /// </summary>
    /// <returns>a Task object</returns>
    private async Task InitiateValidation(IProgress<string> progress)
    {
        progress?.Report(RalviRio.LetsEncrypt.SR.ProgressInitiatingValidation);
        Logger.Info("Let's Encrypt: Initiating ACME challenge response process ...");
        foreach (var challengeContext in challengeContextList)
        {
            // start verification process
            await challengeContext.Validate();
        }
        foreach (var challengeContext in challengeContextList)
        {
            // wait until the ACME server has finished verifying the challenge
            var challenge = await challengeContext.Resource();
            while (challenge.Status == ChallengeStatus.Pending || challenge.Status == ChallengeStatus.Processing)
            {
                await Task.Delay(1000);
                challenge = await challengeContext.Resource();
            }
        }
    }

    /// <summary>
    /// Finalizes the order and generates and downloads the certificate.
    /// </summary>
    /// <returns>a Task object</returns>
    private async Task RequestCertificate(IProgress<string> progress)
    {
        progress?.Report(RalviRio.LetsEncrypt.SR.ProgressRequestingCertificate);
        Logger.Info("Let's Encrypt: Downloading certificate for " + string.Join(", ", domainNames));
        certificatePrivateKey = KeyFactory.NewKey(KeyAlgorithm.RS256);
        var csr = new CsrInfo
        {
            CommonName = domainNames[0]
        };
        certificateChain = await orderContext.Generate(csr, certificatePrivateKey, null, 3);
    }

    /// <summary>
    /// Gets certificate to private key
    /// </summary>
    /// <returns>a certificate as a 
    /// byte array
    /// </returns>
    public byte[] ExportCertificatePfx(string friendlyName, string pfxPassword)
    {
        return certificateChain.ToPfx(certificatePrivateKey).Build(friendlyName, pfxPassword);
    }

    /// <summary>
    /// Revokes a certificate.
    /// </summary>
    /// <returns>a Task object</returns>
    public async Task RevokeCertificateAsync(RevocationReason reason)
    {
        if (certificateChain == null || certificatePrivateKey == null)
            throw new InvalidOperationException("No certificate requested. Revocation not possible.");

        await acmeContext.RevokeCertificate(certificateChain.Certificate.ToDer(), reason, certificatePrivateKey);
    }
}
