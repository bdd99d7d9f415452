/*
 * The server's start: sets up the store classes and the file-group types, runs the service in the
 * console until Ctrl+C is pressed or standard input ends, then stops it. A start that fails prints
 * its error and ends with exit code 1.
 */
using System;
using System.Threading;
using RalviRio.Common;

namespace RalviRio.Server {
    internal static class Program {
        public static int Main(string[] args) {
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
