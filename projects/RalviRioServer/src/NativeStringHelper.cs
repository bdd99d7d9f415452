/*
 * Converts a CoTaskMem-allocated UTF-16 string to a managed string and frees the native buffer.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class NativeStringHelper
{
    public static string LPWStrToString(System.IntPtr lpwstr)
    {
        string s = Marshal.PtrToStringUni(lpwstr);
        Marshal.FreeCoTaskMem(lpwstr);
        return s;
    }
}
