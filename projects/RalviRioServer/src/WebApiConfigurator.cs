using global::System;
using global::System.Web.Http;

internal static class WebApiConfigurator
{
	public static void ConfigureWebApi(global::Owin.IAppBuilder appBuilder, global::ServiceClient2 serviceClient)
	{
		global::System.Web.Http.HttpConfiguration httpConfiguration = new global::System.Web.Http.HttpConfiguration();
		global::ApiStartup.Run(httpConfiguration, serviceClient);
		global::System.Web.Http.HttpConfigurationExtensions.MapHttpAttributeRoutes(httpConfiguration);
		global::System.Web.Http.HttpRouteCollectionExtensions.MapHttpRoute(httpConfiguration.Routes, "DefaultApi", "{controller}/{id}", new { id = RouteParameter.Optional });
		global::WebApiSetup.Register(httpConfiguration);
		global::Owin.AppBuilderUseExtensions.Use<global::FrameAncestorsMiddleware>(appBuilder, global::System.Array.Empty<object>());
		// each request its own anonymous principal, which RequestClaimsManager gives the request's token (Mono's
		// default thread principal is one object shared by all threads: a token added to it stayed for later requests)
		global::Owin.AppBuilderUseExtensions.Use(appBuilder, (context, next) =>
		{
			context.Request.User = new global::System.Security.Claims.ClaimsPrincipal(new global::System.Security.Claims.ClaimsIdentity());
			return next();
		});
		global::Owin.WebApiAppBuilderExtensions.UseWebApi(appBuilder, httpConfiguration);
	}
}
