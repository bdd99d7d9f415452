/*
 * Serves the web view of one archived message and a form post that mails a copy of it to someone.
 * A path whose second and third segments are ajax and send goes to ProcessAjaxSendRequest; any
 * other path supplies gid and mid in segments 1 and 2, plus an optional action in segment 3.
 * Without an action, the outer page is built from a template holding the header table, attachment
 * links and notes. The body.html actions return only the body: HTML bodies pass through
 * HtmlSanitizer, and plain text is encoded and has links added. The olkint=1 query flag (IsOlkint)
 * switches to a slimmer layout without buttons, attachments or the in-body header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using WebSR = RalviRio.Web.SR;
using HtmlSanitization = RalviRio.HtmlSanitization;

internal sealed class MessageHandler : HandlerBase
{
	public MessageHandler(ServiceClient2 serviceClient)
		: base(serviceClient)
	{ }

	public override void WrappedProcessRequest(HttpRequestContext context)
	{
		// The send route needs exactly three segments; a longer path falls through to the page
		// handler.
		if (context.RequestVPath.Length == 3 && context.RequestVPath[1] == "ajax" && context.RequestVPath[2] == "send")
		{
			ProcessAjaxSendRequest(context);
		}
		else
		{
			ProcessPageRequest(context);
		}
	}

	private void ProcessPageRequest(HttpRequestContext context)
	{
		// Segments that don't parse become 0 through GetValueOrDefault rather than failing here.
		int gid = StringNormalizer.ToInt32(context.RequestVPath[1]).GetValueOrDefault();
		long mid = StringNormalizer.ToInt64(context.RequestVPath[2]).GetValueOrDefault();

		string action = context.RequestVPath.Length >= 4
			? StringNormalizer.Normalize(context.RequestVPath[3])
			: null;

		// prevent administrators from opening a message if it is excluded from preview
		if (Service.SessionGetUserIsAdmin() && Service.MessageIsAdminPreviewBlocked(gid, mid))
		{
			// page cannot be displayed and we cannot redirect back to view because an
			// iframe will be needed for displaying the message itself
			string html = GetTemplate("MessageBox2.html");
			html = html.Replace("{message}", HtmlEncoder.Encode(WebSR.MsgAdminPreviewBlocked));
			context.WriteResponse(200, "text/html", html);
			return;
		}

		// The preview check above runs before the message is opened. The using block disposes the
		// message on every return path, including the 404 and the trial-limit exception.
		using (var msg = OpenMessageForDisplay(gid, mid))
		{
			if (Service.LicenseGetEffectiveIsLimitedTrial())
			{
				// trial users may only display messages archived in the last 30 days
				DateTime arcDateUtc = msg.ArchiveInfo.ArcDateUtc;
				// The cutoff is midnight UTC thirty days before today's UTC date. A message
				// archived at or after that instant stays visible, and an earlier one throws.
				DateTime cutoffDateUtc = DateTime.UtcNow;
				cutoffDateUtc = cutoffDateUtc.Date;     // avoid changes unless day changes
				cutoffDateUtc = cutoffDateUtc.AddDays(-30);
				if (arcDateUtc < cutoffDateUtc)
				{
					throw new UserErrorException(WebSR.MsgArchivedOutsideTrial);
				}
			}

			if (action == null)
			{
				var outputBuffer = new ResponseWriter(context);
				RenderMessage(outputBuffer, msg);
				outputBuffer.WriteResponse(200, "text/html");
				return;
			}

			// body-unblocked.html differs from body.html only in letting external images through
			// the sanitizer; any other action gets a 404.
			if (action == "body.html" || action == "body-unblocked.html")
			{
				string s = RenderBodyHtml(msg, action == "body-unblocked.html");
				context.WriteResponse(200, "text/html", s);
				return;
			}
			context.WriteResponse404NotFound();
			return;
		}
	}

	/// <summary>
	/// Fills the outer message template. Button and label texts are HTML-encoded, except
	/// sendSuccessful, which is JSON-encoded for use in script. The header block is assembled in a
	/// StringBuilder and inserted into a single placeholder.
	/// </summary>
	private void RenderMessage(ResponseWriter output, ArchivedMessage msg)
	{
		bool isOutlookExtension = IsOlkint;

		string html;
		if (isOutlookExtension)
			html = GetTemplate("OutlookMessage.html");
		else
			html = GetTemplate("Message.html");

		var timeZoneInfo = GetTimeZoneInfo(HttpRequestContext.Current);

		if (!isOutlookExtension)
		{
			// render internet header table
			ReplacePlaceholder(ref html, "buttonDownloadMSG", HtmlEncoder.Encode(WebSR.MsgButtonDownloadMSG));
			ReplacePlaceholder(ref html, "buttonDownloadEML", HtmlEncoder.Encode(WebSR.MsgButtonDownloadEML));
			ReplacePlaceholder(ref html, "buttonPrint", HtmlEncoder.Encode(WebSR.MsgButtonPrint));
			ReplacePlaceholder(ref html, "buttonSend", HtmlEncoder.Encode(WebSR.MsgButtonSend));
			ReplacePlaceholder(ref html, "buttonInternetHeaders", HtmlEncoder.Encode(WebSR.MsgButtonInternetHeaders));
			ReplacePlaceholder(ref html, "sendBusy", HtmlEncoder.Encode(WebSR.MsgSendBusy));
			ReplacePlaceholder(ref html, "sendSuccessful", JsonHelper.JsonEncode(WebSR.MsgSendSuccessful));
			ReplacePlaceholder(ref html, "sendTitle", HtmlEncoder.Encode(WebSR.MsgSendTitle));
			ReplacePlaceholder(ref html, "sendRecipient", HtmlEncoder.Encode(WebSR.MsgSendRecipient));
			ReplacePlaceholder(ref html, "sendOK", HtmlEncoder.Encode(WebSR.MsgSendOK));
			ReplacePlaceholder(ref html, "sendCancel", HtmlEncoder.Encode(WebSR.MsgSendCancel));
			ReplacePlaceholder(ref html, "sendDefaultRecipient", HtmlEncoder.Encode(GetSendDefaultRecipient()));
			ReplacePlaceholder(ref html, "internetHeadersTitle", HtmlEncoder.Encode(WebSR.MsgInternetHeadersTitle));
			ReplacePlaceholder(ref html, "internetHeadersClose", HtmlEncoder.Encode(WebSR.MsgInternetHeadersClose));
			// The internet headers pane shows the message dump rendered as plain text without
			// hyperlinks, preceded by the header block that RenderBody writes.
			ReplacePlaceholder(ref html, "internetheaders", RenderBody(msg, msg.Dump(timeZoneInfo), false));
		}

		ReplacePlaceholder(ref html, "gid", msg.ArchiveInfo.Gid.ToString());
		ReplacePlaceholder(ref html, "mid", msg.ArchiveInfo.Mid.ToString());

		StringBuilder headerFields = new StringBuilder();
		headerFields.AppendLine(string.Format("<h1>{0}</h1>", HtmlEncoder.Encode(msg.Mail.Subject ?? string.Empty)));
		headerFields.AppendLine(string.Format("<h2>{0}</h2>", RenderAddressInfoList(msg.Mail.From)));
		headerFields.AppendLine("<table>");

		// --- show "Archived" & "Sent" fields
		var dateConvertedToLocalTime = TimeZoneInfo.ConvertTimeFromUtc(msg.ArchiveInfo.DateUtc, timeZoneInfo);
		// Both the Archived and Sent times are stored in UTC and are shown in the request's time
		// zone as short date plus short time.
		var archiveDateConvertedToLocalTime = TimeZoneInfo.ConvertTimeFromUtc(msg.ArchiveInfo.ArcDateUtc, timeZoneInfo);
		headerFields.Append(CreateHeaderRow(HtmlEncoder.Encode(HtmlSanitization.SR.MsgFieldArchived), HtmlEncoder.Encode(archiveDateConvertedToLocalTime.ToShortDateString() + " " + archiveDateConvertedToLocalTime.ToShortTimeString())));
		headerFields.Append(CreateHeaderRow(HtmlEncoder.Encode(HtmlSanitization.SR.MsgFieldSent), HtmlEncoder.Encode(dateConvertedToLocalTime.ToShortDateString() + " " + dateConvertedToLocalTime.ToShortTimeString())));

		// --- other fields
		RenderAddressInfoListAsTR(headerFields, HtmlSanitization.SR.MsgFieldTo, msg.Mail.To);
		RenderAddressInfoListAsTR(headerFields, HtmlSanitization.SR.MsgFieldCc, msg.Mail.Cc);
		RenderAddressInfoListAsTR(headerFields, HtmlSanitization.SR.MsgFieldBcc, msg.Mail.Bcc);
		headerFields.Append(CreateHeaderRow(HtmlEncoder.Encode(HtmlSanitization.SR.MsgFieldFolder), HtmlEncoder.Encode(msg.ArchiveInfo.Folder)));
		headerFields.AppendLine("</table>");

		// --- show attachments
		if (!isOutlookExtension)
		{
			StringBuilder attachments = new StringBuilder();
			{
				bool haveAttachments = false;
				attachments.AppendLine("<div class=\"message-separator\"></div>");
				attachments.AppendLine("<div class=\"message-attachments\">");
				{
					// Only attachments that have a file name are considered, and only those
					// GetAttachmentUrl can address produce a link. If none qualify, the whole
					// attachments div is dropped instead of being shown empty.
					MailAttachment3[] attachmentsList = AttachmentHelper.GetAttachmentsWithFileName(msg.Mail);
					if (attachmentsList != null && attachmentsList.Length > 0)
					{
						foreach (var attachment in attachmentsList)
						{
							string attachmentUrl = GetAttachmentUrl(attachment, VirtualRestApiRoot);
							if (attachmentUrl != null)
							{
								haveAttachments = true;
								// display attachments with extension specific image + file name
								string extension = FileNameHelper.SafeGetExtension(attachment.FileName).ToLowerInvariant().TrimStart(new char[] { '.' });
								string extensionImage;
								if (!string.IsNullOrEmpty(extension) && WebResources.Exists("static/images/filetypes/" + extension + ".png"))
								{
									// images exists for the current file extension
									extensionImage = VirtualRoot + "/static/images/filetypes/" + extension + ".png";
								}
								else
								{
									// no images exists for the current file extension, use default image
									extensionImage = VirtualRoot + "/static/images/filetypes/file.png";
								}
								attachments.AppendLine(string.Format("<a href=\"{0}\" style=\"background-image: url({1});\">{2}</a>",
									attachmentUrl,
									extensionImage,
									HtmlEncoder.Encode(attachment.FileName)));
							}
						}
					}
				}
				attachments.AppendLine("</div>");
				if (haveAttachments)
				{
					// attachments exist, add them
					headerFields.Append(attachments.ToString());
				}
			}
		}
		// --- show warning in case of errors
		{
			bool showContent = true;
			// A message with errors gets an error note and loses the content separator block.
			if (msg.HasErrors)
			{
				headerFields.AppendLine(string.Format("<div class=\"message-note message-note-error\">{0}</div>", HtmlEncoder.Encode(WebSR.MsgErrors)));
				showContent = false;
			}

			// caution: "message-images-blocked" is used by JS to show divs for message note rendering
			headerFields.AppendLine(string.Format("<div id=\"message-images-blocked\" class=\"message-note message-note-information\" style=\"display: none;\">{0}</div>", HtmlEncoder.Encode(WebSR.MsgImagesBlocked)));

			headerFields.AppendLine(string.Format("<div id=\"message-css-warning\" class=\"message-note message-note-information\" style=\"display: none; cursor: default;\">{0}</div>", HtmlEncoder.Encode(WebSR.InvalidCssWarningMessage)));

			// show content
			if (showContent)
			{
				headerFields.AppendLine("<div id=\"message-images-not-blocked\">");
				headerFields.AppendLine("<div class=\"message-separator\"></div>");
				headerFields.AppendLine("</div>");
			}
		}

		// --- build headers
		ReplacePlaceholder(ref html, "header", headerFields.ToString());

		// --- done
		output.Write(html);
	}

	/// <summary>
	/// Returns a complete HTML document for the body frame. HeadAppendix adds jQuery, a script that
	/// suppresses the context menu, and screen and print styles; it is injected into both HTML and
	/// plain-text output.
	/// </summary>
	private string RenderBodyHtml(ArchivedMessage msg, bool unblockImages)
	{
		string HeadAppendix = @"
<script type=""text/javascript"" src=""" + VirtualRoot + @"/static/jquery/jquery.js""></script>
<script type=""text/javascript"">
    $(function () {
        $(document).bind(""contextmenu"", function (e) {
            e.preventDefault();
        });
    });
</script>
<style>
    @media screen {#a5e4542699d24becbd008880a69b895c {display: none !important; } }
    @media print {body {padding: 0px !important; margin: 0px !important;} }
</style>
";
		if (msg.Mail.BodyFormat == BodyFormat.Html)
		{
			var sanitizer = new HtmlSanitizer();
			bool imagesWereBlocked = false;
			// External images are dropped (a null src) unless unblocking was requested. Dropping
			// one sets the flag that later makes the body-close callback emit the notify script
			// for the parent page.
			sanitizer.ConvertExternalImageSrc = delegate(string src)
			{
				if (unblockImages)
				{
					return src;
				}
				else
				{
					imagesWereBlocked = true;
					return null;
				}
			};
			sanitizer.ConvertKnownEmbeddedImageSrc = src => ConvertKnownEmbeddedImageSrc(msg.Mail, src, VirtualRestApiRoot);
			// Links are rewritten to go through the derefer route using a protected, registered
			// form of the target, and http/https links open in a new window.
			sanitizer.ConvertHyperlinkHref = href => VirtualRoot + "/derefer/" + UrlValidator.Instance.ProtectAndRegisterUrl(href);
			sanitizer.HeadHtml = HeadAppendix;
			sanitizer.HyperlinkHttpHttpsTarget = "_blank";

			bool beforeCloseBodyTagExecuted = false;

			Action<TextWriter> beforeCloseBodyTag = delegate(TextWriter writer)
			{
				// This guard makes the callback write its scripts at most once per conversion.
				if (beforeCloseBodyTagExecuted)
				{
					return;
				}

				if (imagesWereBlocked)
				{
					writer.Write(@"
                            <script type=""text/javascript"">
                                if (window.parent && window.parent.notifyImagesWereBlocked) {
                                    window.parent.notifyImagesWereBlocked();
                                }
                            </script>
                        ");
				}

				if (sanitizer.CssErrorsEncountered)
				{
					writer.Write(@"
                            <script type=""text/javascript"">
                                if (window.parent && window.parent.notifyCssWarning) {
                                    window.parent.notifyCssWarning();
                                }
                            </script>
                        ");
				}

				beforeCloseBodyTagExecuted = true;
			};

			if (!IsOlkint)
			{
				var timeZoneInfo = GetTimeZoneInfo(HttpRequestContext.Current);
				var renderer = new MessageHeaderWriter(msg, timeZoneInfo);
				// In the full view, the sanitizer writes the message header right after the
				// opening body tag; the Outlook view leaves it out.
				sanitizer.AfterOpenBodyTag = renderer.WriteHeader;
			}
			sanitizer.BeforeCloseBodyTag = beforeCloseBodyTag;

			using (var body = msg.Mail.GetHtmlBody())
			{
				if (body != null)
				{
					try
					{
						// A sanitizer failure is logged and replaced by an error message-box page
						// instead of propagating. A null body yields an empty document.
						return sanitizer.Convert(body.ToString());
					}
					catch (HtmlSanitizerException e)
					{
						Logger.ExceptionInContext(nameof(MessageHandler), e);

						return GetTemplate("MessageBox.html")
							.Replace("{type}", "error")
							.Replace("{message}", WebSR.UnableToDisplayMessage);
					}
				}
				return "<html><body></body></html>";
			}
		}
		else if (msg.Mail.BodyFormat == BodyFormat.PlainText)
		{
			string body = null;
			using (var stream = msg.Mail.GetPlainTextBody())
			{
				if (stream != null)
				{
					body = stream.ToString();
				}
			}

			// Plain text goes through RenderBody with hyperlinks enabled, so the header block
			// comes before the encoded text; a missing body is treated as an empty string.
			body = RenderBody(msg, body ?? string.Empty, true);

			string html = GetTemplate("MessageBodyPlainText.html");
			ReplacePlaceholder(ref html, "head", HeadAppendix);
			ReplacePlaceholder(ref html, "body", body);
			return html;
		}
		else
		{
			return "Unknown body format.";
		}
	}

	/// <summary>
	/// Resolves an embedded image reference to an attachment URL. A "cid:" reference, with the
	/// prefix matched ignoring case, looks for an exact ContentID match, so "cid:img1" finds the
	/// attachment whose ContentID is "img1". Any other reference looks for an exact FileName match.
	/// The resulting URL gets ?dt=embedded-image appended; null means no attachment or no
	/// addressable reference was found.
	/// </summary>
	private static string ConvertKnownEmbeddedImageSrc(MailMessage2 msg, string url, string vroot)
	{
		MailAttachment3[] attachments = msg.Attachments;
		MailAttachment3 targetAttachment = null;
		if (url.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
		{
			string cid = StringNormalizer.Normalize(url.Substring("cid:".Length));
			if (cid != null)
			{
				targetAttachment = Array.Find(attachments, delegate(MailAttachment3 m)
				{
					return string.Compare(m.ContentID, cid, StringComparison.Ordinal) == 0;
				});
			}
		}
		else
		{
			targetAttachment = Array.Find(attachments, delegate(MailAttachment3 m)
			{
				return string.Compare(m.FileName, url, StringComparison.Ordinal) == 0;
			});
		}
		if (targetAttachment != null)
		{
			string result = GetAttachmentUrl(targetAttachment, vroot);
			if (result != null)
			{
				return result + "?dt=embedded-image";
			}
		}
		return null;
	}

	private string GetSendDefaultRecipient()
	{
		// use user's primary recipient

		string[] mappings;
		// The signed-in user's first SMTP mapping is the default recipient; the result is null
		// when the user has none.
		if (Service.UserGetInfo(Service.SessionGetUserName(), false, true).Mappings.TryGetValue("SMTP", out mappings) && mappings != null && mappings.Length > 0)
		{
			return mappings[0];
		}
		return null;
	}

	/// <summary>
	/// Joins addresses with "; ", each rendered by AddressInfoRenderer; a null or empty list gives
	/// an empty string.
	/// </summary>
	private string RenderAddressInfoList(IMailAddress[] addressInfoList)
	{
		if (addressInfoList == null || addressInfoList.Length == 0)
		{
			return string.Empty;
		}

		var builder = new StringBuilder();
		for (int i = 0; i < addressInfoList.Length; i++)
		{
			if (i != 0)
			{
				builder.Append("; ");
			}
			builder.Append(AddressInfoRenderer.RenderAddressInfo(addressInfoList[i], null));
		}
		return builder.ToString();
	}

	/// <summary>
	/// Joins addresses the same way as RenderAddressInfoList, but a null or empty list adds no row
	/// at all, so the To, Cc and Bcc rows appear only when they have entries.
	/// </summary>
	private void RenderAddressInfoListAsTR(StringBuilder headerFields, string fieldName, IMailAddress[] addressInfoList)
	{
		if (addressInfoList == null || addressInfoList.Length == 0)
		{
			return;
		}

		var builder = new StringBuilder();
		for (int i = 0; i < addressInfoList.Length; i++)
		{
			if (i != 0)
			{
				builder.Append("; ");
			}
			builder.Append(AddressInfoRenderer.RenderAddressInfo(addressInfoList[i], null));
		}
		headerFields.Append(CreateHeaderRow(HtmlEncoder.Encode(fieldName), builder.ToString()));
	}

	/// <summary>
	/// Renders the addressable attachments as one header row of links separated by "; ". Unlike the
	/// address rows, the field label is inserted without encoding.
	/// </summary>
	private void RenderAttachmentsAsTR(StringBuilder headerFields, MailMessage2 msg)
	{
		MailAttachment3[] attachmentsList = AttachmentHelper.GetAttachmentsWithFileName(msg);
		if (attachmentsList.Length == 0)
		{
			return;
		}
		StringBuilder sb = new StringBuilder();
		bool first = true;
		foreach (var attachment in attachmentsList)
		{
			string attachmentUrl = GetAttachmentUrl(attachment, VirtualRestApiRoot);
			if (attachmentUrl != null)
			{
				// add attachment
				if (!first)
				{
					sb.Append("; ");
				}
				first = false;
				sb.AppendFormat("<a href=\"{0}\">{1}</a>",
					attachmentUrl,
					HtmlEncoder.Encode(attachment.FileName));
			}
		}
		headerFields.Append(CreateHeaderRow(HtmlSanitization.SR.MsgFieldAttachments, sb.ToString()));
	}

	/// <summary>
	/// Takes the first reference of each kind and prefers eid, then index, then name. An eid
	/// reference gives, for example, vroot/messages/5/42/attachments/byid/eid/file, with the file
	/// name made URL-safe first. Returns null when there are no references or none of those kinds.
	/// </summary>
	private static string GetAttachmentUrl(MailAttachment3 attachment, string vroot)
	{
		if (attachment.References != null)
		{
			EidReference id = Array.Find(attachment.References, delegate(AttachmentReference m) { return m is EidReference; }) as EidReference;
			IndexReference ix = Array.Find(attachment.References, delegate (AttachmentReference m) { return m is IndexReference; }) as IndexReference;
			NameReference ns = Array.Find(attachment.References, delegate (AttachmentReference m) { return m is NameReference; }) as NameReference;
			string fileName = JsonHelper.CreateSafeFileNameUrl(attachment.FileName);
			if (id != null)
			{
				return string.Format(
					"{0}/messages/{1}/{2}/attachments/byid/{3}/{4}", vroot, id.Gid, id.Mid, id.Eid, fileName);
			}
			else if (ix != null)
			{
				return string.Format(
					"{0}/messages/{1}/{2}/attachments/byix/{3}/{4}", vroot, ix.Gid, ix.Mid, ix.Index, fileName);
			}
			else if (ns != null)
			{
				return string.Format(
					"{0}/messages/{1}/{2}/attachments/byns/{3}/{4}", vroot, ns.Gid, ns.Mid, ns.Name, fileName);
			}
		}
		return null;
	}

	/// <summary>
	/// Both arguments must already be HTML, because they are inserted without encoding.
	/// </summary>
	private string CreateHeaderRow(string fieldHtml, string valueHtml)
	{
		return string.Format(
			"<tr><td class=\"field\">{0}</td><td class=\"value\">{1}</td></tr>",
			fieldHtml,
			valueHtml
			);
	}

	/// <summary>
	/// Returns the header block followed by the body as HTML; the header block is skipped in the
	/// Outlook view. Text is converted to HTML before links are added, so the patterns run on the
	/// encoded text.
	/// </summary>
	private string RenderBody(ArchivedMessage msg, string body, bool createHyperlinks)
	{
		string innerHtml;

		if (!IsOlkint)
		{
			var timeZoneInfo = GetTimeZoneInfo(HttpRequestContext.Current);
			var renderer = new MessageHeaderWriter(msg, timeZoneInfo);

			using (var sw = new StringWriter())
			{
				renderer.WriteHeader(sw);
				innerHtml = sw.ToString();
			}
		}
		else
		{
			innerHtml = "";
		}

		if (body == null)
		{
			return innerHtml;
		}

		// convert text to HTML
		body = JsonHelper.ConvertPlainTextToHtml(body);

		// create hyperlinks
		if (createHyperlinks)
		{
			// $1 is the address without any mailto: prefix and $0 is the whole match. Text that
			// already begins with mailto: therefore keeps it in the visible link without doubling
			// it in the href.
			body = regexReplaceEmail.Replace(body, "<a href=\"mailto:$1\">$0</a>");
			body = regexReplaceUrl.Replace(body, RenderBody_CreateHyperlink);
		}

		return innerHtml + body;
	}

	/// <summary>
	/// Each URL match becomes a derefer link that opens in a new window, showing the matched text
	/// unchanged.
	/// </summary>
	public string RenderBody_CreateHyperlink(Match m)
	{
		string href = VirtualRoot + "/derefer/" + UrlValidator.Instance.ProtectAndRegisterUrl(m.Value);
		return string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", href, m.Value);
	}

	/// <summary>
	/// Always answers 200 with text/plain: "OK" on success, otherwise the formatted exception text.
	/// The anti-XSRF token is checked before any form field is used.
	/// </summary>
	private void ProcessAjaxSendRequest(HttpRequestContext context)
	{
		string result = "OK";
		try
		{
			var form = context.GetRequestPostData(Encoding.UTF8);
			ValidateAntiXsrfToken(form);

			string recipient = StringNormalizer.Normalize(form["recipient"]);
			int gid = StringNormalizer.ToInt32(form["gid"]).GetValueOrDefault();
			long mid = StringNormalizer.ToInt64(form["mid"]).GetValueOrDefault();
			// A missing recipient, or a gid or mid that is absent, unparsable or 0, ends in the
			// user error.
			if (recipient == null || gid == 0 || mid == 0)
			{
				throw new UserErrorException("Information incomplete.");
			}
			// The stream is rewound before the subject is parsed and again before sending, because
			// parsing moves its position. A blank subject becomes "untitled".
			using (var stream = Service.MessageRetrieveMimeStream(gid, mid, false))
			{
				// create MIME headers

				// subject from raw message
				stream.Seek(0, SeekOrigin.Begin);
				string subject = StringNormalizer.Normalize(MimeParser2.FromStream(stream).FastDispSubject) ?? "untitled";

				// make final subject
				string sendSvrMsgSubj = WebSR.MsgSendMsgSubjPrefix + " " + subject;

				// make body
				string sendSvrMsgBodyText = WebSR.MsgSendMsgBodyText(Service.SessionGetUserName(), ServiceClient.WebBranding.WebName);

				string filename = FileNameHelper.CreateSafeFileName(subject);
				// The attachment name is the safe form of the subject, cut to 28 characters and
				// trimmed, then given ".eml", so it is at most 32 characters long; a 40-character
				// subject keeps only its first 28.
				if (filename.Length > 28)
				{
					filename = filename.Substring(0, 28).Trim();
				}
				filename = filename + ".eml";

				stream.Seek(0, SeekOrigin.Begin);
				// The original MIME stream is attached whole as message/rfc822 to a new mail
				// carrying the prefixed subject and a body that names the sender and the web name.
				Service.MessageSend(recipient, sendSvrMsgSubj, sendSvrMsgBodyText, filename, "message/rfc822", stream);
			}
		}
		catch (Exception e)
		{
			Logger.Exception("MessageHandler.ProcessAjaxSendRequest", e);
			result = ExceptionFormatter.Format(e);
		}

		context.WriteResponse(200, "text/plain", result);
	}

	/// <summary>
	/// Case-insensitive through IgnoreCase; the last domain label must be 2 to 4 letters.
	/// </summary>
	private static Regex regexReplaceEmail = new Regex(
	@"\b(?:mailto:)?([A-Z0-9._%+-]+@(?:[A-Z0-9-]+\.)+[A-Z]{2,4})\b",
	RegexOptions.Compiled | RegexOptions.IgnoreCase);
	/// <summary>
	/// A URL must start with http, https, ftp or file followed by "://", and it cannot end on
	/// characters such as "." or ",", so a trailing full stop stays outside the link.
	/// </summary>
	private static Regex regexReplaceUrl = new Regex(@"\b(https?|ftp|file)://[-A-Z0-9+&@#/%?=~_|!:,.;]*[-A-Z0-9+&@#/%=~_|]", RegexOptions.Compiled | RegexOptions.IgnoreCase);

	/// <summary>
	/// Read from the current request's query string on each access; only the exact value "1" turns
	/// it on.
	/// </summary>
	public bool IsOlkint
	{
		get
		{
			return HttpRequestContext.Current.RequestQueryString["olkint"] == "1";
		}
	}

}
