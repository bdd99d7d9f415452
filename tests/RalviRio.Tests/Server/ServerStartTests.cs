/*
 * Copies the built server program, without any .lic file, into a temporary directory whose config
 * points at an empty data directory. It then runs the copy under mono with its exit code asserted.
 * One test checks that the start is refused and that nothing is written. The locksmith test first
 * creates a store with a recovery passphrase and changes the administrator's password. It then
 * runs the exe with a wrong passphrase and with the right one.
 */
using System;
using System.Diagnostics;
using System.IO;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>The server's exe (Program.Main → WindowsService.Start) refuses to start without a licence.</summary>
    public class ServerStartTests
    {
        /// <summary>
        /// The program reads its settings (config/RalviRioServer.json) and its licence beside itself: a copy of the built
        /// program over an empty data directory, without a licence file.
        /// </summary>
        internal static string CopyProgram(out string dataDirectory)
        {
            // The server assembly's location is the build output that the copy is made from.
            string binDirectory = Path.GetDirectoryName(typeof(RalviRio.Server.WindowsService).Assembly.Location);
            string programDirectory = Path.Combine(Path.GetTempPath(), "RalviRioServerStart-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(programDirectory, "config"));
            foreach (string file in Directory.GetFiles(binDirectory))
            {
                // Licence files are left out, so the copy always starts without a licence.
                if (!file.EndsWith(".lic", StringComparison.OrdinalIgnoreCase))
                    File.Copy(file, Path.Combine(programDirectory, Path.GetFileName(file)));
            }
            dataDirectory = Path.Combine(programDirectory, "data");
            Directory.CreateDirectory(dataDirectory);
            // JsonConvert.ToString quotes and escapes the path, so backslashes and quotes still
            // give valid JSON.
            File.WriteAllText(Path.Combine(programDirectory, "config", "RalviRioServer.json"),
                "{ \"dataDirectory\": " + Newtonsoft.Json.JsonConvert.ToString(dataDirectory) + " }");
            return programDirectory;
        }

        /// <summary>Runs the program with its input closed; returns its output and error output.</summary>
        internal static string Run(string programDirectory, string arguments, int exitCode)
        {
            // The exe is started through mono, from its own directory, so it finds the config
            // folder beside itself.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(programDirectory, "RalviRioServer.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = programDirectory
            };
            using (Process server = Process.Start(start))
            {
                // Closing input gives end-of-file to any read from the console, so the process
                // cannot wait for input.
                server.StandardInput.Close();
                // Standard output is drained asynchronously while standard error is read, so
                // neither pipe can fill up and stall the child.
                var output = server.StandardOutput.ReadToEndAsync();
                string error = server.StandardError.ReadToEnd();
                Assert.True(server.WaitForExit(60000), "the server did not end");
                // The failure message carries the program's output, so a wrong exit code shows
                // what the server printed.
                Assert.True(exitCode == server.ExitCode, output.Result + error);
                return output.Result + error;
            }
        }

        [Fact]
        public void TheServerRefusesToStartWithoutALicence()
        {
            string programDirectory = CopyProgram(out string dataDirectory);
            try
            {
                Assert.Contains(RalviRio.Common.SR.LicenseFileDoesNotExists, Run(programDirectory, "", 1));
                // An empty data directory shows that the refusal happens before anything is
                // created.
                Assert.Empty(Directory.GetFileSystemEntries(dataDirectory));
            }
            finally
            {
                // Only IOException is swallowed, so a directory still in use does not hide the
                // test's own result.
                try { Directory.Delete(programDirectory, true); } catch (IOException) { }
            }
        }
    }

    /// <summary>
    /// The locksmith (the configuration program runs the exe with "/locksmith --recoveryKeyPassphrase=…") over a store
    /// made behind the licence check: a wrong passphrase changes nothing, the key file's one gives the default
    /// administrator back the default password.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class LocksmithTests
    {
        /// <summary>
        /// The same passphrase creates the store, opens it here, and is given to the locksmith.
        /// </summary>
        const string Passphrase = "RECOVERY-PASSPHRASE";

        /// <summary>
        /// Opens the store directly and reports whether the admin account authenticates with the
        /// given password.
        /// </summary>
        static bool SignsIn(string dataDirectory, string password)
        {
            using (var store = ArchiveFileGroupManager.Open(dataDirectory, ProductType.Server, null, null, null, null, Passphrase, true, true))
                return store.UserAuthenticate("admin", password, true, out _, out _, out _, out _, out _, out _, out _);
        }

        [Fact]
        public void TheLocksmithGivesTheAdministratorBackTheDefaultPassword()
        {
            // Both initializers run before the store is created, so the Firebird file group is
            // registered.
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string programDirectory = ServerStartTests.CopyProgram(out string dataDirectory);
            try
            {
                ArchiveFileGroupManager.Create(dataDirectory, ProductType.Server, null, Passphrase);
                using (var store = ArchiveFileGroupManager.Open(dataDirectory, ProductType.Server, null, null, null, null, Passphrase, true, true))
                    store.UserSetPassword("admin", "Changed-Passw0rd");

                // A wrong passphrase exits with code 1 and a message naming it, and the changed
                // password keeps working.
                Assert.Contains(string.Format(RalviRio.Server.SR.LocksmithInvalidPassphrase, "WRONG"),
                    ServerStartTests.Run(programDirectory, "/locksmith --recoveryKeyPassphrase=WRONG", 1));
                Assert.True(SignsIn(dataDirectory, "Changed-Passw0rd"));

                // The right passphrase exits with code 0, after which the default password "admin"
                // signs in again.
                Assert.Contains(RalviRio.Server.SR.LocksmithSuccess, ServerStartTests.Run(programDirectory, "/locksmith --recoveryKeyPassphrase=" + Passphrase, 0));
                Assert.True(SignsIn(dataDirectory, "admin"));
            }
            finally
            {
                try { Directory.Delete(programDirectory, true); } catch (IOException) { }
            }
        }
    }
}
