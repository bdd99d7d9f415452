using System;
using System.IO;

/// <summary>
/// Prepares the environment of a client process that runs without a cloud server: its data directory.
/// </summary>
internal static class EnvironmentBootstrap
{
    private static string _directory;

    /// <summary>
    /// Creates the client's data directory (the debug logs go there).
    /// </summary>
    public static void Initialize_NoCloudServer()
    {
        Directory.CreateDirectory(GetDirectory());
    }

    /// <summary>
    /// The client's data directory.
    /// </summary>
    public static string GetDirectory()
    {
        if (_directory == null)
        {
            _directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalviRio");
        }

        return _directory;
    }
}
