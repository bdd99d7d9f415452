/*
 * Writes three audit events over two UTC days into a fresh temporary directory and reads them back
 * with filters. It then deletes the first day's log file and checks that only the later event
 * remains. Finally, once the provider is disposed, it scans the written files for readable event
 * text. The directory is removed even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>The audit log in encrypted files (FileSystemAuditLogProvider, as ArchiveFileGroupManager opens it).</summary>
    public class FileSystemAuditLogTests
    {
        [Fact]
        public void EventsAreReadBackByDayAndFilter()
        {
            // A new GUID per run keeps concurrent or leftover runs from sharing log files.
            string dir = Path.Combine(Path.GetTempPath(), "auditlog-" + Guid.NewGuid().ToString("N"));
            byte[] key = new byte[32];
            // Events are kept by day, so a UTC midnight anchors both the write times and the read
            // ranges.
            var day = new DateTime(2026, 12, 18, 0, 0, 0, DateTimeKind.Utc);
            try
            {
                using (IAuditLogStore log = new FileSystemAuditLogProvider(dir, key))
                {
                    log.WriteEvent(day.AddHours(9), "Login", "admin", true, new[] { "RemoteAddress" }, new[] { "127.0.0.1" });
                    // The tab and newline in the value check that properties survive the round
                    // trip through the file and RecoveryProperties.Deserialize.
                    log.WriteEvent(day.AddHours(10), "Login", "bob", false, new[] { "Reason" }, new[] { "wrong\tpassword\nagain" });
                    log.WriteEvent(day.AddDays(1).AddHours(1), "Logout", "admin", true, new string[0], new string[0]);

                    var failed = new List<AuditEvent>();
                    // With the fifth argument false, only the failed login comes back: bob's event
                    // at 10:00.
                    log.ReadEvents(day, day.AddDays(1), null, null, false, e => { failed.Add(e); return true; });
                    AuditEvent bob = Assert.Single(failed);
                    Assert.Equal("bob", bob.UserName);
                    Assert.Equal(day.AddHours(10), bob.Timestamp);
                    Assert.Equal("wrong\tpassword\nagain", RecoveryProperties.Deserialize(bob.Properties)["Reason"]);

                    var all = new List<AuditEvent>();
                    // Filtering on "admin" with no success filter returns events from both days;
                    // sorting the types makes the check independent of read order.
                    log.ReadEvents(day, day.AddDays(2), null, "admin", null, e => { all.Add(e); return true; });
                    Assert.Equal(new[] { "Login", "Logout" }, all.ConvertAll(e => e.EventType).OrderBy(t => t));

                    Assert.Equal(day, log.GetOldestLogFileDate());
                    // Deleting the first day removes exactly one file, so only the next day's
                    // Logout is left to read.
                    Assert.Single(log.DeleteLogFilesFor(day));
                    var left = new List<AuditEvent>();
                    log.ReadEvents(day, day.AddDays(2), null, null, null, e => { left.Add(e); return true; });
                    Assert.Equal("Logout", Assert.Single(left).EventType);
                }

                // The files are encrypted: no event text stands in them.
                foreach (string file in Directory.GetFiles(dir, "*.log"))
                    Assert.DoesNotContain("Logout", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
