/*
 * The server's start: sets up the store classes and the file-group types, runs the service in the
 * console until Ctrl+C is pressed or standard input ends, then stops it. A start that fails prints
 * its error and ends with exit code 1. "/locksmith --recoveryKeyPassphrase=…" (the configuration program's
 * locksmith) checks the recovery passphrase against the key file and gives the default administrator back
 * the default password, which the client's login makes the user change. With --build-web-dat it only builds
 * the web resource containers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using RalviRio.Common;
using RalviRio.Common.Types;

namespace RalviRio.Server {
    internal static class Program {
        public static int Main(string[] args) {
            // the build makes the web resource containers beside the program (Debug builds)
            if (args.Length == 1 && args[0] == "--build-web-dat") {
                WebDatBuilder.RebuildRalviRioWebDat();
                return 0;
            }

            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            SqlServerFileGroupRegistration.Initialize();
            PostgreSqlFileGroupRegistration.Initialize();

            if (args.Length > 0 && string.Equals(args[0], "/locksmith", StringComparison.OrdinalIgnoreCase)) {
                return Locksmith(args);
            }

            WindowsService2 service = new WindowsService();

            try {
                service.Start();
            } catch (Exception ex) {
                Console.Error.WriteLine(ExceptionFormatter.Format(ex));
                return 1;
            }

            Console.WriteLine(service.DisplayName + " is running. Press Ctrl+C or end the input to stop.");

            using (ManualResetEvent stopRequested = new ManualResetEvent(false)) {
                Console.CancelKeyPress += (sender, e) => {
                    e.Cancel = true;
                    stopRequested.Set();
                };

                Thread inputWatcher = new Thread(() => {
                    while (Console.In.ReadLine() != null) {
                    }
                    stopRequested.Set();
                });
                inputWatcher.IsBackground = true;
                inputWatcher.Start();

                stopRequested.WaitOne();
            }

            service.Stop();
            return 0;
        }

        static int Locksmith(string[] args) {
            const string option = "--recoveryKeyPassphrase=";
            string passphrase = args.Where(a => a.StartsWith(option, StringComparison.OrdinalIgnoreCase)).Select(a => a.Substring(option.Length)).FirstOrDefault();
            string dataDirectory = ServerConfiguration.Instance.DataDirectory;
            try {
                KeyManager keyManager = KeyManager.FromKeyFile(Path.Combine(dataDirectory, ArchiveFileGroupManager.DatabaseFileName));
                if (string.IsNullOrEmpty(passphrase) || !keyManager.IsCorrectPassphrase(passphrase)) {
                    Console.Error.WriteLine(string.Format(SR.LocksmithInvalidPassphrase, passphrase));
                    return 1;
                }
                using (ArchiveFileGroupManager store = ArchiveFileGroupManager.Open(dataDirectory, ProductType.Server, null, null, null, null, passphrase, true, true)) {
                    store.UserSetPassword("admin", "admin");
                }
            } catch (Exception ex) {
                Console.Error.WriteLine(ExceptionFormatter.Format(ex));
                return 1;
            }
            Console.WriteLine(SR.LocksmithSuccess);
            return 0;
        }
    }
}
