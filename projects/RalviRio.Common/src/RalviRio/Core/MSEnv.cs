using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace RalviRio.Core
{
	/// <summary>
	/// The running program's environment: its file, folder and version, the process cultures and the platform.
	/// </summary>
	public static class MSEnv
	{
		/// <summary>
		/// The environment a build of the product runs in.
		/// </summary>
		public enum Environment_
		{
			Production,
			Debug,
			BriteTec,
		}

		private static CultureInfo _processCulture;
		private static CultureInfo _processUICulture;

		/// <summary>
		/// Takes the cultures the process started with, before any thread changes its own.
		/// </summary>
		public static void Initialize()
		{
			_processCulture = Thread.CurrentThread.CurrentCulture;
			_processUICulture = Thread.CurrentThread.CurrentUICulture;
		}

		private static Assembly AppAssembly
		{
			get { return Assembly.GetEntryAssembly() ?? typeof(MSEnv).Assembly; }
		}

		public static string AppFileName
		{
			get { return AppAssembly.Location; }
		}

		public static string AppDir
		{
			get { return Path.GetDirectoryName(AppFileName); }
		}

		internal static string AppName
		{
			get { return Path.GetFileNameWithoutExtension(AppFileName); }
		}

		/// <summary>
		/// Folder of the program's log files.
		/// </summary>
		internal static string LogDir
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "RalviRio", "Logs"); }
		}

		public static string AppVersion
		{
			get { return AppAssembly.GetName().Version.ToString(); }
		}

		public static DateTime AppBuildDate
		{
			get { return File.GetLastWriteTime(AppFileName).Date; }
		}

		public static string AppDescription
		{
			get { return AppAssembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description ?? string.Empty; }
		}

		public static string AppCopyright
		{
			get { return AppAssembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? string.Empty; }
		}

		public static string AppCompany
		{
			get { return AppAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? string.Empty; }
		}

		public static bool Is64BitProcess
		{
			get { return Environment.Is64BitProcess; }
		}

		public static bool Is64BitOperatingSystem
		{
			get { return Environment.Is64BitOperatingSystem; }
		}

		public static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		public static string OperatingSystemDisplayName
		{
			get
			{
				if (IsWindows)
				{
					using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
					{
						string name = key?.GetValue("ProductName") as string;
						if (!string.IsNullOrEmpty(name))
							return name + (Is64BitOperatingSystem ? " (64-bit)" : " (32-bit)");
					}
				}
				return Environment.OSVersion.VersionString;
			}
		}

		public static CultureInfo ProcessCulture
		{
			get { return _processCulture ?? CultureInfo.CurrentCulture; }
		}

		public static CultureInfo ProcessUICulture
		{
			get { return _processUICulture ?? CultureInfo.CurrentUICulture; }
		}

		/// <summary>
		/// The release key of the installed .NET Framework 4.x, or null where there is none.
		/// </summary>
		public static int? GetDotNet4ReleaseKey()
		{
			if (!IsWindows)
				return null;
			using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
			{
				return key?.GetValue("Release") as int?;
			}
		}

		/// <summary>
		/// A folder of the source tree the program was built from: the nearest folder above the program's folder
		/// that has the first of the given parts, combined with all of them.
		/// </summary>
		public static string GetDevDir(params string[] parts)
		{
			for (var dir = new DirectoryInfo(AppDir); dir != null; dir = dir.Parent)
			{
				if (Directory.Exists(Path.Combine(dir.FullName, parts[0])))
					return Path.Combine(dir.FullName, Path.Combine(parts));
			}
			return Path.Combine(AppDir, Path.Combine(parts));
		}
	}
}
