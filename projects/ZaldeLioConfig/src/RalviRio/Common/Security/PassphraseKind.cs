/*
 * Passphrase kinds, written to JSON by name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalviRio.Common.Security
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PassphraseKind
    {
        Untyped = 0,
        ProductKey = 1
    }
}
