/*
 * Sends REST requests to a resource handler chosen by the second virtual path segment, then copies
 * that handler's response onto the HTTP context. Before dispatch it checks the anti-XSRF header
 * when the handler asks for it. The body is gzip-compressed when the request allows it, and
 * failures become JSON error bodies.
 */
using RalviRio.Core;
using RalviRio.Web;
using System;
using System.IO;
using System.Linq;

sealed class WebRestApiHandler : HandlerBase {

	public WebRestApiHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{
	}

	/// <summary>
	/// The area is the second virtual path segment, and the resource URI is built from every
	/// segment after the first, with a trailing slash kept if the absolute path has one. With fewer
	/// than two segments, the area is null and the URI is empty.
	/// </summary>
	private RestResourceHandler GetHandler(RequestContext context, out string restResourceUri) {
		restResourceUri = "";
		string restAreaRoot = null;
		string suffix = "";
		if (context.RequestAbsolutePath.EndsWith("/")) {
			suffix = "/";
		}
		if (context.RequestVPath.Length >= 2) {
			restResourceUri = (StringHelper.SafeJoin(context.RequestVPath.Skip(1).ToArray(), '/', false)) + suffix;
			restAreaRoot = context.RequestVPath[1];
		}
		return RestHandlerFactory.GetHandler(restAreaRoot, this.ServiceClient, this.Service);
	}

	public override void WrappedProcessRequest(RequestContext context)
	{
		try {
			string restResourceUri;
			RestResourceHandler handler = GetHandler(context, out restResourceUri);
			if (handler == null) {
				throw new RestApiException2(404, SR.ResourceNotFound);
			}

			if (handler.CheckXsrfToken) {
				// Only DELETE, POST and PUT are checked, so GET and other methods pass without the
				// token even when the handler requires it.
				if (context.RequestHttpMethod == "DELETE" || context.RequestHttpMethod == "POST" || context.RequestHttpMethod == "PUT") {
					string antiXsrfToken = context.RequestHeaders["X-AntiXsrfToken"];
					if (!this.ValidateAntiXsrfToken(antiXsrfToken)) {
						throw new RestApiException2(403, SR.AccessDenied);
					}
				}
			}

			using (var request = RestHandlerFactory.RequestFromLiteHttpContext(context, restResourceUri)) {

				using (var response = handler.ProcessRequest(request)) {

					// A redirect target ends the reply early, so the response's headers, cache
					// flag and body are never written.
					if (StringHelper.Normalize(response.RedirectTo) != null) {
						context.WriteResponse302Redirect(response.RedirectTo);
						return;
					}

					foreach (var r in response.Headers) {
						context.ResponseAddHeader(r.Key, r.Value);
					}

					if (response.ResourceIsCacheable) {
						context.SetResponseCacheable();
					}

					var stream = response.BodyStream;
					if (stream != null && stream.Length > 0) {
						// Rewinding sends the whole body no matter where the handler left the
						// stream position.
						stream.Seek(0, SeekOrigin.Begin);

						var useCompression = context.RequestGZip;

						Stream outputStream;

						if (useCompression) {
							outputStream = new MSMemoryStream();
							StreamCompression.CopyToEndCompress(stream, outputStream);
							context.SetResponseGZip();
						} else {
							outputStream = stream;
						}

						if (response.FileDownload) {
							context.WriteResponseFileDownload(response.HttpReturnCode, response.FileName, outputStream);
						} else {
							context.WriteResponse(response.HttpReturnCode, response.ContentType, outputStream);
						}

						// Only the compressed copy is disposed here, because the original stream
						// belongs to the response and is released by its using block.
						if (useCompression) {
							outputStream.Dispose();
						}
					} else {
						context.WriteResponse(response.HttpReturnCode, response.ContentType, "");
					}

				} // using (var response

			} // using (var request

		} catch (System.Net.HttpListenerException ex) when (ex.ErrorCode == NetworkErrorCodes.ErrorConnectionNoLongerValid) {
			Logger.Warn("Request is gone (WebRestApiHandler::WrappedProcessRequest)");
		} catch (RestApiException2 ex) {
			context.WriteResponse(ex.HTTPStatusCode, "application/json", JsonSerializer2.ToString(new RestErrorResponse(ExceptionFormatter.Format(ex))));
		} catch (Exception ex) {
			// Any other failure is reported as 404 rather than 500, with the formatted exception
			// as the JSON body.
			context.WriteResponse(404, "application/json", JsonSerializer2.ToString(new RestErrorResponse(ExceptionFormatter.Format(ex))));
		}
	}
}
