/*
 * Before an action runs, URL-decodes in place every string argument that is not bound with
 * [FromBody] or [FromUri]. Null, empty and non-string arguments are left unchanged, because the
 * cast to string yields null for them.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

/// <summary>
/// Web API filter attribute.
/// Parameters are url decoded.
/// </summary>
internal sealed class UrlDecodeParametersFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        if (actionContext == null)
        {
            throw new ArgumentNullException("actionContext");
        }

        foreach (var parameterDescriptor in actionContext.ActionDescriptor.GetParameters().Where(p => !(p.ParameterBinderAttribute is FromBodyAttribute) && !(p.ParameterBinderAttribute is FromUriAttribute)))
        {
            string parameterValue = actionContext.ActionArguments[parameterDescriptor.ParameterName] as string;

            if (parameterValue != null && !string.IsNullOrEmpty(parameterValue))
            {
                // Decoding turns %XX escapes and '+' into characters, so "a%2Fb+c" becomes "a/b
                // c". The decoded value replaces the bound argument that the action receives.
                actionContext.ActionArguments[parameterDescriptor.ParameterName] = HttpUtility.UrlDecode(parameterValue);
            }
        }
    }
}
