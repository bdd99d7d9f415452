using System;
using System.IO;
using RalviRio.Common.Types;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// What WindowsService.Start builds after the licence check, over a fresh data directory: Program.Main's set-up,
    /// the master database and the archive service with the store opened (StoreKickOffUnchecked). A licensed server
    /// creates and opens the store with the licence's product key (the key file's recovery passphrase); without a
    /// licence the test gives a passphrase of its own and hands the opened store to the service. Tests using it belong to the collection "EmbeddedFirebird". The service's host answers as
    /// WindowsService does (the on-premises server, no cloud instance).
    /// </summary>
    sealed class ServiceBehindLicenceCheck : IDisposable
    {
        public readonly string DataDirectory;
        public readonly ServerHost Host = new ServerHost();
        public readonly ArchiveComplianceService Service;
        /// <summary>The store handed to the service (what a test archives behind the check goes in here).</summary>
        public readonly ArchiveFileGroupManager Store;
        readonly string directory;
        const string ProductKey = "recovery passphrase";

        public ServiceBehindLicenceCheck()
        {
            RalviRio.Tests.Storage.EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            SqlServerFileGroupRegistration.Initialize();
            PostgreSqlFileGroupRegistration.Initialize();

            directory = Path.Combine(Path.GetTempPath(), "RalviRioServer-" + Guid.NewGuid().ToString("N"));
            DataDirectory = Path.Combine(directory, "data");
            Directory.CreateDirectory(DataDirectory);
            ArchiveFileGroupManager.Create(DataDirectory, ProductType.Server, null, ProductKey);
            AuditLogTarget auditLog = AuditLogTarget.Create(AuditLogType.FileSystem, DataDirectory);
            // The store as CreateStoreInstance opens it, with the product key a licence would give, handed to the
            // service as its store instance.
            ArchiveFileGroupManager store = Store = ArchiveFileGroupManager.Open(DataDirectory, ProductType.Server, auditLog, null, null, null, ProductKey, false, false);
            Service = new ArchiveComplianceService(Host, DataDirectory, null, store, auditLog, Path.Combine(directory, "Cache"), false);
            ((ServiceHost)Service).StoreKickOffUnchecked();
        }

        public void Dispose()
        {
            ((IDisposable)Service).Dispose();
            try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>WindowsService's answers as the archive service's host (ICloudInstanceInfo).</summary>
    sealed class ServerHost : ICloudInstanceInfo
    {
        public ProductType ProductType => ProductType.Server;
        public string CloudInstanceID => null;
        public string CloudInstanceURLAlias => null;
        public string SoftwareProvidedBy => null;
        public void UpdateCertificateThumbprint(string thumbprint) => throw new NotSupportedException();
    }
}
