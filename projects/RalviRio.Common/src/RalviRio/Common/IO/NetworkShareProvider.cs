/*
 * One network share the server connects at its start (ServerConfiguration.NetworkShares,
 * NetworkShareManager): the share's path and the account it is connected with; the password is kept
 * encrypted with the machine's DPAPI key.
 */
namespace RalviRio.Common.IO
{
    public sealed class NetworkShareProvider
    {
        public string SharePath { get; set; }

        public string UserName { get; set; }

        public byte[] Password { get; set; }
    }
}
