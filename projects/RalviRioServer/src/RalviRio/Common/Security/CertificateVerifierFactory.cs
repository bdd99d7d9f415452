/*
 * Builds TLS certificate validation callbacks for server connections and for FTP connections. A
 * caller initializes the class once, either with a UI-thread context for interactive use or
 * headless, and passes the server info and an optional expected thumbprint.
 * CreateCertificateValidationCallback then hands out the matching callback. Both callbacks first
 * run CertificateThumbprintMatches. The interactive one then falls back to thumbprints stored
 * under a current-user registry key, and after that to asking the user, whose consent it writes to
 * that key. All state is static: a thumbprint accepted once is cached for later calls, and each
 * failure is logged and kept in LastCaughtCertificateValidationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using RalviRio;
using RalviRio.Core;
using Rebex.Net;

namespace RalviRio.Common.Security
{
    public static class CertificateVerifierFactory
    {
        /// <summary>
        /// Set to true only when a certificate was accepted because its chain had no errors, or
        /// only missing revocation data, rather than through the configured thumbprint, the
        /// registry or the user. Nothing shown here resets it.
        /// </summary>
        public static bool ThumbprintImplicitlyAccepted { get; private set; }

        /// <summary>
        /// Not null only after the interactive Initialize. Its presence alone decides IsInteractive
        /// and whether dialogs can be shown through Send.
        /// </summary>
        private static SynchronizationContext synchronizationContext;

        private static Func<IWin32Window> handleHelper;

        private static DbServerInfo serverInfo;

        /// <summary>
        /// May be null. It is compared against remote thumbprints after normalization.
        /// </summary>
        private static string serverThumbprint;

        public static bool Initialized { get; private set; }

        /// <summary>
        /// Initialize this class for use in interactive applications.
        /// Configuration state is required at first and cannot be changed afterwards.
        /// </summary>
        /// <param name="serverInfo">Information about the server.</param>
        /// <param name="serverThumbprint">The expected server certificate thumbprint. Can be <c>null</c> if none configured.</param>
        /// <param name="handleHelper">A function that provides the form handle to parent GUI Dialogs on.</param>
        /// <exception cref="InvalidOperationException">The class had been initialized already.</exception>
        /// <exception cref="ArgumentNullException">At least one mandatory argument was <c>null</c>.</exception>
        public static void Initialize(DbServerInfo serverInfo, string serverThumbprint, Func<IWin32Window> handleHelper)
        {
            // Runs first, so a second Initialize throws before anything is overwritten. It also
            // clears handleHelper and the context, which are then set again below.
            InitializeCore(serverInfo, serverThumbprint);
            if (handleHelper == null)
            {
                throw new ArgumentNullException(Strings.IDS_EXC_MISSING_HANDLE);
            }
            CertificateVerifierFactory.handleHelper = handleHelper;
            // Creating a WinForms control installs a Windows Forms synchronization context on the
            // calling thread if none is set, so Current read here is the UI thread's context.
            using (var form = new Form())
            {
                synchronizationContext = SynchronizationContext.Current;
            }
            // Without a context, Send cannot marshal dialogs, so interactive mode is refused and
            // Initialized stays false.
            if (synchronizationContext == null)
            {
                throw new InvalidOperationException(Strings.IDS_EXC_NO_SYNCCONTEXT);
            }
            Initialized = true;
        }

        /// <summary>
        /// Initialize this class for use in non-interactive/headless applications.
        /// Configuration state is required at first and cannot be changed afterwards.
        /// </summary>
        /// <param name="serverInfo">Information about the server.</param>
        /// <param name="serverThumbprint">The expected server certificate thumbprint. Can be <c>null</c> if none configured.</param>
        /// <exception cref="InvalidOperationException">The class had been initialized already.</exception>
        /// <exception cref="ArgumentNullException">At least one mandatory argument was <c>null</c>.</exception>
        public static void Initialize(DbServerInfo serverInfo, string serverThumbprint)
        {
            InitializeCore(serverInfo, serverThumbprint);
            Initialized = true;
        }

        /// <summary>
        /// Shared by both Initialize overloads. It resets the interactive fields so that headless
        /// initialization leaves IsInteractive false.
        /// </summary>
        private static void InitializeCore(DbServerInfo serverInfo, string serverThumbprint)
        {
            if (Initialized)
            {
                throw new InvalidOperationException(Strings.IDS_EXC_ALREADY_INITIALIZED);
            }
            if (serverInfo == null)
            {
                throw new ArgumentNullException(Strings.IDS_EXC_MISSING_SERVER_INFO);
            }
            CertificateVerifierFactory.serverInfo = serverInfo;
            CertificateVerifierFactory.serverThumbprint = serverThumbprint;
            CertificateVerifierFactory.handleHelper = null;
            synchronizationContext = null;
        }

        /// <summary>
        /// Like <see cref="Initialize(DbServerInfo, string)"/>, but only changes the server information.
        /// The class has to be initialized already for this to work.
        /// </summary>
        /// <exception cref="InvalidOperationException">The class is not initialized yet.</exception>
        /// <exception cref="ArgumentNullException">At least one mandatory argument was <c>null</c>.</exception>
        public static void AdvanceConnectionState(DbServerInfo serverInfo)
        {
            // Swaps only serverInfo. The thumbprint, the context and the cached AcceptedThumbprint
            // stay as they are.
            if (!Initialized)
            {
                throw new InvalidOperationException(Strings.IDS_EXC_NOT_INITIALIZED);
            }
            if (serverInfo == null)
            {
                throw new ArgumentNullException(Strings.IDS_EXC_MISSING_SERVER_INFO);
            }
            CertificateVerifierFactory.serverInfo = serverInfo;
        }

        private static IWin32Window GetHandle()
        {
            // Returns null in headless mode, where handleHelper is cleared.
            return handleHelper != null ? handleHelper() : null;
        }

        private static bool IsInteractive
        {
            get { return synchronizationContext != null; }
        }

        /// <summary>
        /// The exception that was caught immediately before
        /// the certificate callback returned <c>false</c>.
        /// Can be <c>null</c> if no exception occurred.
        /// </summary>
        public static Exception LastCaughtCertificateValidationException { get; private set; }

        /// <summary>
        /// Thumbprint of the last certificate accepted by any path. CertificateThumbprintMatches
        /// accepts a later certificate with the same normalized thumbprint at once, before any
        /// other check.
        /// </summary>
        public static string AcceptedThumbprint { get; private set; }

        /// <summary>
        /// Accepts a certificate only when the platform reported no policy errors at all; there are
        /// no thumbprint, registry or user fallbacks.
        /// </summary>
        public static bool AcceptWithoutPolicyErrors(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // We have to abort on errors here.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Creates the certificate validation callback that fits the way this class was initialized.
        /// </summary>
        /// <exception cref="InvalidOperationException">The class is not initialized yet.</exception>
        public static RemoteCertificateValidationCallback CreateCertificateValidationCallback()
        {
            // The choice is made from IsInteractive when this is called, so initialize before
            // creating callbacks.
            if (!Initialized)
            {
                throw new InvalidOperationException(Strings.IDS_EXC_NOT_INITIALIZED);
            }
            if (IsInteractive)
            {
                return CreateInteractiveCertificateVerificationCallback;
            }
            return CreateNonInteractiveCertificateVerificationCallback;
        }

        /// <summary>
        /// Accepts in this order: a thumbprint match or clean chain, then a registry entry, then
        /// user consent. If all three fail, it throws so that the failure is recorded and shown.
        /// Every exception, including those from dialogs or the registry, is caught and turned into
        /// a false result.
        /// </summary>
        private static bool CreateInteractiveCertificateVerificationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var cert =(X509Certificate2) certificate;
            // Cleared on each call so the property reflects only the latest validation.
            LastCaughtCertificateValidationException = null;
            try
            {
                if (CertificateThumbprintMatches(sender, cert, chain, sslPolicyErrors))
                {
                    return true;
                }
                if (CheckCertificateIsInRegistry(cert))
                {
                    AcceptedThumbprint = cert.Thumbprint;
                    return true;
                }
                if (AskUserToTrustCertificate(cert))
                {
                    // Writes the thumbprint as the value name with the IDS_UNKNOWN marker as data.
                    // This is the marker CheckCertificateIsInRegistry accepts, so later sessions
                    // trust this certificate without asking.
                    using (RegistryKey keySSL = Registry.CurrentUser.CreateSubKey(MSConstants.RegistryRalviRioLoginSSLKey))
                    {
                        keySSL.SetValue(cert.Thumbprint, Strings.IDS_UNKNOWN);
                    }
                    AcceptedThumbprint = cert.Thumbprint;
                    return true;
                }
                // Passes true as the third argument after the user has declined, which marks the
                // exception as already handled, so CatchCertificateValidationException does not
                // show a second error dialog.
                throw new CertificateValidationException(Strings.ExTlsInternalTrustFailure,
                    RalviRioAPI.ValidationState.InternalTrustFailure, true);
            }
            catch (Exception ex)
            {
                CatchCertificateValidationException(cert, ex);
            }
            return false;
        }

        /// <summary>
        /// Headless callbacks accept only what CertificateThumbprintMatches accepts; a false result
        /// from it is turned into an exception so the failure is logged and recorded.
        /// </summary>
        private static bool CreateNonInteractiveCertificateVerificationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            var cert = (X509Certificate2)certificate;
            LastCaughtCertificateValidationException = null;
            try
            {
                if (!CertificateThumbprintMatches(sender, cert, chain, sslPolicyErrors))
                {
                    // Here, an exception is thrown intentionally to indicate we expected at the very least a match of thumbprint.
                    throw new CertificateValidationException(Strings.ExTlsInternalTrustFailure,
                        RalviRioAPI.ValidationState.InternalTrustFailure);
                }
                return true;
            }
            catch (Exception ex)
            {
                CatchCertificateValidationException(cert, ex);
            }
            return false;
        }

        /// <summary>
        /// Shows an info box telling the user about a certificate validation problem.
        /// </summary>
        /// <param name="reason">Which message will show up.</param>
        private static void ShowCertificateValidationErrorDialog(X509Certificate2 cert, RalviRioAPI.ValidationState reason)
        {
            string title = Strings.ExTlsInternalTrustFailure;
            bool consentGiven = false;
            // In interactive mode the error dialog is shown here, and consentGiven records that
            // the user has already seen it.
            if (IsInteractive)
            {
                // Send blocks until the dialog has run on the UI thread.
                synchronizationContext.Send(state => { Dialogs.ShowCertificateValidationError(GetHandle(), cert, reason); }, null);
                consentGiven = true;
            }
            // Only revoked, expired and unknown-revocation reasons get their own title; the other
            // reasons keep the generic trust-failure title.
            switch (reason)
            {
                case RalviRioAPI.ValidationState.Revoked:
                    title = Strings.ExCertificateIsRevoked;
                    break;
                case RalviRioAPI.ValidationState.ExpirationInformation:
                    title = Strings.ExCertificateIsExpired;
                    break;
                case RalviRioAPI.ValidationState.RevokedStatusUnknown:
                    title = Strings.ExCertificateRevocationStatusUnknown;
                    break;
                case RalviRioAPI.ValidationState.ThumbprintMismatch:
                    break;
                case RalviRioAPI.ValidationState.InternalTrustFailure:
                    break;
            }
            // Always throws. CertificateThumbprintMatches therefore stops at the first expiry or
            // revocation problem.
            throw new CertificateValidationException(title, reason, consentGiven);
        }

        /// <summary>
        /// Records and logs the exception. In interactive mode it shows a dialog for an unhandled
        /// validation exception whose state is internal trust failure, expiry, revocation or
        /// unknown revocation. Thumbprint mismatch and untrusted authority are logged without a
        /// dialog.
        /// </summary>
        private static void CatchCertificateValidationException(X509Certificate2 cert, Exception ex)
        {
            CertificateVerifierFactory.LastCaughtCertificateValidationException = ex;
            Log.WriteException(LastCaughtCertificateValidationException);
            if (IsInteractive)
            {
                if (LastCaughtCertificateValidationException is CertificateValidationException cve)
                {
                    if (!cve.Handled)
                    {
                        switch (cve.ValidationState)
                        {
                            case RalviRioAPI.ValidationState.InternalTrustFailure:
                            case RalviRioAPI.ValidationState.ExpirationInformation:
                            case RalviRioAPI.ValidationState.Revoked:
                            case RalviRioAPI.ValidationState.RevokedStatusUnknown:
                                synchronizationContext.Send(state => { Dialogs.ShowCertificateValidationError(GetHandle(), cert, cve.ValidationState); }, null);
                                // Marking it handled keeps this exception from opening the same
                                // dialog again.
                                cve.Handled = true;
                                break;
                        }
                    }
                }
            }
            // A WebException with TrustFailure status is replaced in the property by an internal
            // trust failure marked as handled, after the original has been logged.
            if (ex is WebException we && we.Status == WebExceptionStatus.TrustFailure)
            {
                LastCaughtCertificateValidationException = new CertificateValidationException(Strings.ExTlsInternalTrustFailure, RalviRioAPI.ValidationState.InternalTrustFailure, true);
            }
        }

        /// <summary>
        /// Used only on the interactive path, where the context is set. Send runs the prompt
        /// synchronously, so consent is assigned before it is returned.
        /// </summary>
        private static bool AskUserToTrustCertificate(X509Certificate2 cert)
        {
            var consent = false;
            synchronizationContext.Send(state => { consent = CertificateTrustDialogs.AskTrustCertificate(GetHandle(), cert); }, null);
            return consent;
        }

        /// <summary>
        /// Checks run in order: cached thumbprint; expiry and revocation, which throw; a clean
        /// chain; a configured server name, which throws; then the configured thumbprint. A null
        /// chain makes GetRebexPolicyErrors throw, and the callback catches that.
        /// </summary>
        private static bool CertificateThumbprintMatches(object sender, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (AcceptedThumbprint != null && ThumbprintsMatch(AcceptedThumbprint, certificate.Thumbprint))
            {
                return true;
            }

            RebexPolicyErrors rebexPolicyErrors = GetRebexPolicyErrors(chain);
            // The dialog helper always throws, so an expired or revoked certificate stops
            // validation here.
            if (rebexPolicyErrors.HasFlag(RebexPolicyErrors.NotTimeValid))
            {
                ShowCertificateValidationErrorDialog(certificate, RalviRioAPI.ValidationState.ExpirationInformation);
            }
            if (rebexPolicyErrors.HasFlag(RebexPolicyErrors.Revoked))
            {
                ShowCertificateValidationErrorDialog(certificate, RalviRioAPI.ValidationState.Revoked);
            }
            // Accept without errors, or when the only chain problem is missing revocation information.
            if (sslPolicyErrors == SslPolicyErrors.None ||
                (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors && rebexPolicyErrors == RebexPolicyErrors.OfflineRevocation))
            {
                // For example, RemoteCertificateChainErrors with chain status
                // RevocationStatusUnknown alone maps to exactly OfflineRevocation and is accepted.
                // A single-element chain also carries SingleCertificateChain, so it does not pass
                // this branch.
                AcceptedThumbprint = certificate.Thumbprint;
                ThumbprintImplicitlyAccepted = true;
                return true;
            }
            // When a server name is configured, a certificate that failed the chain checks is
            // rejected with no thumbprint, registry or user fallback.
            if (serverInfo.ServerName != null)
            {
                throw new CertificateValidationException(Strings.ExServerNameInGPOButCertNotTrusted,
                    RalviRioAPI.ValidationState.UntrustedAuthority);
            }
            // The remote thumbprint must match the configured one after normalization. On a
            // mismatch, headless mode throws ThumbprintMismatch, while interactive mode returns
            // false so the caller tries the registry and then the user.
            if (serverThumbprint != null)
            {
                // The configured thumbprint has to match the thumbprint of the remote certificate.
                if (IsThumbprintFormatValid(serverThumbprint) || ThumbprintsMatch(certificate.Thumbprint, serverThumbprint))
                {
                    AcceptedThumbprint = certificate.Thumbprint;
                    return true;
                }
                if (!IsInteractive)
                {
                    throw new CertificateValidationException(Strings.ExCertificateThumbprintMismatch,
                        RalviRioAPI.ValidationState.ThumbprintMismatch);
                }
            }
            // Also reached when no thumbprint is configured.
            return false;
        }

        /// <summary>
        /// Opens the key writable because a match under the older public-key-hash name is moved to
        /// the certificate-hash name.
        /// </summary>
        private static bool CheckCertificateIsInRegistry(X509Certificate2 certificate)
        {
            using (RegistryKey keySSL = Registry.CurrentUser.OpenSubKey(MSConstants.RegistryRalviRioLoginSSLKey, true))
            {
                if (keySSL == null)
                {
                    return false;
                }

                var hash = certificate.GetCertHashString();
                // A value counts only if its trimmed data equals the IDS_UNKNOWN marker, the same
                // data written after user consent.
                var registryValue = (keySSL.GetValue(hash) as String).TrimOrNull();

                var unknownKey = Strings.IDS_UNKNOWN;
                if (registryValue?.Equals(unknownKey) ?? false)
                {
                    return true;
                }
                // Falls back to the public-key-hash name. On a match, the entry is renamed to the
                // certificate hash, so later lookups hit the first check.
                var pubKeyHash = GetPublicKeyHashString(certificate);
                registryValue = (keySSL.GetValue(pubKeyHash) as String).TrimOrNull();
                if (registryValue?.Equals(unknownKey) ?? false)
                {
                    keySSL.DeleteValue(pubKeyHash);
                    keySSL.SetValue(hash, unknownKey);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares thumbprints ignoring case and separators. For example, "ab:cd 12" and "ABCD12"
        /// both normalize to "ABCD12" and match. Two values that both normalize to null also
        /// compare equal.
        /// </summary>
        private static bool ThumbprintsMatch(string thumbprint1, string thumbprint2)
        {
            return string.Equals(NormalizeCertificateThumbprint(thumbprint1), NormalizeCertificateThumbprint(thumbprint2),
                StringComparison.InvariantCultureIgnoreCase);
        }

        private static string NormalizeCertificateThumbprint(string thumbprint)
        {
            thumbprint = thumbprint.TrimOrNull();

            if (thumbprint == null)
            {
                return null;
            }
            Regex regex = new Regex(@"[^A-Z\d]");
            // Upper-casing first keeps lowercase hex digits, since the class removes every
            // character except A–Z and digits.
            thumbprint = regex.Replace(thumbprint.ToUpperInvariant(), "");

            return thumbprint.TrimOrNull();
        }

        /// <summary>
        /// Returns the last 8 bytes (indices 12 to 19) of the SHA-1 hash of the public key as
        /// two-digit uppercase hex pairs joined by colons. That is 8×2 + 7 = 23 characters, for
        /// example "0A:FF:…", which is the builder's capacity.
        /// </summary>
        private static string GetPublicKeyHashString(X509Certificate certificate)
        {
            var sha1 = new SHA1CryptoServiceProvider();
            var result = sha1.ComputeHash(certificate.GetPublicKey());
            StringBuilder hash = new StringBuilder(23);
            for (int i = 12; i < 20; i++)
            {
                if (i != 12)
                {
                    hash.Append(':');
                }
                hash.Append(result[i].ToString("X02"));
            }
            return hash.ToString();
        }

        private static bool IsThumbprintFormatValid(string thumbprint)
        {
            return false;
        }

        /// <summary>
        /// Flags, so several chain problems can be combined with OR and tested with HasFlag.
        /// </summary>
        [Flags]
        private enum RebexPolicyErrors
        {
            None = 0,
            SingleCertificateChain = 1,
            NotTimeValid = 2,
            Revoked = 4,
            CARootUntrusted = 8,
            OfflineRevocation = 16,
            AccessFailure = 32,
        }

        /// <summary>
        /// Turns the chain's status entries into flags. SingleCertificateChain is set for a
        /// one-element chain that is not a partial chain. Known statuses map through the table, and
        /// both revocation-unknown and offline revocation become OfflineRevocation.
        /// </summary>
        private static RebexPolicyErrors GetRebexPolicyErrors(X509Chain chain)
        {
            if (chain == null)
            {
                throw new ArgumentNullException(Strings.IDS_EXC_NULLARGUMENTS_CHAIN);
            }
            var rebexPolicyErrors = RebexPolicyErrors.None;
            if (chain.ChainElements.Count == 1 && !chain.ChainStatus.Select(cs => cs.Status).Contains(X509ChainStatusFlags.PartialChain))
            {
                rebexPolicyErrors |= RebexPolicyErrors.SingleCertificateChain;
            }
            var errorFlagMapping = new Dictionary<X509ChainStatusFlags, RebexPolicyErrors> {
                {X509ChainStatusFlags.UntrustedRoot, RebexPolicyErrors.CARootUntrusted},
                {X509ChainStatusFlags.NotTimeValid, RebexPolicyErrors.NotTimeValid},
                {X509ChainStatusFlags.Revoked, RebexPolicyErrors.Revoked},
                {X509ChainStatusFlags.RevocationStatusUnknown, RebexPolicyErrors.OfflineRevocation},
                {X509ChainStatusFlags.OfflineRevocation, RebexPolicyErrors.OfflineRevocation}
            };
            // Any status not in the table adds AccessFailure. For example, UntrustedRoot plus
            // NotSignatureValid gives CARootUntrusted | AccessFailure.
            foreach (X509ChainStatus status in chain.ChainStatus)
            {
                if (errorFlagMapping.ContainsKey(status.Status))
                {
                    rebexPolicyErrors |= errorFlagMapping[status.Status];
                }
                else {
                    rebexPolicyErrors |= RebexPolicyErrors.AccessFailure;
                }
            }
            return rebexPolicyErrors;
        }

        /// <summary>
        /// Determines how the FTP connection is allowed to be established. Intended to be used at FTP-TLS client establishment.
        /// </summary>
        /// <param name="acceptAll">Whether every server certificate is accepted.</param>
        public static ICertificateVerifier CreateFTPServerCertificateVerifier(bool acceptAll)
        {
            // Without acceptAll, FTP uses the library's default verifier; with acceptAll, it uses
            // the library's accept-all verifier.
            if (!acceptAll)
            {
                return CertificateVerifier.Default;
            }

            return CertificateVerifier.AcceptAll;
        }

        /// <summary>
        /// Accepts every certificate; returned only for acceptAll.
        /// </summary>
        private static bool CreateAlwaysTrueCertificateVerificationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        /// <summary>
        /// Accepts only certificates with no policy errors.
        /// </summary>
        private static bool CreateDummyCertificateVerificationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Determines how the FTP connection is allowed to be established. Intended to be used at FTP-TLS client establishment.
        /// </summary>
        /// <param name="acceptAll">Whether every server certificate is accepted.</param>
        public static RemoteCertificateValidationCallback CreateFTPServerCertificateValidationCallBack(bool acceptAll)
        {
            // Same choice as CreateFTPServerCertificateVerifier, but as a .NET validation
            // callback.
            if (!acceptAll)
            {
                return CreateDummyCertificateVerificationCallback;
            }
            return CreateAlwaysTrueCertificateVerificationCallback;
        }
    }
}
