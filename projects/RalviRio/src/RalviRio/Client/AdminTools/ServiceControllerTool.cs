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
			string AppDir = MSEnv.AppDir;
			string ServiceControllerExePath = Path.Combine(AppDir, "ZaldeLioConfig.exe");

			return ServiceControllerExePath;
		}
	}
}
