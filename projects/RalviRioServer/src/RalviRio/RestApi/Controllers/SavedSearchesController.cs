/*
 * Exposes a user's saved searches over HTTP under the savedsearches prefix. Each search is keyed
 * by the user name in the route and the search name in the query string. Every action passes its
 * work to the injected saved-search store through the base class's CreateHttpResponse, giving it
 * the status to use on success and a delegate that makes the store call. PUT works as an upsert:
 * it asks the store whether the search exists, then either updates it or adds it and points the
 * Location header at the single-search GET route. POST supports only the move action and parses a
 * Move body itself.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using System.Net.Http;
using System.Net;

using RalviRio.RestApi.Models;
using RalviRio.Common.Interfaces;

namespace RalviRio.RestApi.Controllers
{
    [RoutePrefix("savedsearches")]
    internal sealed class SavedSearchesController : BaseApiController
    {
        private readonly ISavedSearchStore savedSearchService;

        protected override string ControllerName => "SavedSearchesController";

        public SavedSearchesController(
            ISavedSearchStore savedSearchService,
            ILogWriter logManager,
            IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager,
            IClientRegistration authenticationManager)
            : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.savedSearchService = savedSearchService;
        }

        /// <summary>
        /// This action shares its route with the single-search GET below. Web API picks this one
        /// when the request carries no searchName query value.
        /// </summary>
        [HttpGet]
        [Route("{username}")]
        public HttpResponseMessage GetSavedSearchesByUserName(HttpRequestMessage request, string userName)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            savedSearchService.GetSavedSearchesByUserName(userName));
        }

        /// <summary>
        /// CreateNewSavedSearch passes this route name to GetApiUrl, so renaming the route breaks
        /// the Location header sent for new searches.
        /// </summary>
        [HttpGet]
        [Route("{username}", Name = "GetSavedSearchByUserNameAndSearchName")]
        public HttpResponseMessage GetSavedSearchByUserNameAndSearchName(
            HttpRequestMessage request,
            string userName, [FromUri] string searchName)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            savedSearchService.GetSavedSearch(userName, searchName));
        }

        [HttpPost]
        [Route("{username}")]
        public async Task<HttpResponseMessage> HandlePostWithAction(HttpRequestMessage request, string userName, [FromUri] string action)
        {
            // The body is read only after the action is recognised as move. Any other action falls
            // through to a BadRequest ApiException.
            if (action == JsonConfig.FolderOperations.Move)
            {
                var model = await RequestExtensions.ParsePostBody<Move>(request, false);
                return MoveSavedSearch(request, userName, model);
            }
            throw new ApiException(SR.ActionNotSupported(action), ApiErrorCode.BadRequest);
        }

        private HttpResponseMessage MoveSavedSearch(HttpRequestMessage request, string userName, Move moveModel)
        {
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
            {
                savedSearchService.MoveSavedSearch(userName, moveModel);
            });
        }

        [HttpPut]
        [Route("{username}")]
        [RequiredBodyFilter]
        public HttpResponseMessage CreateOrUpdateSavedSearch(HttpRequestMessage request, string userName, [FromUri] string searchName, [FromBody] SavedSearchMessageCriteria savedSearch)
        {

            // Whether the search exists decides the reply: a new search gets 201 Created with a
            // Location, and an existing one is updated and answered with 200 OK.
            if (!savedSearchService.SavedSearchExists(userName, searchName))
            {
                return CreateNewSavedSearch(request, userName, searchName, savedSearch);
            }

            return CreateHttpResponse(request, HttpStatusCode.OK, () =>
            savedSearchService.UpdateSavedSearch(userName, searchName, savedSearch));
        }

        private HttpResponseMessage CreateNewSavedSearch(
            HttpRequestMessage request, string userName,
            string searchName, SavedSearchMessageCriteria savedSearch)
        {
            var response = CreateHttpResponse(request, HttpStatusCode.Created, () =>
            savedSearchService.AddSavedSearch(userName, searchName, savedSearch));

            // Location is added only when CreateHttpResponse actually produced 201. Any other
            // status it returns is passed on without the header.
            if (response.StatusCode == HttpStatusCode.Created)
            {
                response.Headers.Location = GetApiUrl(request, "GetSavedSearchByUserNameAndSearchName",
                    new UserSearchKey<string, string>(userName, searchName));
            }

            return response;
        }

        [HttpDelete]
        [Route("{username}")]
        public HttpResponseMessage DeleteSavedSearch(
            HttpRequestMessage request, string userName, [FromUri] string searchName)
        {
            // Answers 204 with no body, because the delegate returns nothing once the store has
            // deleted the search.
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
            {
                savedSearchService.DeleteSavedSearch(userName, searchName);
            });
        }
    }
}
