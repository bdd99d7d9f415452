/*
 * Severity of a message shown to the user, with XML names.
 */
namespace RalviRio.Common.Types;

public enum UserMessageType
{
    [XmlValue("information")]
    Information = 0,

    [XmlValue("warning")]
    Warning = 1,

    [XmlValue("error")]
    Error = 2
}
#nullable restore
