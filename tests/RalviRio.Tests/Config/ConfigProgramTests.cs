/*
 * Starts ZaldeLioConfig.exe under mono on an X display, then polls the X window tree. Polling
 * stops when every expected text appears as a window name, when the program exits, or when the
 * wait runs out. The texts are the main form's title and all PageSecurity_ entries from the
 * invariant resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using RalviRio.Server.Config;
using Xunit;

namespace RalviRio.Tests.Config
{
    /// <summary>
    /// ZaldeLioConfig.exe started as a user starts it: its window shows the security page with the page's texts
    /// (Mono names each control's X window with its text; xwininfo lists them).
    /// </summary>
    public class ConfigProgramTests
    {
        static HashSet<string> WindowNames()
        {
            // "-root -tree" lists every window under the root with its id and quoted name; the
            // output is redirected so it can be read here.
            var si = new ProcessStartInfo("xwininfo", "-root -tree") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var xwininfo = Process.Start(si))
            {
                string tree = xwininfo.StandardOutput.ReadToEnd();
                xwininfo.WaitForExit();
                // The pattern takes the quoted name after each hexadecimal window id. Windows
                // listed without a quoted name are not matched, and repeated names collapse in the
                // set.
                return new HashSet<string>(Regex.Matches(tree, "0x[0-9a-f]+ \"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            }
        }

        [Fact]
        public void TheProgramShowsItsWindowWithTheSecurityPageAndItsTexts()
        {
            var texts = new ResourceManager("RalviRio.Server.Config.UI", typeof(PageSecurity).Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<DictionaryEntry>()
                .Where(e => (string)e.Key == "ConfigMainForm_Title1" || ((string)e.Key).StartsWith("PageSecurity_"))
                .Select(e => (string)e.Value).ToList();
            // The count pins the set of texts: adding or removing a PageSecurity_ resource changes
            // it.
            Assert.Equal(12, texts.Count);

            XvfbDisplay.Ensure();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZaldeLioConfig.exe");
            // Standard error is read asynchronously so that, if the program exits, its output
            // serves as the assertion message below.
            using (var program = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardError = true }))
            {
                string error = null;
                program.ErrorDataReceived += (s, e) => error += e.Data;
                program.BeginErrorReadLine();
                try
                {
                    HashSet<string> shown = WindowNames();
                    // At most 240 rounds of 250 ms, about a minute, ending early once the program
                    // exits or all texts are shown.
                    for (int i = 0; i < 240 && !program.HasExited && !texts.All(shown.Contains); i++)
                    {
                        Thread.Sleep(250);
                        shown = WindowNames();
                    }
                    Assert.False(program.HasExited, error);
                    // Asserting an empty list of missing texts, rather than a boolean, makes a
                    // failure name each text that never appeared.
                    Assert.Empty(texts.Where(t => !shown.Contains(t)));
                }
                finally
                {
                    // The program keeps running after a pass, so it is killed to end the test.
                    if (!program.HasExited)
                        program.Kill();
                }
            }
        }
    }
}
