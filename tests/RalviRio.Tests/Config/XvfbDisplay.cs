using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RalviRio.Tests.Config
{
    /// <summary>
    /// Windows Forms under Mono need an X display: when DISPLAY is not set, starts Xvfb on a free display
    /// for this test process, and runs UI code on one STA thread.
    /// </summary>
    static class XvfbDisplay
    {
        static readonly object Lock = new object();
        static Process xvfb;

        public static void Ensure()
        {
            lock (Lock)
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")) || Environment.OSVersion.Platform != PlatformID.Unix)
                    return;
                for (int display = 90; display < 200; display++)
                {
                    if (File.Exists("/tmp/.X" + display + "-lock"))
                        continue;
                    // Xvfb ends with this process: the shell stops it once this process is gone.
                    string script = "Xvfb :" + display + " -screen 0 1024x768x24 -nolisten tcp 2>/dev/null & x=$!; "
                        + "while kill -0 " + Process.GetCurrentProcess().Id + " 2>/dev/null && kill -0 $x 2>/dev/null; do sleep 1; done; kill $x 2>/dev/null";
                    xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"" + script + "\"") { UseShellExecute = false });
                    for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + display) && !xvfb.HasExited; i++)
                        Thread.Sleep(50);
                    if (xvfb.HasExited)
                        continue;
                    Environment.SetEnvironmentVariable("DISPLAY", ":" + display);
                    return;
                }
                throw new InvalidOperationException("No X display and Xvfb could not be started.");
            }
        }

        public static void Run(Action action)
        {
            Ensure();
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
