/*
 * Each test starts the archive service behind the licence check and puts the management API's HTTP
 * listener on a free loopback port. It then drives the API through Invoke, which sends
 * form-encoded POSTs with basic credentials and parses the JSON answer. Calls that answer
 * asynchronously with a token are followed through Finished, which polls get-status until the
 * status leaves Undefined. ArchivedAndFound checks a newly created store from the store side: it
 * archives a message, reads it back and searches for it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalviRio.Tests.ServerApi
{
    /// <summary>
    /// Behind the licence check: the archive service over a fresh data directory (ServiceBehindLicenceCheck),
    /// the management API's HTTP listener on localhost as WindowsService starts it (HttpPrefixListener with
    /// ApiHandlerFactory over ServiceAdapter), and a call of GetUsers with the default administrator's basic
    /// credentials, answered from the master database.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ManagementApiHttpTests
    {
        [Fact]
        public void GetUsersOverHttpAnswersFromTheMasterDatabase()
        {
            using (var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
            {
                // A free port per test keeps listeners from earlier tests in the same process out
                // of the way.
                string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();

                // The default administrator's credentials; the answer must list that user, read
                // from the master database.
                JObject answer = Invoke(prefix + "api/invoke/GetUsers", "admin", "admin");
                Assert.Equal("Succeeded", (string)answer["statusCode"]);
                Assert.Contains((JArray)answer["result"], u => (string)u["userName"] == "admin");

                // Invoke uses GetResponse, which throws on error HTTP statuses. So a wrong
                // password must come back with a success status and statusCode Failed in the body.
                JObject refused = Invoke(prefix + "api/invoke/GetUsers", "admin", "wrong");
                Assert.Equal("Failed", (string)refused["statusCode"]);
            }
        }

        [Fact]
        public void AJobOnceAtATimeWithSecondsRunsOnceAndTheSchedulerGoesOn()
        {
            // No using block: the service is disposed at the end on a separate task, so a hang
            // during stop fails the test after 30 seconds instead of blocking it.
            var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck();
            string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/api/invoke/";
            new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();
            // The start time is three seconds ahead, written with seconds and no offset. It is
            // read in the UTC zone given in the form below, so it matches DateTime.UtcNow.
            string at = DateTime.UtcNow.AddSeconds(3).ToString("yyyy-MM-ddTHH:mm:ss");
            JObject created = Invoke(prefix + "CreateJob", "admin", "admin", "name=once&action=GetUsers&owner=admin&timeZoneId=UTC&date=" + at);
            Assert.Equal("Succeeded", (string)created["statusCode"]);

            // The range is wide enough to take in any run; the job's id from the CreateJob answer
            // narrows the results to this job.
            string results = "GetJobResults", range = "fromIncluding=2000-01-01T00:00:00&toExcluding=2100-01-01T00:00:00&timeZoneId=UTC&jobId=" + created["result"]["id"];
            // Polls up to 40 times, 500 ms apart (about 20 seconds), and stops as soon as at least
            // one result exists.
            for (int i = 0; i < 40 && ((JArray)Invoke(prefix + results, "admin", "admin", range)["result"]).Count == 0; i++)
                System.Threading.Thread.Sleep(500);
            System.Threading.Thread.Sleep(6000); // one more turn of the scheduler's heartbeat
            // Exactly one result after the extra wait shows the once-only job did not run a second
            // time.
            Assert.Single((JArray)Invoke(prefix + results, "admin", "admin", range)["result"]);
            // The job stays listed after its single run.
            Assert.Contains((JArray)Invoke(prefix + "GetJobs", "admin", "admin")["result"], j => (string)j["name"] == "once");
            Assert.True(System.Threading.Tasks.Task.Run(() => server.Dispose()).Wait(30000), "the service did not stop");
        }

        [Fact]
        public void AWeeklyJobTakesACapitalisedDayName()
        {
            using (var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
            {
                string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/api/invoke/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();
                // The day name is capitalised. The answer reports the day as a number, which must
                // equal DayOfWeek.Monday, that is 1.
                JObject created = Invoke(prefix + "CreateJob", "admin", "admin", "name=weekly&action=GetUsers&owner=admin&timeZoneId=UTC&time=10:00:00&dayOfWeek=Monday");
                Assert.True((string)created["statusCode"] == "Succeeded", created.ToString());
                Assert.Equal((int)DayOfWeek.Monday, (int)created["result"]["schedule"]["dayOfWeek"]);
            }
        }

        [Fact]
        public void DirectorySyncDryRunListsTheUsersOfAnLdapDirectory()
        {
            // the directory .ci/services/slapd.sh starts on localhost
            using (var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
            {
                string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/api/invoke/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();
                // The configuration is built as JSON and sent as the single form field config,
                // escaped with EscapeDataString.
                var config = new JObject { ["type"] = "ldapGeneric", ["server"] = "127.0.0.1:389", ["protocol"] = "LDAP",
                    ["userName"] = "cn=admin,dc=ralvirio,dc=test", ["password"] = "rrldap", ["baseDN"] = "dc=ralvirio,dc=test",
                    ["filter"] = "(objectClass=inetOrgPerson)", ["attrUserName"] = "uid", ["attrFullName"] = "cn", ["attrSmtpAddresses"] = "mail" };
                JObject set = Invoke(prefix + "SetDirectoryServicesConfiguration", "admin", "admin", "config=" + Uri.EscapeDataString(config.ToString()));
                Assert.Equal("Succeeded", (string)set["statusCode"]);
                Assert.Equal("ldapGeneric", (string)Invoke(prefix + "GetDirectoryServicesConfiguration", "admin", "admin")["result"]["type"]);

                JObject dryRun = Invoke(prefix + "SyncUsersWithDirectoryServices", "admin", "admin", "dryRun=true");
                // The names are sorted before comparing, so the order the directory returns them
                // in does not matter.
                Assert.Equal(new[] { "alice", "bob" }, ((JArray)dryRun["result"]).Select(u => (string)u["userName"]).OrderBy(n => n));
                // creating them is refused without a licence
                Assert.Equal("Invalid license.", (string)Invoke(prefix + "SyncUsersWithDirectoryServices", "admin", "admin", "dryRun=false")["error"]["message"]);

                // A base DN with no entries below it; the answer of this Set call is not checked,
                // only the dry run's error message that follows.
                config["baseDN"] = "ou=nobody,dc=ralvirio,dc=test";
                Invoke(prefix + "SetDirectoryServicesConfiguration", "admin", "admin", "config=" + Uri.EscapeDataString(config.ToString()));
                Assert.Contains("Check the base DN", (string)Invoke(prefix + "SyncUsersWithDirectoryServices", "admin", "admin", "dryRun=true")["error"]["message"]);
            }
        }

        [Fact]
        public void CreateStoreMakesAFlatStoreThatMessagesGoIntoAndAreReadBackAndFoundFrom()
        {
            using (var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
            {
                string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();
                // CreateStore may answer with a token instead of a result, so Finished waits for
                // the final answer before the id is read.
                JObject created = Finished(prefix, Invoke(prefix + "api/invoke/CreateStore", "admin", "admin",
                    "name=flat&type=FileSystemFlat&databasePath=" + Uri.EscapeDataString(Path.Combine(server.DataDirectory, "flat"))));
                Assert.Equal("Succeeded", (string)created["statusCode"]);
                // The store handed to the service is used, and the gid it expects is the new
                // store's id, so the message must land in the store just created.
                ArchivedAndFound(server.Store, (int)created["result"]["id"]);
            }
        }

        [Fact]
        public void CreateStoreMakesAPostgreSqlStoreThatMessagesGoIntoAndAreReadBackAndFoundFrom()
        {
            // a new UTF-8 database on the PostgreSQL that .ci/services/postgresql.sh starts (role rrtest)
            string database = "rr" + Guid.NewGuid().ToString("N");
            // Pooling is off so each connection really closes on Dispose and no idle session stays
            // on the server.
            string server = "Host=127.0.0.1;Username=rrtest;Password=rrtest;Database=postgres;Pooling=false";
            using (var connection = new Npgsql.NpgsqlConnection(server))
            {
                connection.Open();
                // The name is rr followed by the GUID's hex digits, so it is a valid unquoted
                // identifier to concatenate. TEMPLATE template0 lets CREATE DATABASE set an
                // encoding that may differ from template1's.
                new Npgsql.NpgsqlCommand("CREATE DATABASE " + database + " ENCODING 'UTF8' TEMPLATE template0", connection).ExecuteNonQuery();
            }
            try
            {
                using (var service = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
                {
                    string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/";
                    new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(service.Service))).Start();
                    JObject created = Finished(prefix, Invoke(prefix + "api/invoke/CreateStore", "admin", "admin", "name=pg&type=PostgreSQL&databaseName=" + database +
                        "&serverName=127.0.0.1&userName=rrtest&password=rrtest&indexPath=" + Uri.EscapeDataString(Path.Combine(service.DataDirectory, "pg"))));
                    Assert.True((string)created["statusCode"] == "Succeeded", created.ToString());
                    ArchivedAndFound(service.Store, (int)created["result"]["id"]);
                }
            }
            finally
            {
                using (var connection = new Npgsql.NpgsqlConnection(server))
                {
                    connection.Open();
                    // FORCE ends sessions still connected to the test database, such as any the
                    // store left open, so the drop does not fail.
                    new Npgsql.NpgsqlCommand("DROP DATABASE " + database + " WITH (FORCE)", connection).ExecuteNonQuery();
                }
            }
        }

        /// <summary>A message archived into the current store lands in store gid, reads back whole and is found by a word of it.</summary>
        internal static void ArchivedAndFound(ArchiveFileGroupManager store, int gid)
        {
            string mime = "From: alice@example.com\r\nTo: bob@example.com\r\nSubject: Okapi\r\nMessage-ID: <okapi@example.com>\r\n\r\nOkapi body\r\n";
            // One archive job yields one result, taken at index 0; the job's Folder and DateUtc
            // say where and under which date the message is filed.
            var archived = store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(mime)),
                new[] { new RalviRio.Common.Types.ArchiveJob { Folder = "alice@example.com", DateUtc = new DateTime(2024, 3, 5) } }, null)[0];
            // The gid in the result is the store the message went into.
            Assert.Equal(gid, archived.Gid);
            using (var stream = store.MessageRetrieveMimeStream(archived.Gid, archived.Mid, false, false))
                Assert.Contains("Okapi body", Encoding.ASCII.GetString(stream.ToArray()));
            var hits = new SearchResult2();
            // The query is lower case while the message has a capital letter, so the search has to
            // match without regard to case; QueryMessageBody lets the body count too.
            store.MessageSearch(new RalviRio.Common.Types.MessageSearchCriteria { Query = "okapi", QueryMessageBody = true }, hits, false, true);
            Assert.Contains(hits, h => h.Gid == gid && h.Mid == archived.Mid);
        }

        /// <summary>The answer of a call run asynchronously (a token), once it has finished.</summary>
        internal static JObject Finished(string prefix, JObject answer)
        {
            // Each get-status call passes the last status version and waits up to 5000 ms for a
            // change. The loop has no limit of its own and ends only when the status leaves
            // Undefined.
            while ((string)answer["statusCode"] == "Undefined")
                answer = Invoke(prefix + "api/get-status", "admin", "admin", "token=" + answer["token"] + "&lastKnownStatusVersion=" + answer["statusVersion"] + "&millisecondsTimeout=5000");
            return answer;
        }

        /// <summary>
        /// Sends the form as a urlencoded POST with basic credentials and returns the parsed JSON.
        /// Any non-success HTTP status throws from GetResponse instead of returning.
        /// </summary>
        internal static JObject Invoke(string url, string userName, string password, string form = "")
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            byte[] body = Encoding.UTF8.GetBytes(form);
            // ContentLength must be set before the request stream is opened; an empty form sends
            // 0.
            request.ContentLength = body.Length;
            using (var requestStream = request.GetRequestStream())
                requestStream.Write(body, 0, body.Length);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }
    }
}
