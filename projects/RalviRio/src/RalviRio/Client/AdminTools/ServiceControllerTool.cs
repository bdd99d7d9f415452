/*
 * Starts the executable named by GetServiceControllerPath from the application directory, and does
 * nothing when that file is missing.
 */
using System.Diagnostics;
using System.IO;
using RalviRio.Core;
using System.Windows.Forms;

namespace RalviRio.Client.AdminTools
{
	public static class ServiceControllerTool
	{
		public static void Execute(IPageHost host)
		{
			string ServiceControllerExePath = GetServiceControllerPath();

			if (File.Exists(ServiceControllerExePath) == false) {
				return;
			} else {
				Process.Start(ServiceControllerExePath);
			}
		}

		public static string GetServiceControllerPath()
		{
			return Path.Combine(MSEnv.AppDir, "ZaldeLioConfig.exe");
		}
	}
}
