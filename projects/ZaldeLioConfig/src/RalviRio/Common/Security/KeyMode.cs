/*
 * Key protection modes. StringEnumConverter writes them to JSON by member name, not by number, so
 * renaming a member changes the stored text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalviRio.Common.Security
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum KeyMode
    {
        None = 0,
        Unprotected = 1,
        DPAPI = 2,
        Password = 3,
        Passphrase = 4,
        MasterKey = 5
    }
}
