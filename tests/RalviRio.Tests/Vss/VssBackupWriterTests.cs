/*
 * Tests VssBackupWriter, which loads the native RalviRioVss_x64.dll writer and answers a
 * VssBackupRequester's backup steps by calling into a ServiceHost. The first test runs it against
 * the service behind the licence check and uses the named store lock to show that the store is
 * frozen only while the snapshot is taken. The other tests give it a RealProxy-based Store that
 * records each call and can fail on request, to check out-of-sequence calls, early release and a
 * failing callback. Log output is caught for the current thread by a DebugLogWriter subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using RalviRio.Core;
using RalviRio.Tests.Server;
using RalviRio.Vss;
using Xunit;

namespace RalviRio.Tests.Vss
{
    /// <summary>
    /// The server's VssBackupWriter loading RalviRioVss_x64.dll and answering a backup that the VSS stand-in drives: for the
    /// service as it runs behind the licence check, and for a recorded ServiceHost in the error paths. (Collection
    /// "EmbeddedFirebird": the service's store lock is shared by name; the stand-in's writers are process-wide.)
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class VssBackupWriterTests
    {
        /// <summary>
        /// The archive service as the writer reaches it (ServiceHost): a store that is frozen and thawed, whose file list
        /// names two sets of files, or fails when asked to; the calls are recorded.
        /// </summary>
        sealed class Store : RealProxy
        {
            /// <summary>
            /// Method names in the order the writer called them, so a test can show that a call
            /// never happened.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Set by freeze and cleared by thaw.
            /// </summary>
            public bool Frozen;
            /// <summary>
            /// Only ever set, so it still shows a freeze after the thaw.
            /// </summary>
            public bool FrozenDuringSnapshot;
            /// <summary>
            /// When set, StoreGetFileListUnchecked hands this exception to the caller instead of a
            /// list.
            /// </summary>
            public Exception FileListFailure;

            /// <summary>
            /// The writer is given Host; every call made through it arrives in Invoke as a message.
            /// </summary>
            public Store() : base(typeof(ServiceHost)) { }

            public ServiceHost Host => (ServiceHost)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName);
                object result = null;
                switch (call.MethodName)
                {
                    case nameof(ServiceHost.StoreGetFileListUnchecked):
                        if (FileListFailure != null)
                            return new ReturnMessage(FileListFailure, call);
                        // Two file sets under the same logical path: the *.fdb files
                        // non-recursively and the *.key files recursively.
                        result = new[]
                        {
                            new AuditLogFile { LogicalPath = "/Archive/Master", PhysicalPath = "/var/lib/ralvirio", PhysicalNamePattern = "*.fdb", Recursive = false },
                            new AuditLogFile { LogicalPath = "/Archive/Master", PhysicalPath = "/var/lib/ralvirio/keys", PhysicalNamePattern = "*.key", Recursive = true },
                        };
                        break;
                    case nameof(ServiceHost.StoreFreezeUnchecked):
                        Frozen = FrozenDuringSnapshot = true;
                        break;
                    case nameof(ServiceHost.StoreThawUnchecked):
                        Frozen = false;
                        break;
                }
                // Freeze, thaw and any other method return null with no out arguments; the file
                // list returns the array above.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The program's log lines written on this thread.</summary>
        sealed class LogLines : DebugLogWriter
        {
            public readonly List<string> Lines = new List<string>();

            /// <summary>
            /// Keeps lines instead of writing them, so the test can search them after the writer
            /// has run.
            /// </summary>
            public override void WriteLine(string line) => Lines.Add(line);
        }

        /// <summary>Whether another thread may take the store's lock (the one StoreAccessor holds while the store is frozen).</summary>
        static bool StoreLockFree()
        {
            // on a thread of its own: the thread that froze the store may take its lock again
            bool free = false;
            var thread = new Thread(() =>
            {
                using (var storeLock = new NamedLock("RalviRioAccess", true))
                {
                    try
                    {
                        // A zero timeout either takes the lock at once or throws TimeoutException,
                        // leaving free false; disposing the handle releases the lock again.
                        storeLock.Acquire(false, 0).Dispose();
                        free = true;
                    }
                    catch (TimeoutException)
                    {
                    }
                }
            });
            thread.Start();
            // Join waits for the attempt, so free holds its final value when it is returned.
            thread.Join();
            return free;
        }

        [Fact]
        public void ABackupOfTheServiceReportsItsStoresFilesAndFreezesAndThawsTheStore()
        {
            // The writer loads this native DLL from the application directory.
            Assert.True(File.Exists(Path.Combine(MSEnv.AppDir, "RalviRioVss_x64.dll")));
            using (var server = new ServiceBehindLicenceCheck())
            {
                // as WindowsService.Start creates and starts it for the service it built
                VssBackupWriter.RequireSupportedPlatform();
                // The Guid and name identify the writer; the last argument passes on the server's
                // VssWriterExcludeIndexes setting.
                using (var writer = new VssBackupWriter(server.Service, new Guid("{C6E74FB3-D234-43D1-BC7D-E219047578E7}"), ProductInfo.GetFullAppName(false), 60000, ServerConfiguration.Instance.VssWriterExcludeIndexes))
                {
                    writer.Start();
                    using (var requester = new VssBackupRequester())
                    {
                        Assert.True(requester.GatherWriterMetadata());
                        var files = requester.Components.SelectMany(c => c.FileGroupFiles).ToList();
                        // The metadata lists both the master database and its key file under the
                        // data directory.
                        Assert.Contains(files, f => f.Path == server.DataDirectory && f.FileSpec == ArchiveFileGroupManager.DatabaseFileName);
                        Assert.Contains(files, f => f.Path == server.DataDirectory && f.FileSpec == ArchiveFileGroupManager.DatabaseKeyFileName);

                        Assert.True(requester.PrepareForBackup());
                        // Before the snapshot no one holds the store lock.
                        Assert.True(StoreLockFree());
                        bool frozenDuringSnapshot = false;
                        // Runs while the snapshot is taken; the lock is then taken because the
                        // writer has frozen the store.
                        requester.Snapshot = () => frozenDuringSnapshot = !StoreLockFree();
                        Assert.True(requester.DoSnapshotSet());
                        Assert.True(frozenDuringSnapshot);
                        // After the snapshot set the thaw has released the lock again.
                        Assert.True(StoreLockFree());
                        Assert.True(requester.BackupComplete());
                        Assert.Empty(requester.Failures);
                    }
                }
            }
        }

        [Fact]
        public void AFreezeOutOfSequenceFailsTheSnapshotAndLeavesTheStoreThawed()
        {
            var store = new Store();
            // No PrepareForBackup comes before DoSnapshotSet, so the prepare-snapshot step arrives
            // out of sequence.
            using (var writer = new VssBackupWriter(store.Host, Guid.NewGuid(), "RalviRio Server", 60000, false))
            {
                writer.Start();
                using (var requester = new VssBackupRequester())
                {
                    Assert.True(requester.GatherWriterMetadata());
                    Assert.False(requester.DoSnapshotSet());
                    // The only failure is recorded under OnPrepareSnapshot.
                    Assert.Equal("OnPrepareSnapshot", Assert.Single(requester.Failures).Key);
                }
            }
            // The call list shows the freeze was never asked for, and Frozen shows the store ended
            // thawed.
            Assert.DoesNotContain("StoreFreezeUnchecked", store.Calls);
            Assert.False(store.Frozen);
        }

        [Fact]
        public void ARequesterThatOnlyGathersMetadataReleasesTheWriterWithoutAFailure()
        {
            var store = new Store();
            using (var writer = new VssBackupWriter(store.Host, Guid.NewGuid(), "RalviRio Server", 60000, false))
            {
                writer.Start();
                var requester = new VssBackupRequester();
                Assert.True(requester.GatherWriterMetadata());
                // Disposing the requester after metadata alone ends the backup; no failure is
                // recorded for it.
                requester.Dispose();
                Assert.Empty(requester.Failures);
            }
        }

        [Fact]
        public void AFailureInACallbackReachesExceptionOccurred()
        {
            var store = new Store { FileListFailure = new IOException("The store's files can't be listed.") };
            var log = new LogLines();
            // Logging is redirected for this thread only and restored in finally, so later tests
            // on the thread log as before.
            Logger.SetCurrentThreadOutput(log);
            try
            {
                using (var writer = new VssBackupWriter(store.Host, Guid.NewGuid(), "RalviRio Server", 60000, false))
                {
                    // The file list call throws when the writer is identified, so
                    // GatherWriterMetadata fails.
                    writer.Start();
                    using (var requester = new VssBackupRequester())
                        Assert.False(requester.GatherWriterMetadata());
                }
            }
            finally
            {
                Logger.RemoveCurrentThreadOutput();
            }
            // The logged line names OnIdentify and carries the exception's message.
            Assert.Contains(log.Lines, line => line.Contains("An unexpected error occurred in the OnIdentify event") && line.Contains("The store's files can't be listed."));
        }
    }
}
