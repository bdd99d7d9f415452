/*
 * Starts the configuration program: sets up Windows Forms, shows unhandled UI-thread exceptions in
 * a message and runs the main window with the security page.
 */
namespace RalviRio.Server.Config;

using System;
using System.Windows.Forms;

/// <summary>
/// The start of ZaldeLioConfig.exe, the server configuration program.
/// </summary>
static class Program
{
	[STAThread]
	static void Main()
	{
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault( false );
		Application.SetUnhandledExceptionMode( UnhandledExceptionMode.CatchException );
		Application.ThreadException += ( sender, e ) => MessageDisplay.Exception( null, e.Exception );
		Application.Run( new ConfigMainForm( new PageSecurity() ) );
	}
}
