extern alias client;

using RalviRio.Common.Types;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// A profile the client stores on the server (ProfileAdd, then ProfileList) comes back as the same class: the connector
    /// its profile names (CreateConnector's internal name) is found in ConnectorRegistry and makes a profile of the same
    /// class for the stored type (import, batch import, export) — for every profile every registered connector makes for
    /// the administrator signed in to a server behind its licence check.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ConnectorRegistryTests
    {
        [Fact]
        public void EveryRegisteredConnectorsProfileIsReadBackAsTheSameClass()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            {
                using (var connection = server.ConnectAsAdministrator())
                {
                    string userName = connection.UserName;
                    var host = new client::RpcProfileAdapter(connection);
                    int profiles = 0;
                    foreach (client::Connector connector in client::ConnectorRegistry.List)
                    {
                        foreach (char type in new[] { 'I', 'B', 'E' })
                        {
                            client::Profile2 profile = connector.CreateProfile(host, type);
                            if (profile == null)
                                continue;
                            profile.Owner = userName;
                            profile.Name = connector.GetInternalName() + " " + type;
                            ProfileInfo info = profile.ToProfileInfo();
                            string name = info.Name;
                            long id = connection.Intf.ProfileAdd(info.Owner, info.Type, info.Connector, ref name, info.Properties, info.ServerSideExecution);
                            ProfileInfo stored = connection.Intf.ProfileList(userName, type).FindByProfileID(id, true);
                            client::Profile2 readBack = client::Profile2.FromProfileInfo(host, stored);
                            Assert.True(profile.GetType() == readBack.GetType(),
                                connector.GetInternalName() + " " + type + ": " + profile.GetType().Name + " read back as " + readBack.GetType().Name);
                            profiles++;
                        }
                    }
                    Assert.True(profiles > 27, profiles.ToString());
                }
            }
        }
    }
}
