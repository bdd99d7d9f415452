/*
 * Key protection modes and passphrase kinds; Json.NET's StringEnumConverter writes both as member
 * names rather than integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalviRio.Common.Security;

[JsonConverter(typeof(StringEnumConverter))]
public enum KeyMode
{
    None,
    Unprotected,
    DPAPI,
    Password,
    Passphrase,
    MasterKey
}

[JsonConverter(typeof(StringEnumConverter))]
public enum PassphraseKind
{
    Untyped,
    ProductKey = 1,
}
#nullable restore
