/*
 * The REST API's "derefer" redirect (web access opens help and message links through ../api/derefer?url=…&token=…):
 * a URL the server registered (UrlValidator) with its token is answered with a redirect to it; any other is refused,
 * as the legacy web access's RedirectRequestHandler does. Needs no session.
 */
namespace RalviRio.RestApi.Controllers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    [RoutePrefix("derefer")]
    internal sealed class DereferController : ApiController
    {
        private readonly IUrlProtector urlProtector;

        public DereferController(IUrlProtector urlProtector)
        {
            this.urlProtector = urlProtector;
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(HttpRequestMessage request, [FromUri] string url = null, [FromUri] string token = null)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token))
            {
                return request.CreateResponse(HttpStatusCode.BadRequest);
            }

            if (!urlProtector.IsUrlValid(token, url))
            {
                return request.CreateResponse(HttpStatusCode.Forbidden);
            }

            HttpResponseMessage response = request.CreateResponse(HttpStatusCode.Redirect);
            response.Headers.Location = new Uri(url);
            return response;
        }
    }
}
