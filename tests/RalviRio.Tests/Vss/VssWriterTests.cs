/*
 * Drives MSVssWriter directly with a VssBackupRequester and records each writer event as a string,
 * so tests can compare the exact order of events and the failures the requester collects.
 * NewWriter attaches one recording handler per event and reports a single file-group component in
 * Identify. Tests then add handlers that throw or set a failure, and each test uninitializes its
 * writer in finally.
 */
using System;
using System.Collections.Generic;
using RalviRio.Vss;
using Xunit;

namespace RalviRio.Tests.Vss
{
    /// <summary>Drives RalviRioVss_x64's MSVssWriter through the VSS stand-in as a backup application would.</summary>
    [Collection("EmbeddedFirebird")]
    public class VssWriterTests
    {
        /// <summary>
        /// The codes the requester records for a writer failure, compared with the values in
        /// Failures.
        /// </summary>
        const int VSS_E_WRITERERROR_RETRYABLE = unchecked((int)0x800423F3);
        const int VSS_E_WRITERERROR_NONRETRYABLE = unchecked((int)0x800423F4);

        /// <summary>
        /// Most handlers add the event's name; BackupShutdown adds the snapshot set id, and
        /// ExceptionOccurred adds the failed event's name and the exception message.
        /// </summary>
        static MSVssWriter NewWriter(List<string> events)
        {
            var writer = new MSVssWriter();
            writer.Identify += (s, e) =>
            {
                events.Add("Identify");
                // One selectable file-group component with one file set that requires a full
                // backup; the first test reads these values back from the requester.
                var component = new VssComponent { ComponentType = VssComponentType.FileGroup, LogicalPath = "Archive", Name = "Store1", Caption = "Store1", Selectable = true };
                component.FileGroupFiles.Add(new VssFileGroupFiles { Path = @"C:\Data\Store1", FileSpec = "*.fdb", Recursive = true, AlternatePath = string.Empty, BackupType = VssFileSpecBackupType.VSS_FSBT_FULL_BACKUP_REQUIRED });
                e.Value.VssComponents.Add(component);
            };
            writer.PrepareBackup += (s, e) => events.Add("PrepareBackup");
            writer.PrepareSnapshot += (s, e) => events.Add("PrepareSnapshot");
            writer.Freeze += (s, e) => events.Add("Freeze");
            writer.Thaw += (s, e) => events.Add("Thaw");
            writer.PostSnapshot += (s, e) => events.Add("PostSnapshot");
            writer.Abort += (s, e) => events.Add("Abort");
            writer.BackupComplete += (s, e) => events.Add("BackupComplete");
            writer.BackupShutdown += (s, e) => events.Add("BackupShutdown " + e.Value);
            writer.ExceptionOccurred += (s, e) => events.Add("Exception " + e.EventName + " " + e.Exception.Message);
            // A new Guid per call keeps each test's writer distinct.
            writer.Initialize(Guid.NewGuid(), "RalviRio Test Writer", 60000);
            return writer;
        }

        [Fact]
        public void BackupSequenceReachesTheWriterEventsInOrder()
        {
            var events = new List<string>();
            var writer = NewWriter(events);
            try
            {
                Guid snapshotSetId;
                using (var requester = new VssBackupRequester())
                {
                    // BackupShutdown reports this id; it is kept because the requester is disposed
                    // by the time the events are checked.
                    snapshotSetId = requester.SnapshotSetId;
                    Assert.True(requester.GatherWriterMetadata());
                    Assert.True(requester.PrepareForBackup());
                    Assert.True(requester.DoSnapshotSet());
                    Assert.True(requester.BackupComplete());

                    var component = Assert.Single(requester.Components);
                    Assert.Equal(VssComponentType.FileGroup, component.ComponentType);
                    Assert.Equal("Archive", component.LogicalPath);
                    Assert.Equal("Store1", component.Name);
                    var files = Assert.Single(component.FileGroupFiles);
                    Assert.Equal(@"C:\Data\Store1", files.Path);
                    Assert.Equal("*.fdb", files.FileSpec);
                    Assert.True(files.Recursive);
                    Assert.Equal(VssFileSpecBackupType.VSS_FSBT_FULL_BACKUP_REQUIRED, files.BackupType);
                    Assert.Empty(requester.Failures);
                }
                // The full order: identify, prepare, the snapshot with freeze and thaw around it,
                // post-snapshot, completion, and shutdown last.
                Assert.Equal(new[] { "Identify", "PrepareBackup", "PrepareSnapshot", "Freeze", "Thaw", "PostSnapshot", "BackupComplete", "BackupShutdown " + snapshotSetId }, events);
            }
            finally
            {
                writer.Uninitialize();
            }
        }

        [Fact]
        public void FailuresInCallbacksReachExceptionOccurredAndAbortTheBackup()
        {
            var events = new List<string>();
            var writer = NewWriter(events);
            // Added after the recording handler, so Freeze is listed before the exception is
            // thrown.
            writer.Freeze += (s, e) => throw new InvalidOperationException("store busy");
            try
            {
                using (var requester = new VssBackupRequester())
                {
                    Assert.True(requester.GatherWriterMetadata());
                    Assert.True(requester.PrepareForBackup());
                    Assert.False(requester.DoSnapshotSet());
                    // An exception from a handler is reported as a retryable writer error under
                    // the event's name.
                    Assert.Equal(new KeyValuePair<string, int>("OnFreeze", VSS_E_WRITERERROR_RETRYABLE), Assert.Single(requester.Failures));
                }
                // Only the first six events are compared; anything after Abort is not checked.
                Assert.Equal(new[] { "Identify", "PrepareBackup", "PrepareSnapshot", "Freeze", "Exception OnFreeze store busy", "Abort" }, events.GetRange(0, 6));
            }
            finally
            {
                writer.Uninitialize();
            }
        }

        [Fact]
        public void AFailureTheHandlerSetsIsReportedAndOnlyAFatalOneAborts()
        {
            var events = new List<string>();
            var writer = NewWriter(events);
            // A failure without Fatal: the sequence goes on to Freeze and Thaw, and it is absent
            // from the requester's failures.
            writer.PrepareSnapshot += (s, e) => e.Failure = VssWriterFailure.OutOfResources;
            // NonRetryable with Fatal makes the writer abort; the requester records it under
            // OnPostSnapshot.
            writer.PostSnapshot += (s, e) => { e.Failure = VssWriterFailure.NonRetryable; e.Fatal = true; };
            try
            {
                using (var requester = new VssBackupRequester())
                {
                    Assert.True(requester.GatherWriterMetadata());
                    Assert.True(requester.PrepareForBackup());
                    Assert.False(requester.DoSnapshotSet());
                    // The failure list holds only the fatal one, with the non-retryable code.
                    Assert.Equal(new KeyValuePair<string, int>("OnPostSnapshot", VSS_E_WRITERERROR_NONRETRYABLE), Assert.Single(requester.Failures));
                }
                // From index 2, the events run from PrepareSnapshot to Abort, so the non-fatal
                // failure did not stop the snapshot.
                Assert.Equal(new[] { "PrepareSnapshot", "Freeze", "Thaw", "PostSnapshot", "Abort" }, events.GetRange(2, 5));
            }
            finally
            {
                writer.Uninitialize();
            }
        }
    }
}
