using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>The server's exe (Program.Main → WindowsService.Start) refuses to start without a licence.</summary>
    public class ServerStartTests
    {
        [Fact]
        public void TheServerRefusesToStartWithoutALicence()
        {
            string binDirectory = Path.GetDirectoryName(typeof(RalviRio.Server.WindowsService).Assembly.Location);
            string programDirectory = Path.Combine(Path.GetTempPath(), "RalviRioServerStart-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The program reads its settings (config/RalviRioServer.json) and its licence beside itself: a copy of
                // the built program over an empty data directory, without a licence file.
                Directory.CreateDirectory(Path.Combine(programDirectory, "config"));
                foreach (string file in Directory.GetFiles(binDirectory))
                {
                    if (!file.EndsWith(".lic", StringComparison.OrdinalIgnoreCase))
                        File.Copy(file, Path.Combine(programDirectory, Path.GetFileName(file)));
                }
                string dataDirectory = Path.Combine(programDirectory, "data");
                Directory.CreateDirectory(dataDirectory);
                File.WriteAllText(Path.Combine(programDirectory, "config", "RalviRioServer.json"),
                    "{ \"dataDirectory\": " + Newtonsoft.Json.JsonConvert.ToString(dataDirectory) + " }");

                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(programDirectory, "RalviRioServer.exe") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = programDirectory
                };
                using (Process server = Process.Start(start))
                {
                    server.StandardInput.Close();
                    string error = server.StandardError.ReadToEnd();
                    Assert.True(server.WaitForExit(60000), "the server did not end");
                    Assert.Equal(1, server.ExitCode);
                    Assert.Contains(RalviRio.Common.SR.LicenseFileDoesNotExists, error);
                    Assert.Empty(Directory.GetFileSystemEntries(dataDirectory));
                }
            }
            finally
            {
                try { Directory.Delete(programDirectory, true); } catch (IOException) { }
            }
        }
    }
}
