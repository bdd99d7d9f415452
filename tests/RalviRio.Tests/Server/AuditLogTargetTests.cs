/*
 * Checks that AuditLogTarget.Create puts a file-system log in an "Audit Log" folder under the data
 * directory, and that it refuses missing settings.
 */
using System;
using System.IO;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>The start picks the audit log from the configured type and the data directory (WindowsService.Start).</summary>
    public class AuditLogTargetTests
    {
        [Fact]
        public void FileSystemLogLivesInTheDataDirectory()
        {
            AuditLogTarget target = AuditLogTarget.Create(AuditLogType.FileSystem, "/srv/ralvirio");

            Assert.Equal(AuditLogType.FileSystem, target.Type);
            Assert.Equal(Path.Combine("/srv/ralvirio", "Audit Log"), target.Path);
        }

        [Fact]
        public void NoTypeOrNoDataDirectoryIsRefused()
        {
            // None is refused outright. A blank directory is refused for FileSystem, while
            // EventLog accepts null.
            Assert.Throws<Exception>(() => AuditLogTarget.Create(AuditLogType.None, "/srv/ralvirio"));
            Assert.Throws<ArgumentNullException>(() => AuditLogTarget.Create(AuditLogType.FileSystem, "  "));
            Assert.Equal(AuditLogType.EventLog, AuditLogTarget.Create(AuditLogType.EventLog, null).Type);
        }
    }
}
