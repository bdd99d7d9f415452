using System;
using System.IO;
using RalviRio.Common.Types;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// A fresh store for a test: ArchiveFileGroupManager created over a new directory (with its automatically created
    /// Firebird archive store) and opened with the recovery passphrase; Dispose closes it and deletes the directory.
    /// Tests using it belong to the collection "EmbeddedFirebird".
    /// </summary>
    sealed class FreshStore : IDisposable
    {
        public readonly ArchiveFileGroupManager Store;
        readonly string directory;

        public FreshStore(string name)
        {
            EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            directory = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            try
            {
                ArchiveFileGroupManager.Create(directory, ProductType.Server, null, "recovery passphrase");
                Store = ArchiveFileGroupManager.Open(directory, ProductType.Server, null, () => null, () => { }, null,
                    "recovery passphrase", false, true);
            }
            catch
            {
                DeleteDirectory();
                throw;
            }
        }

        public void Dispose()
        {
            Store.Dispose();
            DeleteDirectory();
        }

        void DeleteDirectory()
        {
            try { Directory.Delete(directory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
