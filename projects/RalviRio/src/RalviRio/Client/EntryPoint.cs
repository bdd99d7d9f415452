using RalviRio.Core;
using System;

namespace RalviRio.Client;

/// <summary>
/// Represents a simple class with a static main method.
/// </summary>
public class EntryPoint
{
    /// <summary>
    /// The main entry point of the application.
    /// </summary>
    /// <param name="args_">Command line arguments.</param>
    /// <returns>The exit code of the program.</returns>
    [STAThread]
    public static int Main(string[] args_)
    {
        NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SEM_FAILCRITICALERRORS);

        MSEnv.Initialize();

        if (args_.Length == 0)
        {
            return 1;
        }

        string function = args_[0];
        var args = new string[args_.Length - 1];
        Array.Copy(args_, 1, args, 0, args.Length);
        return function switch
        {
            "gui" => Program.GuiMain(args),
            "cmd" => RalviRio.Client.Cmd.Program.Main_(args),
            _ => 1,
        };
    }
}
