/*
 * Base of the contexts of a call into the service from outside a session's RPC, such as a
 * management API call (ApiCallContext).
 */
internal abstract class ServiceCallBase
{
}
