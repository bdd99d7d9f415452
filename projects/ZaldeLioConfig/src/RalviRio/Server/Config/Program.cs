namespace RalviRio.Server.Config;

using System;
using System.Windows.Forms;

using RalviRio.Common.Types;

/// <summary>
/// The start of ZaldeLioConfig.exe, the server configuration program.
/// </summary>
static class Program
{
	[STAThread]
	static void Main()
	{
		ProductInfo.ProductType = ProductType.Server;
		Application.EnableVisualStyles();
		Application.SetCompatibleTextRenderingDefault( false );
		Application.Run( new ConfigMainForm( new PageSecurity() ) );
	}
}
