/*
 * Repeat intervals with ValueLabel strings. None is -1, so the zero default is Day, not None.
 */
namespace RalviRio.Common.Types
{
    internal enum DateInterval
    {
        [ValueLabel("none")]
        None = -1,
        [ValueLabel("day")]
        Day = 0,
        [ValueLabel("week")]
        Week = 1,
        [ValueLabel("month")]
        Month = 2,
        [ValueLabel("year")]
        Year = 3
    }
}
