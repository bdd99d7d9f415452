/// <summary>
/// Service states explicitly numbered 0 to 9. They cover stopped, the pending and active phases of
/// start, stop and restart, running, and SafeMode.
/// </summary>
internal enum ServiceState
{
	[XmlValue("unknown")]
	Unknown = 0,
	[XmlValue("stopped")]
	Stopped = 1,
	[XmlValue("startPending")]
	StartPending = 2,
	[XmlValue("starting")]
	Starting = 3,
	[XmlValue("running")]
	Running = 4,
	[XmlValue("stopPending")]
	StopPending = 5,
	[XmlValue("stopping")]
	Stopping = 6,
	[XmlValue("restartPending")]
	RestartPending = 7,
	[XmlValue("restarting")]
	Restarting = 8,
	[XmlValue("safeMode")]
	SafeMode = 9,
}
