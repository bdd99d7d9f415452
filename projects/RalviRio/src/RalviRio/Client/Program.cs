using System;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Core;

namespace RalviRio.Client;

/// <summary>
/// The start of the Windows Forms client (EntryPoint sends "gui" here).
/// </summary>
public static class Program
{
    /// <summary>
    /// Set when the client shall start again (or start RestartFileName) after its main window closed.
    /// </summary>
    public static bool Restart;

    /// <summary>
    /// The program to start instead of the client when Restart is set, or null for the client itself.
    /// </summary>
    public static string? RestartFileName;

    /// <summary>
    /// The arguments of RestartFileName.
    /// </summary>
    public static string? RestartArguments;

    /// <summary>
    /// Windows Forms entry point: the start-up of the command line client, then the login dialog and the main window.
    /// </summary>
    public static int GuiMain(string[] args)
    {
        ProductInfo.Environment = MSEnv.Environment_.BriteTec;
        ProductInfo.ProductType = ProductType.Unknown;
        ProductInfo.MaybeLoadClientBranding();
        EnvironmentBootstrap.Initialize_NoCloudServer();

        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        Application.ThreadException += (sender, e) => MessageDisplay.Exception(null, e.Exception);

        RuntimeInitializer.Initialize();

        ConnectorBootstrap.Initialize(null);
        ClientStartup.Initialize();

        ClientApplication.Run(args);
        return 0;
    }
}
