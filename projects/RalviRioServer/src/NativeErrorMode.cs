using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The input/output a process has done so far (the cloud's live statistics): bytes read, written and transferred
/// otherwise. Windows counts them (GetProcessIoCounters); elsewhere /proc/PID/io gives the bytes read and written.
/// </summary>
internal static class NativeErrorMode
{
	[StructLayout(LayoutKind.Sequential)]
	public struct IoCounters
	{
		public ulong ReadOperationCount;
		public ulong WriteOperationCount;
		public ulong OtherOperationCount;
		public ulong ReadTransferCount;
		public ulong WriteTransferCount;
		public ulong OtherTransferCount;
	}

	[DllImport("kernel32.dll", SetLastError = true)]
	static extern bool GetProcessIoCounters(IntPtr hProcess, out IoCounters lpIoCounters);

	public static IoCounters GetProcessIOCounters(Process process)
	{
		IoCounters counters = new IoCounters();
		if (Environment.OSVersion.Platform == PlatformID.Win32NT)
		{
			GetProcessIoCounters(process.Handle, out counters);
			return counters;
		}

		string ioFile = "/proc/" + process.Id + "/io";
		if (File.Exists(ioFile))
		{
			foreach (string line in File.ReadAllLines(ioFile))
			{
				string[] parts = line.Split(':');
				if (parts.Length == 2 && ulong.TryParse(parts[1].Trim(), out ulong value))
				{
					switch (parts[0])
					{
						case "rchar": counters.ReadTransferCount = value; break;
						case "wchar": counters.WriteTransferCount = value; break;
						case "syscr": counters.ReadOperationCount = value; break;
						case "syscw": counters.WriteOperationCount = value; break;
					}
				}
			}
		}
		return counters;
	}
}
