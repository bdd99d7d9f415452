/*
 * Turns any unhandled Web API exception into an HTTP response. It logs the exception, then the
 * injected handling service builds the response message from the request and the exception. That
 * message is set as the context result, wrapped in PrebuiltResponseResult.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http.ExceptionHandling;

/// <summary>
/// The Web API ExceptionHandler as described at
/// http://www.asp.net/web-api/overview/error-handling/web-api-global-error-handling.
/// </summary>
internal sealed class ApiExceptionHandler : ExceptionHandler
{
    private readonly ILogWriter logManager;
    private readonly IExceptionHandler exceptionHandlingService;

    public ApiExceptionHandler(ILogWriter logManager, IExceptionHandler exceptionHandlingService)
    {
        this.logManager = logManager;
        this.exceptionHandlingService = exceptionHandlingService;
    }

    public override void Handle(ExceptionHandlerContext context)
    {
        base.Handle(context);
        this.logManager.Exception(context.Exception);

        var responseMessage = this.exceptionHandlingService.HandleException(context.Request, context.Exception);

        // Setting Result makes Web API send this service-built message instead of its default
        // error response.
        context.Result = new PrebuiltResponseResult(responseMessage);
    }
}
