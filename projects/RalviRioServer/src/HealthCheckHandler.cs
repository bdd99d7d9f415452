/// <summary>
/// Answers every request with status 200 and the plain-text body "OK".
/// </summary>
internal sealed class HealthCheckHandler : HandlerBase {
    public HealthCheckHandler(ServiceClient2 serviceClient) : base(serviceClient) {
    }
    public override void WrappedProcessRequest(HttpRequestContext context) {
        context.WriteResponse(200, "text/plain", "OK");
    }
}
