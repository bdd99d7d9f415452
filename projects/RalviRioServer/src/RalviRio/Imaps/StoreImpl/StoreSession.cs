/*
 * Holds one archive-service session for an IMAP client and turns its folder requests into service
 * calls. Every call goes through Invoke, which checks the disposed flag and passes the client's
 * remote endpoint and the session ID to the service client. A timer started in the constructor
 * sends KeepAlive every minute until a login failure or Dispose stops it. GetFolderNames lists the
 * encoded folder names plus one fixed entry, which OpenFolder recognises and answers with an
 * InboxFolder. Folder contents come from the provider and go back to it through
 * ReleaseFolderContents.
 */
using System;
using System.Collections.Generic;
using System.Net;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

using ah;
using ax;
using az;
using bu;
using dm;
using eq;
using ew;

using Timer = System.Threading.Timer;

namespace RalviRio.Imaps.StoreImpl
{
    public sealed class StoreSession : IDisposable, IImapStore
    {
        private ServiceClient serviceClient;
        private MSBinaryString sessionID;
        private bool disposed;
        private ClientInfo clientInfo;
        private FolderContentsProvider folderContentsProvider;
        private Timer keepAliveTimer;
        /// <summary>
        /// Set while a keep-alive call is in progress, so a tick that fires before the previous
        /// call returns is skipped instead of stacking calls.
        /// </summary>
        private bool keepAliveRunning;

        public bool ImapConnectionLogEnabled { get; private set; }

        /// <summary>
        /// All arguments are validated before anything is stored, so a failed construction never
        /// starts the timer.
        /// </summary>
        public StoreSession(ServiceClient serviceClient, MSBinaryString sessionID, IPEndPoint remoteEndPoint, FolderContentsProvider folderContentsProvider, bool imapConnectionLogEnabled)
        {
            if (serviceClient == null)
            {
                throw new ArgumentNullException(Strings.Get(244183));
            }
            if (sessionID.Equals(Guid.Empty))
            {
                throw new ArgumentOutOfRangeException(Strings.Get(245048));
            }
            if (remoteEndPoint == null)
            {
                throw new ArgumentNullException(Strings.Get(268884));
            }
            if (folderContentsProvider == null)
            {
                throw new ArgumentNullException(Strings.Get(268905));
            }

            this.serviceClient = serviceClient;
            this.sessionID = sessionID;
            this.clientInfo = new ClientInfo { RemoteEndPoint = remoteEndPoint };
            this.folderContentsProvider = folderContentsProvider;
            ImapConnectionLogEnabled = imapConnectionLogEnabled;
            // Due time and period are both 60000 ms, so the first keep-alive goes out one minute
            // after construction and then every minute after that.
            keepAliveTimer = new Timer(OnKeepAlive, null, 60000, 60000);
        }

        private void OnKeepAlive(object state)
        {
            if (keepAliveRunning)
            {
                return;
            }

            keepAliveRunning = true;
            try
            {
                Invoke(service => service.KeepAlive());
            }
            catch (ServerLoginFailedException ex)
            {
                Disposer.Dispose(ref keepAliveTimer);
                DebugLog.WriteLine(Strings.Get(268938), new object[] { ex });
            }
            catch (Exception ex)
            {
                DebugLog.WriteException(Strings.Get(268995), ex);
            }
            finally
            {
                // Reset in finally so that an exception cannot leave every later tick skipped.
                keepAliveRunning = false;
            }
        }

        /// <summary>
        /// The timer is stopped first so no keep-alive overlaps the logout. Logout must be sent
        /// before disposed is set, because Invoke throws once disposed is true. Clearing
        /// serviceClient makes a second Dispose skip the logout, and a failed logout is logged
        /// without stopping disposal.
        /// </summary>
        public void Dispose()
        {
            Disposer.Dispose(ref keepAliveTimer);
            if (serviceClient != null)
            {
                try
                {
                    Invoke(service => service.Logout());
                }
                catch (Exception ex)
                {
                    DebugLog.WriteException(Strings.Get(269032), ex);
                }
            }
            serviceClient = null;
            disposed = true;
        }

        public void Invoke(Action<IRalviRioService> action)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(Strings.Get(269081));
            }
            // A new ClientEndPoint is built from the stored remote endpoint on each call.
            // Exceptions from the service client reach the caller.
            serviceClient.Invoke(new ClientEndPoint(clientInfo.RemoteEndPoint), sessionID, action);
        }

        /// <summary>
        /// The disposed check sits outside the try, so a call after Dispose throws. Any failure
        /// during the service calls is logged instead and yields an empty array that lacks even the
        /// fixed first entry.
        /// </summary>
        public string[] GetFolderNames()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(Strings.Get(269081));
            }

            try
            {
                bool usesUserRoot = false;
                string userName = null;
                // Both values are fetched inside a single Invoke.
                Invoke(service =>
                {
                    usesUserRoot = service.UsesUserRoot();
                    userName = service.GetUserName();
                });

                string rootPath;
                string prefix;
                // With a user root, the tree is fetched below that root and each name gets the
                // root plus a separator in front, so node A becomes root, separator, A. Without a
                // user root, the tree is fetched from a null root and names are used as they are.
                if (usesUserRoot)
                {
                    rootPath = ArchivePath.GetUserRoot(userName);
                    prefix = rootPath + Strings.Get(7373);
                }
                else
                {
                    rootPath = null;
                    prefix = string.Empty;
                }

                FolderTreeNode folderTree = null;
                // If this leaves folderTree null, the loop below throws, and the catch turns that
                // into an empty array.
                Invoke(service => folderTree = service.GetFolderTree(rootPath, int.MaxValue, true));

                List<string> result = new List<string>();
                // This fixed name always comes first. It is the same string OpenFolder compares
                // against to return an InboxFolder.
                result.Add(Strings.Get(93893));
                foreach (FolderTreeNode node in folderTree.GetAllDescendants())
                {
                    string fullName = prefix + (node.FullName ?? string.Empty);
                    // A name can only be empty when there is no prefix and the node's FullName is
                    // null or empty. Such names are left out.
                    if (fullName.Length > 0)
                    {
                        result.Add(ImapFolderNames.Encode(fullName));
                    }
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                DebugLog.WriteException(Strings.Get(269098), ex);
                return new string[0];
            }
        }

        /// <summary>
        /// Returns null instead of throwing for a name that fails to decode and for any failure
        /// while fetching contents. Only a call after Dispose throws.
        /// </summary>
        public IImapFolder OpenFolder(string folderName)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(Strings.Get(269081));
            }

            try
            {
                // The fixed inbox name matches case-insensitively and needs no service call.
                if (string.Compare(folderName, Strings.Get(93893), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return new InboxFolder();
                }

                string folderPath = ImapFolderNames.Decode(folderName);
                if (folderPath == null)
                {
                    return null;
                }

                FolderContents contents = null;
                // The provider receives the service handed to the Invoke callback, so the contents
                // are fetched under this session's ID.
                Invoke(service => contents = folderContentsProvider.GetFolderContents(service, folderPath));
                return new StoreFolder(this, contents);
            }
            catch (Exception ex)
            {
                DebugLog.WriteException(Strings.Get(269131), ex);
                return null;
            }
        }

        /// <summary>
        /// There is no disposed check here, so this does not throw ObjectDisposedException after
        /// Dispose.
        /// </summary>
        public void ReleaseFolderContents(FolderContents contents)
        {
            folderContentsProvider.Release(contents);
        }
    }
}
