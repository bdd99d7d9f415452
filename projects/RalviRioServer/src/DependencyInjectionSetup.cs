/*
 * Builds a SimpleInjector container for Web API and installs it as the configuration's dependency
 * resolver. Registration runs in a fixed sequence: repository implementations, then manager
 * objects built around the given service client, then higher-level services, then the Web API
 * controllers found through the configuration. Verify then resolves the whole graph, so a missing
 * or broken registration fails at startup rather than on a request.
 */
using global::System;
using global::System.Web.Http;
using global::SimpleInjector;
using global::SimpleInjector.Integration.WebApi;

internal static class DependencyInjectionSetup
{
	public static void Initialize(global::System.Web.Http.HttpConfiguration config, global::ServiceClient2 serviceClient)
	{
		if (config == null)
		{
			throw new global::System.ArgumentNullException("config");
		}
		if (serviceClient == null)
		{
			throw new global::System.ArgumentNullException("serviceClient");
		}
		// A new container is created on each call, so calling Initialize again replaces the
		// resolver with a fresh container.
		global::SimpleInjector.Container container = new global::SimpleInjector.Container();
		global::DependencyInjectionSetup.InitializeContainer(container, serviceClient);
		global::SimpleInjector.SimpleInjectorWebApiExtensions.RegisterWebApiControllers(container, config);
		// This has to run after every registration, because SimpleInjector locks the container
		// once it is verified or first used, and any later Register call throws.
		container.Verify();
		// From here on, controllers and any WebApiSetup lookups through config.DependencyResolver
		// are served by this container.
		config.DependencyResolver = new global::SimpleInjector.Integration.WebApi.SimpleInjectorWebApiDependencyResolver(container);
	}

	/// <summary>
	/// Each interface may be registered only once in the container, so each interface belongs in
	/// only one of these groups.
	/// </summary>
	private static void InitializeContainer(global::SimpleInjector.Container container, global::ServiceClient2 serviceClient)
	{
		global::DependencyInjectionSetup.ConfigureRepositories(container);
		global::DependencyInjectionSetup.ConfigureManagers(container, serviceClient);
		global::DependencyInjectionSetup.ConfigureServices(container);
	}

	private static void ConfigureServices(global::SimpleInjector.Container container)
	{
		// Registrations with no lifestyle argument use SimpleInjector's default transient
		// lifestyle, which creates a new instance on every resolve.
		container.Register<global::ISearchService, global::MessagesSearchService>();
		container.Register<global::IRetrieveMessageService, global::MessageService>();
		container.Register<global::IArchiveQuery, global::ArchiveService2>();
		container.Register<global::IFolderService, global::FolderService2>();
		// Singleton, so one handler is shared by all requests. WebApiSetup.Register later resolves
		// it and wraps it in the Web API exception handler.
		container.Register<global::IExceptionHandler, global::ApiExceptionHandler2>(global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::ISavedSearchStore, global::SavedSearchService2>();
		container.Register<global::IUrlProtector, global::UrlProtection>(global::SimpleInjector.Lifestyle.Singleton);
	}

	private static void ConfigureRepositories(global::SimpleInjector.Container container)
	{
		container.Register<global::IRestArchiveService, global::ArchiveService>();
		container.Register<global::IRestFolderService, global::FolderService>();
		container.Register<global::IRestMessageService, global::RalviRioMessageService>();
		container.Register<global::IRestSavedSearchService, global::SavedSearchService>();
		container.Register<global::IRestSearchService, global::MessageSearchService>();
	}

	private static void ConfigureManagers(global::SimpleInjector.Container container, global::ServiceClient2 serviceClient)
	{
		// Manager objects are created here, outside the container, and registered through
		// delegates that return the captured instance. One object can therefore be handed to other
		// constructors and also resolved through the container.
		global::LogManagerForwarder logManager = new global::LogManagerForwarder();
		container.Register<global::ILogWriter>(() => logManager, global::SimpleInjector.Lifestyle.Singleton);
		global::TokenIssuer tokenIssuer = new global::TokenIssuer();
		container.Register<global::ITokenFactory>(() => tokenIssuer, global::SimpleInjector.Lifestyle.Singleton);
		// The claims manager receives the same TokenIssuer instance that ITokenFactory resolves
		// to.
		global::RequestClaimsManager claimsManager = new global::RequestClaimsManager(tokenIssuer);
		container.Register<global::IRequestTokenProvider>(() => claimsManager, global::SimpleInjector.Lifestyle.Singleton);
		global::ServerEndpointSettings configuration = new global::ServerEndpointSettings();
		container.Register<global::IEndpointSettings>(() => configuration, global::SimpleInjector.Lifestyle.Singleton);
		// One SessionTokenManager stands behind four interfaces, so a consumer of any of them gets
		// the same object. It holds the shared claims manager, settings and token issuer, and the
		// service client passed to Initialize.
		global::SessionTokenManager ralviRioServiceManager = new global::SessionTokenManager(claimsManager, configuration, tokenIssuer, serviceClient);
		container.Register<global::IServerHandle>(() => ralviRioServiceManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IClientRegistration>(() => ralviRioServiceManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::ILicenseStatus>(() => ralviRioServiceManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IUserProfileService>(() => ralviRioServiceManager, global::SimpleInjector.Lifestyle.Singleton);
		// A single RequestValidator serves all seven validator interfaces registered below.
		global::RequestValidator validationManager = new global::RequestValidator();
		container.Register<global::IStringValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IPathValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IFolderValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IMessageValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IProfileTypeValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::ICloudValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
		container.Register<global::IUserNameValidator>(() => validationManager, global::SimpleInjector.Lifestyle.Singleton);
	}
}
