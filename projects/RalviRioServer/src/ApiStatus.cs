/*
 * The state of a management API call (ApiCallContext): not finished yet, or finished as succeeded,
 * failed or cancelled.
 */
internal enum ApiStatus
{
	Undefined,
	Succeeded,
	Failed,
	Cancelled,
}
