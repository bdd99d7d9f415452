/*
 * Holds a private four-value phase enum and kernel32 bindings that read the free and total space
 * of a folder's drive and the drive's type.
 */
using System;
using System.Runtime.InteropServices;

namespace RalviRio.ServiceFoundation
{
	public sealed partial class RalviRioServiceFoundation : IDisposable
	{
		private enum Phase
		{
			None = 0,
			First = 1,
			Second = 2,
			Third = 3
		}

		private static class NativeMethods
		{
			/// <summary>
			/// Returns false on failure, and SetLastError lets the caller read the cause through
			/// Marshal.GetLastWin32Error.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
			internal static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out long lpFreeBytesAvailable, out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);

			[DllImport("kernel32.dll", EntryPoint = "GetDriveType", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
			internal static extern int GetDriveType(string lpRootPathName);
		}
	}
}
