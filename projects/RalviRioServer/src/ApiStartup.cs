/*
 * Prepares a Web API configuration for the server by replacing controller-type discovery with a
 * fixed list of controller types, then building the dependency container against the given service
 * client, then setting up object mapping. The resolver is replaced before the container is built,
 * because the controller registration in DependencyInjectionSetup discovers controllers through
 * the configuration's services.
 */
using global::System;
using global::System.Reflection;
using global::System.Web.Http;
using global::System.Web.Http.Controllers;
using global::System.Web.Http.Cors;
using global::System.Web.Http.Dispatcher;
using global::RalviRio.RestApi.Controllers;

internal static class ApiStartup
{
	public static void Run(global::System.Web.Http.HttpConfiguration config, global::ServiceClient2 serviceClient)
	{
		// Both arguments are checked before the configuration is touched, so a null argument
		// leaves it unchanged.
		if (config == null)
		{
			throw new global::System.ArgumentNullException("config");
		}
		if (serviceClient == null)
		{
			throw new global::System.ArgumentNullException("serviceClient");
		}
		// Any new controller has to be added to this list, and the array size of eight has to
		// change with it, because the compiler requires the size to match the initializer.
		config.Services.Replace(typeof(global::System.Web.Http.Dispatcher.IHttpControllerTypeResolver), new global::ControllerTypeResolver(new global::System.Type[8]
		{
			typeof(global::RalviRio.RestApi.Controllers.ArchivesController),
			typeof(global::RalviRio.RestApi.Controllers.AuthenticationController),
			typeof(global::RalviRio.RestApi.Controllers.DereferController),
			typeof(global::RalviRio.RestApi.Controllers.FoldersController),
			typeof(global::RalviRio.RestApi.Controllers.MessagesController),
			typeof(global::RalviRio.RestApi.Controllers.SavedSearchesController),
			typeof(global::RalviRio.RestApi.Controllers.SearchesController),
			typeof(global::RalviRio.RestApi.Controllers.TokensController)
		}));
		global::DependencyInjectionSetup.Initialize(config, serviceClient);
		global::AutoMapperSetup.Configure();
	}
}
