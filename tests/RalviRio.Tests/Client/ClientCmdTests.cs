using System.Diagnostics;
using System.IO;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client program's command line (RalviRio.exe cmd) against the server behind its licence check: help lists the
    /// commands, user-list the users. The command line refuses the default password, so the administrator gets another
    /// one first (through the client's own connection).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ClientCmdTests
    {
        [Fact]
        public void HelpAndUserListRunAgainstTheServer()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            {
                using (var connection = server.ConnectAsAdministrator())
                    connection.Intf.UserSetPassword("admin", "Cmd-Test-Passw0rd!");

                string help = RunCmd(server, "help", out int helpExitCode);
                Assert.Equal(0, helpExitCode);
                Assert.Contains("user-list", help);

                string users = RunCmd(server, "user-list", out int usersExitCode);
                Assert.Equal(0, usersExitCode);
                Assert.Contains("admin", users);
            }
        }

        static string RunCmd(RpcServerBehindLicenceCheck server, string command, out int exitCode)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(ServerConnection).Assembly.Location), "RalviRio.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" cmd --nologo --h=" + server.HostAndPort + " --u=admin --p=Cmd-Test-Passw0rd! --pkv3=" + server.Certificate.Thumbprint + " -c " + command)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                return output;
            }
        }
    }
}
