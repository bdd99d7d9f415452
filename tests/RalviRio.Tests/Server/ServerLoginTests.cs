extern alias server;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using RalviRio.Common.Types;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// Behind the licence check: what WindowsService.Start builds after it (the archive service over a fresh data
    /// directory, the RPC listener on localhost, the store opened), then the default administrator logs in through the
    /// listener and lists the users, as the client does.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ServerLoginTests
    {
        [Fact]
        public void TheDefaultAdministratorLogsInThroughTheRpcListenerAndListsTheUsers()
        {
            using (var server = new RalviRio.Tests.Client.RpcServerBehindLicenceCheck())
            {
                using (var client = new TcpClient("127.0.0.1", server.LocalPort))
                using (var stream = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true))
                {
                    stream.AuthenticateAsClient("localhost");
                    var reader = new BinaryReader(stream);
                    var writer = new BinaryWriter(stream);

                    // A wrong password gets no session; the connection stays usable.
                    Assert.Null(Login(reader, writer, "admin", "wrong", out _));
                    MSBinaryString sessionID = Login(reader, writer, "admin", "admin", out bool secondFactorRequired).Value;
                    Assert.False(secondFactorRequired);

                    server::SessionContext session = new server::ApiServiceAdapter((method, request) =>
                    {
                        writer.Write(MsrpcOpCodes.FastRpc);
                        ApiSerializer.Write(writer, sessionID);
                        ApiSerializer.Write(writer, method);
                        ApiSerializer.Write(writer, ((MemoryStream)request).ToArray());
                        writer.Flush();
                        Assert.Equal((byte)MsrpcStatus.OK, reader.ReadByte());
                        return new MemoryStream(ApiSerializer.Read<byte[]>(reader));
                    });
                    UserList users = session.UserList(false, false);
                    Assert.Contains(users, u => u.UserName == "admin");
                }
            }
        }

        /// <summary>FastRpcLogin as the client sends it; the session, or null when the log-in failed.</summary>
        static MSBinaryString? Login(BinaryReader reader, BinaryWriter writer, string userName, string password, out bool secondFactorRequired)
        {
            writer.Write(MsrpcOpCodes.FastRpcLogin);
            foreach (string value in new[] { userName, password, "en-US", "en-US", "RalviRio.Tests", Environment.MachineName, null })
                ApiSerializer.Write(writer, value);
            writer.Flush();
            ApiSerializer.ThrowIfError(reader);
            MSBinaryString? sessionID = ApiSerializer.Read<MSBinaryString?>(reader);
            Assert.Equal(userName, ApiSerializer.Read<string>(reader));
            secondFactorRequired = ApiSerializer.Read<bool>(reader);
            ApiSerializer.Read<string>(reader);
            return sessionID;
        }
    }
}
