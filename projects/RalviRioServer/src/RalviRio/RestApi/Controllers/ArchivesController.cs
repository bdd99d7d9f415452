namespace RalviRio.RestApi.Controllers
{
    using System.Net;
    using System.Net.Http;
    using System.Web.Http;

    [RoutePrefix("archives")]
    internal sealed class ArchivesController : BaseApiController
    {
        private readonly IArchiveQuery archiveService;

        public ArchivesController(IArchiveQuery archiveService, ILogWriter logManager, IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager, IClientRegistration authenticationManager) : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.archiveService = archiveService;
        }

        /// <summary>
        /// Implements the controller name for logging purposes.
        /// </summary>
        protected override string ControllerName
        {
            get { return nameof(ArchivesController); }
        }

        /// <summary>
        /// Gets a list of archive.
        /// </summary>
        /// <param name="request">The http request message.</param>
        /// <returns>The HTTP response message.</returns>
        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(HttpRequestMessage request)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () => this.archiveService.GetArchives());
        }
    }
}
