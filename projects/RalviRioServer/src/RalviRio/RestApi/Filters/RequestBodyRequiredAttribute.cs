/*
 * Action filter that refuses to run an action unless its [FromBody] parameter was bound to a
 * non-null value. It reports an empty body apart from an unreadable one.
 */
using RalviRio;
using RalviRio.Cloud.Data;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Content;
using RalviRio.Core;
using RalviRio.RestApi.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace RalviRio.RestApi.Filters
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class RequestBodyRequiredAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(az.ctz.Get(302149));
            }

            // A method that uses this attribute without a [FromBody] parameter fails with
            // InvalidOperationException instead of a client error.
            var bodyParameter = context.ActionDescriptor.GetParameters().FirstOrDefault((param) => (param.ParameterBinderAttribute is FromBodyAttribute));
            if (bodyParameter == null)
            {
                throw new InvalidOperationException(az.ctz.Get(302170) + context.ActionDescriptor.ActionName + az.ctz.Get(15273));
            }

            if (context.ActionArguments[bodyParameter.ParameterName] == null)
            {
                // Only an explicit length of 0 gives BodyEmpty. A non-empty body that would not
                // bind, or an unknown (null) length, gives BodyInvalid.
                var code = context.Request.Content.Headers.ContentLength == 0 ? ApiErrorId.BodyEmpty : ApiErrorId.BodyInvalid;
                throw new ApiException(code, ApiErrorCode.BadRequest);
            }
        }
    }
}
