/*
 * Acts as a read-only test mailbox that invents message summaries and fetches every message body
 * from one fixed HTTP(S) URL. GetMessageList resets a counter, and each later GetNextEmail call
 * builds a summary with a fresh Guid key, the current UTC time and a random
 * user/level1/level2/level3 target folder. After 100000 summaries it returns null. Download
 * ignores the key and copies the body of a GET on the URL into the caller's stream. Writing,
 * deleting, hints and folder creation all throw NotSupportedException.
 */
namespace RalviRio.Connectors.Mailboxes
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Security;

    using RalviRio.Common;
    using RalviRio.Common.Interfaces;
    using RalviRio.Common.Types;
    using RalviRio.Common.UI.Controls;
    using RalviRio.Connectors.Mailboxes.Common;

    /// <summary>
    /// HTTP(S) transfer from localhost generator
    /// </summary>
    public sealed class EmailGeneratorMailbox : IDisposable, IMailboxTypeHandler
    {
        private string _mount;
        private string[] _userNames;
        private int _folderCountLevel1;
        private int _folderCountLevel2;
        private int _folderCountLevel3;
        private string _connectionGroupName;
        /// <summary>
        /// Index of the last summary handed out. The value -1 means none yet, so the first
        /// GetNextEmail call produces index 0, displayed as "Test 1".
        /// </summary>
        private int _i = -1;
        private Random _random = new Random();

        public EmailGeneratorMailbox(string url, string[] userNames, int folderCountLevel1, int folderCountLevel2, int folderCountLevel3)
        {
            _mount = url;
            _userNames = userNames;
            _folderCountLevel1 = folderCountLevel1;
            _folderCountLevel2 = folderCountLevel2;
            _folderCountLevel3 = folderCountLevel3;
            // Each instance gets its own connection group, so its HTTP keep-alive connections are
            // kept apart from those of other instances.
            _connectionGroupName = Guid.NewGuid().ToString();
        }

        public SupportMask SupportMask
        {
            get { return SupportMask.ReadOnly; }
        }

        public bool IsReady
        {
            get { return true; }
        }

        public GenericFolder EnumerateFolders()
        {
            var root = new GenericFolder();
            // The tree holds one folder whose key equals its name. SelectFolder accepts any
            // non-null key and changes nothing, so which folder is selected has no effect.
            root.CreateFolder("Alle Nachrichten").Key = "Alle Nachrichten";
            return root;
        }

        public object CreateFolder(object parent, string name)
        {
            throw new NotSupportedException();
        }

        public void SelectFolder(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
        }

        public bool IsReadOnlyFolder
        {
            get { throw new InvalidOperationException(); }
        }

        public void StoreMessage(Stream stream, DateTime? dateTimeUtc)
        {
            throw new NotSupportedException();
        }

        public int GetMessageList(DownloadStatus onProgress)
        {
            // Only rewinds the counter. The returned count is 0 no matter how many summaries
            // GetNextEmail will then produce.
            _i = -1;
            return 0;
        }

        public EmailSummary GetNextEmail()
        {
            _i++;
            // Indices 0 through 99999 give "Test 1" to "Test 100000". Every later call keeps
            // returning null, because _i only grows until GetMessageList resets it.
            if (_i >= 100000)
            {
                return null;
            }
            var result = new EmailSummary();
            result.Key = Guid.NewGuid();
            result.DateUtc = DateTime.UtcNow;
            result.DisplayName = "Test " + (_i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            result.NormalizedMessageID = Text.EncodeUTF8(Guid.NewGuid().ToString() + "@localhost.com");
            result.NormalizedHeaderHash = "4108050009C0B00F82CCB88431B36AC3";
            result.IsRead = true;
            result.IsSent = false;
            result.MustNotDelete = false;
            // Random.Next(n) yields 0..n-1, so adding 1 gives 1..n; with folderCountLevel1 = 3 the
            // first level is 1, 2 or 3. A count of 0 always gives 1, a negative count throws, and
            // an empty userNames array fails at the index.
            result.OverrideFolder = FolderNameUtil.Escape(_userNames[_random.Next(_userNames.Length)])
                + "/" + (_random.Next(_folderCountLevel1) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "/" + (_random.Next(_folderCountLevel2) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                + "/" + (_random.Next(_folderCountLevel3) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return result;
        }

        public void Download(object key, Stream stream)
        {
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(_mount);
            // Only a generator on the local machine may use an untrusted SSL certificate
            http.ServerCertificateValidationCallback
                = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None || http.RequestUri.IsLoopback;
            try
            {
                http.Proxy = null; // Improves performance
                http.Method = "GET";
                // Uses the per-instance group set in the constructor, so repeated downloads can
                // share pooled connections.
                http.ConnectionGroupName = _connectionGroupName;
                using (var response = http.GetResponse())
                {
                    using (var responseStream = response.GetResponseStream())
                    {
                        StreamUtil.CopyStreamData(responseStream, stream);
                    }
                }
            }
            finally
            {
                // Runs whether or not the request or the copy threw, so the request is released on
                // every path.
                HttpWebRequestUtil.DisposeHttpWebRequest(http);
            }
        }

        public void DeleteMessage(object key)
        {
            throw new NotSupportedException();
        }

        public void CommitDelete()
        {
            throw new NotSupportedException();
        }

        public void SetEralviRioHint(object key, string storeHint)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }

        public void StoreMessageEnd()
        {
        }
    }
}
