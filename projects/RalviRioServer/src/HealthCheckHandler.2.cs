/// <summary>
/// Handler for health checks.
/// </summary>
sealed class HealthCheckHandler : HandlerBase {

	public HealthCheckHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	public override void WrappedProcessRequest(RequestContext context)
	{
		context.WriteResponse(200, "text/plain", "OK");
	}

}
