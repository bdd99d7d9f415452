/*
 * Carries the WorkerResult to Completing and Completed handlers; the result cannot be replaced.
 */
using System;

public sealed class CompletedEventArgs : EventArgs
{
    private WorkerResult result;

    public CompletedEventArgs(WorkerResult result)
    {
        this.result = result;
    }

    public WorkerResult Result
    {
        get { return result; }
    }
}
