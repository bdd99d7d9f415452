/*
 * Runs the archive service as a Windows service. Start checks the license, runs the startup
 * script, connects network shares and checks the database key file. It then builds the
 * ArchiveComplianceService and opens the RPC, HTTPS web, management API, REST API, web client,
 * OpenID Connect and IMAP endpoints, all using the certificate named by the configured thumbprint.
 * Failures up to and including the RPC listener abort the start: the error is recorded in the
 * registry, and a waiting setup program is always signalled. Failures in the later endpoints are
 * only logged. UpdateCertificateThumbprint swaps the certificate in the configuration, the HTTPS
 * bindings and the live listeners, and Stop tears everything down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Owin;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.StaticFiles;
using Microsoft.Win32;
using RalviRio.Common;
using RalviRio.Common.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

namespace RalviRio.Server {
    public class WindowsService : ServiceHostBase, WindowsService2, ICloudInstanceInfo, IClientLauncherService {

        /// <summary>
        /// Set once in Start and cleared in Stop; the RPC callback, the service adapters, Pause and
        /// Continue all go through it, so they need Start to have run first.
        /// </summary>
        private volatile ArchiveComplianceService serviceInstance;
        private volatile TcpServer ipV4Server; // IPv4
        /// <summary>
        /// Created only when the IPv4 listener binds to the wildcard address and the OS supports
        /// IPv6; otherwise it stays null, which is why every use checks for null.
        /// </summary>
        private volatile TcpServer ipV6Server; // IPv6
        private volatile RestApiHost restApiHost;
        private volatile OpenIdConnectHost openIDConnectHost;
        private VssBackupWriter _vssWriter;
        /// <summary>
        /// True only between a Pause and the next Continue or Stop, so freezing and thawing each
        /// reach the store at most once per cycle.
        /// </summary>
        private bool _isFrozen;
        /// <summary>
        /// Non-null only when automatic renewal was enabled outside safe mode; disposed when a
        /// certificate is set through the API.
        /// </summary>
        private LetsEncryptCertificateManager certificateManager;
        private NetworkShareManager networkShareManager;
        /// <summary>
        /// The IMAP listener fields stay null when their endpoint is disabled or construction
        /// throws, so certificate updates skip them.
        /// </summary>
        private ImapListener imapServerWithExplicitTls;
        private ImapListener imapServerWithImplicitTls;
        /// <summary>
        /// Static because it is assigned inside the static OWIN configuration callback that builds
        /// the web client pipeline.
        /// </summary>
        private static VirtualFileSystem webClientFileSystem;

        /// <summary>
        /// Serializes certificate changes, so an API call and a renewal callback cannot interleave
        /// their configuration writes and rebindings.
        /// </summary>
        private static readonly object UpdateCertificateLock = new object();

        string WindowsService2.ServiceName {
            get { return ProductInfo.GetServerServiceName(); }
        }

        string WindowsService2.DisplayName {
            get { return ProductInfo.GetServerServiceDisplayName(); }
        }

        public void Start() {
            try {

                // Clears the recorded error of an earlier start; the outer catch writes the new
                // one if this start fails.
                SetLastStartError(null);

                LicenseDetails license;

                {
                    try
                    {
                        license = LicenseFile.GetProductSpecificLicenseInfo(ProductType.Server);
                    }
                    catch (CryptographicException fex)
                    {
                        // An unreadable license is reported with the same invalid-license message
                        // as an unusable one, and it is rethrown as a plain exception so the outer
                        // catch records that message.
                        Logger.Exception(RalviRio.Common.SR.LicenseFileInvalid, fex);
                        EventLogWriter.Error(RalviRio.Common.SR.LicenseFileInvalid);
                        throw new Exception(RalviRio.Common.SR.LicenseFileInvalid);
                    }

                    if (!license.Exists)
                    {
                        EventLogWriter.Error(RalviRio.Common.SR.LicenseFileDoesNotExists);
                        throw new Exception(RalviRio.Common.SR.LicenseFileDoesNotExists);
                    }

                    if (!license.IsUsable)
                    {
                        EventLogWriter.Error(RalviRio.Common.SR.LicenseFileInvalid);
                        throw new Exception(RalviRio.Common.SR.LicenseFileInvalid);
                    }
                }

                {
                    // Startup script

                    string startupScript = Path.Combine(MSEnv.AppDir, MSConstants.RalvirioStartupScript);
                    // The startup script runs before any share, database or listener is opened;
                    // the telemetry flag records only whether the script file exists.
                    ScriptRunner.MaybeRunScript(startupScript);
                    ServerFeatureTelemetry.StartupScript = File.Exists(startupScript);
                }

                // The manager is created even when no shares are configured, so Stop can always
                // dispose it.
                networkShareManager = new NetworkShareManager();

                if (ServerConfiguration.Instance.NetworkShares != null)
                {
                    ServerFeatureTelemetry.NetworkShares = ServerConfiguration.Instance.NetworkShares.Count > 0;
                    networkShareManager.CreateUserSelectedNetworkShares(ServerConfiguration.Instance.NetworkShares);
                }

                // Without a data directory nothing below can locate the key file or the database,
                // so this aborts the start.
                if (ServerConfiguration.Instance.DataDirectory == null)
                {
                    throw new Exception(SR.DataDirectoryNotSpecified);
                }

                {
                    // database key file

                    string keyfileName = Path.Combine(ServerConfiguration.Instance.DataDirectory, ArchiveFileGroupManager.DatabaseKeyFileName);

                    // When no key file exists, both checks are skipped and startup continues.
                    if (File.Exists(keyfileName))
                    {
                        KeyManager ekf = KeyManager.FromKeyFile(keyfileName);
                        // The key file is checked against the license's product key; failure means
                        // neither check can pass without recovery or reinitialization, so the
                        // start is aborted.
                        if (!ekf.EnsureKeyFileHealth(license.ProductKey))
                        {
                            throw new Exception(SR.RecoveryOrReinitializeNecessary);
                        }

                        // try a null password
                        if (!ekf.CanDecryptEncryptionKey(null))
                        {
                            // The database is unlocked later with a null password, in
                            // StoreKickOffUnchecked, so a key that needs a real password cannot
                            // open automatically and recovery is reported instead.
                            throw new Exception(SR.RecoveryNecessary);
                        }
                    }
                }

                AuditLogTarget auditLog = AuditLogTarget.Create(
                    ServerConfiguration.Instance.AuditLogType, 
                    ServerConfiguration.Instance.DataDirectory);

                string imapCachePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RalviRio Server\\Cache");

                // The service gets this object as its host, so it can reach the interfaces this
                // class implements; no recovery password ID is passed.
                this.serviceInstance = new ArchiveComplianceService(
                    this,
                    ServerConfiguration.Instance.DataDirectory,
                    ServerConfiguration.Instance.InstallUser,
                    null, // recovery password ID
                    auditLog,
                    imapCachePath,
                    ServerConfiguration.Instance.SafeMode);

                // Only an unsupported platform is tolerated here: the writer is disposed, a
                // warning is logged and startup continues. Any other exception from the writer
                // aborts the start.
                if (ServerConfiguration.Instance.VssWriterEnabled.Value)
                {
                    try
                    {
                        VssBackupWriter.RequireSupportedPlatform();
                        _vssWriter = new VssBackupWriter(serviceInstance, new Guid("{C6E74FB3-D234-43D1-BC7D-E219047578E7}"), ProductInfo.GetFullAppName(false), 60000, ServerConfiguration.Instance.VssWriterExcludeIndexes);
                        _vssWriter.Start();
                    }
                    catch (PlatformNotSupportedException ex)
                    {
                        DisposeHelper.SafeDisposeAndNull(ref _vssWriter);
                        EventLogWriter.Warning(ex.Message);
                    }
                }


                {
                    // RPC service

                    IPAddress ip = ServerConfiguration.Instance.EndpointFastRpc.GetHostAsIPAddress();
                    int rpcPort = ServerConfiguration.Instance.EndpointFastRpc.GetEffectivePort();
                    // throwIfUnable makes a missing certificate abort the start here, because the
                    // RPC listener sits outside the per-endpoint try blocks below.
                    X509Certificate certificate = CertificateStore.GetEffectiveCertificateFromStore(throwIfUnable: true, thumbprintStr: ServerConfiguration.Instance.TlsCertificateThumbprint);

                    ipV4Server = new TcpServer(ip, rpcPort, certificate, serviceInstance, this.MSTcpServer_FastRpcInvoke, this);
                    ipV4Server.Start();

                    // A listener bound to a specific IPv4 address gets no IPv6 twin; only the IPv4
                    // wildcard is mirrored with IPv6Any on the same port.
                    if (Socket.OSSupportsIPv6 && ip.Equals(IPAddress.Any))
                    {
                        ipV6Server = new TcpServer(IPAddress.IPv6Any, rpcPort, certificate, serviceInstance, this.MSTcpServer_FastRpcInvoke, this);
                        ipV6Server.Start();
                    }
                }

                // Bindings are registered before the web server starts, so its HTTPS prefix has a
                // certificate the moment it listens.
                try
                {
                    // Failing to register the web or the REST API cert should not
                    // affect the service startup:
                    InternalRegisterWebAndRestCertificate();
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.RegisterWebCertificates", ex);
                    EventLogWriter.Error("Could not register SSL certificates: " + ExceptionFormatter.Format(ex));
                }

                try
                {
                    // Once we have the TCP service up and the certificate in place,
                    // we can start the Web interface
                    InternalStartWebServer();
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartWebServer", ex);
                    EventLogWriter.Error(SR.ServerStartWebServerFailed(ExceptionFormatter.Format(ex)));
                }

                try
                {
                    InternalStartApiHttpServer();
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartApiHttpServer", ex);
                    EventLogWriter.Error(SR.ServerStartApiHttpServerFailed(ExceptionFormatter.Format(ex)));
                }

                try
                {
                    this.InternalStartRestApi(); // Uses the same cert bindings as the web interface
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartRestApi", ex);
                    EventLogWriter.Error(SR.ServerStartRestApiHttpServerFailed(ExceptionFormatter.Format(ex)));
                }

                try
                {
                    InternalStartResponsiveWebClient();
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartResponsiveWebClient", ex);
                    EventLogWriter.Error("Could not start responsive web client: " + ExceptionFormatter.Format(ex));
                }

                try
                {
                    InternalStartOpenIDConnectHost(serviceInstance);
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartOpenIDConnectHost", ex);
                    EventLogWriter.Error("Could not start OpenID Connect host: " + ExceptionFormatter.Format(ex));
                }
                
                // Not wrapped like the endpoints above, because InternalStartImapServer catches
                // and logs each IMAP listener's failure itself.
                InternalStartImapServer();

                try
                {
                    // Attempt to unlock the service. Requires an encrypted
                    // encryption key w/ null password
                    ((ServiceHost)this.serviceInstance).StoreKickOffUnchecked();
                }
                catch (Exception ex)
                {
                    // This is fatal, but give the service a chance to
                    // finish initialization.
                    Logger.Exception("Service.KickOff", ex);
                    // Start still returns normally here, so the service reports as running and no
                    // start error is recorded in the registry.
                    EventLogWriter.Error("Unable to open database. " + ExceptionFormatter.Format(ex));
                }

                // In safe mode no certificate manager is created, even with renewal enabled.
                if (ServerConfiguration.Instance.LetsEncryptEnabled && !ServerConfiguration.Instance.SafeMode)
                {
                    try
                    {
                        // An invalid email address or a missing host name fails the whole start,
                        // even though every listener is already running; the outer catch records
                        // the error.
                        ArgumentValidator.EmailAddress(ServerConfiguration.Instance.LetsEncryptEmailAddress, "Lets Encrypt Email Address");
                        if (ServerConfiguration.Instance.LetsEncryptHostname == null)
                        {
                            throw new ArgumentOutOfRangeException("Lets Encrypt Hostname");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ExceptionInContext("WindowsService", ex);
                        throw;
                    }

                    // Account keys are added only for the environments that already have a saved
                    // key; SaveLetsEncryptAccountKey is passed as the handler that persists keys
                    // per environment.
                    LetsEncryptAccount certificateManagerConfiguration = new LetsEncryptAccount();
                    certificateManagerConfiguration.EmailAddress = ServerConfiguration.Instance.LetsEncryptEmailAddress;
                    if (ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyProduction != null)
                    {
                        certificateManagerConfiguration.PrivateKeys.Add(
                            DeploymentEnvironment.Production,
                            ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyProduction);
                    }

                    if (ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyStaging != null)
                    {
                        certificateManagerConfiguration.PrivateKeys.Add(
                            DeploymentEnvironment.Staging,
                            ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyStaging);
                    }

                    // The manager watches the currently configured thumbprint for the single
                    // configured host name. New thumbprints come back through
                    // UpdateCertificateThumbprint with calledFromLetsEncrypt set, and the HTTP-01
                    // challenge listens on the configured challenge port.
                    certificateManager = new LetsEncryptCertificateManager(
                            certificateManagerConfiguration,
                            (string thumbprint) => UpdateCertificateThumbprint(thumbprint, calledFromLetsEncrypt: true),
                            new EnvironmentKeyHandler(SaveLetsEncryptAccountKey),
                            ServerConfiguration.Instance.EndpointLetsEncryptHTTP01Challenge.GetEffectivePort())
                        .AddManagedCertificate(ServerConfiguration.Instance.TlsCertificateThumbprint, new string[]
                        {
                            ServerConfiguration.Instance.LetsEncryptHostname,
                        });
                }
                
            } catch (Exception ex) {
                // The formatted error goes to the registry value that was cleared at the top, and
                // the original exception is rethrown to the service controller.
                SetLastStartError(ExceptionFormatter.Format(ex));
                throw;
            } finally {
                // Runs on success and on failure, so a setup program waiting on the named global
                // event is released either way; when no such event exists, nothing is signalled.
                Logger.Info("Trying to open global event handle ZaldeLioStartupCompletedOrFailed...");
                EventWaitHandle eventWaitHandle;
                if (EventWaitHandle.TryOpenExisting(@"Global\ZaldeLioStartupCompletedOrFailed", EventWaitHandleRights.Modify, out eventWaitHandle)) {
                    Logger.Info("Event handle opened successfully, setting.");
                    using (eventWaitHandle)
                        eventWaitHandle.Set();
                } else {
                    Logger.Info("Event handle does not exist (setup application is not waiting).");
                }
            }
        }

        /// <summary>
        /// External callers count as a manual change, which turns off automatic renewal.
        /// </summary>
        public void UpdateCertificateThumbprint(string thumbprint)
        {
            UpdateCertificateThumbprint(thumbprint, calledFromLetsEncrypt: false);
        }

        private void UpdateCertificateThumbprint(string thumbprint, bool calledFromLetsEncrypt)
        {
            lock (UpdateCertificateLock)
            {
                // The comparison ignores case, so "ab12" and "AB12" count as equal; an unchanged
                // thumbprint causes no save and no rebinding.
                if (string.Compare(ServerConfiguration.Instance.TlsCertificateThumbprint, thumbprint, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    Logger.Info("New certificate thumbprint is the same as already configured: " + thumbprint + ". Aborting.");
                    return;
                }

                // A renewal result that arrives after renewal was turned off is dropped, so it
                // cannot replace a manually chosen certificate.
                if (!ServerConfiguration.Instance.LetsEncryptEnabled & calledFromLetsEncrypt)
                {
                    Logger.Info("Let's Encrypt is disabled. Aborting.");
                    return;
                }

                // Assigned before rebinding, because both registration methods read the thumbprint
                // from the configuration rather than from the parameter.
                ServerConfiguration.Instance.TlsCertificateThumbprint = thumbprint;

                // A manual certificate disposes the renewal manager and clears its field, so no
                // later renewal can overwrite the choice.
                if (!calledFromLetsEncrypt)
                {
                    Logger.Info("Certificate is set by API. Disabling Let's Encrypt.");
                    ServerConfiguration.Instance.LetsEncryptEnabled = false;
                    DisposeHelper.SafeDisposeAndNull(ref certificateManager);
                }

                ServerConfiguration.Instance.Save();

                // Both HTTPS registrations are redone; each one returns without change when its
                // endpoint is disabled.
                InternalRegisterWebAndRestCertificate();
                InternalRegisterApiCertificate();

                // One certificate object is handed to every live listener; listeners that were
                // never created are skipped.
                X509Certificate2 certificate = CertificateStore.GetEffectiveCertificateFromStore(thumbprint);

                if (ipV4Server != null)
                {
                    ipV4Server.Certificate = certificate;
                }

                if (ipV6Server != null)
                {
                    ipV6Server.Certificate = certificate;
                }

                if (imapServerWithExplicitTls != null)
                {
                    imapServerWithExplicitTls.Certificate = certificate;
                }

                if (imapServerWithImplicitTls != null)
                {
                    imapServerWithImplicitTls.Certificate = certificate;
                }
            }
        }

        private void InternalStartOpenIDConnectHost(ServiceHost serviceInProc)
        {
            this.openIDConnectHost = new OpenIdConnectHost();
            // The OpenID Connect host runs against the same service instance through its own
            // adapter.
            this.openIDConnectHost.Run(new ServiceAdapter(serviceInProc));
        }

        private static void InternalStartResponsiveWebClient()
        {
            string webAppUrl = string.Format(
                "https://{0}:{1}/app/",
                ServerConfiguration.Instance.EndpointHttps.Host ?? "*",
                ServerConfiguration.Instance.EndpointHttps.GetEffectivePort());

            StartOptions startOptions = new StartOptions();
            startOptions.Urls.Add(webAppUrl);

            Logger.Info("Starting Web Client at: <" + webAppUrl + "> ");
            // ConfigureStaticContentDirectory builds the pipeline that serves this URL.
            WebApp.Start(startOptions, new Action<IAppBuilder>(ConfigureStaticContentDirectory));
            Logger.Info("Web Client running at: <" + webAppUrl + "> ");
        }

        /// <summary>
        /// The web client files come from this container file in the application directory, not
        /// from a folder on disk.
        /// </summary>
        private static string WebClientContainerFilePath
        {
            get
            {
                string baseDirectory = MSEnv.AppDir;
                return Path.Combine(
                    baseDirectory,
                    "RalviRioWebClient.dat");
            }
        }

        private static void ConfigureStaticContentDirectory(IAppBuilder appBuilder)
        {
            // Replaced every time the pipeline is built, so the field refers to the file system of
            // the most recently started web client.
            webClientFileSystem = new VirtualFileSystem(WebClientContainerFilePath, null);

            // Directory requests get index.html and directories are never listed; the empty
            // request path makes file paths relative to the /app/ prefix.
            FileServerOptions fileServerOptions = new FileServerOptions()
            {
                EnableDefaultFiles = true,
                EnableDirectoryBrowsing = false,
                RequestPath = new Microsoft.Owin.PathString(string.Empty),
                FileSystem = webClientFileSystem,
            };
            // Files with extensions unknown to the static file middleware are still served rather
            // than answered with 404.
            fileServerOptions.StaticFileOptions.ServeUnknownFileTypes = true;
            fileServerOptions.DefaultFilesOptions.DefaultFileNames = new[]
            {
                "index.html",
            };

            // The rewrite step gets the same file server options, with /index.html as its rewrite
            // target.
            HttpRewriteExtensions.RewriteOptions options = new HttpRewriteExtensions.RewriteOptions()
            {
                FileServerOptions = fileServerOptions,
                RewritePath = new Microsoft.Owin.PathString("/index.html"),
            };

            // OWIN runs middleware in the order it is added, so these three wrap every rewritten
            // or file-served response.
            appBuilder.Use<LanguageMiddleware>();
            appBuilder.Use<NoCacheMiddleware>();
            appBuilder.Use<FrameAncestorsMiddleware>();

            appBuilder.UseHttpRewrite(options);
            appBuilder.UseFileServer(fileServerOptions);
        }

        private MSMemoryStream MSTcpServer_FastRpcInvoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method, MSMemoryStream requestStream)
        {
            // Every RPC is counted before it is dispatched, including calls that later fail.
            ProcessStatistics2.IncrementRemoteProcedureCalls(1);

            // The lambda assigns this outer variable, so the response built inside the session
            // context can be returned after SessionInvoke completes.
            MSMemoryStream responseStream = null;
            ((ServiceHost)serviceInstance).SessionInvoke(remoteInfo, sessionID, new Action<SessionContext>((SessionContext session) =>
            {
                responseStream = new MSMemoryStream();
                try
                {
                    // The request stream is rewound before dispatch, so the reader starts at the
                    // first byte whatever position the stream was left at.
                    requestStream.Seek(0, SeekOrigin.Begin);
                    ApiDispatcher.Invoke(session, method, new BinaryReader(requestStream), new BinaryWriter(responseStream));
                }
                catch
                {
                    // On a dispatch failure the partly written response is disposed before the
                    // exception propagates, so the caller never receives a half-built stream.
                    DisposeHelper.DisposeAndNull(ref responseStream);
                    throw;
                }
            }));
            return responseStream;
        }

        private void InternalStartWebServer() {
            // A disabled HTTPS endpoint skips the whole web server, including branding setup.
            if (!ServerConfiguration.Instance.EndpointHttps.Enabled) {
                return;
            }

            // An unsupported platform produces only a warning and no exception, so Start does not
            // log it as a failed web server.
            if (HttpPlatform.CheckPlatform() == false) {
                EventLogWriter.Warning(SR.WebNotAvailableOnPlatform);
                return;
            }

            WebResources.Initialize(new WebBranding2());

            List<string> tcpListenerBindings = new List<string>();

            if (ServerConfiguration.Instance.EndpointHttps.Enabled)
                tcpListenerBindings.Add(string.Format(
                    "https://{0}:{1}/",
                    ServerConfiguration.Instance.EndpointHttps.Host ?? "*",
                    ServerConfiguration.Instance.EndpointHttps.GetEffectivePort()));

            // All web requests on the HTTPS prefix are handled by the REST handler factory on a
            // fresh adapter around the service instance.
            HttpPrefixListener listener = new HttpPrefixListener(
                tcpListenerBindings.ToArray(),
                new RestHandlerFactory(new ServiceAdapter(serviceInstance)));
            listener.Start();
        }

        /// <summary>
        /// Fixed identifiers for the two certificate registrations; each pair of delete and set
        /// calls uses one of them to find its own earlier bindings.
        /// </summary>
        private static readonly Guid HttpApiGuidRalviRioWebAccess = new Guid("55B77831-AAE3-43a1-884C-63FDC92DEBB1");
        private static readonly Guid HttpApiGuidRalviRioManagementApi = new Guid("816AFAD6-F382-4718-9381-5B3117A861DE");

        private static void InternalRegisterWebAndRestCertificate()
        {
            if (!ServerConfiguration.Instance.EndpointHttps.Enabled) {
                return;
            }

            // Deleting first leaves only the current endpoint bound: after a port change from 443
            // to 8443, the old 443 binding under this identifier is removed before 8443 is set.
            ServerCertificateManager.DeleteServerCertificates(HttpApiGuidRalviRioWebAccess); // Clean up leftovers
            ServerCertificateManager.SetServerCertificate(
                new IPEndPoint(
                    ServerConfiguration.Instance.EndpointHttps.GetHostAsIPAddress(), 
                    ServerConfiguration.Instance.EndpointHttps.GetEffectivePort()),
                CertificateStore.GetEffectiveCertificateFromStore(throwIfUnable: true, thumbprintStr: ServerConfiguration.Instance.TlsCertificateThumbprint),
                HttpApiGuidRalviRioWebAccess);
        }

        /// <summary>
        /// The management API listens on its own endpoint, separate from the web interface, with
        /// its own certificate registration.
        /// </summary>
        private void InternalStartApiHttpServer()
        {
            if (!ServerConfiguration.Instance.EndpointApiViaHttps.Enabled)
            {
                return;
            }

            if (HttpPlatform.CheckPlatform() == false)
            {
                EventLogWriter.Warning(SR.WebNotAvailableOnPlatform);
                return;
            }

            string hostPrefix = string.Format(
                "https://{0}:{1}/",
                ServerConfiguration.Instance.EndpointApiViaHttps.Host ?? "*",
                ServerConfiguration.Instance.EndpointApiViaHttps.GetEffectivePort());

            // Registered here at startup and again whenever the thumbprint changes.
            InternalRegisterApiCertificate();

            HttpPrefixListener listener = new HttpPrefixListener(new string[] { hostPrefix }, new ApiHandlerFactory(new ServiceAdapter(serviceInstance)));
            listener.Start();
        }

        /// <summary>
        /// When the endpoint is disabled, existing bindings under its identifier are left as they
        /// are.
        /// </summary>
        private static void InternalRegisterApiCertificate()
        {
            // If cert stuff is enabled, set it ...
            if (ServerConfiguration.Instance.EndpointApiViaHttps.Enabled)
            {
                ServerCertificateManager.DeleteServerCertificates(HttpApiGuidRalviRioManagementApi); // Clean up leftovers
                ServerCertificateManager.SetServerCertificate(
                    new IPEndPoint(
                        ServerConfiguration.Instance.EndpointApiViaHttps.GetHostAsIPAddress(), 
                        ServerConfiguration.Instance.EndpointApiViaHttps.GetEffectivePort()),
                    CertificateStore.GetEffectiveCertificateFromStore(throwIfUnable: true, thumbprintStr: ServerConfiguration.Instance.TlsCertificateThumbprint),
                    HttpApiGuidRalviRioManagementApi);
            }
        }

        /// <summary>
        /// Unlike the other starters, this one checks no endpoint setting before running.
        /// </summary>
        private void InternalStartRestApi()
        {
            this.restApiHost = new RestApiHost(new ServiceAdapter(this.serviceInstance));
            this.restApiHost.Run();
        }

        private void InternalStartImapServer() {
            // With both IMAP endpoints disabled, neither listener field is ever assigned.
            if (!ServerConfiguration.Instance.EndpointImap.Enabled &&
                !ServerConfiguration.Instance.EndpointImaps.Enabled) {
                return;
            }

            if (ServerConfiguration.Instance.EndpointImap.Enabled)
            {
                try
                {
                    // This listener expects clients to connect in plain text and upgrade to TLS;
                    // the one below expects TLS from the first byte.
                    imapServerWithExplicitTls = new ImapListener(
                        new ServiceAdapter(this.serviceInstance),
                        ServerConfiguration.Instance.EndpointImap.GetHostAsIPAddress(), 
                        ServerConfiguration.Instance.EndpointImap.GetEffectivePort(),
                        CertificateStore.GetEffectiveCertificateFromStore(throwIfUnable: true, thumbprintStr: ServerConfiguration.Instance.TlsCertificateThumbprint),
                        implicitSsl: false,
                        connectionDebugLogEnabled: ServerConfiguration.Instance.ImapServerConnectionDebugLogEnabled);

                    imapServerWithExplicitTls.Start();
                }
                catch (Exception ex)
                {
                    // Each listener is caught separately, so a busy IMAP port does not stop IMAPS
                    // from starting, and the message names the port that failed.
                    Logger.Exception("WindowsService.InternalStartImapServer:IMAP", ex);
                    EventLogWriter.Error(SR.ServerStartImapServerFailed(ServerConfiguration.Instance.EndpointImap.GetEffectivePort(), ExceptionFormatter.Format(ex)));
                }
            }

            if (ServerConfiguration.Instance.EndpointImaps.Enabled)
            {
                try
                {
                    imapServerWithImplicitTls = new ImapListener(
                        new ServiceAdapter(this.serviceInstance),
                        ServerConfiguration.Instance.EndpointImaps.GetHostAsIPAddress(), 
                        ServerConfiguration.Instance.EndpointImaps.GetEffectivePort(),
                        CertificateStore.GetEffectiveCertificateFromStore(throwIfUnable: true, thumbprintStr: ServerConfiguration.Instance.TlsCertificateThumbprint),
                        implicitSsl: true,
                        connectionDebugLogEnabled: ServerConfiguration.Instance.ImapServerConnectionDebugLogEnabled);

                    imapServerWithImplicitTls.Start();
                }
                catch (Exception ex)
                {
                    Logger.Exception("WindowsService.InternalStartImapServer:IMAPS", ex);
                    EventLogWriter.Error(SR.ServerStartImapServerFailed(ServerConfiguration.Instance.EndpointImaps.GetEffectivePort(), ExceptionFormatter.Format(ex)));
                }
            }
        }

        /// <summary>
        /// Needs a started service. A second Pause without a Continue does nothing.
        /// </summary>
        public void Pause() {
            if (serviceInstance == null) {
                throw new InvalidOperationException("Service instance is not set.");
            }
            if (_isFrozen == false) {
                ((ServiceHost)serviceInstance).StoreFreezeUnchecked(false);
                _isFrozen = true;
            }
        }

        /// <summary>
        /// Thaws only what Pause froze, so Continue without a prior Pause does nothing.
        /// </summary>
        public void Continue() {
            if (serviceInstance == null) {
                throw new InvalidOperationException("Service instance is not set.");
            }
            if (_isFrozen == true) {
                ((ServiceHost)serviceInstance).StoreThawUnchecked();
                _isFrozen = false;
            }
        }

        public void Stop() {

            // Renewal is stopped first, so no certificate update can run while the listeners are
            // being torn down.
            certificateManager?.Dispose();
            
            // Read once into a local, because the field is volatile and is cleared further down.
            ArchiveComplianceService s = this.serviceInstance;
            if (s != null) s.AnnounceDispose();

            // thaw for shutdown
            if (_isFrozen == true) {
                ((ServiceHost)serviceInstance).StoreThawUnchecked();
                _isFrozen = false;
            }

            if (ipV4Server != null) {
                ipV4Server.Stop();
                ipV4Server.Dispose();
                ipV4Server = null;
            }

            if (ipV6Server != null) {
                ipV6Server.Stop();
                ipV6Server.Dispose();
                ipV6Server = null;
            }

            if(this.restApiHost != null)
            {
                this.restApiHost.Stop();
                this.restApiHost = null;
            }

            if (this.openIDConnectHost != null)
            {
                this.openIDConnectHost.Stop();
                this.openIDConnectHost = null;
            }

            if (imapServerWithExplicitTls != null) {
                imapServerWithExplicitTls.Stop();
                imapServerWithExplicitTls = null;
            }

            if (imapServerWithImplicitTls != null) {
                imapServerWithImplicitTls.Stop();
                imapServerWithImplicitTls = null;
            }

            // The writer holds the service instance, so it is disposed before the instance.
            DisposeHelper.DisposeAndNull(ref _vssWriter);

            if (serviceInstance != null) {
                ((IDisposable)this.serviceInstance).Dispose();
                this.serviceInstance = null;
            }

            // Shares are disconnected only after the service, which uses the data directory, has
            // been disposed; the shutdown script runs last.
            networkShareManager?.Dispose();

            // Shutdown script

            ScriptRunner.MaybeRunScript(Path.Combine(MSEnv.AppDir, "ZaldeLioShutdown.bat"));
        }

        /// <summary>
        /// Start passes null at its beginning and the formatted exception on failure. Registry
        /// errors are swallowed, so recording an error can never replace the exception being
        /// reported.
        /// </summary>
        private static void SetLastStartError(string error) {
            try {
                RegistryReader.SetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\zaldatix\\RalviRio Server", "Last Start Error", error, RegistryView.Registry32);
            } catch {
            }
        }

        private static Stream OpenRalviRioClientFiles()
        {
            // Read-only with shared read access, so several clients can hash or download the
            // package at the same time.
            return FileOperations.Open(Path.Combine(MSEnv.AppDir, "RalviRioClientFiles.dat"), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        string IClientLauncherService.Connect(string clientLauncherVersion)
        {
            {
                // A malformed version string throws here; otherwise major versions below 9 are
                // rejected, so "8.5.1" fails and "9.0" passes.
                Version v = new Version(clientLauncherVersion);
                if (v.Major < 9)
                {
                    throw new UserErrorException(SR.ClientLauncherIncompatible(clientLauncherVersion, MSEnv.AppVersion));
                }
            }

            using (Stream zipFile = OpenRalviRioClientFiles())
            {
                // The returned ID joins the server version and the package hash with '-', so it
                // changes whenever either of them changes.
                return MSEnv.AppVersion + '-' + StreamHelper.ComputeHash(zipFile);
            }
        }

        Stream IClientLauncherService.Download(string clientUniqueID)
        {
            Stream zipFile = OpenRalviRioClientFiles();
            // The ID is rebuilt from the current package; a stale or unknown ID gets null rather
            // than a package the client did not check.
            if (clientUniqueID != MSEnv.AppVersion + '-' + StreamHelper.ComputeHash(zipFile))
            {
                zipFile.Dispose();
                return null;
            }

            // Hashing left the stream at its end, so it is rewound; the caller owns the returned
            // stream and must dispose it.
            zipFile.Seek(0, SeekOrigin.Begin);
            return zipFile;
        }

        /// <summary>
        /// Reports the server product type; every cloud-specific property of this interface returns
        /// null.
        /// </summary>
        RalviRio.Common.Types.ProductType ICloudInstanceInfo.ProductType
        {
            get { return RalviRio.Common.Types.ProductType.Server; }
        }

        string ICloudInstanceInfo.CloudInstanceID
        {
            get { return null; }
        }

        string ICloudInstanceInfo.CloudInstanceURLAlias
        {
            get { return null; }
        }

        string ICloudInstanceInfo.SoftwareProvidedBy
        {
            get { return null; }
        }

        internal static void SaveLetsEncryptAccountKey(DeploymentEnvironment environment, byte[] privateKey)
        {
            // Only the staging and production environments have a configuration slot; any other
            // value throws before anything is saved.
            switch (environment)
            {
                case DeploymentEnvironment.Staging:
                    ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyStaging = privateKey;
                    break;
                case DeploymentEnvironment.Production:
                    ServerConfiguration.Instance.LetsEncryptAccountPrivateKeyProduction = privateKey;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("environment");
            }

            // The configuration is saved right away, so a new account key is kept across restarts.
            ServerConfiguration.Instance.Save();
        }
    }
}
