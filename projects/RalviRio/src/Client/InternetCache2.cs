using System;
using System.IO;

/// <summary>
/// A folder of its own under the temporary folder for the files the client hands to other programs (messages,
/// attachments); DeleteAll removes them when the window closes.
/// </summary>
public sealed class InternetCache2
{
    private readonly string _directory = Path.Combine(Path.GetTempPath(), "RalviRio", Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A path for a new file of the name (in a folder of its own, so names may repeat); the file is not created.
    /// </summary>
    public string CreateFile(string fileName)
    {
        string folder = Path.Combine(_directory, Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, Path.GetFileName(fileName));
    }

    /// <summary>
    /// Deletes the files handed out (read-only ones too) as far as no program holds them open.
    /// </summary>
    public void DeleteAll()
    {
        if (!Directory.Exists(_directory))
        {
            return;
        }

        foreach (string file in Directory.GetFiles(_directory, "*", SearchOption.AllDirectories))
        {
            try
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            catch (IOException)
            {
                // still open in another program
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        try
        {
            Directory.Delete(_directory, true);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
