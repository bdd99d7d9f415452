using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace App.ProcessControl {
    /// <summary>
    /// Native named pipe client and listener.
    /// </summary>
    public static class NamedPipeNative {

        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint PIPE_READMODE_MESSAGE = 2;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_PIPE_BUSY = 231;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_PIPE_CONNECTED = 535;

        /// <summary>
        /// Send a message to the named pipe server and receive a reply in the same operation.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool CallNamedPipe(
            string lpNamedPipeName,
            IntPtr lpInBuffer,
            uint nInBufferSize,
            IntPtr lpOutBuffer,
            uint nOutBufferSize,
            out uint lpBytesRead,
            uint nTimeOut);

        /// <summary>
        /// Waits until either a time-out interval elapses or an instance of the specified named pipe is available for connection (that is, the pipe's server process has a pending ConnectNamedPipe operation on the pipe).
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);

        /// <summary>
        /// Creates or opens a pipe.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateFile", SetLastError = true)]
        internal static extern IntPtr CreateFile(
            string lpFileName, 
            uint dwDesiredAccess, 
            uint dwShareMode, 
            IntPtr lpSecurityAttributes, 
            uint dwCreationDisposition, 
            uint dwFlagsAndAttributes, 
            IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool ReadFile(SafeFileHandle hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, [In] IntPtr lpOverlapped);

        [DllImport("Kernel32.dll", SetLastError = true)]
        internal static extern IntPtr CreateNamedPipe(
            String lpName,
            UInt32 dwOpenMode,
            UInt32 dwPipeMode,
            UInt32 nMaxInstances,
            UInt32 nOutBufferSize,
            UInt32 nInBufferSize,
            UInt32 nDefaultTimeOut,
            SecurityAttributes lpSecurityAttributes);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

        [DllImport("kernel32.dll")]
        internal static extern Boolean CloseHandle(IntPtr hObject);

        /// <summary>
        /// Disconnects the server side of a named pipe instance from a client process (see ConnectNamedPipe).
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool DisconnectNamedPipe(SafeFileHandle hNamedPipe);

        /// <summary>
        /// Flushes the buffers of a file and causes all buffered data to be written to a file.
        /// </summary>
        [DllImport("kernel32.dll")]
        internal static extern bool FlushFileBuffers(SafeFileHandle hFile);

        [DllImport("kernel32.dll")]
        internal static extern bool SetNamedPipeHandleState(IntPtr hNamedPipe, ref uint lpMode, IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

        public static Stream OpenClient(String pipeName) {
            var pipeAddress = @"\\.\pipe\" + pipeName;

            //Retry for up to 20 seconds to connect to an available pipe.
            var waitTimeoutTime = DateTime.UtcNow.AddSeconds(20);
            while (true) {
                //Now open the pipe double-duplex
                var pipeHandle = CreateFile(pipeAddress, GENERIC_READ | GENERIC_WRITE, 0,
                    IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                if (!IsValid(pipeHandle)) {
                    int err = Marshal.GetLastWin32Error();
                    switch (err) {
                        case ERROR_FILE_NOT_FOUND: //No pipe file yet
                            if (DateTime.UtcNow < waitTimeoutTime) {
                                Thread.Sleep(500);
                                continue;
                            }
                            break;

                        case ERROR_PIPE_BUSY: //The pipe is opened by someone else
                            if (DateTime.UtcNow < waitTimeoutTime) {
                                WaitNamedPipe(pipeAddress, 500);
                                continue;
                            }
                            break;
                    }
                    throw new IOException("Error making connection, error code = " + err);
                }
                //Set it to Message mode
                uint readmode = PIPE_READMODE_MESSAGE;
                SetNamedPipeHandleState(pipeHandle, ref readmode, IntPtr.Zero, IntPtr.Zero);
                return new PipeStream(new SafeFileHandle(pipeHandle, true));
            }
        }

        private static bool IsValid(IntPtr handle) {
            return handle != IntPtr.Zero && handle != new IntPtr(-1);
        }

        public static IPipeListener CreateListener(String pipeName) {
            return new PipeListener(pipeName);
        }

        private class PipeStream : FileStream {
            public PipeStream(SafeFileHandle handle) : base(handle, FileAccess.ReadWrite) { }

            public override void Close() {
                //Write out what is still buffered, then wait for the reader to finish reading.
                Flush();
                FlushFileBuffers(this.SafeFileHandle);
                //Disconnect all the clients
                DisconnectNamedPipe(this.SafeFileHandle);
                base.Close();
            }

            public override int Read(byte[] array, int offset, int count) {
                if (offset != 0) {
                    //Read into a temporary buffer and copy it to the requested offset.
                    var tempArray = new byte[count];
                    var receivedCount = Read(tempArray, 0, count);
                    Array.Copy(tempArray, 0, array, offset, receivedCount);
                    return receivedCount;
                }
                else {
                    uint cbRead;
                    if (!ReadFile(this.SafeFileHandle, array, (uint)count, out cbRead, IntPtr.Zero)) {
                        //ERROR_MORE_DATA means the message is larger than the buffer; the rest follows with the next read.
                        int s_lastError = Marshal.GetLastWin32Error();
                        if (s_lastError != ERROR_MORE_DATA) {
                            Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                        }
                    }
                    return (int)cbRead;
                }
            }

            public override int ReadByte() {
                byte[] bytes = new byte[1];
                if (Read(bytes, 0, 1) == 0) {
                    return -1;
                }
                else {
                    return (int)bytes[0];
                }
            }
        }

        private class PipeListener : IDisposable,IPipeListener {
            private String _pipeName;
            private IntPtr m_handle;  //Keep this around to check for new connections
            public PipeListener(String path) {
                _pipeName = path;
                CreatePipeServer();
            }

            void CreatePipeServer() {
                //Setup the pipe with the right security access to mirrored to allow the server and client to speak

                CommonSecurityDescriptor securityDescriptor = GetProposedSecurityDescriptor();
                byte[] securityDescriptorBinary = new byte[securityDescriptor.BinaryLength];
                securityDescriptor.GetBinaryForm(securityDescriptorBinary, 0);

                GCHandle pinnedHandle = GCHandle.Alloc(securityDescriptorBinary, GCHandleType.Pinned);
                try {
                    SecurityAttributes sa = new SecurityAttributes();
                    sa.Length = Marshal.SizeOf(sa);
                    sa.Descriptor = Marshal.UnsafeAddrOfPinnedArrayElement(securityDescriptorBinary, 0);
                    sa.InheritHandle = 0;
                    m_handle = CreateNamedPipe(
                        @"\\.\pipe\" + _pipeName,
                        0x00000003,  //Duplex
                        0x00000004,  //Message-based,
                        255,        //MaxInstances - tested limit
                        4096,       //OutBufferSize
                        4096,       //InBufferSize
                        1000,       //Timeout: 1,0 secs,
                        sa);
                    if (!IsValid(m_handle)) {
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }
                }
                finally {
                    pinnedHandle.Free();
                }
            }

            /// <summary>
            /// Builds the security descriptor for the pipe.
            /// </summary>
            static CommonSecurityDescriptor GetProposedSecurityDescriptor() {
                //Security descriptor = Access Control list 
                var everyone_denied_sid = new SecurityIdentifier(@"S-1-1-0");
                var acl = new DiscretionaryAcl(false, false, 1 //Just one entry: Deny
                    );
                acl.AddAccess(
                    AccessControlType.Deny, //Deny access
                    everyone_denied_sid,        //
                    -1,              //All Access rights
                    InheritanceFlags.None,      //Defaults
                    PropagationFlags.None       //Defaults
                    );
                acl.AddAccess(
                    AccessControlType.Allow, //Allow access
                    WindowsIdentity.GetCurrent().User,        //
                    -1,              //All Access rights
                    InheritanceFlags.None,      //Defaults
                    PropagationFlags.None       //Defaults
                    );


                var sd = new CommonSecurityDescriptor(false, //isContainer
                    false, //isDS
                    ControlFlags.OwnerDefaulted | ControlFlags.GroupDefaulted | ControlFlags.DiscretionaryAclPresent, //flags
                    null, //owner
                    null, //group
                    null, //system acl
                    acl); //discretionary acl
                return sd;
            }

            public Stream Accept() {
                //Wait for a client to connect
                if (ConnectNamedPipe(m_handle, IntPtr.Zero) || Marshal.GetLastWin32Error() == ERROR_PIPE_CONNECTED) {
                    if (m_handle == IntPtr.Zero) return null;
                    //Get the new stream, and make a new one pending
                    Stream s = new PipeStream(new SafeFileHandle(m_handle, true));
                    CreatePipeServer();
                    return s;
                }
                else {
                    throw new IOException("Named pipe server interrupted while waiting for connect");
                }
            }

            public void Dispose() {
                Release();
            }

            /// <summary>
            /// When the user calls Dispose, disconnect the server connection, for the active connection, or the pending connection.
            /// </summary>
            public void Release() {
                if (m_handle != IntPtr.Zero) {
                    //Stop a worker thread if it is waiting
                    uint cbWritten;
                    CallNamedPipe(@"\\.\pipe\" + _pipeName, IntPtr.Zero, 0, IntPtr.Zero, 0, out cbWritten, 1);

                    //This will unblock ConnectNamedPipe, if it is still blocked, make it throw an exception and close the server
                    CloseHandle(m_handle);
                    m_handle = IntPtr.Zero;
                }

            }

        }

        [StructLayout(LayoutKind.Sequential)]
        internal class SecurityAttributes {
            internal int Length = 0;
            internal IntPtr Descriptor = IntPtr.Zero;
            internal int InheritHandle = 0;
        }
    }
}
