/*
 * The base of the REST API's session controllers: requests pass SessionAuthorizationFilter (a registered token, or
 * the full token where FullTokenRequired asks for it) before an action runs; CreateHttpResponse answers with the
 * action's result and the given status, and turns an exception into the logged error response of the
 * IExceptionHandler (as AuthenticationController does it by hand).
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web.Http;

[SessionAuthorizationFilter]
internal abstract class BaseApiController : ApiController
{
	private readonly ILogWriter logManager;
	private readonly IExceptionHandler exceptionHandlingService;

	protected BaseApiController(ILogWriter logManager, IExceptionHandler exceptionHandlingService, IRequestTokenProvider claimsManager, IClientRegistration authenticationManager)
	{
		this.logManager = logManager;
		this.exceptionHandlingService = exceptionHandlingService;
		ClaimsManager = claimsManager;
		AuthenticationManager = authenticationManager;
	}

	/// <summary>
	/// The controller's name for logging.
	/// </summary>
	protected abstract string ControllerName { get; }

	public IRequestTokenProvider ClaimsManager { get; }

	public IClientRegistration AuthenticationManager { get; }

	protected HttpResponseMessage CreateHttpResponse<T>(HttpRequestMessage request, HttpStatusCode statusCode, Func<T> action, [CallerMemberName] string funcName = "", [CallerLineNumber] int nLine = -1)
	{
		try
		{
			return request.CreateResponse(statusCode, action());
		}
		catch (Exception ex)
		{
			logManager.ExceptionInContext(ControllerName, ex, funcName, nLine);
			return exceptionHandlingService.HandleException(request, ex);
		}
	}

	protected HttpResponseMessage CreateHttpResponse(HttpRequestMessage request, HttpStatusCode statusCode, Action action, [CallerMemberName] string funcName = "", [CallerLineNumber] int nLine = -1)
	{
		try
		{
			action();
			return request.CreateResponse(statusCode);
		}
		catch (Exception ex)
		{
			logManager.ExceptionInContext(ControllerName, ex, funcName, nLine);
			return exceptionHandlingService.HandleException(request, ex);
		}
	}

	/// <summary>
	/// The absolute address of the named route with these route values.
	/// </summary>
	protected Uri GetApiUrl(HttpRequestMessage request, string routeName, object routeValues)
	{
		return new Uri(Url.Link(routeName, routeValues));
	}
}
