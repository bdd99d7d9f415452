/*
 * Sends every request of its HttpClient with the access token as bearer authorization.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

internal sealed class AccessTokenHttpClientHandler : HttpClientHandler
{
	private readonly string accessToken;

	public AccessTokenHttpClientHandler(string accessToken)
	{
		this.accessToken = accessToken;
	}

	protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
		return base.SendAsync(request, cancellationToken);
	}
}
