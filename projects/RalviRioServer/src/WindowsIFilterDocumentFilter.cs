/*
 * Runs installed system IFilters outside this process. A registry search finds the filter DLL for
 * an extension, preferring the 64-bit registry view, and starts the host program of matching
 * bitness with the source path and a temp output path. The host writes UTF-16 text, which is read
 * back. A timeout, a non-zero exit code or a missing host yields null, and the temp file is always
 * deleted.
 */
using RalviRio.Core;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

internal abstract class WindowsIFilterDocumentFilter : DocumentFilter
{
	/// <summary>
	/// Full path of the filter DLL as found in the registry; it also determines the host's working
	/// directory.
	/// </summary>
	protected string dllPath;

	public WindowsIFilterDocumentFilter(string extension, string dllPath)
		: base(extension)
	{
		this.dllPath = dllPath;
	}

	protected abstract string GetFilterHostFileName();

	protected virtual string GetFilterHostWorkingDirectory()
	{
		// The working directory defaults to the DLL's folder so the DLL can load neighbouring
		// files. It is null, keeping the inherited directory, when the DLL path does not exist.
		return File.Exists(dllPath) ? Path.GetDirectoryName(dllPath) : null;
	}

	public override BinaryContent Extract(string path)
	{
		string tempOutputPath = MSTemp.GetTempFileName();
		try
		{
			string processPath = Path.Combine(MSEnv.AppDir, GetFilterHostFileName());
			if (!File.Exists(processPath))
			{
				return null;
			}

			string args = string.Format("\"{0}\" \"{1}\"", path, tempOutputPath);

			ProcessStartInfo si = new ProcessStartInfo(processPath, args);
			si.CreateNoWindow = true;
			si.UseShellExecute = false;

			string wd = this.GetFilterHostWorkingDirectory();
			if (wd != null)
			{
				si.WorkingDirectory = wd;
			}

			using (Process ps = Process.Start(si))

			// Uses the same 60-second limit as the PDF filter, after which the process is killed
			// and null is returned.
			if (!ps.WaitForExit(60000))
			{
				Logger.Error("RalviRioFilterHost.exe did not return for 60 seconds. Killing process.");
				ps.Kill();
				return null;
			}
			else if (ps.ExitCode != 0)
			{
				string extension = Path.GetExtension(path);
				Logger.Error("RalviRioFilterHost.exe returned error code $ while extracting text from a $ file.", ps.ExitCode, extension);
				return null;
			}

			using (Stream tempStream = FileOperations.OpenRead(tempOutputPath))
            using (StreamReader sr = new StreamReader(tempStream, Encoding.Unicode)) // always utf-16
			{
                return new BinaryContent(sr);
			}
		}
		finally
		{
			if (File.Exists(tempOutputPath))
			{
				FileOperations.DeleteFile(tempOutputPath);
			}
		}
	}

	public static DocumentFilter Create(string extension)
	{
		if (extension == null)
		{
			throw new ArgumentNullException("extension");
		}

		try
		{
			// prefer 64 bit filters
			string dll = null;
			// On a 64-bit OS the 64-bit view is tried first. A 32-bit filter is the fallback
			// there, and the only option on 32-bit systems.
			if (MSEnv.Is64BitOperatingSystem)
			{
				dll = FindIFilterDll(extension, RegistryView.Registry64);
				if (dll != null)
				{
					Logger.Info("Found x64 IFilter for $: $", extension, dll);
					return new WindowsIFilter64Filter(extension, dll);
				}
			}

			// look for 32 bit filters
			dll = FindIFilterDll(extension, RegistryView.Registry32);
			if (dll != null)
			{
				Logger.Info("Found x86 IFilter for $: $", extension, dll);
				return new WindowsIFilter32Filter(extension, dll);
			}

			// no IFilter found
			return null;
		}
		catch (Exception e)
		{
			// Registry and other errors are logged and treated as no filter, which the registry
			// then caches as null.
			Logger.Exception("WindowsIFilter.Create", e);
			return null;
		}
	}

	public static string FindIFilterDll(string extension, RegistryView view)
	{
		// find persistent handler
		string clsid = RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\" + extension + @"\PersistentHandler", view);
		// The lookup first uses the extension's own PersistentHandler. If there is none, it
		// follows the extension's ProgID to its CLSID and reads that CLSID's PersistentHandler.
		if (clsid == null)
		{
			string progId = RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\" + extension, view);
			if (progId != null)
			{
				string clsidKey = RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\" + progId + @"\CLSID", view);
				if (clsidKey != null)
				{
					clsid = RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\CLSID\" + clsidKey + @"\PersistentHandler", view);
				}
			}
		}

		if (clsid != null)
		{
			// The handler's registered add-in under this fixed sub-key names the IFilter CLSID,
			// whose InprocServer32 default value is the DLL path. A null at any step gives null.
			string sSubKey = @"SOFTWARE\Classes\CLSID\" + clsid + @"\PersistentAddinsRegistered\{89BCB740-6119-101A-BCB7-00DD010655AF}";
			string clsidIFilter = RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, sSubKey, view);
			if (clsidIFilter != null)
			{
				// found the IFilter DLL
				return RegistryReader.GetDefaultValue(RegistryHive.LocalMachine, @"SOFTWARE\Classes\CLSID\" + clsidIFilter + @"\InprocServer32", view);
			}
		}

		return null;
	}
}

internal sealed class WindowsIFilter64Filter : WindowsIFilterDocumentFilter
{
	public WindowsIFilter64Filter(string extension, string dllPath)
		: base(extension, dllPath)
	{
	}

	protected override string GetFilterHostFileName()
	{
		return @"Filter_x64\filtdump.exe";
	}

	public override string InternalName
	{
		get { return "Windows IFilter (x64)"; }
	}
}

internal sealed class WindowsIFilter32Filter : WindowsIFilterDocumentFilter
{
	public WindowsIFilter32Filter(string extension, string dllPath)
		: base(extension, dllPath)
	{
	}

	protected override string GetFilterHostFileName()
	{
		return @"Filter_x86\filtdump.exe";
	}

	protected override string GetFilterHostWorkingDirectory()
	{
		// some IFilters need additional DLls in the current working directory
		if (dllPath.EndsWith(@"\Basis\program\ooofiltproxy.dll", StringComparison.InvariantCultureIgnoreCase))
		{
			// The match ignores case. For example, "C:\App\Basis\program\ooofiltproxy.dll" gives
			// the working directory "C:\App\URE\bin".
			return dllPath.Substring(0, dllPath.Length - @"\Basis\program\ooofiltproxy.dll".Length) + @"\URE\bin";
		}

		return base.GetFilterHostWorkingDirectory();
	}

	public override string InternalName
	{
		get { return "Windows IFilter (x86)"; }
	}
}
