/// <summary>
/// Control codes Start, Stop, Restart and SafeMode, as passed to ControlInstance.
/// </summary>
internal enum ServiceControlCode
{
	Start = 0,
	Stop = 1,
	Restart = 2,
	SafeMode = 3,
}
