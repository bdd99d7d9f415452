/*
 * Builds a one-time scheduled-task trigger. The date and the hour and minute of runDateTime go
 * into the trigger data, and the trigger type is set to run once.
 */
using System;

/// <devdoc>
///     OnceTrigger
///       Creates a trigger that will run the task once a single time.
/// </devdoc>
internal sealed class OnceTrigger : Trigger
{
    /// <devdoc>
    ///     Allocates the OnceTrigger object with the running time information that is provided 
    ///     by the methods.
    /// </devdoc>
    public OnceTrigger(DateTime runDateTime) : base()
    {
        this.taskTrigger.BeginYear = (ushort)runDateTime.Year;
        this.taskTrigger.BeginMonth = (ushort)runDateTime.Month;
        this.taskTrigger.BeginDay = (ushort)runDateTime.Day;
        // Seconds and smaller parts of runDateTime are dropped, because only the hour and minute
        // are passed.
        base.SetStartTime((ushort)runDateTime.Hour, (ushort)runDateTime.Minute);
        this.taskTrigger.Type = TaskTriggerType.TIME_TRIGGER_ONCE;
    }

    internal OnceTrigger(ITaskTrigger iTrigger) : base(iTrigger) { }
}
