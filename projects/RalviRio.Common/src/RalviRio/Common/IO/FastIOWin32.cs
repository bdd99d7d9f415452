/*
 * Declares the kernel32 file search functions together with a handle type that ends a search
 * automatically and a class that matches the native find-data layout.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace RalviRio.Common.IO
{
    internal sealed class FastIOWin32
    {
        /// <summary>
        /// SetLastError keeps the Win32 error of a failed search so callers can read it with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto, BestFitMapping = false)]
        internal static extern SafeFindHandle FindFirstFile(string lpFileName,
            [In, Out] WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Auto, BestFitMapping = false)]
        internal static extern bool FindNextFile(SafeFindHandle hndFindFile,
            [In, Out, MarshalAs(UnmanagedType.LPStruct)] WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32")]
        internal static extern bool FindClose(IntPtr hndFindFile);

        /// <summary>
        /// The search is closed in ReleaseHandle when the handle is disposed or finalized; the base
        /// class treats 0 and -1 as invalid, so a failed FindFirstFile result never reaches
        /// FindClose.
        /// </summary>
        internal sealed class SafeFindHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            internal SafeFindHandle() : base(true)
            {
            }

            protected override bool ReleaseHandle()
            {
                return FindClose(handle);
            }
        }

        [Serializable()]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto),
         BestFitMapping(false)]
        internal sealed class WIN32_FIND_DATA
        {
            /// <summary>
            /// Fields have to keep this order and type, because the class is laid out sequentially
            /// to match the native structure. The 64-bit size is nFileSizeHigh shifted left by 32
            /// plus nFileSizeLow: high 1 and low 0 give 4294967296 bytes.
            /// </summary>
            internal uint dwFileAttributes;
            internal uint ftCreationTime_dwLowDateTime;
            internal uint ftCreationTime_dwHighDateTime;
            internal uint ftLastAccessTime_dwLowDateTime;
            internal uint ftLastAccessTime_dwHighDateTime;
            internal uint ftLastWriteTime_dwLowDateTime;
            internal uint ftLastWriteTime_dwHighDateTime;
            internal uint nFileSizeHigh;
            internal uint nFileSizeLow;
            internal uint dwReserved0;
            internal uint dwReserved1;

            /// <summary>
            /// Names are marshaled as fixed-length character buffers inside the structure, not as
            /// pointers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            internal string cFileName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            internal string cAlternateFileName;
        }
    }
}
