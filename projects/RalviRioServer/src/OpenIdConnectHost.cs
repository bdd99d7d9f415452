/*
 * The OpenID Connect redirect endpoint, https://<host>:<HTTPS port>/openid/ (the redirect URL configured for the
 * directory service's identity provider; ACS sends the browser there with "state"). With only "state" it sends the
 * browser on to the identity provider (AuthenticationSessionGetProviderRedirect). With the provider's answer (an
 * error; an ID token and a code posted as a form; or a code) it completes the authentication session and sends the
 * browser back to the web app, or, without one, answers with the outcome. Runs only while the HTTPS endpoint is
 * enabled.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Hosting;
using Owin;

internal sealed class OpenIdConnectHost
{
	private IDisposable webApp;

	public void Run(ServiceClient2 service)
	{
		if (service == null)
			throw new ArgumentNullException(nameof(service));

		Stop();
		if (!ServerConfiguration.Instance.EndpointHttps.Enabled)
			return;

		string url = string.Format("https://{0}:{1}/openid/",
			ServerConfiguration.Instance.EndpointHttps.Host ?? "*",
			ServerConfiguration.Instance.EndpointHttps.GetEffectivePort());
		StartOptions startOptions = new StartOptions();
		startOptions.Urls.Add(url);
		Logger.Info("Starting OpenID Connect host at: <" + url + ">");
		webApp = WebApp.Start(startOptions, (IAppBuilder app) => app.Run(context => HandleRequest(context, service)));
	}

	public void Stop()
	{
		if (webApp != null)
		{
			webApp.Dispose();
			webApp = null;
		}
	}

	private static async Task HandleRequest(IOwinContext context, ServiceClient2 service)
	{
		IFormCollection form = context.Request.Method == "POST" ? await context.Request.ReadFormAsync() : null;
		string Parameter(string name) => form?.Get(name) ?? context.Request.Query.Get(name);

		string encodedState = Parameter("state");
		if (encodedState == null)
		{
			context.Response.StatusCode = 400;
			await context.Response.WriteAsync("The OpenID Connect state is missing.");
			return;
		}

		OpenIdState state;
		try
		{
			state = OpenIdState.Decode(encodedState);
		}
		catch (Exception ex)
		{
			Logger.Exception("OpenIdConnectHost.Decode", ex);
			context.Response.StatusCode = 400;
			await context.Response.WriteAsync("The OpenID Connect state is invalid.");
			return;
		}

		string error = Parameter("error");
		string idToken = Parameter("id_token");
		string code = Parameter("code");

		OpenIdAuthenticationResult result;
		if (error != null)
		{
			result = service.AuthenticationSessionOpenIDFailed(state.SessionId, error, Parameter("error_description"));
		}
		else if (idToken != null)
		{
			result = service.AuthenticationSessionAuthenticateOpenID(state.SessionId, idToken, code);
		}
		else if (code != null)
		{
			result = service.AuthenticationSessionAuthenticateOpenID(state.SessionId, code);
		}
		else
		{
			string providerUrl = service.AuthenticationSessionGetProviderRedirect(state);
			if (providerUrl == null)
			{
				context.Response.StatusCode = 404;
				await context.Response.WriteAsync("The authentication session has expired.");
				return;
			}
			context.Response.Redirect(providerUrl);
			return;
		}

		if (!string.IsNullOrEmpty(result.RedirectUrl))
		{
			context.Response.Redirect(result.RedirectUrl);
			return;
		}
		context.Response.ContentType = "text/plain; charset=utf-8";
		await context.Response.WriteAsync(result.Succeeded
			? "You are signed in. You can close this window."
			: "The sign-in failed. You can close this window.");
	}
}
