/*
 * Lists date-range choices, each tagged with a camelCase ValueLabel string. NotSpecified is zero,
 * so a default value means no range is chosen.
 */
namespace RalviRio.Common.Types
{
    internal enum DateRangeType
    {
        [ValueLabel("notSpecified")]
        NotSpecified = 0,
        [ValueLabel("custom")]
        Custom = 1,
        /// <summary>
        /// Members 2 to 9 form today/yesterday and this/last pairs for week, month and year.
        /// </summary>
        [ValueLabel("today")]
        Today = 2,
        [ValueLabel("yesterday")]
        Yesterday = 3,
        [ValueLabel("thisWeek")]
        ThisWeek = 4,
        [ValueLabel("lastWeek")]
        LastWeek = 5,
        [ValueLabel("thisMonth")]
        ThisMonth = 6,
        [ValueLabel("lastMonth")]
        LastMonth = 7,
        [ValueLabel("thisYear")]
        ThisYear = 8,
        [ValueLabel("lastYear")]
        LastYear = 9,
        /// <summary>
        /// The last four members split by range versus date and by older-than versus
        /// not-older-than.
        /// </summary>
        [ValueLabel("olderThanRange")]
        OlderThanRange = 10,
        [ValueLabel("notOlderThanRange")]
        NotOlderThanRange = 11,
        [ValueLabel("olderThanDate")]
        OlderThanDate = 12,
        [ValueLabel("notOlderThanDate")]
        NotOlderThanDate = 13
    }
}
