/*
 * Stand-in for the Windows Task Scheduler 1.0 wrapper the client schedules profile runs with (TaskService,
 * ScheduledTask, TaskTrigger/TimeTrigger, TaskFlags: the classic ITaskScheduler/ITask COM interfaces). It drives
 * Windows' own schtasks.exe instead; where there is none (not Windows) creating a task fails with
 * PlatformNotSupportedException. The task's property sheet is not available: DisplayPropertySheet returns false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

[Flags]
public enum TaskFlags
{
	None = 0,
	RunOnlyIfLoggedOn = 0x2000,
}

/// <summary>
/// When a task runs: at a time of day, optionally repeated every IntervalMinutes for DurationMinutes.
/// </summary>
public abstract class TaskTrigger
{
	public short Hour { get; protected set; }

	public short Minute { get; protected set; }

	public int DurationMinutes { get; set; }

	public int IntervalMinutes { get; set; }
}

/// <summary>
/// Runs daily at the time.
/// </summary>
public sealed class TimeTrigger : TaskTrigger
{
	public TimeTrigger(short hour, short minute)
	{
		Hour = hour;
		Minute = minute;
	}
}

/// <summary>
/// A task being created: program, arguments, triggers, flags and account; Save registers it.
/// </summary>
public sealed class ScheduledTask : IDisposable
{
	public enum TaskPropertyPage
	{
		Task,
		Schedule,
		Settings,
	}

	private readonly string _name;
	private string _userName;
	private string _password;

	internal ScheduledTask(string name)
	{
		_name = name;
	}

	public string ApplicationName { get; set; }

	public string Parameters { get; set; }

	public List<TaskTrigger> Triggers { get; } = new List<TaskTrigger>();

	public TaskFlags Flags { get; set; }

	public void SetAccountInformation(string userName, string password)
	{
		_userName = userName;
		_password = password;
	}

	public bool DisplayPropertySheet(IWin32Window owner, TaskPropertyPage page)
	{
		return false;
	}

	/// <summary>
	/// Registers the task (schtasks /Create) with its first trigger (daily at the time; with an interval, every
	/// IntervalMinutes from then on).
	/// </summary>
	public void Save()
	{
		TaskTrigger trigger = Triggers.Count > 0 ? Triggers[0] : new TimeTrigger(0, 0);
		var args = new StringBuilder();
		args.Append("/Create /F /TN ").Append(TaskService.Quote(_name));
		args.Append(" /TR ").Append(TaskService.Quote(TaskService.Quote(ApplicationName) + " " + Parameters));
		if (trigger.IntervalMinutes > 0)
			args.Append(" /SC MINUTE /MO ").Append(trigger.IntervalMinutes.ToString(CultureInfo.InvariantCulture));
		else
			args.Append(" /SC DAILY");
		args.Append(" /ST ").Append(trigger.Hour.ToString("00", CultureInfo.InvariantCulture)).Append(':').Append(trigger.Minute.ToString("00", CultureInfo.InvariantCulture));
		if (!string.IsNullOrEmpty(_userName))
		{
			args.Append(" /RU ").Append(TaskService.Quote(_userName));
			if (_password != null)
				args.Append(" /RP ").Append(TaskService.Quote(_password));
			else if ((Flags & TaskFlags.RunOnlyIfLoggedOn) != 0)
				args.Append(" /IT");
		}
		if (TaskService.Run(args.ToString()) != 0)
			throw new InvalidOperationException("The scheduled task '" + _name + "' could not be created.");
	}

	public void Dispose()
	{
	}
}

/// <summary>
/// The computer's scheduled tasks.
/// </summary>
public sealed class TaskService : IDisposable
{
	public bool TaskExists(string name)
	{
		return Run("/Query /TN " + Quote(name)) == 0;
	}

	public ScheduledTask CreateTask(string name)
	{
		return new ScheduledTask(name);
	}

	public void DeleteTask(string name)
	{
		Run("/Delete /F /TN " + Quote(name));
	}

	public void Dispose()
	{
	}

	internal static string Quote(string text)
	{
		return "\"" + (text ?? string.Empty).Replace("\"", "\\\"") + "\"";
	}

	internal static int Run(string arguments)
	{
		if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new PlatformNotSupportedException("The Windows Task Scheduler is not available on this system.");
		var info = new ProcessStartInfo("schtasks.exe", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true };
		using (Process process = Process.Start(info))
		{
			process.StandardOutput.ReadToEnd();
			process.StandardError.ReadToEnd();
			process.WaitForExit();
			return process.ExitCode;
		}
	}
}
