/*
 * Describes the host machine once, on first use of Instance, and keeps the result for the process
 * lifetime. The constructor reads each value from the first source that has it: the processor name
 * from the PROCESSOR_IDENTIFIER environment variable, otherwise from the first "model name" line
 * of /proc/cpuinfo. Physical memory and core count come only from /proc files and stay unset or
 * fall back when those files are absent. ProcessorsInformation always holds exactly one entry,
 * built from these values.
 */
using System;
using System.IO;
using System.Linq;
using RalviRio.Core;

/// <summary>
/// The machine the server runs on, as the dashboard describes it: operating system, processor and physical memory.
/// </summary>
internal sealed class ServerEnvironment
{
	/// <summary>
	/// Lazy's default thread-safe mode means concurrent first callers still run the constructor,
	/// and so read the /proc files, only once.
	/// </summary>
	static readonly Lazy<ServerEnvironment> instance = new Lazy<ServerEnvironment>(() => new ServerEnvironment());

	public static ServerEnvironment Instance => instance.Value;

	ServerEnvironment()
	{
		OperatingSystem = MSEnv.OperatingSystemDisplayName;
		Processor = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? ReadProcValue("/proc/cpuinfo", "model name");
		string memTotal = ReadProcValue("/proc/meminfo", "MemTotal");
		// MemTotal reads like "16384000 kB"; the first space-separated token is taken as
		// kilobytes, so that example gives 16384000 * 1024 = 16777216000 bytes. A missing line or
		// an unparseable number leaves the value null.
		if (memTotal != null && long.TryParse(memTotal.Split(' ')[0], out long kiloBytes))
			TotalPhysicalMemory = kiloBytes * 1024;
		// When "cpu cores" is missing or unparseable, the core count falls back to the logical
		// processor count, so both numbers then match.
		string cores = ReadProcValue("/proc/cpuinfo", "cpu cores");
		ProcessorsInformation = new[]
		{
			new ProcessorInformation
			{
				Name = Processor,
				NumberOfCores = cores != null && int.TryParse(cores, out int n) ? n : Environment.ProcessorCount,
				NumberOfLogicalProcessors = Environment.ProcessorCount
			}
		};
	}

	/// <summary>
	/// The machine's role in its Windows domain (Win32_ComputerSystem.DomainRole); none where no domain role is known.
	/// </summary>
	public enum DomainRoleKind
	{
		PrimaryDomainController = 5
	}

	public DomainRoleKind? DomainRole { get; }

	public ProcessorInformation[] ProcessorsInformation { get; }

	public sealed class ProcessorInformation
	{
		public string Name { get; set; }

		public int NumberOfCores { get; set; }

		public int NumberOfLogicalProcessors { get; set; }
	}

	public string OperatingSystem { get; }

	public string Processor { get; }

	public long? TotalPhysicalMemory { get; }

	static string ReadProcValue(string file, string key)
	{
		try
		{
			// Matching is by prefix, and the first matching line wins. The value is whatever
			// follows the first colon, trimmed; a line with no colon yields the whole trimmed
			// line. A missing file or an IOException gives null.
			return File.Exists(file)
				? File.ReadLines(file).Where(l => l.StartsWith(key)).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault()
				: null;
		}
		catch (IOException)
		{
			return null;
		}
	}
}
