/*
 * Applies HTTP-level Web API settings: every response is made non-cacheable, CORS is opened to any
 * origin, header and method, XML and form formatters are removed, and JSON uses shared serializer
 * settings. It must run after the container has become config.DependencyResolver, because the
 * logger and exception handler passed to the Web API exception handler are resolved from it.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Net;
using global::System.Net.Http;
using global::System.Net.Http.Headers;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::System.Web.Http;
using global::System.Web.Http.Cors;
using global::System.Web.Http.ExceptionHandling;
using global::System.Web.Http.Filters;
using global::Newtonsoft.Json;

internal static class WebApiSetup
{
	public class NoCacheHandler : DelegatingHandler
	{
		protected override async global::System.Threading.Tasks.Task<global::System.Net.Http.HttpResponseMessage> SendAsync(global::System.Net.Http.HttpRequestMessage request, global::System.Threading.CancellationToken cancellationToken)
		{
			global::System.Net.Http.HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
			// The header is set after the rest of the pipeline has produced the response, so it
			// replaces any Cache-Control a controller set. Responses go out as "no-cache,
			// no-store, must-revalidate".
			response.Headers.CacheControl = new global::System.Net.Http.Headers.CacheControlHeaderValue
			{
				NoCache = true,
				NoStore = true,
				MustRevalidate = true
			};
			return response;
		}
	}

	public static void Register(global::System.Web.Http.HttpConfiguration config)
	{
		if (config == null)
		{
			throw new global::System.ArgumentNullException("config");
		}
		config.MessageHandlers.Add(new global::WebApiSetup.NoCacheHandler());
		global::System.Web.Http.CorsHttpConfigurationExtensions.EnableCors(config, new global::System.Web.Http.Cors.EnableCorsAttribute("*", "*", "*"));
		global::System.Net.Http.Formatting.MediaTypeFormatterCollection formatters = config.Formatters;
		// Without the XML formatter, content negotiation cannot return XML even when a client asks
		// for it.
		formatters.Remove(formatters.XmlFormatter);
		formatters.Remove(formatters.FormUrlEncodedFormatter);
		global::System.Net.Http.Formatting.JsonMediaTypeFormatter jsonFormatter = formatters.JsonFormatter;
		jsonFormatter.SupportedMediaTypes.Add(new global::System.Net.Http.Headers.MediaTypeHeaderValue("application/json"));
		jsonFormatter.SerializerSettings = global::JsonConfig.JsonSerializerSettings;
		// With LocalOnly, error details are included only for requests from the local machine.
		config.IncludeErrorDetailPolicy = global::System.Web.Http.IncludeErrorDetailPolicy.LocalOnly;
		global::ILogWriter serviceManager = (global::ILogWriter)config.DependencyResolver.GetService(typeof(global::ILogWriter));
		global::IExceptionHandler loggingManager = (global::IExceptionHandler)config.DependencyResolver.GetService(typeof(global::IExceptionHandler));
		config.Services.Replace(typeof(global::System.Web.Http.ExceptionHandling.IExceptionHandler), new global::ApiExceptionHandler(serviceManager, loggingManager));
		// This runs after the settings object from JsonConfig has been assigned, so it changes
		// that object. A self-referencing graph is then serialized without the looping reference
		// instead of throwing.
		config.Formatters.JsonFormatter.SerializerSettings.ReferenceLoopHandling = global::Newtonsoft.Json.ReferenceLoopHandling.Ignore;
	}
}
