/*
 * Declares Win32 imports from kernel32 that report a drive's free and total space and its drive
 * type, nested privately so only this partial class can call them.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
  private static class NativeMethods
  {
    /// <summary>
    /// Returns false on failure, and because SetLastError is set, the error code can then be read
    /// with Marshal.GetLastWin32Error; the three out values are byte counts.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GetDiskFreeSpaceEx(string drive, out long freeBytesForUser, out long totalBytes, out long freeBytes);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
    internal static extern int GetDriveType(string drive); // returns 2 for a removable device, 3 for an internal hard disk drive
  }
}
