/*
 * Starts the desktop client from command-line switches, signs in to a server and runs the main
 * window until it closes. Run merges the switches with registry settings, where a registry value
 * overrides its switch, then chooses a sign-in path. If Windows authentication or a full user name
 * and password are given, TryNonInteractiveLogin signs in without a dialog. Otherwise
 * GetAutoLoginInformation and TryAutoLogin try stored credentials, falling back to the login
 * dialog. The resulting connection is authenticated, published through ClientContext.Current and
 * watched for disconnects, and the launcher can be started again after the main window closes.
 */
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace RalviRio.Client;

/// <summary>
/// A class to initialize the RalviRio client application.
/// </summary>
public static class ClientApplication
{
    /// <summary>
    /// Gets or sets the full path to the RalviRio launcher (RalviRio.exe).
    /// </summary>
    public static string? LauncherExecutablePath;

    /// <summary>
    /// Executes the client application.
    /// </summary>
    /// <param name="args_">Command line arguments.</param>
    public static void Run(string[] args_)
    {
        var args = new CommandArguments(args_);
        string? theServerName = TextNormalizer.Normalize(args.RequireArgument("s"));
        // A missing "a" switch gives the default value 0 before the cast; any mode other than
        // Windows becomes Standard, so later code only has to handle those two.
        var mode = (ServiceMode)TextNormalizer.ToInt32(args["a"]).GetValueOrDefault();
        if (mode != ServiceMode.Windows)
        {
            mode = ServiceMode.Standard;
        }

        string? user = null;
        string? pw = null;
        // User name and password switches are read only in Standard mode, so with Windows mode
        // both stay null.
        if (mode == ServiceMode.Standard)
        {
            user = TextNormalizer.Normalize(args["u"]);
            if (user != null)
            {
                pw = TextNormalizer.Normalize(args["p"]);
                if (pw == null)
                {
                    // A password alone is ignored because it is read only when a user name is
                    // present; a user name without a password is rejected here.
                    throw new Exception("Either both user name and password or none have to be specified.");
                }
            }
        }

        var trustedDeviceToken = TextNormalizer.Normalize(args["t"]);
        // Only the exact strings "0" and "1" fix the remember setting; any other value leaves it
        // null, meaning undecided.
        bool? remember = TextNormalizer.Normalize(args["r"]) switch
        {
            "0" => false,
            "1" => true,
            _ => null,
        };

        string? lang = TextNormalizer.Normalize(args["l"]);
        LauncherExecutablePath = TextNormalizer.Normalize(args["x"]);

        // registry
        ClientSettings registry = ClientSettings.CreateFromRegistry();

        if (LauncherExecutablePath != null)
        {
            // correct main window icon pinning
            ShellIntegration.ConfigureApplicationTaskBarPinning(ShellIntegration.Client, ProductInfo.GetFullClientName(), LauncherExecutablePath, LauncherExecutablePath);
        }

        // server name
        var serverName = registry.ServerName ?? theServerName;

        // language
        var language = registry.Language ?? lang;

        // trustedDeviceToken and the remember setting
        var trustedDeviceTokenToUse = trustedDeviceToken;
        // A registry value wins over the switch; a non-null result also keeps the login dialog
        // from offering the remember option below.
        var rememberPassword = registry.RememberPassword ?? remember;

        // authentication
        var authentication = registry.Auth == ServiceMode.Windows ? ServiceMode.Windows : mode;

        // user name and password
        var userName = user;
        // These keep the command-line values, while user and pw stay untouched so the registry
        // write further down can tell whether credentials came from the command line.
        var password = pw;

        var mfaCode = (string?)null; ;

        // Fails when neither the registry nor the "s" switch gives a server name after
        // normalization.
        if (serverName is null)
        {
            throw new InvalidOperationException($"{nameof(serverName)} cannot be null.");
        }

        if (authentication == ServiceMode.Windows &&
            serverName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            throw new ServerException(SR.ServerDoesNotSupportWindowsAuthentication);
        }

        // pinning
        CertificateHelper2.InitializeNonInteractive(registry, trustedDeviceTokenToUse);

        // server config executable path
        ProductInfo.ServerConfigExecutablePath = GetServerConfigExecutablePath();

        // Evaluated before stored credentials and the localhost defaults are filled in, so only
        // Windows mode or a user name and password given on the command line lead to the
        // dialog-free path.
        bool isNonInteractiveLoginPossible = authentication == ServiceMode.Windows
                                             || (authentication == ServiceMode.Standard && userName != null && password != null);

        // The variable named mfaCode receives the stored trusted device token here, and the same
        // value later goes to TryAutoLogin as its token and to ClientLoginInfo.Write as its third
        // argument.
        GetAutoLoginInformation(
            rememberPassword,
            authentication,
            ref userName,
            ref password,
            ref mfaCode,
            out bool tryAutoLoginWithStoredCredentials,
            out LoginDialog.Step initialLoginDialogStep);

        // fix values for convenient local logon for the console
        if (serverName == "localhost" && authentication == ServiceMode.Standard && userName == null && password == null && ProductInfo.ServerConfigExecutablePath != null)
        {
            // Set only for localhost in Standard mode when neither the command line nor the store
            // gave credentials and the server configuration program exists. Because the path
            // choice was already made, these values are only passed on to the login dialog as its
            // starting user name and password.
            userName = "admin";
            password = "admin";
        }

        // initialize application-specific culture
        if (language == "(System)")
        {
            // "(System)" selects the current thread's UI culture; any other value, including null,
            // is passed on unchanged.
            CultureSetup.InitializeCulture(Thread.CurrentThread.CurrentUICulture.Name);
        }
        else
        {
            CultureSetup.InitializeCulture(language);
        }

        // login dialog options
        LoginDialog.Options options = LoginDialog.Options.None;
        if (rememberPassword is null)
        {
            // The dialog may change a setting only when neither the registry nor the command line
            // has already fixed it.
            options |= LoginDialog.Options.CanChangeRememberPassword;
        }

        if (language is null)
        {
            options |= LoginDialog.Options.CanChangeLanguage;
        }

        // RPC client
        ServerConnection? rpcClient = null;
        bool autoLoginSuccess = false;
        // A failed dialog-free sign-in has already shown its error in TryNonInteractiveLogin, so
        // the application ends without a login dialog.
        if (isNonInteractiveLoginPossible)
        {
            rpcClient = TryNonInteractiveLogin(serverName, authentication, ref userName, password);
            if (rpcClient is null)
            {
                return; // bad command line arguments -> exit application immediately
            }
        }
        else
        {
            bool mfaCodeRequired;
            // TryAutoLogin reports that an MFA code is needed whenever it did not finish a
            // sign-in, so the dialog below opens in every case except a complete automatic
            // sign-in.
            rpcClient = TryAutoLogin(
                serverName,
                ref userName,
                password,
                mfaCode,
                tryAutoLoginWithStoredCredentials,
                ref initialLoginDialogStep,
                out autoLoginSuccess,
                out mfaCodeRequired,
                out string? mfaSecret);

            // if autologin failed or an MFA code is required, display login dialog with appropriate parameters
            if (rpcClient is null || mfaCodeRequired)
            {
                // Cancelling the dialog ends the application; on success the dialog hands back the
                // connection and the final credentials through the ref arguments.
                if (!LoginDialog.ShowDialog(
                    null,
                    serverName,
                    ref userName,
                    ref password,
                    ref mfaCode,
                    ref rememberPassword,
                    options,
                    ref rpcClient,
                    initialLoginDialogStep,
                    mfaSecret))
                {
                    return;
                }
            }
        }

        // authenticate the RPC client
        try
        {
            // Runs for every sign-in path; the product type read from the server is stored in
            // ProductInfo.
            rpcClient.AuthenticateAndInitialize();
            ProductInfo.ProductType = rpcClient.ServerEnvironmentInfo.ProductType;
        }
        catch (Exception ex)
        {
            // The connection is released before the error is shown, and the application then ends.
            DisposeHelper.DisposeAndNull(ref rpcClient);
            MessageDisplay.Exception(null, ex, ExceptionHelper.Format(ex));
            return;
        }

        // write login information to registry
        if (authentication == ServiceMode.Standard && user == null && pw == null)
        {
            // Credentials are saved only in Standard mode and only if none came from the command
            // line. The password is kept when the stored password just worked or the user chose to
            // remember it; otherwise null is written in its place.
            ClientLoginInfo.Write(userName,
                (autoLoginSuccess || rememberPassword == true) ? password : null,
                mfaCode);
        }

        // set retry timeout
        rpcClient.RetryTimeout = 60;
        // Disconnects show the connection-lost window and reconnects hide it, through the two
        // handlers at the end of the class.
        rpcClient.Disconnected += new EventHandler(RpcClientDisconnected);
        rpcClient.Reconnected += new EventHandler(RpcClientReconnected);

        // Must be set before the lambda below and the main form use the connection.
        ClientContext.Current = rpcClient;

        // The ID is read from the server's global properties each time the function is called, not
        // once here.
        ProductInfo.UniqueID = new Func<string?>(() =>
        {
            return ClientContext.Current.GlobalProperties.ReadString("msuid");
        });

        // Blocks until the main form closes; the restart check runs only afterwards.
        Application.Run(new MainForm());

        if (Program.Restart)
        {
            if (Program.RestartFileName is null)
            {
                // Without a restart file, the launcher is started with /connect and the server
                // name from the "s" switch, not the one from the registry.
                Process.Start(new ProcessStartInfo(LauncherExecutablePath!, CommandLineParser.EscapeAndQuoteArgumentsIfRequired(new string?[] { "/connect", theServerName })) { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo(Program.RestartFileName, Program.RestartArguments) { UseShellExecute = true });
            }
        }
    }

    /// <summary>
    /// Defaults to no automatic attempt and a dialog starting at the user name step. Stored data is
    /// consulted only in Standard mode with no credentials given, and a stored password is used
    /// unless remembering is explicitly false. Example: with remember set to false and a stored
    /// user and password, only the user name is taken, so the dialog still starts at the user name
    /// step.
    /// </summary>
    private static void GetAutoLoginInformation(bool? rememberPassword, ServiceMode authentication, ref string? userName, ref string? password, ref string? trustedDeviceToken, out bool tryAutoLoginWithStoredCredentials, out LoginDialog.Step initialLoginDialogStep)
    {
        tryAutoLoginWithStoredCredentials = false;
        initialLoginDialogStep = LoginDialog.Step.Username;
        if (authentication == ServiceMode.Standard && userName is null && password is null)
        {
            ClientLoginInfo.Read(out string? user

            , out string? pw

            , out string? token);

            // The stored token is applied whenever a user name is stored, even if the password is
            // not used.
            if (user is not null)
            {
                userName = user;
                if (pw is not null && (rememberPassword ?? true))
                {
                    password = pw;
                    tryAutoLoginWithStoredCredentials = true;
                    initialLoginDialogStep = LoginDialog.Step.Password;
                }

                if (token is not null)
                {
                    trustedDeviceToken = token;
                }
            }
        }
    }

    /// <summary>
    /// Returns a connection for Windows or password authentication, or shows the error and returns
    /// null. The login hint is added only when the server configuration program exists; otherwise
    /// those exceptions fall through to the generic handler at the end.
    /// </summary>
    private static ServerConnection? TryNonInteractiveLogin(string serverName, ServiceMode authentication, ref string? userName, string? password)
    {
        try
        {
            try
            {
                bool isWindows = authentication == ServiceMode.Windows;
                MSBinaryString sessionId = isWindows
                    ? ServerConnection.WindowsAuthentication(serverName, ref userName)
                    : ServerConnection.PasswordAuthentication(
                        serverName,
                        ref userName,
                        password!,
                        true,
                        null,
                        out _,
                        out _);

                var rpcClient = new ServerConnection(serverName, sessionId, userName, false, isWindows ? Authentication.AuthenticationMethod.Windows : Authentication.AuthenticationMethod.Standard, null)
                {
                    RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback()
                };

                return rpcClient;
            }
            catch
            {
                // A certificate validation exception recorded by CertificateHelper2 is thrown in
                // place of the caught one, so the handlers below report the certificate problem.
                if (CertificateHelper2.LastCaughtCertificateValidationException != null)
                {
                    throw CertificateHelper2.LastCaughtCertificateValidationException;
                }

                throw;
            }
        }
        catch (Exception ex) when (ex is ServerLoginFailedException && ProductInfo.ServerConfigExecutablePath != null)
        {
            string message = ExceptionHelper.Format(ex) +
                             Environment.NewLine + Environment.NewLine +
                             StringResources.LoginLocalhostAdminAdminHint;

            MessageDisplay.Exception(null, ex, message);
        }
        catch (LoginDelayedException ex) when (ProductInfo.ServerConfigExecutablePath != null)
        {
            string message = ExceptionHelper.Format(ex) +
                             Environment.NewLine + Environment.NewLine +
                             StringResources.LoginLocalhostAdminAdminHint;

            MessageDisplay.Exception(null, ex, message);
        }
        catch (LoginDisabledBySafeModeException ex)
        {
            string message = StringResources.LoginErrorSafeModeActive;

            MessageDisplay.Exception(null, ex, message);
        }
        catch (Exception ex)
        {
            MessageDisplay.Exception(null, ex, ExceptionHelper.Format(ex));
        }

        return null;
    }

    /// <summary>
    /// Tries the stored password behind a progress dialog and returns a connection when the server
    /// gives a session. If that session still needs MFA, the dialog's starting step is moved to the
    /// MFA step and the caller shows the dialog anyway. On any failure the error is logged and null
    /// is returned.
    /// </summary>
    private static ServerConnection? TryAutoLogin(string serverName, ref string? userName, string? password, string? trustedDeviceToken, bool tryAutoLoginWithStoredCredentials, ref LoginDialog.Step initialLoginDialogStep, out bool autoLoginSuccess, out bool mfaCodeRequired, out string? mfaSecret)
    {
        // Starts as true so that every path that does not finish a sign-in, including a skipped
        // attempt or an exception, makes the caller show the login dialog.
        mfaCodeRequired = true;
        mfaSecret = null;
        autoLoginSuccess = false;

        if (tryAutoLoginWithStoredCredentials)
        {
            try
            {
                MSBinaryString? sessionId = null;
                string? refUserName = userName;
                bool outMfaCodeRequired = true;
                string? outMfaSecret = null;
                ProgressDialog.Show(null, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, context =>
                {
                    try
                    {
                        sessionId = ServerConnection.PasswordAuthentication(
                            serverName,
                            ref refUserName,
                            password!,
                            true,
                            trustedDeviceToken,
                            out outMfaCodeRequired,
                            out outMfaSecret);
                    }
                    catch
                    {
                        if (CertificateHelper2.LastCaughtCertificateValidationException != null)
                        {
                            throw CertificateHelper2.LastCaughtCertificateValidationException;
                        }

                        throw;
                    }
                });

                // update out parameters because they are local variables inside the lambda expression
                userName = refUserName;
                mfaCodeRequired = outMfaCodeRequired;
                mfaSecret = outMfaSecret;

                if (sessionId.HasValue)
                {
                    if (mfaCodeRequired)
                    {
                        // Without an MFA secret the dialog asks for a code; with one it starts at
                        // the step that finalizes MFA setup.
                        initialLoginDialogStep = mfaSecret == null ? LoginDialog.Step.MfaCode : LoginDialog.Step.FinalizeMfa;
                    }
                    else
                    {
                        autoLoginSuccess = true;
                    }

                    return new ServerConnection(serverName, sessionId.Value, userName, false, Authentication.AuthenticationMethod.Standard, null)
                    {
                        RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback()
                    };
                }
            }
            catch (Exception ex)
            {
                // Authentication errors are logged rather than shown, because the login dialog is
                // displayed next.
                Logger.Exception("Login with stored credentials failed, fallback using login dialog.", ex);
            }
        }

        return null;
    }

    /// <summary>
    /// Looks for the configuration program next to the launcher; returns null when no launcher path
    /// was given or the file does not exist.
    /// </summary>
    private static string? GetServerConfigExecutablePath()
    {
        if (LauncherExecutablePath != null)
        {
            string fullName = Path.Combine(Path.GetDirectoryName(LauncherExecutablePath)!, "ZaldeLioConfig.exe");
            if (File.Exists(fullName))
            {
                return fullName;
            }
        }

        return null;
    }

    private static void RpcClientDisconnected(object? sender, EventArgs e)
    {
        // Runs when the connection raises Disconnected; the window is hidden again by the
        // Reconnected handler below.
        ConnectionLostForm.DoShow();
    }

    private static void RpcClientReconnected(object? sender, EventArgs e)
    {
        ConnectionLostForm.DoHide();
    }
}
