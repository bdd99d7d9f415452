using System;
using System.IO;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// The master store as the server creates it for a new archive (ArchiveFileGroupManager.Create on Firebird:
    /// RalviRioMaster.fdb with its schema, the key file, the first archive store, the default admin) and opens it.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class MasterStoreTests
    {
        [Fact]
        public void NewArchiveHasItsMasterDatabaseAndTheDefaultAdminAndRefusesASecondCreate()
        {
            EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string directory = Path.Combine(Path.GetTempPath(), "RalviRioMaster-" + Guid.NewGuid().ToString("N"));
            try
            {
                ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase");
                Assert.True(File.Exists(Path.Combine(directory, "RalviRioMaster.fdb")));

                using (var manager = ArchiveFileGroupManager.Open(directory, ProductType.Server, null, null, null, null, "recovery passphrase", true, true))
                {
                    var admin = manager.UserGetInfo("admin", false, false);
                    Assert.Equal("Administrator", admin.FullName);
                    Assert.True(admin.IsAdmin);
                }

                // the directory is no longer empty: a new archive is not created over it
                Assert.Throws<Exception>(() => ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase"));
            }
            finally
            {
                try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
