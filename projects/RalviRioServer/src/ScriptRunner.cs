/*
 * Runs the start and shutdown scripts beside the server (ZaldeLioStartup/ZaldeLioShutdown): when the
 * script file exists it is run through the command interpreter and waited for; a script that is
 * missing is skipped. A script that fails or cannot be run is logged and does not stop the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using RalviRio.Common;

internal static class ScriptRunner
{
    public static void MaybeRunScript(string scriptPath)
    {
        if (!File.Exists(scriptPath))
        {
            return;
        }

        try
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                startInfo.FileName = "cmd.exe";
                startInfo.Arguments = "/c \"" + scriptPath + "\"";
            }
            else
            {
                startInfo.FileName = "/bin/sh";
                startInfo.Arguments = "\"" + scriptPath + "\"";
            }
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = Path.GetDirectoryName(scriptPath);

            Logger.Info("Running script " + scriptPath);
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Logger.Info("Script " + scriptPath + " ended with exit code " + process.ExitCode);
            }
        }
        catch (Exception ex)
        {
            Logger.Exception("ScriptRunner.MaybeRunScript", ex);
        }
    }
}
