/*
 * Answers archived-message requests, choosing the action from the request path. One action mails a
 * message to a recipient as an .eml attachment. Another renders the message page with its header
 * details and attachment links. A third returns the body frame as sanitized HTML or converted
 * text. For the message actions, the owner and item IDs come from path segments 1 and 2, and the
 * loaded MessageInfo is released in a finally block on every outcome. Rendering takes its time
 * zone from a cookie and checks the OLKint query flag, which selects a reduced template without
 * buttons, body or print header.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;

using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Mail;
using RalviRio.Common.Mime;
using RalviRio.Core;
using RalviRio.HtmlSanitization;

namespace RalviRio.Web.Handlers
{
    public sealed class MessageHandler : HandlerBase
    {
        public MessageHandler(Service.ServiceClient serviceClient)
            : base(serviceClient)
        { }

        public override void HandleRequest(RestConnection connection)
        {
            // Only a three-segment path ending in SendSettings/Get.htm is the send action. Every
            // other path is treated as a message request.
            if (connection.RequestVPath.Length == 3 && connection.RequestVPath[1] == "SendSettings" && connection.RequestVPath[2] == "Get.htm")
            {
                HandleSettingsRequest(connection);
                return;
            }

            HandleMessageRequest(connection);
        }

        private void HandleMessageRequest(RestConnection connection)
        {
            // Segments 1 and 2 are indexed directly, so the path needs at least three segments.
            // Values that do not parse become 0 and are passed on unchanged.
            int? ownerID = MSDBUtil.TryParseInt(connection.RequestVPath[1]);
            int oid = ownerID.GetValueOrDefault();
            long? itemID = MSDBUtil.TryParseInt64(connection.RequestVPath[2]);
            long iid = itemID.GetValueOrDefault();
            // The optional fourth segment selects the sub-request. When it is absent, req is null
            // and the main page is served.
            string req = connection.RequestVPath.Length >= 4 ? MSDBUtil.TryParseString(connection.RequestVPath[3]) : null;

            // In administration mode, a per-message preview block returns a notice page before the
            // message is ever loaded.
            if (Service.IsAdministration() && Service.EmailInMessagePreviewBlocked(oid, iid))
            {
                string html = GetHtmlPage("MsgPreviewNotAllowed.htm");
                html = html.Replace("###HeaderText###", StringUtil.HtmlEncode(MSLA_WS.MsgAdminPreviewBlocked));
                connection.SetResponse(200, "text/html", html);
                return;
            }

            // The info is loaded outside the try block. The finally below releases it after every
            // branch, including bad requests and thrown errors.
            MessageInfo info = GetMessageInfo(oid, iid);
            try
            {
                // Trial installations reject messages archived before midnight UTC thirty days
                // ago. On any day D, the limit is D-30 at 00:00: a message archived at 23:59 on
                // D-31 is rejected, while one archived at 00:00 on D-30 is shown.
                if (Service.IsTrial())
                {
                    var archivedAt = info.ArchiveInfo.ArchivedAt;
                    var minimumDate = DateTime.UtcNow.Date.AddDays(-30);
                    if (archivedAt < minimumDate)
                    {
                        throw new UserErrorException(MSLA_WS.MsgArchivedOutsideTrial);
                    }
                }
                if (req == null)
                {
                    // Request for msg.htm (main page)
                    RestResponse conn = new RestResponse(connection);
                    // GenerateMessagePage only stores the content, and the status is set on the
                    // wrapper afterwards.
                    GenerateMessagePage(conn, info);
                    conn.SetResponse(200, "text/html");
                    return;
                }

                // ViewExternal lets external images through the sanitizer, while View blocks them.
                if (req == "View" || req == "ViewExternal")
                {
                    string buf = ProcessMessageAttachment(info, req == "ViewExternal");
                    connection.SetResponse(200, "text/html", buf);
                    return;
                }

                // Any other fourth segment is answered as a bad request.
                connection.SetBadRequest();
            }
            finally
            {
                ComUtil.Release(ref info);
            }
        }

        private void GenerateMessagePage(RestResponse connection, MessageInfo info)
        {
            // Read once because the property looks up the query string on every access.
            bool isOlkint = IsOlkint;
            string html;
            if (isOlkint)
            {
                html = GetHtmlPage("OLKint\\msg.htm");
            }
            else
            {
                html = GetHtmlPage("msg.htm");
            }

            // The cookie time zone is used both for the displayed dates and for the body's print
            // header.
            TimeZoneInfo tz = GetTimeZoneFromCookie(RestConnection.Current);

            // The OLKint template only receives the IDs and the details block. Buttons, the send
            // dialog and the body go into the standard template only.
            if (!isOlkint)
            {
                ReplacePlaceholder(ref html, "###msgButtonsMsg###", StringUtil.HtmlEncode(MSLA_WS.MsgButtonDownloadMSG));
                ReplacePlaceholder(ref html, "###msgButtonsEml###", StringUtil.HtmlEncode(MSLA_WS.MsgButtonDownloadEML));
                ReplacePlaceholder(ref html, "###msgButtonsPrint###", StringUtil.HtmlEncode(MSLA_WS.MsgButtonPrint));
                ReplacePlaceholder(ref html, "###btnSend###", StringUtil.HtmlEncode(MSLA_WS.MsgButtonSend));
                ReplacePlaceholder(ref html, "###btnIntHeaders###", StringUtil.HtmlEncode(MSLA_WS.MsgButtonInternetHeaders));
                ReplacePlaceholder(ref html, "###sendSettingsBusy###", StringUtil.HtmlEncode(MSLA_WS.MsgSendBusy));
                ReplacePlaceholder(ref html, "###sendSettingsDone###", WebUtil.HtmlEncodeLines(MSLA_WS.MsgSendSuccessful));
                ReplacePlaceholder(ref html, "###sendSettingsTitle###", StringUtil.HtmlEncode(MSLA_WS.MsgSendTitle));
                ReplacePlaceholder(ref html, "###sendSettingsLblRcpt###", StringUtil.HtmlEncode(MSLA_WS.MsgSendRecipient));
                ReplacePlaceholder(ref html, "###sendSettingsOk###", StringUtil.HtmlEncode(MSLA_WS.MsgSendOK));
                ReplacePlaceholder(ref html, "###sendSettingsCancel###", StringUtil.HtmlEncode(MSLA_WS.MsgSendCancel));
                // Prefills the send dialog with the first DefaultEmailAddress branding value.
                ReplacePlaceholder(ref html, "###sendSettingsVal###", StringUtil.HtmlEncode(GetDefaultEmailRecipient()));
                ReplacePlaceholder(ref html, "###IntHeadersTitle###", StringUtil.HtmlEncode(MSLA_WS.MsgInternetHeadersTitle));
                ReplacePlaceholder(ref html, "###IntHeadersClose###", StringUtil.HtmlEncode(MSLA_WS.MsgInternetHeadersClose));
                // Passing false to FormatBody means the body is encoded and prefixed with the
                // header, without line-break or link conversion.
                ReplacePlaceholder(ref html, "###MSG_CONTENT###", FormatBody(info, info.GetDisplayBody(tz), false));
            }

            // These tokens carry no ### markers, so every occurrence of the plain words OwnerID
            // and ItemID in the template is replaced.
            ReplacePlaceholder(ref html, "OwnerID", info.ArchiveInfo.OwnerID.ToString());
            ReplacePlaceholder(ref html, "ItemID", info.ArchiveInfo.ItemID.ToString());

            // Collects the subject, sender and details cells, followed by the attachment and
            // notice markup, all of which go into ###msgErrors###.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("<td class=\"ctext mail-subject\">{0}</td>", StringUtil.HtmlEncode(info.Mail.Subject ?? string.Empty)));
            sb.AppendLine(string.Format("<td class=\"ctext masonry-column2\">{0}</td>", FormatMailAddresses(info.Mail.From)));
            sb.AppendLine("<td align=\"center\" valign=\"middle\" class=\"mailinfo\">");

            // Archive times are stored in UTC. They are converted to the cookie zone, then printed
            // with the current culture's short date and time patterns.
            DateTime received = TimeZoneInfo.ConvertTimeFromUtc(info.ArchiveInfo.Received, tz);
            DateTime archived = TimeZoneInfo.ConvertTimeFromUtc(info.ArchiveInfo.ArchivedAt, tz);

            sb.Append(FormatLine(StringUtil.HtmlEncode(WMWS_WS.MsgFieldArchived),
                StringUtil.HtmlEncode(archived.ToShortDateString() + " " + archived.ToShortTimeString())));
            sb.Append(FormatLine(StringUtil.HtmlEncode(WMWS_WS.MsgFieldSent),
                StringUtil.HtmlEncode(received.ToShortDateString() + " " + received.ToShortTimeString())));

            // A null or empty list adds no line, so a message without Cc shows no Cc entry.
            AppendAddressListLine(sb, WMWS_WS.MsgFieldTo, info.Mail.To);
            AppendAddressListLine(sb, WMWS_WS.MsgFieldCc, info.Mail.Cc);
            AppendAddressListLine(sb, WMWS_WS.MsgFieldBcc, info.Mail.Bcc);

            sb.Append(FormatLine(StringUtil.HtmlEncode(WMWS_WS.MsgFieldFolder), StringUtil.HtmlEncode(info.ArchiveInfo.FolderPath)));

            sb.AppendLine("</td>");
            // Attachment markup goes into a separate buffer. It is appended only when at least one
            // attachment yields a download reference, and attachments without a supported
            // reference are left out.
            StringBuilder sbAttachments = new StringBuilder();
            bool hasAttachments = false;

            sbAttachments.AppendLine("<td align=\"center\" valign=\"middle\" class=\"ctext masonry-column2\">");
            sbAttachments.AppendLine("<table><tr>");
            var attachments = MailUtil.GetAttachments(info.Mail);
            if (attachments != null && attachments.Length > 0)
            {
                foreach (IMailAttachment att in attachments)
                {
                    string attachmentRef = RenderMessageAttachmentRef(att, VirtualRestApiRoot);
                    if (attachmentRef != null)
                    {
                        hasAttachments = true;
                        // The icon is chosen from the sanitized, lower-cased extension with its
                        // leading dot removed. For example, ".PDF" becomes "pdf" and uses
                        // file-types/pdf.svg if that file exists; otherwise _default.svg is used.
                        string cssExt = Util.SanitizeFileNameExt(att.FileName).ToLowerInvariant().TrimStart('.');
                        string cssFileUrl;
                        if (!string.IsNullOrEmpty(cssExt) && WebFileSystem.FileExists("style\\images\\file-types\\" + cssExt + ".svg"))
                        {
                            cssFileUrl = VirtualRoot + "style/images/file-types/" + cssExt + ".svg";
                        }
                        else
                        {
                            cssFileUrl = VirtualRoot + "style/images/file-types/_default.svg";
                        }
                        // Each attachment is rendered as a link with an image showing the icon,
                        // plus the HTML-encoded file name.
                        sbAttachments.AppendLine(string.Format("<td scope=\"row\"><a {0}><div class=\"prop-frame\"><div class=\"prop-value\"><p>{2}</p></div><div class=\"btn-holder\"><img src=\"{1}\" width=\"50\" alt=\"\" /></div></div></a></td>",
                        attachmentRef, cssFileUrl, StringUtil.HtmlEncode(att.FileName)));
                    }
                }
            }
            sbAttachments.AppendLine("</tr></table>");

            if (hasAttachments)
            {
                sb.Append(sbAttachments.ToString());
            }

            bool hasErrors = true;

            // A message with errors gets a warning paragraph and clears the flag. The separator
            // and closing markup below are added only when the flag is still set.
            if (info.HasErrors)
            {
                sb.AppendLine(string.Format("<p class=\"ctext\"><img src=\"(WebFiles)/style/images/warning-16.png\" width=\"16\" height=\"16\" alt=\"\" />&nbsp;"
                    + "{0}</p>", StringUtil.HtmlEncode(MSLA_WS.MsgErrors)));
                hasErrors = false;
            }

            // The blocked-images and invalid-CSS notices are added on every page, whatever the
            // message contains.
            sb.AppendLine(string.Format("<p class=\"ctext\"><img src=\"(WebFiles)/style/images/warning-16.png\" width=\"16\" height=\"16\" alt=\"\" />&nbsp;"
                    + "{0}</p>", StringUtil.HtmlEncode(MSLA_WS.MsgImagesBlocked)));

            sb.AppendLine(string.Format("<p class=\"ctext\"><img src=\"(WebFiles)/style/images/warning-16.png\" width=\"16\" height=\"16\" alt=\"\" />&nbsp;"
                    + "{0}</p>", StringUtil.HtmlEncode(MSLA_WS.InvalidCssWarningMessage)));

            if (hasErrors)
            {
                sb.AppendLine("<p class=\"center\"><img src=\"hr/hr5.png\" width=\"516\" height=\"18\" alt=\"\" /></p>");
                sb.AppendLine("<td align=\"center\" valign=\"middle\" class=\"ctext masonry-column2\">");
                sb.AppendLine("</tr></table>");
            }

            ReplacePlaceholder(ref html, "###msgErrors###", sb.ToString());

            connection.SetContent(html);
        }

        /// <summary>
        /// Produces the body frame. The base element points relative URLs at the (View)/ path. Text
        /// bodies are encoded and converted to line breaks and links, HTML bodies go through the
        /// sanitizer, and any other format returns a short notice.
        /// </summary>
        private string ProcessMessageAttachment(MessageInfo info, bool displayAtt)
        {
            string head = "<base href=\"" + VirtualRoot + "(View)/\" " + ">";

            switch (info.Mail.BodyFormat)
            {
                case MailBodyFormat.Text:
                    {
                        string text = null;
                        // A missing text stream is treated as empty text, which still gets the
                        // print header.
                        using (IReadableStream body = info.Mail.OpenTextBodyStream())
                        {
                            if (body != null)
                            {
                                text = body.ToString();
                            }
                        }
                        text = FormatBody(info, text ?? string.Empty, true);

                        string output = GetHtmlPage("TxtMail.htm");
                        ReplacePlaceholder(ref output, "###HEAD-STYLE###", head);
                        ReplacePlaceholder(ref output, "###TEXT_CONTENT###", text);
                        return output;
                    }

                case MailBodyFormat.Html:
                    {
                        HtmlSanitizerOption options = new HtmlSanitizerOption();
                        bool blockExtRequestedFilter = false;
                        // When external images are not allowed, returning null drops the source.
                        // The captured flag is set so the closing callback can print a notice.
                        options.ConvertExternalImageSrc = externalSrc =>
                        {
                            if (displayAtt)
                            {
                                return externalSrc;
                            }

                            blockExtRequestedFilter = true;
                            return null;
                        };

                        // Embedded image sources are mapped to attachment download references. The
                        // result is null when no attachment matches.
                        options.ConvertKnownEmbeddedImageSrc = embeddedSrc => RenderInlineAttachmentRef(info.Mail, embeddedSrc, VirtualRestApiRoot);
                        // Every hyperlink is redirected through goto.aspx with its target
                        // URL-encoded, and http/https links open in a new window.
                        options.ConvertHyperlinkHref = url => VirtualRoot + "goto.aspx?url=" + UrlCodec.Instance.UrlEncode(url);
                        options.HeadHtml = head;
                        options.HyperlinkHttpHttpsTarget = "_blank";

                        bool printOptionsHaveBeenRendered = false;

                        // The print header is written after the opening body tag, except in OLKint
                        // mode.
                        if (!IsOlkint)
                        {
                            TimeZoneInfo tz = GetTimeZoneFromCookie(RestConnection.Current);
                            MailHtmlPrintHeaderGenerator printHeaderGenerator = new MailHtmlPrintHeaderGenerator(info, tz);
                            options.AfterOpenBodyTag = printHeaderGenerator.RenderTo;
                        }

                        // The guard flag makes the notices appear at most once, even if this
                        // callback runs more than once. The image notice appears only if the image
                        // callback has already fired by the time the sanitizer calls this.
                        options.BeforeCloseBodyTag = writer =>
                        {
                            if (printOptionsHaveBeenRendered)
                            {
                                return;
                            }

                            if (blockExtRequestedFilter)
                            {
                                writer.Write("<p style=\"margin:0;color:red;\"><b>External images have been blocked.</b></p>");
                            }

                            // HasInvalidCss is read from the same options object the sanitizer
                            // works with.
                            if (options.HasInvalidCss)
                            {
                                writer.Write("<p style=\"margin:0;color:red;\"><b>This message contains invalid CSS.</b></p>");
                            }

                            printOptionsHaveBeenRendered = true;
                        };

                        using (IReadableStream body = info.Mail.OpenHtmlBodyStream())
                        {
                            if (body != null)
                            {
                                try
                                {
                                    // If sanitizing fails, the error is logged and an error page
                                    // is returned, with an empty head and the localized header
                                    // text.
                                    return options.Sanitize(body.ToString());
                                }
                                catch (HtmlSanitizerException e)
                                {
                                    DebugLog.LogException("Failed to sanitize html", e, "ProcessMessageAttachment", 337);
                                    return GetHtmlPage("HtmlError.htm")
                                        .Replace("###HEAD-STYLE###", "")
                                        .Replace("###HeaderText###", MSLA_WS.UnableToDisplayMessage);
                                }
                            }
                            else
                            {
                                // Returned when the message has no HTML body stream.
                                return "<small>No Message</small>";
                            }
                        }
                    }
                default:
                    return "<small>MIME is shown below. Create a support ticket if you would like to be able to display messages like this in their proper format.</small>";
            }
        }

        /// <summary>
        /// Finds the attachment an inline image refers to. A "cid:" prefix, matched in any case, is
        /// stripped, and the rest is compared ordinally with ContentID, so "cid:img1" looks for
        /// ContentID "img1". Any other source is compared ordinally with FileName. A match returns
        /// its download URL with "&ed=0" appended; otherwise the result is null.
        /// </summary>
        private static string RenderInlineAttachmentRef(IMailMessage msg, string contentId, string vroot)
        {
            IMailAttachment[] attachments = msg.Attachments;
            IMailAttachment att = null;
            if (contentId.StartsWith("cid:", StringComparison.OrdinalIgnoreCase))
            {
                // A cid that TryParseString rejects leaves att null, so null is returned.
                string cid = MSDBUtil.TryParseString(contentId.Substring("cid:".Length));
                if (cid != null)
                {
                    att = Array.Find(attachments, a => string.Compare(a.ContentID, cid, StringComparison.Ordinal) == 0);
                }
            }
            else
            {
                att = Array.Find(attachments, a => string.Compare(a.FileName, contentId, StringComparison.Ordinal) == 0);
            }

            if (att != null)
            {
                string data = RenderMessageAttachmentRef(att, vroot);
                if (data != null)
                {
                    return GetHrefValue(data) + "&ed=0";
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the quoted URL from an href attribute built by RenderMessageAttachmentRef.
        /// </summary>
        private static string GetHrefValue(string hrefAttribute)
        {
            const string prefix = "href=\"";
            return hrefAttribute.Substring(prefix.Length, hrefAttribute.Length - prefix.Length - 1);
        }

        /// <summary>
        /// Returns the first DefaultEmailAddress value from the branding mappings. It returns null
        /// when the key is missing or has no values.
        /// </summary>
        private string GetDefaultEmailRecipient()
        {
            BrandSettings settings = Service.GetBrandingSettings(Service.GetServerInfo(), false, true);
            if (settings.Mappings.TryGetValue("DefaultEmailAddress", out string[] emailBrandings) && emailBrandings != null && emailBrandings.Length > 0)
            {
                return emailBrandings[0];
            }

            return null;
        }

        /// <summary>
        /// Joins the formatted addresses in order, separated by "; ". A null or empty array gives
        /// an empty string.
        /// </summary>
        private string FormatMailAddresses(IMailAddress[] addr)
        {
            if (addr == null || addr.Length == 0)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < addr.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append("; ");
                }
                sb.Append(AddressHandler.FormatMailAddress(addr[i], null));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Adds a labeled details line and returns without output when the list is null or empty.
        /// Only the label is HTML-encoded here, and the formatted addresses are inserted as
        /// returned.
        /// </summary>
        private void AppendAddressListLine(StringBuilder sb, string name, IMailAddress[] addresses)
        {
            if (addresses == null || addresses.Length == 0)
            {
                return;
            }

            StringBuilder psz = new StringBuilder();
            for (int i = 0; i < addresses.Length; i++)
            {
                if (i != 0)
                {
                    psz.Append("; ");
                }
                psz.Append(AddressHandler.FormatMailAddress(addresses[i], null));
            }

            sb.Append(FormatLine(StringUtil.HtmlEncode(name), psz.ToString()));
        }

        /// <summary>
        /// Builds one labeled line of attachment links. The first flag puts "; " only between
        /// attachments that actually produce a link.
        /// </summary>
        private void AppendAttachmentsLine(StringBuilder sb, IMailMessage msg)
        {
            IMailAttachment[] atts = MailUtil.GetAttachments(msg);
            if (atts.Length == 0)
            {
                return;
            }

            StringBuilder psz = new StringBuilder();
            bool first = true;
            foreach (IMailAttachment att in atts)
            {
                string url = RenderMessageAttachmentRef(att, VirtualRestApiRoot);
                if (url != null)
                {
                    if (!first)
                    {
                        psz.Append("; ");
                    }
                    first = false;
                    psz.AppendFormat("<a {0}>{1}</a>", url, StringUtil.HtmlEncode(att.FileName));
                }
            }

            sb.Append(FormatLine(WMWS_WS.MsgFieldAttachments, psz.ToString()));
        }

        /// <summary>
        /// Builds an href attribute for downloading an attachment, choosing a mail reference first,
        /// then RFC 822, then S/MIME, and using the first reference of each type. The file name is
        /// sanitized before it goes into the query. The result is null when there are no references
        /// or none of these types.
        /// </summary>
        private static string RenderMessageAttachmentRef(IMailAttachment att, string vroot)
        {
            if (att.References != null)
            {
                MailAttachmentRefMail matm = Array.Find(att.References, r => r is MailAttachmentRefMail) as MailAttachmentRefMail;
                MailAttachmentRefRfc822 mrfc = Array.Find(att.References, r => r is MailAttachmentRefRfc822) as MailAttachmentRefRfc822;
                MailAttachmentRefSmime msmime = Array.Find(att.References, r => r is MailAttachmentRefSmime) as MailAttachmentRefSmime;
                string attUrl = WebUtil.SanitizeFileName(att.FileName);
                if (matm != null)
                {
                    return $"href=\"{vroot}DownloadAttachment.aspx?gid={matm.Gid}&msgid={matm.Mid}&eid={matm.Eid}&name={attUrl}\"";
                }
                if (mrfc != null)
                {
                    return $"href=\"{vroot}DownloadAttachment.aspx?gid={mrfc.Gid}&msgid={mrfc.Mid}&idxrfc={mrfc.Index}&name={attUrl}\"";
                }
                if (msmime != null)
                {
                    return $"href=\"{vroot}DownloadAttachment.aspx?gid={msmime.Gid}&msgid={msmime.Mid}&smimepkcspart={msmime.Name}&name={attUrl}\"";
                }
            }
            return null;
        }

        /// <summary>
        /// Both arguments are inserted as given, so callers must encode them first.
        /// </summary>
        private string FormatLine(string a, string b)
        {
            return string.Format(@"<p class=""mailinfo""><b>{0}</b> {1}</p>", a, b);
        }

        /// <summary>
        /// Prefixes the body with the print header, or with an empty paragraph in OLKint mode. A
        /// null body returns the header alone. Encoding runs before the conversions, so the
        /// &lt;br/&gt; and anchor markup added afterwards is not escaped.
        /// </summary>
        private string FormatBody(MessageInfo info, string sBody, bool convertText)
        {
            bool isOlkint = IsOlkint;
            string header;
            if (!isOlkint)
            {
                TimeZoneInfo tz = GetTimeZoneFromCookie(RestConnection.Current);
                MailHtmlPrintHeaderGenerator printHeaderGenerator = new MailHtmlPrintHeaderGenerator(info, tz);
                using (var stringWriter = new System.IO.StringWriter())
                {
                    printHeaderGenerator.RenderTo(stringWriter);
                    header = stringWriter.ToString();
                }
            }
            else
            {
                header = "<p></p>";
            }

            if (sBody == null)
            {
                return header;
            }

            sBody = WebUtil.WebHtmlEncodeTabbed(sBody);
            if (convertText)
            {
                // Line breaks become <br/> before links are found, so a URL that ends a line stops
                // at the '<' of that tag.
                sBody = CrLfRegex.Replace(sBody, "<br/>");
                sBody = UrlRegex.Replace(sBody, new MatchEvaluator(UrlRegexReplaceMatch));
            }

            return header + sBody;
        }

        /// <summary>
        /// The matched text has already been HTML-encoded and is used as the link text. The target
        /// is URL-encoded into goto.aspx and opens in a new window.
        /// </summary>
        public string UrlRegexReplaceMatch(Match match)
        {
            string url = VirtualRoot + "goto.aspx?url=" + UrlCodec.Instance.UrlEncode(match.Value);
            return string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", url, match.Value);
        }

        /// <summary>
        /// Mails an exported message to a recipient after a CSRF check. The recipient is read from
        /// the "Subject" query field. Any failure is logged and its formatted text becomes the
        /// body. The status is always 200, so the client has to compare the body with "OK".
        /// </summary>
        private void HandleSettingsRequest(RestConnection connection)
        {
            string buf = "OK"; // success message

            try
            {
                NameValueCollection qs = connection.ParseQueryString(Encoding.UTF8);
                CheckCsrfDefense(qs);

                string recipient = MSDBUtil.TryParseString(qs["Subject"]);
                int? ownerID = MSDBUtil.TryParseInt(qs["OwnerID"]);
                int oid = ownerID.GetValueOrDefault();
                long? itemID = MSDBUtil.TryParseInt64(qs["ItemID"]);
                long iid = itemID.GetValueOrDefault();
                if (recipient == null || oid == 0 || iid == 0)
                {
                    throw new UserErrorException("Invalid parameters.");
                }

                // The export stream is read twice: once to parse the header for the subject, then
                // again after rewinding to send it.
                using (MSMemoryStream ms = Service.ExportMessage(oid, iid, false))
                {
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    Header header = Header.Parse(ms);
                    string oldSubject = MSDBUtil.TryParseString(header.FastDispSubject) ?? "(no subject)";
                    // The subject falls back to "(no subject)" and is prefixed with the localized
                    // prefix and a space.
                    string newSubject = MSLA_WS.MsgSendMsgSubjPrefix + " " + oldSubject;

                    string productName = MSLA_WS.ProductNameFormat(Service.GetServerInfo(), ServiceClient.WebBranding.WebName);

                    // Invalid characters are removed, and the name is trimmed only when cut to 28
                    // characters. A 40-character subject keeps its first 28 characters, trimmed,
                    // followed by ".eml".
                    string sendAsFileName = Util.RemoveInvalidCharacters(oldSubject);
                    if (sendAsFileName.Length > 28)
                    {
                        sendAsFileName = sendAsFileName.Substring(0, 28).Trim();
                    }

                    sendAsFileName += ".eml";

                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    Service.SendEmailMsg(recipient, newSubject, productName, sendAsFileName, "message/rfc822", ms);
                }
            }
            catch (Exception e)
            {
                DebugLog.LogError("Failed to send message", e);
                buf = VoHelper.FormatError(e);
            }
            connection.SetResponse(200, "text/html", buf);
        }

        /// <summary>
        /// True only when the current request's OLKint query parameter is exactly "1".
        /// </summary>
        public bool IsOlkint
        {
            get
            {
                return RestConnection.Current.RequestQueryString["OLKint"] == "1";
            }
        }

        private static Regex UrlRegex = new Regex(@"\b(?<=\s|>|^)([a-z]+:\/\/.*?)(?=\s|<|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// "\r\n" is listed first so that a Windows line break becomes a single &lt;br/&gt; rather
        /// than two.
        /// </summary>
        private static Regex CrLfRegex = new Regex(@"\r\n|\r|\n", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
