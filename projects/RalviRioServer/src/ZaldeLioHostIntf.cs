/*
 * Converts the host's raw command-line string into an argument array and passes everything after
 * the first element to Program.Main, returning its exit code. Any exception is logged and written
 * to the event log, and 1 is returned instead.
 */
using System;
using RalviRio.Common;
using RalviRio.Server;

/// <summary>
/// Implements the actual RalviRio service startup, shutdown and registration.
/// Like the other interfaces, this class MUST NOT be put into a namespace.
/// </summary>
public static class ZaldeLioHostIntf
{
    public static int EntryPoint(string commandLine)
    {
        try
        {
            string[] args = NativeMethods.CommandLineToArgvW(commandLine);

            // skip first arg, application filename
            string[] tmp;

            // With zero or one argument, Main receives an empty array, never null.
            if (args.Length > 1)
            {
                tmp = new string[args.Length - 1];
                Array.Copy(args, 1, tmp, 0, args.Length - 1);
            }
            else
            {
                tmp = new string[0];
            }

            return Program.Main(tmp);
        }
        catch (Exception ex)
        {
            Logger.Exception("ZaldeLioHostIntf.EntryPoint", ex);
            EventLogWriter.Error(ExceptionFormatter.FormatExceptionInfo(ex));

            return 1;
        }
    }
}
