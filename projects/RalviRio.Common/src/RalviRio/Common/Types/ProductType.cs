/*
 * Byte-sized product kinds; Unknown is 3, so the default value 0 means Server.
 */
namespace RalviRio.Common.Types;

public enum ProductType : byte
{
    Unknown = 3,
    Server = 0,
    ServiceProviderEdition = 1,
    Home = 2,
    WebClient = 4,
    StandardEdition = Server,
    RalviRioEssentials = Server
}
#nullable restore
