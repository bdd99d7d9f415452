/*
 * Handles message searches under the searches prefix: starting one, polling its progress, paging
 * through or locating its results, cancelling it and removing items from its cached results. Each
 * action forwards to the injected search service through CreateHttpResponse, along with the status
 * to use on success. The three actions that take a sortCriteria query value default it to d-desc.
 * They check it with SortCriteriaValidator and throw a BadRequest ApiException before any service
 * call when it fails. Every action except RunSearch identifies the search by the Guid in the
 * route.
 */
using System;
using System.Web.Http;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;

using RalviRio.RestApi.Models;
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Controllers
{
    [RoutePrefix("searches")]
    internal sealed class SearchesController : BaseApiController
    {
        private readonly ISearchService searchService;

        protected override string ControllerName => "SearchesController";

        public SearchesController(
            ISearchService searchService,
            ILogWriter logManager,
            IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager,
            IClientRegistration authenticationManager)
            : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.searchService = searchService;
        }

        [HttpPost]
        [Route("")]
        [RequiredBodyFilter]
        public HttpResponseMessage RunSearch(
            HttpRequestMessage request,
            [FromBody] MessageSearchCriteria criteria,
            [FromUri] string sortCriteria = "d-desc",
            [FromUri] int? waitForResult = 0)
        {
            // Validation runs outside the CreateHttpResponse delegate, so an invalid sort value
            // never reaches the service.
            if (!SortCriteriaValidator.IsValid(sortCriteria))
            {
                throw new ApiException(SR.InvalidSortCriteriaValue(sortCriteria), ApiErrorCode.BadRequest);
            }

            // Success here is 202 Accepted rather than 200. waitForResult is forwarded as given
            // and is 0 when the query omits it.
            return CreateHttpResponse(request, HttpStatusCode.Accepted, () =>
            searchService.RunSearch(criteria, sortCriteria, waitForResult));
        }

        /// <summary>
        /// This action shares its route with FindSearchResult, and that action needs both gid and
        /// mid, so requests without them land here. The start index and count stay null when
        /// omitted, which leaves paging defaults to the service.
        /// </summary>
        [HttpGet]
        [Route("{searchId}/results")]
        public HttpResponseMessage GetSearchResults(HttpRequestMessage request, Guid searchId, [FromUri] int? messageIndexStart = null,
            [FromUri] int? messageCount = null, [FromUri] string sortCriteria = "d-desc")
        {
            if (!SortCriteriaValidator.IsValid(sortCriteria))
            {
                throw new ApiException(SR.InvalidSortCriteriaValue(sortCriteria), ApiErrorCode.BadRequest);
            }

            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            searchService.GetSearchResult(searchId, messageIndexStart, messageCount, sortCriteria));
        }

        /// <summary>
        /// Web API picks this action for the results route when the query carries both gid and mid.
        /// The pair is handed to the service's FindSearchResult together with the validated sort
        /// order.
        /// </summary>
        [HttpGet]
        [Route("{searchId}/results")]
        public HttpResponseMessage FindSearchResult(HttpRequestMessage request, Guid searchId, [FromUri] int gid, [FromUri] int mid, [FromUri] string sortCriteria = "d-desc")
        {
            if (!SortCriteriaValidator.IsValid(sortCriteria))
            {
                throw new ApiException(SR.InvalidSortCriteriaValue(sortCriteria), ApiErrorCode.BadRequest);
            }

            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            searchService.FindSearchResult(searchId, gid, mid, sortCriteria));
        }

        /// <summary>
        /// waitForResult is handled as in RunSearch: an absent value becomes 0 and is forwarded
        /// unchanged.
        /// </summary>
        [HttpGet]
        [Route("{searchId}")]
        public HttpResponseMessage GetSearchProgress(
            HttpRequestMessage request, Guid searchId, [FromUri] int? waitForResult = 0)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            searchService.GetSearchProgress(searchId, waitForResult));
        }

        [HttpDelete]
        [Route("{searchId}")]
        public HttpResponseMessage CancelSearch(
            HttpRequestMessage request,
            Guid searchId)
        {
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
            {
                searchService.CancelSearch(searchId);
            });
        }

        [HttpPost]
        [Route("{searchId}/results")]
        public async Task<HttpResponseMessage> HandlePostWithAction(HttpRequestMessage request, Guid searchId, [FromUri] string action)
        {
            // Only the JsonConfig delete-items action is supported, and its body is parsed into an
            // array of message identifiers. Any other action value is rejected with a BadRequest
            // ApiException.
            if (action == JsonConfig.FolderOperations.DeleteItems)
            {
                var model = await RequestExtensions.ParsePostBody<MessageIdentifier[]>(request, false);
                return RemoveMessagesFromResultCache(request, searchId, model);
            }
            throw new ApiException(SR.ActionNotSupported(action), ApiErrorCode.BadRequest);
        }

        private HttpResponseMessage RemoveMessagesFromResultCache(
            HttpRequestMessage request, Guid searchId, [FromBody] MessageIdentifier[] messageIdentifiers)
        {
            // Answers 204 with no body once the service has removed the listed messages from this
            // search's cached results.
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
            {
                searchService.RemoveMessagesFromResultCache(searchId, messageIdentifiers);
            });
        }
    }
}
