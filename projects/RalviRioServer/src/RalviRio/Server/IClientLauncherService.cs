/*
 * What the client launcher asks of the server over the RPC listener (TcpServer): Connect checks the
 * launcher's version and names the current client package; Download hands out that package.
 */
using System.IO;

namespace RalviRio.Server {
    internal interface IClientLauncherService {
        string Connect(string clientLauncherVersion);

        Stream Download(string clientUniqueID);
    }
}
