/*
 * Date range choices, each tied to an XML name through XmlValue. NotSpecified is 0, Custom is 1,
 * and 2 to 9 are named calendar periods.
 */
namespace RalviRio.Common.Types;

public enum DateRangeType
{
    [XmlValue("notSpecified")]
    NotSpecified = 0,

    [XmlValue("custom")]
    Custom = 1,

    [XmlValue("today")]
    Today = 2,

    [XmlValue("yesterday")]
    Yesterday = 3,

    [XmlValue("thisWeek")]
    ThisWeek = 4,

    [XmlValue("lastWeek")]
    LastWeek = 5,

    [XmlValue("thisMonth")]
    ThisMonth = 6,

    [XmlValue("lastMonth")]
    LastMonth = 7,

    [XmlValue("thisYear")]
    ThisYear = 8,

    [XmlValue("lastYear")]
    LastYear = 9,


    /// <summary>
    /// Values 10 to 13 compare against a range or a single date instead of naming a calendar
    /// period.
    /// </summary>
    [XmlValue("olderThanRange")]
    OlderThanRange = 10,

    [XmlValue("notOlderThanRange")]
    NotOlderThanRange = 11,

    [XmlValue("olderThanDate")]
    OlderThanDate = 12,

    [XmlValue("notOlderThanDate")]
    NotOlderThanDate = 13
}
#nullable restore
