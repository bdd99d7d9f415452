/*
 * Builds the full paths of the server's configuration, startup script and license files inside a
 * config folder under MSEnv.AppDir, plus a volatile folder beside it. Every getter creates its
 * folder on each call, so callers can open or write the returned path without making the folder
 * first.
 */
using System.IO;
using RalviRio.Core;

	static class ConfigFilePaths
	{

		public static string ManagementServer
		{
			get { return GetPath("RalviRioManagementServer.json"); }
		}

		public static string ManagementServerStartup
		{
			get { return GetPath("RalviRioManagementServerStartup.cmd"); }
		}

		public static string ManagementDatabase
		{
			get { return GetPath("RalviRioManagementDatabase.json"); }
		}

		public static string InstanceHost
		{
			get { return GetPath("RalviRioInstanceHost.json"); }
		}

		public static string InstanceHostStartup
		{
			get { return GetPath("RalviRioInstanceHostStartup.cmd"); }
		}


		public static string ClientAccessServer
		{
			get { return GetPath("RalviRioClientAccessServer.json"); }
		}

		public static string ClientAccessServerStartup
		{
			get { return GetPath("RalviRioClientAccessServerStartup.cmd"); }
		}


		public static string License
		{
			get { return GetPath("RalviRioServiceProviderEditionLicense.lic"); }
		}

		/// <summary>
		/// Directory.CreateDirectory does nothing when the folder already exists, so repeated reads
		/// are harmless.
		/// </summary>
		public static string VolatileSettingsPath
		{
			get
			{
				var path = Path.Combine(MSEnv.AppDir, "volatile");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// The client cache shares the volatile folder rather than getting one of its own.
		/// </summary>
		public static string ClientCachePath
		{
			get { return VolatileSettingsPath; }
		}

		/// <summary>
		/// Returns only a path; the file itself is neither created nor checked.
		/// </summary>
		static string GetPath(string fileName)
		{
		    var path = Path.Combine(MSEnv.AppDir, "config");
            Directory.CreateDirectory(path);
		    return Path.Combine(path, fileName);
		}
	}
