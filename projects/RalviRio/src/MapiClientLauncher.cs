/*
 * Starts a separate MAPI client process that matches the installed Outlook's bitness and waits for
 * it to signal a named event. It then connects over a pipe of the same name and wraps the
 * connection in a MapiServiceClient, exposed as Intf. For Click-to-Run Outlook, the client is
 * launched through appvlp.exe, which must exit with code 0. The real client process is then found
 * through the process id that the pipe connection returns. Any failure after launch kills the
 * process that is known. Dispose asks a running client to uninitialize, kills it if that fails,
 * and closes the pipe transport.
 */
using System;
using System.Diagnostics;
using System.Threading;

using RalviRio.Core;

internal sealed class MapiClientLauncher
    : IDisposable
{
    private Process process;
    private IMapiStoreProvider intf;
    private IArchiveTransport rcTransport;

    public MapiClientLauncher()
    {
        // A new GUID makes the name unique for each launch. The name goes to the client after /ipc
        // and is reused later as the pipe name.
        string eventName = "RalviRioMapiClient." + Guid.NewGuid();
        string fileName = GetMapiClientExecutablePath();
        string arguments = "/ipc " + eventName;

        var processClickToRun = false;
        if (OutlookInstallation.IsOutlook2016ClickToRun())
        {
            var outlookPath = OutlookInstallation.GetOutlookExecutablePath();
            // Only an outlook.exe path that ends in \office16\outlook.exe is accepted.
            if (outlookPath == null || !outlookPath.EndsWith(@"\office16\outlook.exe", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("The outlook.exe required to access Outlook 2016 Click-to-Run could not be found.");
            }

            // Keeps the path up to and including the backslash before office16, then appends
            // \client\appvlp.exe.
            var appVlpExe = outlookPath.Substring(0, outlookPath.Length - @"office16\outlook.exe".Length) + @"\client\appvlp.exe";
            if (!System.IO.File.Exists(appVlpExe))
            {
                throw new Exception("The appvlp.exe required to access Outlook 2016 Click-to-Run could not be found.");
            }

            // appvlp.exe receives the quoted client executable path as its first argument,
            // followed by /ipc and the event name.
            arguments = string.Concat('"', fileName, "\" ", arguments);
            fileName = appVlpExe;
            processClickToRun = true;
        }
        else if (OutlookInstallation.IsOutlook2013ClickToRun())
        {
            var outlookPath = OutlookInstallation.GetOutlookExecutablePath();
            if (outlookPath == null || !outlookPath.EndsWith(@"\office15\outlook.exe", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("The outlook.exe required to access Outlook 2013 Click-to-Run could not be found.");
            }

            var appVlpExe = outlookPath.Substring(0, outlookPath.Length - @"office15\outlook.exe".Length) + @"\client\appvlp.exe";
            if (!System.IO.File.Exists(appVlpExe))
            {
                throw new Exception("The appvlp.exe required to access Outlook 2013 Click-to-Run could not be found.");
            }

            arguments = string.Concat('"', fileName, "\" ", arguments);
            fileName = appVlpExe;
            processClickToRun = true;
        }

        // The named event is created before the client starts so that the client can open it and
        // signal it. It is auto-reset and starts unset.
        using (var eventHandle = new EventWaitHandle(false /*initialState*/, EventResetMode.AutoReset, eventName))
        {
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false
            };

            if (processClickToRun)
            {
                // appvlp.exe is run to completion and not kept in process. The client it launches
                // is found later by its pid.
                using (var applicationProcess = Process.Start(startInfo))
                {
                    applicationProcess.WaitForExit();
                    if (applicationProcess.ExitCode != 0)
                    {
                        throw new Exception("The appvlp.exe required to access Outlook Click-to-Run returned exit code " + applicationProcess.ExitCode + ".");
                    }
                }
            }
            else
            {
                process = Process.Start(startInfo);
            }

            // Waits up to 10000 ms for the client's ready signal. In the Click-to-Run case,
            // process is still null at this point, so TerminateStartedProcess does nothing.
            if (!eventHandle.WaitOne(10000, false /*exitContext*/))
            {
                TerminateStartedProcess();
                throw new Exception("Unable to establish connection to MAPI client.");
            }
        }

        try
        {
            // Connect returns the process id of the client at the other end of the pipe.
            rcTransport = new PipeClient(eventName);
            var pid = rcTransport.Connect();

            if (processClickToRun)
            {
                // Only in the Click-to-Run case does process need setting here, because the
                // process started earlier was appvlp.exe.
                process = Process.GetProcessById(pid);
            }

            intf = new MapiServiceClient(rcTransport);
            intf.Initialize();
        }
        catch
        {
            // Kills whatever process is known, then rethrows the original exception.
            TerminateStartedProcess();
            throw;
        }
    }

    /// <summary>
    /// If the client has already exited, only its exit code is logged. Otherwise it is asked to
    /// uninitialize, and if that throws it is killed; errors from killing it are ignored.
    /// </summary>
    public void Dispose()
    {
        if (process == null)
        {
            Logger.Info("MapiClient process was <null>.");
        }
        else
        {
            try
            {
                if (process.HasExited)
                {
                    try
                    {
                        Logger.Info(string.Format("MapiClient exited with exit code {0}", process.ExitCode));
                    }
                    catch (Exception exitCodeException)
                    {
                        Logger.Exception("MapiClient has exited but did not provide an exit code.", exitCodeException);
                    }
                }
                else
                {
                    try
                    {
                        intf.Uninitialize();
                    }
                    catch
                    {
                        try
                        {
                            Logger.Info(string.Format("MapiClient failed to cleanly shutdown. Terminating process {0}", process.Id));
                            process.Kill();
                        }
                        catch
                        {
                        }
                    }

                    process.Dispose();
                    process = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Could not determine if MapiClient has exited.", ex);
            }
            finally
            {
                // Makes sure the process handle is released even when HasExited or the logging
                // threw.
                if (process != null)
                {
                    process.Dispose();
                    process = null;
                }
            }
        }

        rcTransport.Close();
    }

    /// <summary>
    /// Builds the file name from RalviRioMapiClient_, the bitness string and .exe, then looks for
    /// it in the application directory.
    /// </summary>
    private static string GetMapiClientExecutablePath()
    {
        string outlookBitness = OutlookInstallation.GetOutlookBitness();
        string executableName = "RalviRioMapiClient_" + outlookBitness + ".exe";
        return System.IO.Path.Combine(MSEnv.AppDir, executableName);
    }

    /// <summary>
    /// Kills the process if it is still running, ignoring errors, then disposes it and clears the
    /// field so that a second call does nothing.
    /// </summary>
    private void TerminateStartedProcess()
    {
        if (process == null)
        {
            return;
        }

        try
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
        catch
        {
        }

        process.Dispose();
        process = null;
    }

    /// <summary>
    /// The constructor sets this before it returns, after Initialize has succeeded.
    /// </summary>
    public IMapiStoreProvider Intf
    {
        get { return intf; }
    }
}
