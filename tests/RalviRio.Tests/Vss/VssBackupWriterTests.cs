using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using RalviRio.Core;
using RalviRio.Vss;
using Xunit;

namespace RalviRio.Tests.Vss
{
    /// <summary>
    /// The server's VssBackupWriter loading RalviRioVss_x64.dll and answering a backup that the VSS stand-in drives.
    /// </summary>
    [Collection("Vss")]
    public class VssBackupWriterTests
    {
        /// <summary>The archive service as the writer reaches it: records the store calls and lists the store's files.</summary>
        sealed class Store : RealProxy
        {
            public readonly List<string> Calls = new List<string>();

            public Store() : base(typeof(ServiceHost)) { }

            public ServiceHost Host => (ServiceHost)GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add(call.MethodName);
                object result = null;
                if (call.MethodName == nameof(ServiceHost.StoreGetFileListUnchecked))
                    result = new[]
                    {
                        new AuditLogFile { LogicalPath = "/Archive/Master", PhysicalPath = "/var/lib/ralvirio", PhysicalNamePattern = "*.fdb", Recursive = false },
                        new AuditLogFile { LogicalPath = "/Archive/Master", PhysicalPath = "/var/lib/ralvirio/keys", PhysicalNamePattern = "*.key", Recursive = true },
                    };
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ABackupReportsTheStoresFilesAndFreezesAndThawsTheStore()
        {
            Assert.True(File.Exists(Path.Combine(MSEnv.AppDir, "RalviRioVss_x64.dll")));
            var store = new Store();
            using (var writer = new VssBackupWriter(store.Host, Guid.NewGuid(), "RalviRio Server", 60000, false))
            {
                writer.Start();
                using (var requester = new VssBackupRequester())
                {
                    Assert.True(requester.GatherWriterMetadata());
                    var component = Assert.Single(requester.Components);
                    Assert.Equal("Archive", component.LogicalPath);
                    Assert.Equal("Master", component.Name);
                    Assert.Equal(new[] { "/var/lib/ralvirio", "/var/lib/ralvirio/keys" }, component.FileGroupFiles.ConvertAll(x => x.Path));

                    Assert.True(requester.PrepareForBackup());
                    Assert.True(requester.DoSnapshotSet());
                    Assert.True(requester.BackupComplete());
                    Assert.Empty(requester.Failures);
                }
            }
            Assert.Equal(new[] { "StoreGetFileListUnchecked", "StoreFreezeUnchecked", "StoreThawUnchecked" }, store.Calls);
        }

        [Fact]
        public void AFreezeOutOfSequenceFailsTheSnapshotAndLeavesTheStoreThawed()
        {
            var store = new Store();
            using (var writer = new VssBackupWriter(store.Host, Guid.NewGuid(), "RalviRio Server", 60000, false))
            {
                writer.Start();
                using (var requester = new VssBackupRequester())
                {
                    Assert.True(requester.GatherWriterMetadata());
                    Assert.False(requester.DoSnapshotSet());
                    Assert.Equal("OnPrepareSnapshot", Assert.Single(requester.Failures).Key);
                }
            }
            Assert.DoesNotContain("StoreFreezeUnchecked", store.Calls);
        }
    }
}
