using System;
using System.IO;
using RalviRio.Common.Types;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// What WindowsService.Start builds after the licence check, over a fresh data directory: Program.Main's set-up,
    /// the master database (a licensed server creates it with its product key as the key file's recovery passphrase;
    /// without a licence the test gives a passphrase of its own) and the archive service with the store opened
    /// (StoreKickOffUnchecked). Tests using it belong to the collection "EmbeddedFirebird".
    /// </summary>
    sealed class ServiceBehindLicenceCheck : IDisposable
    {
        public readonly string DataDirectory;
        public readonly RalviRio.Server.WindowsService Host = new RalviRio.Server.WindowsService();
        public readonly ArchiveComplianceService Service;
        readonly string directory;

        public ServiceBehindLicenceCheck()
        {
            RalviRio.Tests.Storage.EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();

            directory = Path.Combine(Path.GetTempPath(), "RalviRioServer-" + Guid.NewGuid().ToString("N"));
            DataDirectory = Path.Combine(directory, "data");
            Directory.CreateDirectory(DataDirectory);
            ArchiveFileGroupManager.Create(DataDirectory, ProductType.Server, null, "recovery passphrase");
            Service = new ArchiveComplianceService(Host, DataDirectory, null, null,
                AuditLogTarget.Create(AuditLogType.FileSystem, DataDirectory), Path.Combine(directory, "Cache"), false);
            ((ServiceHost)Service).StoreKickOffUnchecked();
        }

        public void Dispose()
        {
            ((IDisposable)Service).Dispose();
            try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
