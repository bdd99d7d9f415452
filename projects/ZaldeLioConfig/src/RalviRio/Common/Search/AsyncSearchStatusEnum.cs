/*
 * Async search states: Active is zero, and there are three other outcomes.
 */
namespace RalviRio.Common.Search
{
    internal enum AsyncSearchStatusEnum
    {
        Active = 0,
        Finished = 1,
        Cancelled = 2,
        Failed = 3
    }
}
