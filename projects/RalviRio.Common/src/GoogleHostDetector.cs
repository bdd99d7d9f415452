/*
 * Case-insensitive check of whether a host name is one of the two Gmail IMAP host names.
 */
using System;

internal static class GoogleHostDetector
{
    public static bool IsGoogleServer(string hostName)
    {
        return String.Compare(hostName, "imap.googlemail.com", ignoreCase: true) == 0 || String.Compare(hostName, "imap.gmail.com", ignoreCase: true) == 0;
    }
}
