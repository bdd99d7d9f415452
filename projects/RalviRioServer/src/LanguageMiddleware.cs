/*
 * Picks the UI language for each request, from the MWA_LANGUAGE cookie or else the Accept-Language
 * header, and stores it in VirtualFileSystem.Language before calling the next middleware.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Owin;

internal sealed class LanguageMiddleware : OwinMiddleware
{
    private const string CookieName = "MWA_LANGUAGE";

    public LanguageMiddleware(OwinMiddleware next) : base(next)
    {
    }

    public override Task Invoke(IOwinContext context)
    {
        string lang = context.Request.Cookies[CookieName];

        if (String.IsNullOrEmpty(lang))
        {
            lang = context.Request.Headers["Accept-Language"];
            if (!String.IsNullOrEmpty(lang))
            {
                // For example, "de-DE,de;q=0.9" becomes "de".
                if (lang.Length > 2)
                {
                    // fix format for default header -> keep two chars
                    lang = lang.Substring(0, 2);
                }
            }
        }

        // The setter checks the value against the supported languages and falls back to "en", so a
        // missing header or an unknown cookie value still yields a language.
        VirtualFileSystem.Language = lang;

        if (Next != null)
        {
            return Next.Invoke(context);
        }

        return Task.Delay(0);
    }
}
