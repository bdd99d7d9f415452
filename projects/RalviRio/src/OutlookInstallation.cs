using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using RalviRio.Core;
using Microsoft.Win32;

internal sealed class OutlookInstallation
{
	/// <summary>
	/// Office major version numbers, used both in registry key paths and in version comparisons.
	/// The list jumps from 12 to 14.
	/// </summary>
	public const int Outlook2000 = 9;
	public const int OutlookXP = 10;
	public const int Outlook2003 = 11;
	public const int Outlook2007 = 12;
	public const int Outlook2010 = 14;
	public const int Outlook2013 = 15;
	public const int Outlook2016 = 16;

	/// <summary>
	/// Set by the first GetOutlookVersion call that does not throw, including when no Outlook is
	/// found. A later install is therefore not seen within the same process.
	/// </summary>
	private static Version cachedOutlookVersion;

	private static string InternalGetOutlookExecutablePathViaInstallRoot(int version, RegistryView view)
	{
		// For version 16 this reads the "Path" value under
		// "SOFTWARE\Microsoft\Office\16.0\Outlook\InstallRoot" as a directory. It returns null
		// unless OUTLOOK.EXE exists there.
		string file = RegistryReader.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Office\" + version.ToString() + @".0\Outlook\InstallRoot", @"Path", view);
		if (file != null)
		{
			file = Path.Combine(file, "OUTLOOK.EXE");
			if (!File.Exists(file))
			{
				file = null;
			}
		}

		return file;
	}

	private static string InternalGetOutlookExecutablePathViaCLSID(RegistryView view)
	{
		// The default value is used as a file path exactly as stored, so anything but an existing
		// file's exact path gives null.
		string file = RegistryReader.GetDefaultValue(RegistryHive.ClassesRoot, @"CLSID\{0006F03A-0000-0000-C000-000000000046}\LocalServer32", view);
		if (file != null)
		{
			if (!File.Exists(file))
			{
				file = null;
			}
		}

		return file;
	}

	public static string GetOutlookExecutablePath()
	{
		string retVal;

		// The first hit wins. On a 32-bit OS the 64-bit lookups are skipped entirely.
		if (MSEnv.Is64BitOperatingSystem)
		{
			retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2016, RegistryView.Registry64);
			if (retVal != null)
			{
				return retVal;
			}
		}
		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2016, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		if (MSEnv.Is64BitOperatingSystem)
		{
			retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2013, RegistryView.Registry64);
			if (retVal != null)
			{
				return retVal;
			}
		}
		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2013, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		if (MSEnv.Is64BitOperatingSystem)
		{
			retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2010, RegistryView.Registry64);
			if (retVal != null)
			{
				return retVal;
			}
		}
		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2010, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		// From version 12 down only the 32-bit registry view is searched.
		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2007, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2003, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.OutlookXP, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		retVal = InternalGetOutlookExecutablePathViaInstallRoot(OutlookInstallation.Outlook2000, RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		// The CLSID entry is checked only after every InstallRoot lookup has failed.
		if (MSEnv.Is64BitOperatingSystem)
		{
			retVal = InternalGetOutlookExecutablePathViaCLSID(RegistryView.Registry64);
			if (retVal != null)
			{
				return retVal;
			}
		}
		retVal = InternalGetOutlookExecutablePathViaCLSID(RegistryView.Registry32);
		if (retVal != null)
		{
			return retVal;
		}

		return null;
	}

	public static Version GetOutlookVersion()
	{
		if (cachedOutlookVersion != null)
		{
			return cachedOutlookVersion;
		}

		Version version = new Version(0, 0, 0, 0);
		try
		{
			string path = GetOutlookExecutablePath();
			if (path != null)
			{
				FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
				// The product version string must parse as a Version. A null or unparsable value
				// throws, which is caught below.
				version = new Version(fileVersionInfo.ProductVersion);
			}
			cachedOutlookVersion = version;
		}
		catch (Exception ex)
		{
			Logger.Exception("MapiUtils.GetOutlookVersion", ex);
		}
		return version;
	}

	public static string GetOutlookBitness()
	{
		if (MSEnv.Is64BitOperatingSystem)
		{
			// The Bitness value is read only on a 64-bit OS for version 14 or later. Anything
			// other than exactly "x64", including a missing value or no Outlook, yields "x86".
			int outlookMajor = GetOutlookVersion().Major;
			if (outlookMajor >= OutlookInstallation.Outlook2010)
			{
				string bitness = RegistryReader.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, @"Software\Microsoft\Office\" + outlookMajor.ToString() + @".0\Outlook", "Bitness", RegistryView.Registry64);
				if (bitness == "x64")
				{
					return bitness;
				}
			}
		}
		return "x86";
	}

	public static bool IsOutlook2013ClickToRun()
	{
		int outlookMajor = GetOutlookVersion().Major;
		if (outlookMajor == OutlookInstallation.Outlook2013)
		{
			// The registry view follows Outlook's own bitness, not the process's, because the
			// Virtual key is read from the view the installation uses.
			RegistryView view = (GetOutlookBitness() == "x64" ? RegistryView.Registry64 : RegistryView.Registry32);
			// Returns true when TextNormalizer.Normalize turns the VirtualOutlook value into
			// something non-null.
			return TextNormalizer.Normalize(RegistryReader.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Office\" + outlookMajor.ToString() + @".0\Common\InstallRoot\Virtual", @"VirtualOutlook", view)) != null;
		}
		return false;
	}

	public static bool IsOutlook2016ClickToRun()
	{
		int outlookMajor = GetOutlookVersion().Major;
		if (outlookMajor == OutlookInstallation.Outlook2016)
		{
			RegistryView view = (GetOutlookBitness() == "x64" ? RegistryView.Registry64 : RegistryView.Registry32);
			return TextNormalizer.Normalize(RegistryReader.GetStringValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Office\" + outlookMajor.ToString() + @".0\Common\InstallRoot\Virtual", @"VirtualOutlook", view)) != null;
		}
		return false;
	}

	public static void RequireOutlook2000OrHigher()
	{
		// A missing Outlook has major version 0 and so fails this check.
		if (GetOutlookVersion().Major < OutlookInstallation.Outlook2000)
		{
			throw new RalviRio.Common.Interfaces.UserErrorException(ConnectorResources.HigherAppVersionRequired("Microsoft Outlook", "2000"));
		}
	}

	public static void RequireOutlookXPOrHigher()
	{
		if (GetOutlookVersion().Major < OutlookInstallation.OutlookXP)
		{
			throw new RalviRio.Common.Interfaces.UserErrorException(ConnectorResources.HigherAppVersionRequired("Microsoft Outlook", "XP/2003"));
		}
	}

	public static string[] GetOutlookProfiles(out string defaultProfile)
	{
		string parentKeyPath;

		int outlookMajor = GetOutlookVersion().Major;
		// Version 15 and later keep profiles under their Office version key. Older versions, and a
		// missing Outlook, use the Windows Messaging Subsystem path.
		if (outlookMajor >= OutlookInstallation.Outlook2013)
		{
			parentKeyPath = @"Software\Microsoft\Office\" + outlookMajor.ToString() + @".0\Outlook\Profiles";
		}
		else
		{
			parentKeyPath = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";
		}

		defaultProfile = null;
		List<string> result = new List<string>();
		// The key is read from HKEY_CURRENT_USER. If it is missing, the result is an empty array
		// and defaultProfile stays null.
		using (RegistryKey parentKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(parentKeyPath))
		{
			if (parentKey != null)
			{
				defaultProfile = parentKey.GetValue("DefaultProfile", null) as string;

				result.AddRange(parentKey.GetSubKeyNames());
				// Without a DefaultProfile value, the first subkey name in GetSubKeyNames order is
				// taken as the default.
				if (defaultProfile == null && result.Count > 0)
				{
					defaultProfile = result[0];
				}
			}
		}
		return result.ToArray();
	}

}
