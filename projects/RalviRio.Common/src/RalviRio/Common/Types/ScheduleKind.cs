/*
 * How a job's schedule recurs (JobSchedule.Kind): the server's name of the kinds the client calls
 * ScheduleType, in the same order so both read the same number.
 */
namespace RalviRio.Common.Types
{
    public enum ScheduleKind
    {
        Unknown,
        Interval,
        Once,
        Daily,
        Weekly,
        Monthly
    }
}
