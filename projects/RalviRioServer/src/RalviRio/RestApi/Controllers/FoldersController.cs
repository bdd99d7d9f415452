/*
 * The REST API's folders of an archive (IFolderService): the folder tree (below a sub-path, one level or all),
 * creating a folder, and moving one (POST with action=move and a FolderMove body, as SavedSearchesController moves).
 */
namespace RalviRio.RestApi.Controllers
{
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web.Http;
    using RalviRio.Common.Interfaces;
    using RalviRio.RestApi.Models;

    /// <summary>
    /// Routes sit under "folders": the archive name is a path segment, while the folder sub-path
    /// and the other options are query values, so a sub-path is never matched against the route
    /// template.
    /// </summary>
    [RoutePrefix("folders")]
    internal sealed class FoldersController : BaseApiController
    {
        /// <summary>
        /// Every action hands its work to this service and only chooses which call to make and
        /// which success status to answer with.
        /// </summary>
        private readonly IFolderService folderService;

        public FoldersController(IFolderService folderService, ILogWriter logManager, IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager, IClientRegistration authenticationManager) : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.folderService = folderService;
        }

        protected override string ControllerName => nameof(FoldersController);

        [HttpGet]
        [Route("{archiveName}")]
        public HttpResponseMessage GetFolderTree(HttpRequestMessage request, string archiveName, [FromUri] string subPath = null, [FromUri] bool recursive = false)
        {
            // The service call is passed as a delegate, so it runs inside CreateHttpResponse and
            // not here. A missing subPath gives the archive-wide overload; any given value, even
            // an empty one, goes to the sub-path overload. With recursive left at false, one level
            // is returned.
            return CreateHttpResponse(request, HttpStatusCode.OK, () => subPath == null
                ? folderService.GetFolderTree(archiveName, recursive)
                : folderService.GetFolderTree(archiveName, subPath, recursive));
        }

        [HttpPut]
        [Route("{archiveName}")]
        public HttpResponseMessage CreateFolder(HttpRequestMessage request, string archiveName, [FromUri] string subPath)
        {
            // A created folder is answered with 201 Created instead of 200.
            return CreateHttpResponse(request, HttpStatusCode.Created, () => folderService.CreateFolder(archiveName, subPath));
        }

        [HttpPost]
        [Route("")]
        public async Task<HttpResponseMessage> HandlePostWithAction(HttpRequestMessage request, [FromUri] string action)
        {
            // The comparison is an ordinal, case-sensitive string match, so only the exact value
            // of the Move constant selects this branch.
            if (action == JsonConfig.FolderOperations.Move)
            {
                // The body is read only on this branch, so an unsupported action is refused
                // without parsing its body.
                var model = await RequestExtensions.ParsePostBody<FolderMove>(request, false);
                return CreateHttpResponse(request, HttpStatusCode.NoContent, () =>
                    folderService.MoveFolder(model.OldArchiveName, model.OldPath, model.NewArchiveName, model.NewPath));
            }

            // Every other action value ends here as a BadRequest ApiException.
            throw new ApiException(RalviRio.RestApi.SR.ActionNotSupported(action), ApiErrorCode.BadRequest);
        }
    }
}
