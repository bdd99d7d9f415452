/*
 * Serves static files through OWIN and can retry a request that ended in 404 using a fixed
 * fallback path. UseHttpRewrite installs default-file mapping first, then RewriteMiddleware, which
 * wraps a StaticFileMiddleware. When no file matches, that middleware passes the request down the
 * rest of the pipeline. If the resulting status is 404 and a rewrite path is set, the request path
 * is overwritten and the static file middleware runs again.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Threading.Tasks;
using global::Microsoft.Owin;
using global::Microsoft.Owin.StaticFiles;

internal static class HttpRewriteExtensions
{
	public class RewriteOptions
	{
		private global::Microsoft.Owin.StaticFiles.FileServerOptions fileServerOptions;

		private global::Microsoft.Owin.PathString rewritePath;

		public global::Microsoft.Owin.StaticFiles.FileServerOptions FileServerOptions
		{
			get
			{
				return fileServerOptions;
			}
			set
			{
				fileServerOptions = value;
			}
		}

		public global::Microsoft.Owin.PathString RewritePath
		{
			get
			{
				return rewritePath;
			}
			set
			{
				rewritePath = value;
			}
		}

		/// <summary>
		/// The constructor sets RewritePath to PathString.Empty, and HasValue is false for it, so
		/// rewriting stays off until a non-empty path is assigned.
		/// </summary>
		public bool IsRewriteEnabled => RewritePath.HasValue;

		public RewriteOptions()
		{
			FileServerOptions = new global::Microsoft.Owin.StaticFiles.FileServerOptions();
			RewritePath = global::Microsoft.Owin.PathString.Empty;
		}
	}

	private const string ResponseStatusCode = "owin.ResponseStatusCode";

	private const string RequestPath = "owin.RequestPath";

	private class RewriteMiddleware
	{
		private readonly global::HttpRewriteExtensions.RewriteOptions options;

		private readonly global::Microsoft.Owin.StaticFiles.StaticFileMiddleware innerMiddleware;

		public RewriteMiddleware(global::System.Func<global::System.Collections.Generic.IDictionary<string, object>, global::System.Threading.Tasks.Task> next, global::HttpRewriteExtensions.RewriteOptions options)
		{
			if (next == null)
			{
				throw new global::System.ArgumentNullException("next");
			}
			if (options == null)
			{
				throw new global::System.ArgumentNullException("options");
			}
			this.options = options;
			// Only the StaticFileOptions part of FileServerOptions is used here; the default-files
			// part is applied in UseHttpRewrite.
			innerMiddleware = new global::Microsoft.Owin.StaticFiles.StaticFileMiddleware(next, options.FileServerOptions.StaticFileOptions);
		}

		public async global::System.Threading.Tasks.Task Invoke(global::System.Collections.Generic.IDictionary<string, object> arg)
		{
			await innerMiddleware.Invoke(arg).ConfigureAwait(continueOnCapturedContext: false);
			// TryGetValue copes with a missing status entry. For example, when /docs/page has no
			// file, the request goes down the pipeline, and if that sets 404 while RewritePath is
			// /index.html, the path becomes /index.html and the static file middleware is invoked
			// a second time.
			if (arg.TryGetValue("owin.ResponseStatusCode", out var value) && (int)value == 404 && options.IsRewriteEnabled)
			{
				arg["owin.RequestPath"] = options.RewritePath.Value;
				await innerMiddleware.Invoke(arg).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}

	public static global::Owin.IAppBuilder UseHttpRewrite(this global::Owin.IAppBuilder builder, global::HttpRewriteExtensions.RewriteOptions options)
	{
		if (builder == null)
		{
			throw new global::System.ArgumentNullException("builder");
		}
		if (options == null)
		{
			throw new global::System.ArgumentNullException("options");
		}
		// Default-file mapping is added before the rewrite middleware, so a directory request is
		// first pointed at its default file before any static lookup.
		global::Owin.DefaultFilesExtensions.UseDefaultFiles(builder, options.FileServerOptions.DefaultFilesOptions);
		return builder.Use(new global::System.Func<global::System.Func<global::System.Collections.Generic.IDictionary<string, object>, global::System.Threading.Tasks.Task>, global::System.Func<global::System.Collections.Generic.IDictionary<string, object>, global::System.Threading.Tasks.Task>>(next => new global::HttpRewriteExtensions.RewriteMiddleware(next, options).Invoke));
	}
}
