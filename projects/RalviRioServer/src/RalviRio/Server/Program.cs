/*
 * The server's start: sets up the store classes and the file-group types, runs the service in the
 * console until Ctrl+C is pressed or standard input ends, then stops it. A start that fails prints
 * its error and ends with exit code 1. With --build-web-dat it only builds the web resource containers.
 */
using System;
using System.Threading;
using RalviRio.Common;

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
    }
}
