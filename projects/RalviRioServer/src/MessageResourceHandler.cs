/*
 * Serves one archived message over HTTP: OPTIONS reports the allowed methods, GET returns the
 * message as JSON, as an .eml or Outlook .msg download, or as one of its attachments, and DELETE
 * removes it. The resource path is read by position: segment 1 is the group id (int), segment 2
 * the message id (long), segment 3 is optionally "attachments", and segments 4 to 6 are the
 * attachment lookup kind, key and file name. ProcessGetRequest validates the ids and the trial
 * window, then hands off to ProcessMail or ProcessAttachment. Every attachment path ends in
 * InternalFileDownload, which copies the bytes into the response body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Web;
using Newtonsoft.Json;

sealed class MessageResourceHandler:RequestHandlerBase
{
	public MessageResourceHandler(ServiceClient2 serviceClient, SessionContext service)
		: base(serviceClient, service)
	{}

	protected override ApiResponse ProcessOptionsRequest(HttpRequestInfo request)
	{
		var response=new ApiResponse();
		// Fewer than three segments gives 400. Exactly three allows the full method set for the
		// message itself, and four or more allows only reads, and only under "attachments".
		if (request.ResourcePath.Length < 3)
		{
			throw new HttpStatusException(400, SR.IncompleteRequest);
		}
		if (request.ResourcePath.Length >= 4)
		{
			var p3 = (request.ResourcePath.Length >= 4) ? StringNormalizer.Normalize(request.ResourcePath[3]) : null;
			if (p3 == "attachments" || p3 == null)
			{
				response.Headers.Add("Allow", "OPTIONS,GET");
			}
			else
			{
				throw new HttpStatusException(400, SR.InvalidRequest);
			}
		}
		else
		{
			response.Headers.Add("Allow", "OPTIONS,GET,PUT,DELETE");
		}
		return response;
	}

	protected override ApiResponse ProcessGetRequest(HttpRequestInfo request)
	{
		this.ValidateRequestPath(request.ResourcePath.Length, 3, 7);
		// Unparseable ids become -1, so the range check below rejects them along with zero and
		// negative values.
		var gid = StringNormalizer.ToInt32(request.ResourcePath[1]) ?? -1;
		var mid = StringNormalizer.ToInt64(request.ResourcePath[2]) ?? -1L;
		if (gid < 1 || mid < 1L)
		{
			throw new HttpStatusException(400, SR.InvalidRequest);
		}

		using (var msg = this.OpenMessageForDisplay(gid, mid))
		{
			// On a limited trial only recently archived messages are served. The cutoff is today's
			// UTC midnight minus 30 days, so a message archived 31 days before today is refused,
			// while one archived 30 days before today at 10:00 is still shown.
			if (this.Service.LicenseGetEffectiveIsLimitedTrial())
			{
				if (msg.ArchiveInfo.ArcDateUtc < DateTime.UtcNow.Date.AddDays(-30))
				{
					throw new UserErrorException(SR.MsgArchivedOutsideTrial);
				}
			}
			var p3 = (request.ResourcePath.Length >= 4) ? StringNormalizer.Normalize(request.ResourcePath[3]) : null;
			switch (p3)
			{
			case "attachments":
				// ProcessAttachment receives only the ids, not msg, and fetches what it needs
				// itself.
				return this.ProcessAttachment(request, gid, mid);
			case null:
				return this.ProcessMail(request, msg, gid, mid);
			default:
				throw new HttpStatusException(404, SR.ResourceNotFound);
			}
		}
	}

	protected override ApiResponse ProcessDeleteRequest(HttpRequestInfo request)
	{
		// Exactly three segments are accepted: fewer is treated as incomplete and more as invalid.
		if (request.ResourcePath.Length < 3)
		{
			throw new HttpStatusException(400, SR.IncompleteRequest);
		}
		if (request.ResourcePath.Length > 3)
		{
			throw new HttpStatusException(400, SR.InvalidRequest);
		}
		var gid = StringNormalizer.ToInt32(request.ResourcePath[1]) ?? -1;
		var mid = StringNormalizer.ToInt64(request.ResourcePath[2]) ?? -1L;
		if (gid < 1 || mid < 1L)
		{
			throw new HttpStatusException(400, SR.InvalidRequest);
		}
		this.Service.MessageDelete(gid, mid, null);
		return new ApiResponse { HttpReturnCode = 204 };
	}

	ArchivedMessage OpenMessageForDisplay(int gid, long mid)
	{
		return MessageOpener.OpenMessageForDisplay(this.Service, gid, mid);
	}

	ApiResponse ProcessMail(HttpRequestInfo request, ArchivedMessage msg, int gid, long mid)
	{
		this.ValidateRequestPath(request.ResourcePath.Length, 3, 3);
		// The format query value selects the representation. An absent format or application/json
		// gives the JSON MessageInfo2, whose links are built from the formatted message URL, and
		// any other value gives 400.
		switch (request.QueryParameters["format"])
		{
		case "message/rfc822":
			return this.DownloadEml(request, gid, mid);
		case "application/vnd.ms-outlook":
			return this.DownloadMsg(request, gid, mid);
		case "application/json":
		case null:
			var id = string.Format(UrlTemplates.Message, gid, mid);
			return ApiResponse.JsonResponse<MessageInfo2>(new MessageInfo2(msg, id));
		default:
			throw new HttpStatusException(400, SR.InvalidRequest);
		}
	}

	ApiResponse DownloadMsg(HttpRequestInfo request, int gid, long mid)
	{
		var filename = $"message-{gid}-{mid}.msg";
		using (var msStream=this.Service.MessageRetrieveMimeStream(gid, mid, false))
		{
			// Rewinds the stream so the conversion reads the MIME data from its first byte.
			msStream.Seek(0, SeekOrigin.Begin);
			var response = new ApiResponse();
			MsgConverter.ToOutlookMsg(msStream, 0, response.BodyStream);
			response.FileDownload = true;
			response.FileName = filename;
			return response;
		}
	}

	ApiResponse DownloadEml(HttpRequestInfo request, int gid, long mid)
	{
		// Copies the raw MIME stream unchanged under the name message-{gid}-{mid}.eml; for gid 4
		// and mid 17 the file is message-4-17.eml.
		var response=new ApiResponse();
		response.FileDownload=true;
		response.FileName=$"message-{gid}-{mid}.eml";
		using (var msStream = this.Service.MessageRetrieveMimeStream(gid, mid, false))
		{
			msStream.Seek(0, SeekOrigin.Begin);
			StreamHelper.CopyToEnd(msStream, response.BodyStream);
		}
		return response;
	}

	ApiResponse ProcessAttachment(HttpRequestInfo request, int gid, long mid)
	{
		// Requires exactly seven segments; segment 6, which holds the file name in AttachmentInfo
		// links, is not read here.
		this.ValidateRequestPath(request.ResourcePath.Length, 7, 7);
		var type = request.ResourcePath[4];
		// An unparseable key becomes 0.
		var attachmentIx = StringNormalizer.ToInt64(request.ResourcePath[5]).GetValueOrDefault();
		var downloadType = StringNormalizer.Normalize(request.QueryParameters["dt"]);

		// byid passes the key straight to MessageRetrieveAttachment; InternalFileDownload copies
		// the data into the response before the using block disposes the stream.
		if (type == "byid")
		{
			using (var msAttachment=this.Service.MessageRetrieveAttachment(gid, mid, attachmentIx))
			return this.InternalFileDownload(request, msAttachment, downloadType);
		}
		// byix looks for the attachment whose IndexReference equals the key and decodes its MIME
		// entity into a fresh memory stream. An attachment without a MIME entity or without data
		// falls through to the not-found error.
		if (type == "byix")
		{
			using (var msg = this.OpenMessageForDisplay(gid, mid))
			{
				var attachments = msg.Mail.Attachments;
				if (attachments != null)
				{
					foreach (var att in attachments)
					{
						if (att.References != null)
						{
							var refIx = Array.Find(att.References, (m) => m is IndexReference) as IndexReference;
							if (refIx != null && refIx.Index == attachmentIx)
							{
								var mimeEntity = Array.Find(att.References, (m) => m is MimeEntityReference) as MimeEntityReference;
								if (mimeEntity != null && mimeEntity.MimeEntity.Data != null)
								{
									using (var dataStream = new MSMemoryStream())
									{
										mimeEntity.MimeEntity.GetDecodedData(dataStream);
										return this.InternalFileDownload(request, dataStream, downloadType);
									}
								}
							}
						}
					}
				}
			}
		}
		else if (type == "byns")
		{
			// byns compares the normalized segment with NameReference.Name and serves the stream
			// stored on that reference, but only when the stream is not null.
			var attachmentName = StringNormalizer.Normalize(request.ResourcePath[5]);
			using (var msg = this.OpenMessageForDisplay(gid, mid))
			{
				var attachments = msg.Mail.Attachments;
				if (attachments != null)
				{
					foreach (var att in attachments)
					{
						if (att.References != null)
						{
							var refNs = Array.Find(att.References, (m) => m is NameReference) as NameReference;
							if (refNs != null && refNs.Name == attachmentName)
							{
								if (refNs.MemoryStream != null)
									return this.InternalFileDownload(request, refNs.MemoryStream, downloadType);
							}
						}
					}
				}
			}
		}
		else
		{
			// An unknown lookup kind gives 404 ResourceNotFound, while a known kind with no match
			// leaves the if chain and ends in AttachmentNotFound.
			throw new HttpStatusException(404, SR.ResourceNotFound);
		}
		throw new HttpStatusException(404, SR.AttachmentNotFound);
	}

	/// <summary>
	/// Value of the dt query parameter that asks for an inline image instead of a plain download.
	/// </summary>
	public const string DownloadTypeEmbeddedImage="embedded-image";

	/// <summary>
	/// Without dt, the bytes are sent as a cacheable application/octet-stream download. With
	/// dt=embedded-image, the first eight bytes are compared with the JPEG, BMP, GIF and PNG
	/// signatures and the matching image type is sent. A stream shorter than eight bytes,
	/// unrecognised content, or any other dt value ends in 404.
	/// </summary>
	ApiResponse InternalFileDownload(HttpRequestInfo request, MSMemoryStream stream, string downloadType)
	{
		var response = new ApiResponse();
		response.FileDownload = true;
		if (downloadType == null)
		{
			response.ResourceIsCacheable = true;
			response.ContentType = "application/octet-stream";
			stream.Seek(0, SeekOrigin.Begin);
			StreamHelper.CopyToEnd(stream, response.BodyStream);
			// The body is rewound after the copy so that it is read from the start when sent.
			response.BodyStream.Seek(0, SeekOrigin.Begin);
			return response;
		}
		if (downloadType == DownloadTypeEmbeddedImage)
		{
			stream.Seek(0, SeekOrigin.Begin);
			var firstBytes=new byte[8];
			if (StreamHelper.ReadAsMuchAsPossible(stream, firstBytes, 0, firstBytes.Length) == firstBytes.Length)
			{
				string imageType;
				if (firstBytes[0] == 255 && firstBytes[1] == 216)
				{
					imageType = "image/jpeg";
				}
				else if (firstBytes[0] == 0x42 && firstBytes[1] == 0x4D)
				{
					imageType = "image/bmp";
				}
				else if (firstBytes[0] == 0x47 && firstBytes[1] == 0x49 && firstBytes[2] == 0x46)
				{
					imageType = "image/gif";
				}
				else if (firstBytes[0] == 0x89 &&
						firstBytes[1] == 0x50 &&
						firstBytes[2] == 0x4E &&
						firstBytes[3] == 0x47 &&
						firstBytes[4] == 0x0D &&
						firstBytes[5] == 0x0A &&
						firstBytes[6] == 0x1A &&
						firstBytes[7] == 0x0A)
				{
					imageType = "image/png";
				}
				else
				{
					imageType = null;
				}
				if (imageType != null)
				{
					response.ResourceIsCacheable = true;
					response.ContentType = imageType;
					stream.Seek(0, SeekOrigin.Begin);
					StreamHelper.CopyToEnd(stream, response.BodyStream);
					response.BodyStream.Seek(0, SeekOrigin.Begin);
					return response;
				}
			}
		}
		throw new HttpStatusException(404, SR.AttachmentNotFound);
	}
}
