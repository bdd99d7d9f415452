/*
 * Builds a weekly scheduled-task trigger that fires at a given hour and minute on the chosen
 * weekdays every WeeksInterval weeks, with the values kept in the weekly part of the trigger data.
 * The three-argument constructor uses an interval of 1, and the setters call SyncTrigger after
 * updating the data.
 */
using System;

/// <devdoc>
///     WeeklyTrigger
///       Creates a trigger that will run weekly, from a given time.
///       
///       Task triggered by this trigger will run each week, on the days of the week specified by the daysOfTheWeek parameter. 
/// </devdoc>
internal sealed class WeeklyTrigger : Trigger
{
    /// <devdoc>
    ///     Allocates the trigger object with the running time information that is provided by the methods.
    /// </devdoc>
    public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek daysOfTheWeek, short weeksInterval) : base()
    {
        base.SetStartTime((ushort)hour, (ushort)minutes);
        this.taskTrigger.Type = TaskTriggerType.TIME_TRIGGER_WEEKLY;
        this.taskTrigger.Data.weekly.WeeksInterval = (ushort)weeksInterval;
        // The flags value is cast through short to ushort, so its bits are stored unchanged and
        // several OR'd days set several bits in the mask.
        this.taskTrigger.Data.weekly.DaysOfTheWeek = (ushort)(short)daysOfTheWeek;
    }

    public WeeklyTrigger(short hour, short minutes, DaysOfTheWeek daysOfTheWeek) : this(hour, minutes, daysOfTheWeek, 1)
    {
    }

    internal WeeklyTrigger(ITaskTrigger iTrigger) : base(iTrigger) { }

    /// <devdoc>
    ///     Specifies the interval between the weeks in the task schedule.
    ///       A value of 1 indicates every week,
    ///       a value of 2 indicates every other week etc...
    /// </devdoc>
    public short WeeksInterval 
    {
        get    
        {
            return (short)this.taskTrigger.Data.weekly.WeeksInterval;
        }
        set 
        {
            // As in the constructor, a negative short wraps on the ushort cast.
            this.taskTrigger.Data.weekly.WeeksInterval = (ushort)value;
            this.SyncTrigger();
        }
    }

    /// <devdoc>
    ///     Specifies which of the week days the task should be run.
    ///       For more than a single day this filter is flags based and the
    ///       days should be OR'd together.
    /// </devdoc>            
    public DaysOfTheWeek WeekDays 
    {
        get 
        {
            // Reading reverses the cast and turns the stored mask back into the flags enum without
            // checking for undefined bits.
            return (DaysOfTheWeek)(short)this.taskTrigger.Data.weekly.DaysOfTheWeek;
        }
        set 
        {
            this.taskTrigger.Data.weekly.DaysOfTheWeek = (ushort)(short)value;
            this.SyncTrigger();
        }
    }
}
