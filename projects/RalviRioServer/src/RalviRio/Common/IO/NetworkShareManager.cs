/*
 * Connects Windows network shares with stored credentials and disconnects them again when the
 * manager is disposed or finalized. CreateUserSelectedNetworkShares walks the requested shares and
 * hands each one to CreateNetworkShares. That method decrypts the password with the nested
 * Cryptography class, calls WNetAddConnection2 and reports whether the connection succeeded. Only
 * paths that connected are kept in createdSharePaths, the one piece of shared state: it lets later
 * requests skip paths already connected and tells Dispose which connections to cancel. Failures
 * are logged per share and never stop the loop, so the caller receives no error and has to rely on
 * the server log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using RalviRio.Common.Types;

namespace RalviRio.Common.IO
{
    /// <summary>
    /// Manages network shares using Win32 API
    /// </summary>
    public sealed class NetworkShareManager : IDisposable
    {
        #region Private fields

        /// <summary>
        /// List of SMB paths created 
        /// </summary>
        private readonly List<string> createdSharePaths;

        /// <summary>
        /// Flag indicating if object is disposed or not
        /// </summary>
        private bool isDisposed;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes NetworkShareManager
        /// </summary>
        public NetworkShareManager()
        {
            // The list starts empty and only paths whose connection succeeded are added, so
            // disposing a manager that connected nothing makes no Win32 calls.
            createdSharePaths = new List<string>();
        }

        /// <summary>
        /// Create network shares on provided SMB paths.
        /// </summary>
        /// <param name="userSelectedShares">List containing user input for creating SMB share</param>
        public void CreateUserSelectedNetworkShares(List<NetworkShareProvider> userSelectedShares)
        {
            // A null or empty request does nothing and is not an error; connections made by
            // earlier calls stay in place.
            if (userSelectedShares == null || userSelectedShares.Count == 0)
            {
                return;
            }
            // Shares are connected one at a time in list order; a failure on one share is logged
            // inside CreateNetworkShares and the loop moves on to the next.
            foreach (NetworkShareProvider share in userSelectedShares)
            {
                // False covers both a failed connection and a path that is already recorded, so a
                // path listed twice is connected and recorded once: the first entry returns true
                // and is added, the second finds the path and returns false.
                if(CreateNetworkShares(share))
                {
                    createdSharePaths.Add(share.SharePath);
                }
            }
        }

        /// <summary>
        /// Disconnects all network shares created by this instance
        /// </summary>
        public void Dispose()
        {
            // Runs the shared cleanup, then suppresses the finalizer because the connections it
            // would cancel are already gone.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Disconnects the created network shares when the object is collected without being disposed
        /// </summary>
        ~NetworkShareManager()
        {
            // Cancels connections that are still recorded when the object was never disposed,
            // using the same cleanup as Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Disconnects all created network shares once
        /// </summary>
        /// <param name="disposing">True if called from Dispose, false if called from the finalizer</param>
        protected void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls, and a finalizer run after Dispose, return at
            // once.
            if (isDisposed)
            {
                return;
            }

            // Iterates over a copy because each path is removed from the list inside the loop,
            // which would break an enumerator over the list itself.
            foreach (string sharePath in createdSharePaths.ToArray())
            {
                // A failed disconnect is only logged, so the path is still removed below and
                // nothing retries it later.
                DisconnectNetworkShare(sharePath);
                createdSharePaths.Remove(sharePath);
            }

            // Set after every recorded path has been tried; the list is empty at this point.
            isDisposed = true;
        }

        /// <summary>
        /// Create network share on provided SMB path
        /// </summary>
        /// <param name="userInput">User input to create share</param>
        /// <returns>True if share is created, false otherwise</returns>
        private bool CreateNetworkShares(NetworkShareProvider userInput)
        {
            // Every exception, from decryption or from the Win32 call, is caught below, so one bad
            // share yields false instead of ending the caller's loop.
            try
            {
                // Skip share that is already created
                if (createdSharePaths.Any(p => p == userInput.SharePath))
                {
                    // Returning false keeps the path from being added a second time, which would
                    // make Dispose cancel the same connection twice.
                    return false;
                }

                Logger.Info("creating network share: $", userInput.SharePath);

                // Connects the remote name as a disk share without a local drive letter, since
                // lpLocalName stays null, and flags 0 asks for a connection that is not remembered
                // in the user profile. The password is decrypted inline, so a value protected on
                // another machine or with other entropy throws CryptographicException before the
                // call is made. The native function takes the password before the user name.
                int res = WNetAddConnection2(new NETRESOURCE()
                {
                    dwType = RESOURCETYPE.RESOURCETYPE_DISK,
                    dwScope = RESOURCE_CONTEXT.RESOURCE_GLOBALNET,
                    dwDisplayType = RESOURCEDISPLAYTYPE.RESOURCEDISPLAYTYPE_SHARE,
                    lpRemoteName = userInput.SharePath
                }, Cryptography.DecryptStringFromBytes(userInput.Password), userInput.UserName, 0);
                // A non-zero return is a Win32 error code; wrapping it in Win32Exception gives the
                // system's message for that code, which the catch block logs.
                if (res != 0)
                {
                    throw new Win32Exception(res);
                }
                // The share path is filled into the localized success text.
                ServerLog.Info(Localization.Get("IDMSG_CREATING_NETWORKSHARE_SUCCESSFUL"), userInput.SharePath);
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.WriteError(Localization.Get("IDMSG_CREATING_NETWORKSHARE_FAILED"), ex);
                // A CryptographicException is replaced by the localized text saying the stored
                // value could not be decrypted; any other exception, including the Win32Exception
                // above, keeps its own message.
                string errorMessage = ex is CryptographicException 
                    ? Localization.Get("IDMSG_ERROR_VALUE_COULDNT_BE_DECRYPTED") 
                    : ex.Message;
                // The server log gets the share path and the chosen message, while the debug log
                // above keeps the full exception.
                ServerLog.Error(Localization.Get("IDMSG_CREATING_NETWORKSHARE_FAILED_SPECIFIC"),
                    userInput.SharePath,
                    errorMessage);
                return false;
            }
        }

        /// <summary>
        /// Disconnect network share on SMB path
        /// </summary>
        /// <param name="networkShare">SMB path for mounted network share to be disconnected</param>
        private static void DisconnectNetworkShare(string networkShare)
        {
            // Like the connect method, any failure is logged and swallowed so Dispose can go on
            // with the remaining paths.
            try
            {
                // Flags 0 leaves the user profile untouched, and force set to true cancels the
                // connection even while files on the share are still open.
                int res = WNetCancelConnection2(networkShare, 0, true);
                // Same rule as on connect: any non-zero result is an error code turned into a
                // Win32Exception.
                if (res != 0)
                {
                    throw new Win32Exception(res);
                }
                ServerLog.Info(Localization.Get("IDMSG_DISCONNECTING_NETWORKSHARE_SUCCESSFUL"), networkShare);
            }
            catch (Exception ex)
            {
                DebugLog.WriteError(Localization.Get("IDMSG_CREATING_NETWORKSHARE_FAILED"), ex);

                // The localized template receives the share path, the system message and a
                // localized hint text, in that order.
                ServerLog.Error(Localization.Get("IDMSG_DISCONNECTING_NETWORKSHARE_FAILED_SPECIFIC"),
                    networkShare
                    , ex.Message, Localization.Get("IDSMSG_DISCONNECTING_NETWORKSHARE_FAILED_SOLUTION"));
            }
        }

        #region Win32 API Imports

        /// <summary>
        /// No CharSet is set, so the strings in the call and in NETRESOURCE are marshaled as ANSI
        /// text.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

        /// <summary>
        /// Returns 0 on success or a Win32 error code, which DisconnectNetworkShare turns into a
        /// Win32Exception.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        #endregion

        #region Structures and Enums

        /// <summary>
        /// Describes a shareable resource that is managed by a network provider
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class NETRESOURCE
        {
            /// <summary>
            /// Scope of the enumeration 
            /// </summary>
            public RESOURCE_CONTEXT dwScope;

            /// <summary>
            /// Type of resource 
            /// </summary>
            public RESOURCETYPE dwType;

            /// <summary>
            /// Display type of the resource
            /// </summary>
            public RESOURCEDISPLAYTYPE dwDisplayType;

            /// <summary>
            /// Usage of the resource
            /// </summary>
            public int dwUsage;

            /// <summary>
            /// Pointer to a string variable that contains the local name of a drive or printer port for a connection.
            /// </summary>    
            public string lpLocalName;

            /// <summary>
            /// Pointer to a null-terminated string that contains the remote network name
            /// </summary>
            public string lpRemoteName;

            /// <summary>
            /// Null-terminated string that contains a comment supplied by the network provider
            /// </summary>
            public string lpComment;

            /// <summary>
            /// Null-terminated string that contains the name of the provider that owns the resource
            /// </summary>
            public string lpProvider;
        }

        /// <summary>
        /// Contains values that are used with the NETRESOURCE structure when enumerating network resources
        /// </summary>
        public enum RESOURCE_CONTEXT
        {
            /// <summary>
            /// Enumerate the network
            /// </summary>
            RESOURCE_GLOBALNET = 0x00000002,

            /// <summary>
            /// Enumerate only currently connected resources
            /// </summary>
            RESOURCE_CONNECTED = 0x00000001,

            /// <summary>
            /// Enumerate all remembered resources
            /// </summary>
            RESOURCE_REMEMBERED = 0x00000003,

            /// <summary>
            /// Undocumented feature
            /// </summary>
            RESOURCE_REMOTE = 0x00000004,

            /// <summary>
            /// Enumerate only resources in the network context of the caller
            /// </summary>
            RESOURCE_CONTEXTUAL = 0x00000005,
        };

        /// <summary>
        /// Type of a network resource
        /// </summary>
        public enum RESOURCETYPE
        {
            /// <summary>
            /// All resources
            /// </summary>
            RESOURCETYPE_ANY = 0x00000000,

            /// <summary>
            /// Disk resources
            /// </summary>
            RESOURCETYPE_DISK = 0x00000001,

            /// <summary>
            /// Print resources
            /// </summary>
            RESOURCETYPE_PRINT = 0x00000002,

            /// <summary>
            ///  Reserved; do not use
            /// </summary>
            RESOURCETYPE_RESERVED = 0x00000008,
        };

        /// <summary>
        /// Display type of a network resource
        /// </summary>
        public enum RESOURCEDISPLAYTYPE
        {
            /// <summary>
            /// Default method of viewing resources
            /// </summary>
            RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,

            /// <summary>
            /// Displays resources in a domain.
            /// </summary>
            RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,

            /// <summary>
            /// Displays resources in a server
            /// </summary>
            RESOURCEDISPLAYTYPE_SERVER = 0x00000002,

            /// <summary>
            /// Display shares as individual resources
            /// </summary>
            RESOURCEDISPLAYTYPE_SHARE = 0x00000003,

            /// <summary>
            /// Displays resources that represents a file
            /// </summary>
            RESOURCEDISPLAYTYPE_FILE = 0x00000004,

            /// <summary>
            /// Displays resources that is a group of any kind
            /// </summary>
            RESOURCEDISPLAYTYPE_GROUP = 0x00000005,

            /// <summary>
            /// Displays resources that represents a generic networking provider supplied view of the resources
            /// </summary>
            RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,

            /// <summary>
            /// A network share to which no connection has yet been established.
            /// </summary>
            RESOURCEDISPLAYTYPE_ROOT = 0x00000007,

            /// <summary>
            /// A network share that represents a collection of network shares as it exists on a disk drive
            /// </summary>
            RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,

            /// <summary>
            /// Displays resources that represent a directory
            /// </summary>
            RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,

            /// <summary>
            /// Displays resources that represent a tree
            /// </summary>
            RESOURCEDISPLAYTYPE_TREE = 0x0000000A,

            /// <summary>
            /// Displays resources that represent a directory service container
            /// </summary>
            RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000B,
        }

        #endregion

        #region Cryptography

        /// <summary>
        /// Class for Cryptographic methods
        /// </summary>
        public static class Cryptography
        {
            /// <summary>
            ///  Additional entropy used when protecting and unprotecting the data.
            /// </summary>
            private static readonly byte[] s_additionalEntropy =
                Encoding.UTF8.GetBytes(string.Join("", Enumerable.Range(0, 16)
                    .Select(x => Convert.ToString(15 - x, 16))));

            /// <summary>
            /// Decrypts a byte array using "DPAPI Local Machine Key". Passing data encrypted by an arbitrary method will result in CryptographicException
            /// </summary>
            /// <param name="sharedPassword">Data to be decrypted</param>
            public static string DecryptStringFromBytes(byte[] sharedPassword)
            {
                //use the LOCAL MACHINE user scope
                byte[] decrypted = ProtectedData.Unprotect(sharedPassword, s_additionalEntropy,
                    DataProtectionScope.LocalMachine);
                // Decodes as UTF-8, the encoding EncryptStringToBytes applies before protecting,
                // so a round trip returns the original string.
                return Encoding.UTF8.GetString(decrypted);
            }

            /// <summary>
            /// Protects the UTF-8 bytes with the machine-wide DPAPI scope and the same fixed
            /// entropy that DecryptStringFromBytes uses. Any account on the same machine can
            /// decrypt the result, but another machine cannot, and changing the entropy would make
            /// every stored password fail with CryptographicException.
            /// </summary>
            public static byte[] EncryptStringToBytes(string usershare)
            {
                //use the LOCAL MACHINE user scope
                return ProtectedData.Protect(Encoding.UTF8.GetBytes(usershare), s_additionalEntropy,
                    DataProtectionScope.LocalMachine);
            }
        }

        #endregion
    }
}
