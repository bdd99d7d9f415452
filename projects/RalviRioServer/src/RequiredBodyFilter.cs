/*
 * Action filter that stops a request before the action runs when its [FromBody] argument bound to
 * null, by throwing ApiException with a BadRequest code.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using RalviRio.Common.Interfaces;

[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
internal sealed class RequiredBodyFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        if (actionContext == null)
        {
            throw new ArgumentNullException("actionContext");
        }

        HttpParameterDescriptor bodyParameter = actionContext.ActionDescriptor.GetParameters().FirstOrDefault(p => p.ParameterBinderAttribute is FromBodyAttribute);

        if (bodyParameter == null)
        {
            // Putting this filter on an action without a [FromBody] parameter is a setup error, so
            // every call to such an action throws here.
            throw new InvalidOperationException($"[FromBodyAttribute] missing in signature of method '{actionContext.ActionDescriptor.ActionName}'.");
        }

        if (actionContext.ActionArguments[bodyParameter.ParameterName] == null)
        {
            // A Content-Length of exactly 0 gives BodyEmpty. A body that failed to bind, or a
            // request with no length header (null is not 0), gives BodyInvalid.
            throw new ApiException(actionContext.Request.Content.Headers.ContentLength == 0 ? RalviRio.RestApi.SR.BodyEmpty : RalviRio.RestApi.SR.BodyInvalid, ApiErrorCode.BadRequest);
        }
    }
}
