using System;
using System.Diagnostics;
using System.IO;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// The tests that use the embedded Firebird engine run one after the other (collection "EmbeddedFirebird"):
    /// two threads starting the engine at once can hang it. This class gives this test process its own lock directory for the embedded Firebird engine, so test runs of
    /// several work trees at once don't share (and block each other on) the engine's locks in /tmp/firebird.
    /// </summary>
    static class EmbeddedFirebird
    {
        static EmbeddedFirebird()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ralvirio-fb-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("FIREBIRD_LOCK", dir);
        }

        public static void Use()
        {
        }
    }
}
