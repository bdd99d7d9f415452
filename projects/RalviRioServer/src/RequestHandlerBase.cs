using System;
using System.IO;

using RalviRio.Common.Interfaces;
using RalviRio.Web;

#pragma warning disable 114

/// <summary>
/// Contains functionality common to all request handler implementations.
/// </summary>
internal abstract class RequestHandlerBase
{
    private SessionContext _service;

    private ServiceClient2 _serviceClient;

    /// <summary>
    /// Initializes a new instance of the RequestHandlerBase class.
    /// </summary>
    /// <param name="serviceClient">
    /// The service client to employ for making method calls.
    /// </param>
    /// <param name="service">
    /// The service to use for retrieving additional details like user's time
    /// zone or data in general.
    /// </param>
    public RequestHandlerBase(ServiceClient2 serviceClient, SessionContext service)
	{
        if (serviceClient == null)
        {
            throw new ArgumentNullException("serviceClient");
        }

        if (this.AuthorizationRequired && service == null)
        {
            throw new HttpStatusException(403, SR.AccessDenied);
        }

        this._service = service;
        this._serviceClient = serviceClient;
	}

	/// <summary>
	/// Gets the current SessionContext instance.
	/// </summary>
	protected SessionContext Service
	{
		get
        {
            return this._service;
        }
	}

    protected ServiceClient2 ServiceClient {
        get {
            return this._serviceClient;
        }
    }

    /// <summary>
    /// Processes an HTTP OPTIONS request.
    /// </summary>
    /// <param name="request">
    /// The HTTP request.
    /// </param>
    /// <returns>
    /// The request result.
    /// </returns>
	protected virtual ApiResponse ProcessOptionsRequest(HttpRequestInfo request)
    {
		var ret = new ApiResponse();
		ret.Headers.Add("Allow", "OPTIONS,GET");
		return ret;
    }

    /// <summary>
    /// Gets a value indicating whether the resource requires access
    /// authorization.
    /// </summary>
    public virtual bool AuthorizationRequired
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the resource requires XSRF (Cross Site
    /// Request Forgery) protection.
    /// </summary>
    public virtual bool CheckXsrfToken
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Processes an HTTP GET request.
    /// </summary>
    /// <param name="request">
    /// The HTTP request.
    /// </param>
    /// <returns>
    /// The request result.
    /// </returns>
    protected virtual ApiResponse ProcessGetRequest(HttpRequestInfo request)
    {
        throw new HttpStatusException(405, SR.InvalidCommand);
    }

    /// <summary>
    /// Processes a POST request.
    /// </summary>
    /// <param name="request">
    /// The HTTP request.
    /// </param>
    /// <returns>
    /// The request result.
    /// </returns>
	protected virtual ApiResponse ProcessPostRequest(HttpRequestInfo request)
    {
        throw new HttpStatusException(405, SR.InvalidCommand);
    }

    /// <summary>
    /// Processes a PUT request.
    /// </summary>
    /// <param name="request">
    /// The HTTP request.
    /// </param>
    /// <returns>
    /// The request result.
    /// </returns>
	protected virtual ApiResponse ProcessPutRequest(HttpRequestInfo request)
    {
        throw new HttpStatusException(405, SR.InvalidCommand);
    }

    /// <summary>
    /// Processes a DELETE request.
    /// </summary>
    /// <param name="request">
    /// The HTTP request.
    /// </param>
    /// <returns>
    /// The request result.
    /// </returns>
	protected virtual ApiResponse ProcessDeleteRequest(HttpRequestInfo request)
    {
        throw new HttpStatusException(405, SR.InvalidCommand);
    }

    /// <summary>
    /// Validates the length of the resource path of a resource.
    /// </summary>
    /// <param name="pathLength">
    /// The length of the path.
    /// </param>
    /// <param name="minLength">
    /// The minimum length or null to skip minimum length testing.
    /// </param>
    /// <param name="maxLength">
    /// The maximum length or null to skip maximum length testing.
    /// </param>
    protected void ValidateRequestPath(int pathLength, int? minLength, int? maxLength)
    {
        if (pathLength < minLength.GetValueOrDefault())
        {
            throw new HttpStatusException(400, SR.IncompleteRequest);
        }

        if (pathLength > maxLength.GetValueOrDefault(Int32.MaxValue))
        {
            throw new HttpStatusException(400, SR.InvalidRequest);
        }
    }

	/// <summary>
	/// Attempts to get the time zone info with the specified identifier.
	/// </summary>
	/// <remarks>
	/// <p>
	/// Treats the special ID "$UTC" as a request for the UTC time zone which
	/// is not always available using the indicated identifier. Returns the
	/// local time zone if the identifier isn't found.
	/// </p>
	/// </remarks>
	/// <param name="timeZoneId">
	/// The identifier of the time zone info.
	/// </param>
	/// <returns>
	/// The time zone info or the local time zone info if no such time zone
	/// exists.
	/// </returns>
	protected static TimeZoneInfo GetTimeZoneInfo(string timeZoneId)
	{
		if (timeZoneId != null)
		{
			try
			{
				if (timeZoneId == "$UTC") {
					return TimeZoneInfo.Utc;
				}

				return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
			}
			catch (Exception ex)
			{
				Logger.Exception("HandlerBase.GetTimeZoneInfo", ex);
			}
		}

		return TimeZoneInfo.Local;
	}

    public ApiResponse ProcessRequest(HttpRequestInfo request)
    {
        try
        {
            ApiResponse ret;

            switch (request.HttpMethod)
            {
                case "GET":
                    ret = this.ProcessGetRequest(request);
                    break;

                case "POST":
                    ret = this.ProcessPostRequest(request);
                    break;

                case "PUT":
                    ret = this.ProcessPutRequest(request);
                    break;

                case "DELETE":
                    ret = this.ProcessDeleteRequest(request);
                    break;

                case "OPTIONS":
                    ret = this.ProcessOptionsRequest(request);
                    break;

                default:
                    throw new HttpStatusException(405, SR.InvalidCommand);
            }

            if (ret.BodyStream != null)
            {
                ret.BodyStream.Seek(0, SeekOrigin.Begin);
            }

            return ret;
        }
        catch (HttpStatusException rhe)
        {
            return ApiResponse.JsonResponse(rhe.HTTPStatusCode, new ErrorResponse2(ExceptionFormatter.Format(rhe)));
        }
        catch (ServerAccessDeniedException sadex)
        {
            return ApiResponse.JsonResponse(403, new ErrorResponse2(ExceptionFormatter.Format(sadex)));
        }
        catch (ServerLicenseException slex)
        {
            return ApiResponse.JsonResponse(403, new ErrorResponse2(ExceptionFormatter.Format(slex)));
        }
        catch (ServerUnavailableException sueex)
        {
            return ApiResponse.JsonResponse(503, new ErrorResponse2(ExceptionFormatter.Format(sueex)));
        }
        catch (ServerAbortException saex)
        {
            return ApiResponse.JsonResponse(500, new ErrorResponse2(ExceptionFormatter.Format(saex)));
        }
        catch (Exception ex)
        {
            return ApiResponse.JsonResponse(404, new ErrorResponse2(ExceptionFormatter.Format(ex)));
        }
    }
}
