/*
 * Runs a single command-line command against a server. It first sets up the product environment
 * and, if `o` is given, sends console output to a UTF-8 file. It then prints a banner and
 * initializes the runtime, connectors and client before logging on. The resulting ServerConnection
 * becomes ClientContext.Current, and the command named after `/c` runs with the arguments that
 * follow it. Any failure from reading credentials through the command sets ExitCode to 1 and is
 * printed in red instead of propagating. On the way out the session is logged out and the log file
 * is closed. ReadCredentialsFromArgs takes the user name and password either from a
 * credential-store entry or from the `u` and `p` arguments.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using RalviRio.Common.Types;
using RalviRio.Core;

namespace RalviRio.Client.Cmd {

	public static class Program {

		/// <summary>
		/// Results in process exit with this exit code.
		/// </summary>
		public static volatile int ExitCode;

		/// <summary>
		/// Command line entry point.
		/// </summary>
		public static int Main_(string[] args_) {
			ProductInfo.Environment = MSEnv.Environment_.BriteTec;
			ProductInfo.ProductType = ProductType.Unknown;
			ProductInfo.MaybeLoadClientBranding();
			EnvironmentBootstrap.Initialize_NoCloudServer();

			ProductInfo.Environment = MSEnv.Environment_.BriteTec;
			var args = new CommandArguments(args_);

			StreamWriter logStreamWriter = null;
			try {
				// The `o` value is a file path whose placeholders use local time: `{DATE}` becomes
				// eight digits (yyyyMMdd) and `{TIME}` becomes six (HHmmss), so `run_{DATE}.log`
				// gets the day's digits in place of the placeholder.
				var outputPath = args["o"];
				if (outputPath != null) {
					// allow {DATE} and {TIME} placeholders
					var now = DateTime.Now;
					outputPath = outputPath.Replace("{DATE}", now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
					outputPath = outputPath.Replace("{TIME}", now.ToString("HHmmss", CultureInfo.InvariantCulture));
					// actually redirect output
					try {
						// Passing false overwrites an existing file. If the file cannot be opened,
						// only a warning is written, and output stays on the console.
						logStreamWriter = new StreamWriter(outputPath, false, Encoding.UTF8);
						logStreamWriter.AutoFlush = true; // otherwise last message before crashing may get written to console, not to log file
						Console.SetOut(logStreamWriter);
					} catch {
						Console.WriteLine("WARNING: Unable to set console output.");
					}
				}

				var showSplashScreen = !args.ArgumentSpecified("nologo");
				if (showSplashScreen) {
					Console.WriteLine(String.Format(@"
*******************************************************************

      RalviRio Command Line Client

      Version {0}

*******************************************************************
", MSEnv.AppVersion));
				}

				// Exceptions from these initializers are outside the inner catch. They leave Main_
				// after the finally block closes the log writer, so ExitCode is not set for them.
				RuntimeInitializer.Initialize();

				ConnectorBootstrap.Initialize(null);
				ClientStartup.Initialize();

				try {
					var host = args["h"];
					var instanceId = args["pkv3"];
					string username, password;
					ReadCredentialsFromArgs(args, out username, out password);

					var clientSettings = ClientSettings.CreateFromRegistry();
					// A server name stored in the registry settings wins over the `h` argument.
					// `h` is used only when the settings give null.
					host = clientSettings.ServerName ?? host;
					if (clientSettings.Language == "(System)") {
						CultureSetup.InitializeCulture(Thread.CurrentThread.CurrentUICulture.Name);
					} else {
						CultureSetup.InitializeCulture(clientSettings.Language);
					}

					var authMethod = Authentication.AuthenticationMethod.Standard;
					// Under Windows authentication, the credentials from the arguments are
					// dropped. WindowsAuthentication can fill in username through its ref
					// parameter.
					if (clientSettings.Auth == ServiceMode.Windows) {
						password = null;
						username = null;
						authMethod = Authentication.AuthenticationMethod.Windows;
					}
					CertificateHelper2.InitializeNonInteractive(clientSettings, instanceId);

					// Establish connection to server
					MSBinaryString authToken;
					if (authMethod == Authentication.AuthenticationMethod.Windows) {
						authToken = ServerConnection.WindowsAuthentication(host, ref username);
					} else {
						authToken = ServerConnection.PasswordAuthentication(host, ref username, password, true, null, out bool _, out string _);
					}
					var productInstance = new ServerConnection(host, authToken, username, false, authMethod, null);
					// If setting the certificate callback or authenticating fails, the connection
					// is disposed before rethrowing. The outer catch then reports the error.
					try {
						productInstance.RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback();
						productInstance.AuthenticateAndInitialize();
						ProductInfo.ProductType = productInstance.ServerEnvironmentInfo.ProductType;
					} catch {
						DisposeHelper.DisposeAndNull(ref productInstance);
						throw;
					}

					// This compares the password as given. Under Windows authentication the
					// password is null, so this refusal cannot trigger there.
					if (username == "admin" &&
						 password == "admin" &&
						 productInstance.Intf.SessionGetUserIsAdmin())
					{
						throw new NotSupportedException("The default admin password is not allowed. Please change the password through the GUI first.");
					}

					productInstance.RetryTimeout = 60;
					ClientContext.Current = productInstance;
					// UniqueID is a delegate, so `msuid` is read from whatever connection is
					// current each time it is called, not once here.
					ProductInfo.UniqueID = () => ClientContext.Current.GlobalProperties.ReadString("msuid");

					// Run the command that was specified
					var ranCommand = false;

					// This scans the raw args_ and stops one short of the end, so `/c` needs a
					// following command name. Only the first `/c` is used. Example: args_ =
					// {"-h","srv","/c","list","x"} gives i=2, command "list", and commandArgs of
					// length 5-2-2=1, which is {"x"}.
					for (int i = 0; i < args_.Length - 1; ++i) {
						var arg = args_[i];
						if (arg == "/c" || arg == "-c" || arg == "--c") {
							var command = args_[i + 1];
							var commandArgs = new string[args_.Length - i - 2];
							if (commandArgs.Length > 0) {
								Array.Copy(args_, i + 2, commandArgs, 0, commandArgs.Length);
							}
							var commandMethod = CommandRegistry.GetCommand(command);
							commandMethod(new ConsoleSession(false), new CommandArguments(commandArgs));
							ranCommand = true;
							break;
						}
					}

					// This is reached when `/c` is missing or is the last argument. It goes
					// through the catch below, so the exit code is 1.
					if (!ranCommand) {
						throw new Exception("No command has been specified.");
					}
				} catch (Exception ex) {
					ExitCode = 1;
					Logger.Exception(ex);
					Console.ForegroundColor = ConsoleColor.Red;
					Console.WriteLine("ERROR: " + ExceptionHelper.Format(ex));
					Console.ResetColor();
					Console.WriteLine();
				}

				// When a debugger is attached, this waits for Enter so the console output can be
				// read before the process ends.
				if (Debugger.IsAttached) {
					Console.ReadLine();
				}
				try {
					// Current is null when no connection was ever set. Logout failures are ignored
					// so they cannot change the exit code.
					ClientContext.Current?.Intf.SessionLogout();
				} catch { }
				return ExitCode;
			} finally {
				// Runs on every exit path, including the initializer exceptions that escape, so
				// the log file is always closed.
				logStreamWriter?.Dispose();
			}
		}

		/// <summary>
		/// A credential-store identifier takes precedence over `u` and `p`. The text before the
		/// last '@' is the user name, so "a@b@host" yields "a@b". An '@' that is missing or at
		/// position 0 is rejected. The password is read under CmdLineKey + "_" + the whole
		/// identifier.
		/// </summary>
		static void ReadCredentialsFromArgs(CommandArguments args, out string username, out string password) {
			var storeIdentifier = args[CommandArguments.WindowsCredentialStoreIdentifier];
			if (storeIdentifier != null) {
				var regRoot = new CredentialStore(CredentialStore.LicenseEdition.Enterprise);
				var atPos = storeIdentifier.LastIndexOf('@');
				if (atPos <= 0) {
					throw new ArgumentException("Invalid format of parameter '" + CommandArguments.WindowsCredentialStoreIdentifier + "'", nameof(args));
				}
				username = storeIdentifier.Substring(0, atPos);
				password = regRoot[CredentialStore.CmdLineKey + "_" + storeIdentifier, true];
			} else {
				username = args["u"];
				password = args["p"];
			}
		}

	}
}
