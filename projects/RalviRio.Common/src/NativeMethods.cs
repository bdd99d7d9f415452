/*
 * Wraps four Windows API calls: the error mode, splitting a command line, a drive's type and a
 * drive's free space. Each public wrapper checks IsWindows first and calls the native function
 * only on Windows. On other platforms, command lines are split by SplitCommandLine, drive queries
 * go through DriveInfo, and the error mode is left unchanged. Native memory is handled only inside
 * CommandLineToArgvW, which copies the strings out and then frees the buffer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Windows API calls the programs make; where the program runs on another platform, each does the same in managed code
/// (or nothing, for SetErrorMode).
/// </summary>
internal static class NativeMethods
{
	[Flags]
	internal enum ErrorModes : uint
	{
		SYSTEM_DEFAULT = 0x0,
		SEM_FAILCRITICALERRORS = 0x0001,
		SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
		SEM_NOGPFAULTERRORBOX = 0x0002,
		SEM_NOOPENFILEERRORBOX = 0x8000,
	}

	/// <summary>
	/// Only Win32NT counts as Windows, so the DllImport methods are never called on any other
	/// platform.
	/// </summary>
	private static bool IsWindows
	{
		get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
	}

	[DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
	private static extern ErrorModes SetErrorModeNative(ErrorModes uMode);

	[DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", SetLastError = true)]
	private static extern IntPtr CommandLineToArgvWNative([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

	[DllImport("kernel32.dll")]
	private static extern IntPtr LocalFree(IntPtr hMem);

	[DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
	[return: MarshalAs(UnmanagedType.Bool)]
	private static extern bool GetDiskFreeSpaceExNative(string lpDirectoryName, out long lpFreeBytesAvailable, out long lpTotalNumberOfBytes, out long lpTotalNumberOfFreeBytes);

	[DllImport("kernel32.dll", EntryPoint = "GetDriveType", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
	private static extern int GetDriveTypeNative(string lpRootPathName);

	/// <summary>
	/// Keeps Windows from showing error boxes (e.g. for a drive without a disk); returns the mode before.
	/// </summary>
	internal static ErrorModes SetErrorMode(ErrorModes mode)
	{
		// Nothing is changed here, and SYSTEM_DEFAULT is reported as the previous mode.
		if (!IsWindows)
			return ErrorModes.SYSTEM_DEFAULT;
		return SetErrorModeNative(mode);
	}

	/// <summary>
	/// Splits a command line into its arguments (the first is the program), by the rules of Windows' CommandLineToArgvW.
	/// </summary>
	internal static string[] CommandLineToArgvW(string commandLine)
	{
		if (IsWindows)
		{
			int count;
			IntPtr argv = CommandLineToArgvWNative(commandLine, out count);
			// A null array means failure, and Win32Exception reads the error code that
			// SetLastError = true keeps.
			if (argv == IntPtr.Zero)
				throw new Win32Exception();
			try
			{
				var args = new string[count];
				for (int i = 0; i < count; i++)
					args[i] = Marshal.PtrToStringUni(Marshal.ReadIntPtr(argv, i * IntPtr.Size));
				return args;
			}
			finally
			{
				// The strings are copied out before this single LocalFree, which runs even when
				// copying throws.
				LocalFree(argv);
			}
		}
		// A null command line is treated as empty and gives an empty array.
		return SplitCommandLine(commandLine ?? string.Empty);
	}

	/// <summary>
	/// Backslashes count only before a quote, where each pair gives one backslash. For example,
	/// \\\"x has three backslashes: one is kept and the odd one makes the quote literal, giving
	/// \"x. An even count lets the quote open or close quoting, and "" inside quotes gives one
	/// literal quote.
	/// </summary>
	private static string[] SplitCommandLine(string commandLine)
	{
		var args = new System.Collections.Generic.List<string>();
		int i = 0;
		while (true)
		{
			while (i < commandLine.Length && char.IsWhiteSpace(commandLine[i]))
				i++;
			if (i >= commandLine.Length)
				break;
			var arg = new StringBuilder();
			bool quoted = false;
			while (i < commandLine.Length && (quoted || !char.IsWhiteSpace(commandLine[i])))
			{
				int backslashes = 0;
				while (i < commandLine.Length && commandLine[i] == '\\')
				{
					backslashes++;
					i++;
				}
				if (i < commandLine.Length && commandLine[i] == '"')
				{
					arg.Append('\\', backslashes / 2);
					if (backslashes % 2 == 1)
					{
						arg.Append('"');
					}
					else if (quoted && i + 1 < commandLine.Length && commandLine[i + 1] == '"')
					{
						arg.Append('"');
						i++;
					}
					else
					{
						quoted = !quoted;
					}
					i++;
				}
				else
				{
					// Backslashes that are not before a quote are kept as they are.
					arg.Append('\\', backslashes);
					if (i < commandLine.Length && (quoted || !char.IsWhiteSpace(commandLine[i])))
					{
						arg.Append(commandLine[i]);
						i++;
					}
				}
			}
			// Input such as "" still adds an argument, the empty string.
			args.Add(arg.ToString());
		}
		return args.ToArray();
	}

	/// <summary>
	/// The kind of the drive (the values of System.IO.DriveType: 2 removable, 3 fixed, 4 network, …).
	/// </summary>
	internal static int GetDriveType(string drive)
	{
		if (IsWindows)
			return GetDriveTypeNative(drive);
		try
		{
			return (int)new DriveInfo(drive).DriveType;
		}
		catch (ArgumentException)
		{
			// DriveInfo throws ArgumentException for a name it cannot use, and that is reported as
			// NoRootDirectory.
			return (int)DriveType.NoRootDirectory;
		}
	}

	internal static bool GetDiskFreeSpaceEx(string drive, out long freeBytesForUser, out long totalBytes, out long freeBytes)
	{
		if (IsWindows)
			return GetDiskFreeSpaceExNative(drive, out freeBytesForUser, out totalBytes, out freeBytes);
		try
		{
			var info = new DriveInfo(drive);
			freeBytesForUser = info.AvailableFreeSpace;
			totalBytes = info.TotalSize;
			freeBytes = info.TotalFreeSpace;
			return true;
		}
		catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is UnauthorizedAccessException)
		{
			// On failure all three counts are zero and false is returned, as with a failing native
			// call.
			freeBytesForUser = totalBytes = freeBytes = 0;
			return false;
		}
	}
}
