/// <summary>
/// Supplies telemetry as an untyped object.
/// </summary>
internal interface ITelemetryProvider
{
	object GetTelemetry();
}
