/*
 * Date interval units with XML names; None is -1, so Day through Year occupy 0 to 3.
 */
namespace RalviRio.Common.Types;

public enum DateInterval
{
    [XmlValue("none")]
    None = -1,

    [XmlValue("day")]
    Day = 0,

    [XmlValue("week")]
    Week = 1,

    [XmlValue("month")]
    Month = 2,

    [XmlValue("year")]
    Year = 3
}
#nullable restore
