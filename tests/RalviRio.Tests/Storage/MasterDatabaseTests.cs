using System;
using System.IO;
using Xunit;

namespace RalviRio.Tests.Storage
{
    /// <summary>The master database on embedded Firebird: created from the schema the server ships, at the version the manager needs.</summary>
    public class MasterDatabaseTests
    {
        static string MasterScript()
        {
            using (var stream = typeof(FirebirdEmbeddedDatabase).Assembly.GetManifestResourceStream("RalviRio.Storage.SQL.FBRalviRioMaster.sql"))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        static string NewMasterPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, "RalviRioMaster.fdb");
        }

        [Fact]
        public void MasterDatabaseIsAtItsVersionAndKeepsGlobalProperties()
        {
            FirebirdEmbeddedDatabase.Initialize();
            string path = NewMasterPath();
            FirebirdEmbeddedDatabase.CreateDatabase(path, MasterScript(), true);
            Assert.Throws<IOException>(() => FirebirdEmbeddedDatabase.CreateDatabase(path, MasterScript()));

            using (var db = new FirebirdEmbeddedDatabase(path))
            {
                Assert.False(db.RequireDatabaseVersion("M41", false, typeof(FirebirdEmbeddedDatabase).Assembly, "RalviRio.Storage.SQL", null, null, null, out string initialVersion));
                Assert.Equal("M41", initialVersion);
                Assert.Throws<DatabaseVersionException>(() => db.RequireDatabaseVersion("M42", true, typeof(FirebirdEmbeddedDatabase).Assembly, "RalviRio.Storage.SQL", null, null, null, out string _));

                string msuid = db.RequireMSUID();
                Assert.Equal(msuid, db.RequireMSUID());

                var store = new GlobalPropertyStore2(db);
                string longValue = new string('x', 300);
                store["public.ldap.type"] = "ActiveDirectory";
                store["system.storeAutoCreate.mode"] = longValue;
                store["system.storeAutoCreate.mode"] = "automatic";
                store["compliance.note"] = longValue;

                var reread = new GlobalPropertyStore2(db);
                Assert.Equal("ActiveDirectory", reread["public.ldap.type"]);
                Assert.Equal("automatic", reread["system.storeAutoCreate.mode"]);
                Assert.Equal(longValue, reread["compliance.note"]);
                Assert.True(reread.ReadBoolean("public.missing") == null);

                store["public.ldap.type"] = null;
                Assert.Null(new GlobalPropertyStore2(db)["public.ldap.type"]);
            }
        }
    }
}
