using global::System;
using global::Microsoft.Owin.Hosting;

internal sealed class RestApiHost
{
	private readonly global::ServiceClient2 serviceClient;

	private global::System.IDisposable restApiHost;

	public RestApiHost(global::ServiceClient2 serviceClient)
	{
		if (serviceClient == null)
		{
			throw new global::System.ArgumentNullException("serviceClient");
		}
		this.serviceClient = serviceClient;
	}

	public void Run()
	{
		Stop();
		global::StartupInitializer.Initialize();
		string text = $"https://{(global::ServerConfiguration.Instance.EndpointHttps.Host ?? "*")}:{(global::ServerConfiguration.Instance.EndpointHttps.GetEffectivePort())}" + "/" + global::JsonConfig.ApiRoutes.Endpoint + "/";
		global::Microsoft.Owin.Hosting.StartOptions startOptions = new global::Microsoft.Owin.Hosting.StartOptions();
		startOptions.Urls.Add(text);
		global::Logger.Info("Starting RestApi at: <" + text + ">");
		restApiHost = global::Microsoft.Owin.Hosting.WebApp.Start(startOptions, delegate(global::Owin.IAppBuilder appBuilder)
		{
			global::WebApiConfigurator.ConfigureWebApi(appBuilder, serviceClient);
		});
		global::Logger.Info("RestApi listening at: <" + text + ">");
	}

	public void Stop()
	{
		restApiHost?.Dispose();
	}
}
