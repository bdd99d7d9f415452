/*
 * Forwards requests to REST handlers chosen by the second VPath segment. The handler receives a
 * request built from the context and the remaining path. Its ApiResponse becomes either a redirect
 * or a response with its headers, cache flag, status and body, gzip-compressed when the client
 * accepts it. Errors are answered with JSON error bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalviRio.Core;
using RalviRio.Web;

internal sealed class WebRestApiHandler: HandlerBase
{
	public WebRestApiHandler( ServiceClient2 serviceClient): base( serviceClient) {}

	/// <summary>
	/// restResourceUri joins all segments after the first with '/', plus a trailing slash when the
	/// request path has one, e.g. ["api","mail","5"] ending in a slash gives "mail/5/" and resource
	/// name "mail"; with fewer than two segments the name stays null.
	/// </summary>
	private RequestHandlerBase GetHandler( HttpRequestContext context, out string restResourceUri)
	{
		restResourceUri=string.Empty;
		string resourceName=null;
		string postfix=string.Empty;

		if( context.RequestAbsolutePath.EndsWith( "/")) postfix="/";

		if( context.RequestVPath.Length>=2)
		{
			restResourceUri=
					StringNormalizer.SafeJoin( context.RequestVPath.Skip( 1).ToArray(), '/', false)+postfix;
			resourceName=context.RequestVPath[1];
		}

		return RequestBuilder.GetHandler( resourceName, ServiceClient, Service);
	}

	public override void WrappedProcessRequest( HttpRequestContext context)
	{
		try
		{
			string restResourceUri;
			RequestHandlerBase handler=GetHandler( context, out restResourceUri);
			if( handler==null)
			{
				throw new HttpStatusException( 404, SR.ResourceNotFound);
			}
			// Handlers that ask for it need a valid X-AntiXsrfToken header on DELETE, POST and
			// PUT, and a failed check answers 403; other methods skip the check.
			if( handler.CheckXsrfToken)
			{
				if( context.RequestHttpMethod=="DELETE" || context.RequestHttpMethod=="POST" || context.RequestHttpMethod=="PUT")
				{
					string xsrfTokenHeaderValue=context.RequestHeaders["X-AntiXsrfToken"];
					if( !ValidateAntiXsrfToken( xsrfTokenHeaderValue))
					{
						throw new HttpStatusException( 403, SR.AccessDenied);
					}
				}
			}
			using( HttpRequestInfo restRequest=RequestBuilder.RequestFromLiteHttpContext( context, restResourceUri))
			{
				using( ApiResponse restResponse=handler.ProcessRequest( restRequest))
				{
					// A non-empty RedirectTo wins over headers and body.
					if( StringNormalizer.Normalize( restResponse.RedirectTo)!=null)
					{
						context.WriteResponse302Redirect( restResponse.RedirectTo);
					}
					else
					{
						foreach( KeyValuePair<string, string> headerFieldAndValue in restResponse.Headers)
						{
							context.ResponseAddHeader( headerFieldAndValue.Key, headerFieldAndValue.Value);
						}
						if( restResponse.ResourceIsCacheable)
						{
							context.SetResponseCacheable();
						}
						if( (restResponse.BodyStream!=null) && (restResponse.BodyStream.Length>0))
						{
							// The body is rewound before it is copied or written.
							restResponse.BodyStream.Seek( 0, SeekOrigin.Begin);
							bool compressResponse = context.RequestGZip;
							Stream sourceStream;
							if( compressResponse)
							{
								// The compressed copy is a new stream owned here and disposed
								// after writing, while the original body stays with restResponse
								// and its using block.
								sourceStream=new MSMemoryStream();
								StreamHelper.CopyToEndCompress( restResponse.BodyStream, sourceStream);
								context.SetResponseGZip();
							}
							else
							{
								sourceStream = restResponse.BodyStream;
							}
							if (restResponse.FileDownload)
							{
								context.WriteResponseFileDownload(restResponse.HttpReturnCode, restResponse.FileName, sourceStream);
							}
							else
							{
								context.WriteResponse(restResponse.HttpReturnCode, restResponse.ContentType, sourceStream);
							}
							if ( compressResponse)
							{
								sourceStream.Dispose();
							}
						}
						else
						{
							// With no body, the status and content type still come from the
							// handler's response.
							context.WriteResponse( restResponse.HttpReturnCode, restResponse.ContentType, "");
						}
					}
				}
			}
		}
		catch( System.Net.HttpListenerException ex) when( ex.ErrorCode==Encodings.ErrorConnectionNoLongerValid)
		{
			// A client that is gone is only logged, since nothing more can be written to it.
			Logger.Warn( "Request is gone (WebRestApiHandler::WrappedProcessRequest)");
		}
		catch( HttpStatusException ex)
		{
			context.WriteResponse( ex.HTTPStatusCode, "application/json", JsonHelper.ToString<ErrorResponse2>( new ErrorResponse2( ExceptionFormatter.Format( ex))));
		}
		catch( Exception ex)
		{
			// Any other exception answers 404 with the formatted message.
			context.WriteResponse( 404, "application/json", JsonHelper.ToString<ErrorResponse2>( new ErrorResponse2( ExceptionFormatter.Format( ex))));
		}
	}
}
