/*
 * Keeps Let's Encrypt certificates renewed in the machine certificate store. The constructor
 * starts a background loop that wakes every 15 seconds. It does a full pass only when certificates
 * are registered and the next-check time has passed, and afterwards sets that time 12 hours ahead.
 * A pass renews each certificate with 30 days or fewer left: it orders a new one, installs it,
 * reports its thumbprint through the endpoint callback, uninstalls the old one and rekeys the
 * dictionary. Dispose cancels the loop's token, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using RalviRio.Core;

using Rebex.Security.Certificates;

internal sealed class LetsEncryptCertificateManager : IDisposable {

    /// <summary>
    /// Days of validity at or below which a certificate is renewed.
    /// </summary>
    private const int CertificateExpirationThreshold = 30;

    /// <summary>
    /// Maps the thumbprint of each managed certificate to the domain names its replacement is
    /// ordered for.
    /// </summary>
    private readonly Dictionary<string, List<string>> managedCertificates;
    /// <summary>
    /// Starts at the earliest time, so the first tick with certificates registered runs a pass at
    /// once.
    /// </summary>
    private DateTime nextCheck = DateTime.MinValue.ToUniversalTime();
    private readonly CancellationTokenSource ctsDisposed = new CancellationTokenSource();
    private readonly Action<string> updateEndpointCertificateCallback;
    // when a new account is created, the certificate manager passes the associated data up to the owner.
    private readonly EnvironmentKeyHandler newAccountCreatedDelegate;
    private readonly LetsEncryptAccount account;
    private readonly int httpChallengePport;

    /// <summary>
    /// Only account is required; either callback may be null, and the port is handed to each order
    /// for the HTTP challenge.
    /// </summary>
    public LetsEncryptCertificateManager (LetsEncryptAccount account, Action<string> updateEndpointCertificateCallback, EnvironmentKeyHandler newAccountCreatedDelegate, int httpChallengePport) {
        if (account == null) {
            throw new ArgumentNullException (nameof (account));
        }
        this.account = account;
        this.updateEndpointCertificateCallback = updateEndpointCertificateCallback;
        this.newAccountCreatedDelegate = newAccountCreatedDelegate;
        this.httpChallengePport = httpChallengePport;
        managedCertificates = new Dictionary<string, List<string>> ();

        HeartbeatAsync ();
    }

    /// <summary>
    /// Returns the manager so calls can be chained; a thumbprint already present makes
    /// Dictionary.Add throw.
    /// </summary>
    public LetsEncryptCertificateManager AddManagedCertificate (string thumbprint, params string[] domainNames) {
        managedCertificates.Add (thumbprint, new List<string> (domainNames));
        return this;
    }

    /// <summary>
    /// Stores the new account's key in the account for its environment before passing it on, so
    /// later orders in this process reuse it.
    /// </summary>
    private void NewAccountCreatedDelegate (DeploymentEnvironment environment, byte[] privateKey) {
        account.PrivateKeys[environment] = privateKey;
        newAccountCreatedDelegate?.Invoke (environment, privateKey);
    }

    private async void HeartbeatAsync () {
        try {
            // Orders go to the staging environment only when this registry value normalizes to
            // "true".
            bool useLetsEncryptStagingEnvironment = StringNormalizer.Normalize (RegistryReader.GetStringValue (RegistryHive.LocalMachine, MSConstants.RegistryRalviRioInternal, MSConstants.RegistryRalviRioInternalLetsEncryptStagingOnly, RegistryView.Registry32)) == "true";
            var heartbeatDelayOverride = StringNormalizer.Normalize (RegistryReader.GetStringValue (RegistryHive.LocalMachine, MSConstants.RegistryRalviRioInternal, MSConstants.RegistryRalviRioInternalLetsEncryptHeartbeatDelay, RegistryView.Registry32));
            // An optional positive registry value delays the loop's start by that many
            // milliseconds; a missing, unparsable or non-positive value means no extra delay.
            if (heartbeatDelayOverride != null && int.TryParse (heartbeatDelayOverride, out int delay) == true && delay > 0) {
                await Task.Delay (delay, ctsDisposed.Token);
            }

            while (true) {
                await Task.Delay (TimeSpan.FromSeconds (15), ctsDisposed.Token);
                if (managedCertificates.Count == 0 ||
                    nextCheck > DateTime.UtcNow) {
                    continue;
                }

                // The pairs are copied into an array first because a renewal adds and removes
                // dictionary entries inside the loop.
                foreach (var certificate in managedCertificates.Select (x => new { Thumbprint = x.Key, DomainNames = x.Value }).ToArray ()) {
                    Logger.Info ($"Let's Encrypt: Checking expiry date for certificate {certificate.Thumbprint}");
                    // A failure, including a certificate missing from the store, is logged and
                    // skips only that certificate; the others are still checked, and the next pass
                    // still waits 12 hours.
                    try {
                        if (CertificateDaysLeft (certificate.Thumbprint) > CertificateExpirationThreshold) {
                            Logger.Info ($"Let's Encrypt: Certificate {certificate.Thumbprint} is not due for renewal. Skipping.");
                            continue;
                        }

                        Logger.Info ($"Let's Encrypt: Certificate {certificate.Thumbprint} is due for renewal.");
                        Logger.Info ($"Let's Encrypt: Request certificate from Let's Encrypt {(useLetsEncryptStagingEnvironment ? "Staging" : "Production")} environment.");
                        // A null result leaves the old certificate in place, and it is tried again
                        // on the next pass.
                        var cert = await CertificateOrderer.OrderCertificateAsync (null, useLetsEncryptStagingEnvironment ? DeploymentEnvironment.Staging : DeploymentEnvironment.Production, account, NewAccountCreatedDelegate, httpChallengePport, certificate.DomainNames.ToArray ());
                        if (cert != null) {
                            Logger.Info ($"Let's Encrypt: Certificate request succeeded. Installing certificate in machine certificate store.");
                            // The PFX export and reimport need a password; MachineKeySet and
                            // PersistKeySet keep the private key in the machine key store after
                            // the object is gone.
                            string password = PasswordGenerator.Generate ("letsencrypt");
                            var newCertificate = new X509Certificate2 (cert.ExportCertificatePfx (CertificateStore.LetsEncryptCertificateFriendlyName, password), password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                            CertificateStore.InstallCertificate (newCertificate);
                            Logger.Info ($"Let's Encrypt: Certificate {newCertificate.Thumbprint} installed.");

                            // The endpoint is switched to the new certificate before the old one
                            // is uninstalled.
                            updateEndpointCertificateCallback?.Invoke (newCertificate.Thumbprint);
                            CertificateStore.UninstallCertificate (certificate.Thumbprint);
                            Logger.Info ($"Let's Encrypt: Certificate {certificate.Thumbprint} deleted.");

                            // finally amend the actual managed thumbprint collection
                            managedCertificates.Add (newCertificate.Thumbprint, certificate.DomainNames);
                            managedCertificates.Remove (certificate.Thumbprint);
                        }
                    } catch (Exception cex) {
                        Logger.ExceptionInContext ("LetsEncryptCertificateManager", cex, nameof (HeartbeatAsync), 122);
                    }
                }

                nextCheck = DateTime.UtcNow.AddHours (12);
            }
        } catch (OperationCanceledException) {
        }
    }

    /// <summary>
    /// Looks the certificate up by thumbprint and throws when it isn't found.
    /// </summary>
    private int CertificateDaysLeft (string thumbPrint) {
        var certificate = CertificateStore.GetEffectiveCertificateFromStore (thumbPrint);
        if (certificate == null) {
            throw new InvalidOperationException ($"Certificate {thumbPrint} not found");
        }

        Logger.Info ($"Let's Encrypt: Certificate {thumbPrint} will expire on {certificate.NotAfter.ToLocalTime ()}.");
        // The fraction is cut off toward zero: 30.9 days left gives 30, which is not above the
        // threshold, so renewal starts. An expired certificate gives a negative count.
        return (int)(certificate.NotAfter - DateTime.Now).TotalDays;
    }

    public void Dispose () {
        // Cancelling ends any pending delay with OperationCanceledException, which the loop
        // catches and then exits quietly.
        ctsDisposed.Cancel ();
    }
}
