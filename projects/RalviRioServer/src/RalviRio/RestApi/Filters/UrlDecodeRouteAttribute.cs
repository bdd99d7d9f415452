/*
 * Action filter that URL-decodes string arguments bound by default rules, such as route values,
 * before the action runs.
 */
using RalviRio;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Filters;

namespace RalviRio.RestApi.Filters
{
    public sealed class UrlDecodeRouteAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(System.Web.Http.Controllers.HttpActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(az.ctz.Get(302149));
            }

            // Parameters bound explicitly with [FromBody] or [FromUri] are left untouched.
            foreach (var parameter in context.ActionDescriptor.GetParameters().Where((param) => (!(param.ParameterBinderAttribute is FromBodyAttribute)) && (!(param.ParameterBinderAttribute is FromUriAttribute))))
            {
                var valueString = context.ActionArguments[parameter.ParameterName] as string;
                if (valueString != null && !string.IsNullOrEmpty(valueString))
                {
                    // Null, empty and non-string arguments are skipped. For example, "a%2Fb+c"
                    // becomes "a/b c".
                    context.ActionArguments[parameter.ParameterName] = HttpUtility.UrlDecode(valueString);
                }
            }
        }
    }
}
