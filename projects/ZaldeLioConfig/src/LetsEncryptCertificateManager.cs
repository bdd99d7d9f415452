/*
 * Renews Let's Encrypt certificates that the caller registers by thumbprint and domain names. The
 * constructor starts a background loop that polls every 15 seconds but runs a full check only when
 * the next-check time has passed, then sets it 12 hours ahead. A certificate with 30 or fewer days
 * left is reordered and installed. The loop then reports the new thumbprint through a callback,
 * uninstalls the old certificate, and re-keys the dictionary entry. Dispose cancels the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Certes;
using Certes.Acme;
using Certes.Acme.Resource;
using RalviRio.Core;
using Microsoft.Win32;

sealed class LetsEncryptCertificateManager : IDisposable
{
    /// <summary>
    /// Maps each managed certificate thumbprint to the domain names it is reordered for; entries
    /// are replaced when a renewal succeeds.
    /// </summary>
    readonly Dictionary<string, List<string>> managedCertificates;

    private const int CertificateExpirationThreshold = 30;

    /// <summary>
    /// Starts at the minimum value, so the first poll that finds any certificate checks at once.
    /// </summary>
    private DateTime nextCheck = DateTime.MinValue.ToUniversalTime();

    private readonly CancellationTokenSource ctsDisposed = new CancellationTokenSource();

    private readonly Action<string> updateEndpointCertificateCallback;

    private readonly EnvironmentPrivateKeyHandler newAccountCreatedDelegate;

    private readonly LetsEncryptAccount account;

    private readonly int httpChallengePport;

    public LetsEncryptCertificateManager(LetsEncryptAccount account, Action<string> updateEndpointCertificateCallback, EnvironmentPrivateKeyHandler newAccountCreatedDelegate, int httpChallengePport)
    {
        if (account == null)
        {
            throw new ArgumentNullException(nameof(account));
        }

        this.account = account;
        this.updateEndpointCertificateCallback = updateEndpointCertificateCallback;
        this.newAccountCreatedDelegate = newAccountCreatedDelegate;
        this.httpChallengePport = httpChallengePport;
        managedCertificates = new Dictionary<string, List<string>>();
        // Not awaited: the loop runs in the background from here until Dispose cancels it.
        HeartbeatAsync();
    }

    public LetsEncryptCertificateManager AddManagedCertificate(string thumbprint, params string[] domainNames)
    {
        // Dictionary.Add throws on a thumbprint that is already managed; the domain names are
        // copied into a new list.
        managedCertificates.Add(thumbprint, new List<string>(domainNames));
        return this;
    }

    /// <summary>
    /// Stores the new account key for that environment before forwarding it to the caller's
    /// delegate, if one was given.
    /// </summary>
    private void NewAccountCreatedDelegate(DeploymentEnvironment environment, byte[] privateKey)
    {
        account.PrivateKeys[environment] = privateKey;
        newAccountCreatedDelegate?.Invoke(environment, privateKey);
    }

    private async void HeartbeatAsync()
    {
        try
        {
            // Staging is used only when the normalized registry value equals "true"; otherwise
            // Production is used.
            var staging = StringHelper.Normalize(RegistryHelper.GetStringValue(RegistryHive.LocalMachine, MSConstants.RegistryRalviRioInternal, MSConstants.RegistryRalviRioInternalLetsEncryptStagingOnly, RegistryView.Registry32)) == "true";

            var rawUrlHeartbeatDelay = StringHelper.Normalize(RegistryHelper.GetStringValue(RegistryHive.LocalMachine, MSConstants.RegistryRalviRioInternal, MSConstants.RegistryRalviRioInternalLetsEncryptHeartbeatDelay, RegistryView.Registry32));
            if (rawUrlHeartbeatDelay != null && int.TryParse(rawUrlHeartbeatDelay, out var urlHeartbeatDelay) && urlHeartbeatDelay > 0)
            {
                // An optional one-time delay in milliseconds, applied only when the registry value
                // parses to a positive integer.
                await Task.Delay(urlHeartbeatDelay, ctsDisposed.Token);
            }

            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(15), ctsDisposed.Token);

                if (managedCertificates.Count == 0 || nextCheck > DateTime.UtcNow)
                {
                    continue;
                }

                // Iterates over a snapshot because a renewal adds and removes dictionary entries,
                // which would break enumeration of the live dictionary.
                var managedCertificatesCopy = managedCertificates.Select(x => new { Thumbprint = x.Key, DomainNames = x.Value }).ToArray();
                foreach (var item in managedCertificatesCopy)
                {
                    ErrorLogger.Info($"Let's Encrypt: Checking expiry date for certificate {item.Thumbprint}");
                    int daysLeft;
                    try
                    {
                        daysLeft = CertificateDaysLeft(item.Thumbprint);
                    }
                    catch (InvalidOperationException exception)
                    {
                        ErrorLogger.ExceptionInContext(nameof(LetsEncryptCertificateManager), exception);
                        // A certificate missing from the store is logged and skipped for this
                        // pass.
                        continue;
                    }

                    // For example, 20.6 days left truncates to 20, which is at or below 30, so
                    // renewal is triggered; an expired certificate gives zero or a negative number
                    // and is renewed too.
                    if (daysLeft <= CertificateExpirationThreshold)
                    {
                        try
                        {
                            ErrorLogger.Info($"Let's Encrypt: Certificate {item.Thumbprint} is due for renewal.");
                            ErrorLogger.Info($"Let's Encrypt: Request certificate from Let's Encrypt {(staging ? "Staging" : "Production")} environment.");
                            var acmeCertificate = await CertificateOrderer.OrderCertificateAsync(null, staging ? DeploymentEnvironment.Staging : DeploymentEnvironment.Production, account, NewAccountCreatedDelegate, httpChallengePport, item.DomainNames.ToArray());
                            // A null order result changes nothing, so the same certificate is
                            // tried again on the next check.
                            if (acmeCertificate != null)
                            {
                                ErrorLogger.Info("Let's Encrypt: Certificate request succeeded. Installing certificate in machine certificate store.");

                                var password = CertificatePasswordGenerator.Generate("letsencrypt");
                                var certificate = new X509Certificate2(acmeCertificate.ExportCertificatePfx(RalviRioSSLCertificate.LetsEncryptCertificateFriendlyName, password), password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                                RalviRioSSLCertificate.InstallCertificate(certificate);
                                ErrorLogger.Info($"Let's Encrypt: Certificate {certificate.Thumbprint} installed.");

                                updateEndpointCertificateCallback?.Invoke(certificate.Thumbprint);

                                // The old certificate is removed only after the new one is
                                // installed and the endpoint callback has run.
                                RalviRioSSLCertificate.UninstallCertificate(item.Thumbprint);
                                ErrorLogger.Info($"Let's Encrypt: Certificate {item.Thumbprint} deleted.");

                                // The new thumbprint takes over the same domain names, so later
                                // checks track the renewed certificate.
                                managedCertificates.Add(certificate.Thumbprint, item.DomainNames);
                                managedCertificates.Remove(item.Thumbprint);
                            }
                        }
                        catch (Exception exception)
                        {
                            ErrorLogger.ExceptionInContext(nameof(LetsEncryptCertificateManager), exception);
                        }
                    }
                    else
                    {
                        ErrorLogger.Info($"Let's Encrypt: Certificate {item.Thumbprint} is not due for renewal. Skipping.");
                    }
                }

                // Set after each pass whatever the outcome, so failed renewals wait 12 hours like
                // successful ones.
                nextCheck = DateTime.UtcNow.AddHours(12);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private int CertificateDaysLeft(string thumbPrint)
    {
        var certificate = RalviRioSSLCertificate.GetEffectiveCertificateFromStore(thumbPrint);
        if (certificate == null)
        {
            throw new InvalidOperationException($"Certificate {thumbPrint} not found");
        }
        ErrorLogger.Info($"Let's Encrypt: Certificate {thumbPrint} will expire on {certificate.NotAfter.ToLocalTime()}.");
        // The fractional day count is cast to int, which truncates toward zero.
        return (int)(certificate.NotAfter - DateTime.Now).TotalDays;
    }

    /// <summary>
    /// Cancelling the token makes the pending Task.Delay throw OperationCanceledException, which
    /// ends the loop quietly.
    /// </summary>
    public void Dispose() => ctsDisposed.Cancel();
}
