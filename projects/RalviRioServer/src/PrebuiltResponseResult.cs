/*
 * Wraps an already built HttpResponseMessage as an action result so that Web API returns it as-is.
 * Execution ignores the cancellation token and returns an already completed task.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

/// <summary>
/// Action result that returns an already created response message.
/// </summary>
internal sealed class PrebuiltResponseResult : System.Web.Http.IHttpActionResult
{
    private readonly HttpResponseMessage responseMessage;

    public PrebuiltResponseResult(HttpResponseMessage responseMessage)
    {
        this.responseMessage = responseMessage;
    }

    public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(responseMessage);
    }
}
