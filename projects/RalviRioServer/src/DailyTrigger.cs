/*
 * Builds a daily scheduled-task trigger that fires at a given hour and minute every DaysInterval
 * days, and the two-argument constructor uses an interval of 1.
 */
using System;

/// <devdoc>
///     DailyTrigger
///       Creates a trigger that will run every i days, from a given time.
///       
///       Task triggered by this trigger will run each nth day.
/// </devdoc>
internal sealed class DailyTrigger : Trigger
{
    /// <devdoc>
    ///     Allocates the DailyTrigger object with the running time information that is 
    ///     provided by the methods.
    /// </devdoc>
    public DailyTrigger(short hour, short minutes, short daysInterval) : base()
    {
        base.SetStartTime((ushort)hour, (ushort)minutes);
        this.taskTrigger.Type = TaskTriggerType.TIME_TRIGGER_DAILY;
        // The short is cast to ushort unchecked, so a negative value wraps; for example, -1
        // becomes 65535.
        this.taskTrigger.Data.daily.DaysInterval = (ushort)daysInterval;
    }

    public DailyTrigger(short hour, short minutes) : this(hour, minutes, 1)
    {
    }

    internal DailyTrigger(ITaskTrigger iTrigger) : base(iTrigger) { }

    /// <devdoc>
    ///     Specifies the interval between the days in the task schedule.
    ///     
    ///     A value of 1 indicates every day,
    ///     a value of 2 indicates every other day etc...
    /// </devdoc>
    public short DaysInterval 
    {
        get
        {
            return (short)this.taskTrigger.Data.daily.DaysInterval;
        }
        set
        {
            this.taskTrigger.Data.daily.DaysInterval = (ushort)value;
            // Each setter change is followed by SyncTrigger, whereas the constructors only fill
            // the trigger data.
            this.SyncTrigger();
        }
    }
}
