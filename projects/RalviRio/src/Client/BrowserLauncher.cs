using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Opens addresses in the web browser, files in their programs, and helps text boxes with paths.
/// </summary>
internal static class BrowserLauncher
{
    /// <summary>
    /// Opens the address in the default web browser; with mustSucceed the failure is thrown, otherwise shown.
    /// </summary>
    public static void OpenInWebBrowser(string url, bool mustSucceed)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex) when (!mustSucceed)
        {
            MessageDisplay.Exception(null, ex);
        }
    }

    public static void OpenFile(string path, bool alwaysShowOpenAsDialog)
    {
        if (alwaysShowOpenAsDialog)
        {
            Process.Start(new ProcessStartInfo("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + path) { UseShellExecute = false });
        }
        else
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Creates a shortcut on the user's desktop that starts the program with the arguments and returns its path: a
    /// Windows shortcut (.lnk, through the Windows Script Host) where there is one, else a desktop entry (.desktop).
    /// </summary>
    public static string CreateShortcutOnDesktop(string name, string targetPath, string arguments)
    {
        string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if (string.IsNullOrEmpty(desktop))
            desktop = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        Directory.CreateDirectory(desktop);
        foreach (char c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        Type shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType != null)
        {
            string path = Path.Combine(desktop, name + ".lnk");
            object shell = Activator.CreateInstance(shellType);
            object shortcut = ComHelper.ComInvoke(shell, "CreateShortcut", new object[] { path });
            ComHelper.ComSet(shortcut, "TargetPath", targetPath);
            ComHelper.ComSet(shortcut, "Arguments", arguments);
            ComHelper.ComSet(shortcut, "WorkingDirectory", Path.GetDirectoryName(targetPath));
            ComHelper.ComInvoke(shortcut, "Save", new object[0]);
            return path;
        }
        string entry = Path.Combine(desktop, name + ".desktop");
        File.WriteAllText(entry, "[Desktop Entry]\nType=Application\nName=" + name + "\nExec=mono \"" + targetPath + "\" " + arguments + "\n");
        return entry;
    }

    public static void OpenInNotepad(string path)
    {
        Process.Start(new ProcessStartInfo("notepad.exe", "\"" + path + "\"") { UseShellExecute = true });
    }

    public static void SelectInWindowsExplorer(string path)
    {
        Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\"") { UseShellExecute = true });
    }

    /// <summary>
    /// Whether opening the file could run code (programs and scripts).
    /// </summary>
    public static bool IsUnsafeFile(string fileName)
    {
        string extension = (Path.GetExtension(fileName) ?? string.Empty).ToLowerInvariant();
        switch (extension)
        {
            case ".exe": case ".com": case ".bat": case ".cmd": case ".scr": case ".pif": case ".msi": case ".msp":
            case ".vbs": case ".vbe": case ".js": case ".jse": case ".wsf": case ".wsh": case ".ps1": case ".hta":
            case ".cpl": case ".jar": case ".lnk": case ".reg": case ".dll":
                return true;
            default:
                return false;
        }
    }

    public static void AutoCompleteFiles(TextBox textBox)
    {
        textBox.AutoCompleteSource = AutoCompleteSource.FileSystem;
        textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
    }

    public static void AutoCompleteDirectories(TextBox textBox)
    {
        textBox.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
        textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
    }

    /// <summary>
    /// Shows the progress on the taskbar button of the window's form.
    /// </summary>
    public static void SetWindowTaskbarProgress(Control window, ulong completed, ulong total)
    {
        Form form = window.FindForm();
        if (form != null)
        {
            TaskbarList.SetProgressValue(form.Handle, completed, total);
        }
    }

    /// <summary>
    /// Sets how the taskbar button of the window shows progress.
    /// </summary>
    public static void SetWindowsTaskbarProgressBarState(IntPtr windowHandle, TaskbarProgressState state)
    {
        TaskbarList.SetProgressState(windowHandle, state);
    }
}
