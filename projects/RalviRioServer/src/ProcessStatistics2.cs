/*
 * Keeps process-wide counters that any thread can add to and read, using Interlocked so 64-bit
 * updates and reads stay atomic even on 32-bit runtimes. The process ID is a new GUID string
 * created once when the type is initialized, so it differs for each run of the process.
 */
using System.Threading;

internal static class ProcessStatistics2
{
    public static void IncrementRemoteProcedureCalls(long value)
    {
        Interlocked.Add(ref _totalRemoteProcedureCalls, value);
    }

    public static void IncrementMessagesChecked(long value)
    {
        Interlocked.Add(ref _totalMessagesChecked, value);
    }

    public static void IncrementMessagesArchived(long value)
    {
        Interlocked.Add(ref _totalMessagesArchived, value);
    }

    public static string GetProcessUniqueID()
    {
        return _processUniqueID;
    }

    public static long GetTotalRemoteProcedureCalls()
    {
        return Interlocked.Read(ref _totalRemoteProcedureCalls);
    }

    public static long GetTotalMessagesChecked()
    {
        return Interlocked.Read(ref _totalMessagesChecked);
    }

    public static long GetTotalMessagesArchived()
    {
        return Interlocked.Read(ref _totalMessagesArchived);
    }

    private static string _processUniqueID = System.Guid.NewGuid().ToString();
    private static long _totalRemoteProcedureCalls = 0;
    private static long _totalMessagesChecked = 0;
    private static long _totalMessagesArchived = 0;
}
