/*
 * The REST API's archived messages (IRetrieveMessageService), each named by file group id and message id: the
 * message (with its HTML or plain-text body, or without), its archive information, headers and bodies, the message
 * as .eml/.msg file, an attachment, deleting (with a reason), moving (POST with action=move and a MessageMove
 * body) and resending by SMTP.
 */
namespace RalviRio.RestApi.Controllers
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Web.Http;
    using RalviRio.Common.Interfaces;
    using RalviRio.RestApi.Models;

    /// <summary>
    /// The gid and mid route constraints let these routes match only when the first segment parses
    /// as an int and the second as a long. The one-segment "resend" route therefore cannot be taken
    /// for a message.
    /// </summary>
    [RoutePrefix("messages")]
    internal sealed class MessagesController : BaseApiController
    {
        /// <summary>
        /// Every action here reads from or acts on archived messages through this one service.
        /// </summary>
        private readonly IRetrieveMessageService messageService;

        public MessagesController(IRetrieveMessageService messageService, ILogWriter logManager, IExceptionHandler exceptionHandlingService,
            IRequestTokenProvider claimsManager, IClientRegistration authenticationManager) : base(logManager, exceptionHandlingService, claimsManager, authenticationManager)
        {
            this.messageService = messageService;
        }

        protected override string ControllerName => nameof(MessagesController);

        [HttpGet]
        [Route("{gid:int}/{mid:long}")]
        public HttpResponseMessage GetMessage(HttpRequestMessage request, int gid, long mid, [FromUri] string body = null)
        {
            // The body query value picks the service call by exact, case-sensitive match. With no
            // body parameter, the value is null and the message is retrieved without a chosen body
            // form. "html" and "text" select the HTML and plain-text variants.
            switch (body)
            {
                case null:
                    return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.RetrieveMessage(gid, mid));
                case "html":
                    return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.RetrieveMessageWithHtmlBody(gid, mid));
                case "text":
                    return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.RetrieveMessageWithPlainTextBody(gid, mid));
                default:
                    // Any other value, such as "HTML" with capitals, is refused with BadRequest,
                    // and no service call is made.
                    throw new ApiException(RalviRio.RestApi.SR.InvalidParameterValue2Options("body", "html", "text"), ApiErrorCode.BadRequest);
            }
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/archiveinfo")]
        public HttpResponseMessage GetArchiveInfo(HttpRequestMessage request, int gid, long mid)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.GetMessageArchiveInfo(gid, mid));
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/headers")]
        public HttpResponseMessage GetHeaders(HttpRequestMessage request, int gid, long mid)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.GetMessageHeaderInformation(gid, mid));
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/body/html")]
        public HttpResponseMessage GetHtmlBody(HttpRequestMessage request, int gid, long mid)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.GetMessageBodyAsHtml(gid, mid));
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/body/text")]
        public HttpResponseMessage GetPlainTextBody(HttpRequestMessage request, int gid, long mid)
        {
            return CreateHttpResponse(request, HttpStatusCode.OK, () => messageService.GetMessageBodyAsPlainText(gid, mid));
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/download")]
        public HttpResponseMessage Download(HttpRequestMessage request, int gid, long mid, [FromUri] string format = "eml")
        {
            // The format value goes unchanged to the service and into the suggested file name. For
            // gid 7 and mid 42, the default gives "7-42.eml" and format=msg gives "7-42.msg".
            return CreateFileResponse(request, () => messageService.DownloadMessage(gid, mid, format), $"{gid}-{mid}.{format}");
        }

        [HttpGet]
        [Route("{gid:int}/{mid:long}/attachments/{attachmentType}/{attachmentId:long}")]
        public HttpResponseMessage DownloadAttachment(HttpRequestMessage request, int gid, long mid, string attachmentType, long attachmentId, [FromUri] string name = null)
        {
            // The attachment's file name is the optional name query value. It also goes to the
            // service, and when it is absent the response carries no Content-Disposition header.
            return CreateFileResponse(request, () => messageService.DownloadAttachment(gid, mid, attachmentType, attachmentId, name), name);
        }

        [HttpDelete]
        [Route("{gid:int}/{mid:long}")]
        public HttpResponseMessage Delete(HttpRequestMessage request, int gid, long mid, [FromUri] string reason = null)
        {
            // The reason is optional; a missing one reaches the service as null. Success is
            // answered with 204 and no body.
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () => messageService.DeleteMessage(gid, mid, reason));
        }

        [HttpPost]
        [Route("{gid:int}/{mid:long}")]
        public async Task<HttpResponseMessage> HandlePostWithAction(HttpRequestMessage request, int gid, long mid, [FromUri] string action)
        {
            // The same Move constant the folders controller uses selects this branch. The message
            // comes from the route and only the target folder from the body.
            if (action == JsonConfig.FolderOperations.Move)
            {
                var model = await RequestExtensions.ParsePostBody<MessageMove>(request, false);
                return CreateHttpResponse(request, HttpStatusCode.NoContent, () => messageService.MoveMessage(gid, mid, model.TargetFolder));
            }

            throw new ApiException(RalviRio.RestApi.SR.ActionNotSupported(action), ApiErrorCode.BadRequest);
        }

        /// <summary>
        /// Unlike the other POST actions, the envelope is bound by Web API itself from the body.
        /// </summary>
        [HttpPost]
        [Route("resend")]
        [RequiredBodyFilter]
        public HttpResponseMessage Resend(HttpRequestMessage request, [FromBody] ResendEnvelope resendEnvelope)
        {
            return CreateHttpResponse(request, HttpStatusCode.NoContent, () => messageService.ResendMessagesViaSmtp(resendEnvelope));
        }

        /// <summary>
        /// Files are answered as raw streams instead of through CreateHttpResponse. The stream from
        /// open becomes the content of a StreamContent, which disposes it when the response is
        /// disposed.
        /// </summary>
        private HttpResponseMessage CreateFileResponse(HttpRequestMessage request, Func<Stream> open, string fileName)
        {
            try
            {
                // open() runs inside the try, so a failure while fetching the message or
                // attachment reaches the catch instead of escaping.
                var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(open()) };
                // The content type is octet-stream for every file, whatever its format.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                // A null or empty name leaves out the Content-Disposition header, so the client
                // gets no suggested file name.
                if (!string.IsNullOrEmpty(fileName))
                {
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = fileName };
                }
                return response;
            }
            catch (Exception ex)
            {
                // the error response, logged, as CreateHttpResponse gives it
                return CreateHttpResponse<object>(request, HttpStatusCode.OK, () => throw ex);
            }
        }
    }
}
