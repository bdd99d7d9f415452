/*
 * States of a file group, each stored under a camel-case XML name.
 */
namespace RalviRio.Common.Types;

public enum FileGroupState
{
    [XmlValue("disabled")]
    Disabled = 0,

    [XmlValue("writeProtected")]
    WriteProtected = 1,

    [XmlValue("normal")]
    Normal = 2,

    [XmlValue("current")]
    Current = 3
}
#nullable restore
