/*
 * Tests create the master database in a new temp directory from the schema script embedded in the
 * assembly of ContainerFile, then open it twice with FirebirdEmbeddedDatabase to check what
 * survives a reopen: the schema version, the MSUID, and global properties written through
 * GlobalPropertyStore2. They also check that CreateDatabase refuses an existing file, that a
 * 303-character value is kept whole, and that assigning null removes a property.
 */
using System;
using System.IO;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>
    /// The master database RalviRioMaster.fdb as the server creates and opens it (FirebirdEmbeddedDatabase with the
    /// schema the server ships), over a fresh data directory. Without the program's own Firebird the files are opened by
    /// the Firebird server on this machine (.ci/services/firebird.sh).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class MasterDatabaseTests
    {
        static string CreateMasterDatabase()
        {
            // Initialize is called before CreateDatabase, which is the order the test relies on.
            FirebirdEmbeddedDatabase.Initialize();
            string dataDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dataDirectory);
            string path = Path.Combine(dataDirectory, "RalviRioMaster.fdb");
            using (var stream = typeof(ContainerFile).Assembly.GetManifestResourceStream("RalviRio.Storage.SQL.FBRalviRioMaster.sql"))
            {
                FirebirdEmbeddedDatabase.CreateDatabase(path, new StreamReader(stream).ReadToEnd(), true);
            }
            return path;
        }

        [Fact]
        public void FreshMasterDatabaseOpensAtItsSchemaVersionAndKeepsItsPropertiesAfterReopening()
        {
            string path = CreateMasterDatabase();
            string msuid;
            using (var db = new FirebirdEmbeddedDatabase(path))
            {
                // A fresh database already has version M41, so requiring M41 returns false and
                // reports "M41" as its version.
                Assert.False(db.RequireDatabaseVersion("M41", false, null, null, null, null, null, out string initialVersion));
                Assert.Equal("M41", initialVersion);
                // The MSUID read here is compared with the one read after reopening, so it must be
                // kept, not generated anew.
                msuid = db.RequireMSUID();
                new GlobalPropertyStore2(db)["smtp.server"] = "mail.example.test";
            }

            using (var db = new FirebirdEmbeddedDatabase(path))
            {
                Assert.Equal(msuid, db.RequireMSUID());
                Assert.Equal("mail.example.test", new GlobalPropertyStore2(db)["smtp.server"]);
                // Requiring M42 of an M41 database throws DatabaseVersionException.
                Assert.Throws<DatabaseVersionException>(() => db.RequireDatabaseVersion("M42", false, null, null, null, null, null, out string _));
            }
            // CreateDatabase does not overwrite: a path that already holds a database gives
            // IOException.
            Assert.Throws<IOException>(() => FirebirdEmbeddedDatabase.CreateDatabase(path, "CREATE TABLE T (I INTEGER);"));
        }

        [Fact]
        public void LongPropertyValuesAreKeptWholeAndNullRemovesTheProperty()
        {
            string path = CreateMasterDatabase();
            // The value is 303 characters long and ends in "end", so any truncation would change
            // its last characters.
            string longValue = new string('x', 300) + "end";
            using (var db = new FirebirdEmbeddedDatabase(path))
            {
                var properties = new GlobalPropertyStore2(db);
                properties["license"] = longValue;
                properties["short"] = "kept";
                // Assigning null removes the property, which reads back as null after reopening.
                properties["short"] = null;
            }

            using (var db = new FirebirdEmbeddedDatabase(path))
            {
                var properties = new GlobalPropertyStore2(db);
                Assert.Equal(longValue, properties["license"]);
                Assert.Null(properties["short"]);
                // The test expects GetGlobalProperty to return null for this key even though
                // GlobalPropertyStore2 returns the full value.
                Assert.Null(db.GetGlobalProperty("license"));
            }
        }
    }
}
