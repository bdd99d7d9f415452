using System.IO;
using System.Linq;
using System.Text;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The web access and the client's inspector show an archived message's HTML body through HtmlSanitizer: only the
    /// allowed tags and attributes stay, scripts go, links and images go through the caller's converters.</summary>
    public class HtmlSanitizerTests
    {
        [Fact]
        public void AMessageBodyLosesScriptsAndKeepsItsText()
        {
            const string message = "From: a@example.com\r\nSubject: html\r\nContent-Type: text/html; charset=utf-8\r\n\r\n" +
                "<html><head><style><!-- p { color: red; background-image: url(cid:logo@example.com) } --></style>" +
                "<script>alert('head')</script></head><body onload=\"steal()\">" +
                "<p style=\"font-family: Arial, Verdana; list-style-image: url(http://tracker.example.com/x.png)\">Hello <b>Bob</b></p>" +
                "<script>document.cookie</script><iframe src=\"http://evil.example.com/\">framed</iframe>" +
                "<a href=\"javascript:steal()\" onclick=\"steal()\">click</a> <a href=\"http://example.com/a\">site</a>" +
                "<img src=\"cid:logo@example.com\"></body></html>";
            EmailValidator entity = new MimeParser().Parse(new MemoryStream(Encoding.ASCII.GetBytes(message)), false);
            string html;
            using (var msg = new ArchivedMessage(new MessageArchiveInfo(), new MailMessageOnMimeEntity(entity), entity))
            using (BinaryContent body = msg.Mail.GetHtmlBody())
            {
                html = body.ToString();
            }

            var sanitizer = new HtmlSanitizer();
            sanitizer.ConvertKnownEmbeddedImageSrc = src => "/att/" + src.Substring(4);
            sanitizer.ConvertExternalImageSrc = null;
            sanitizer.HyperlinkHttpHttpsTarget = "_blank";
            string result = sanitizer.Convert(html);

            Assert.DoesNotContain("script", result);
            Assert.DoesNotContain("alert", result);
            Assert.DoesNotContain("document.cookie", result);
            Assert.DoesNotContain("steal", result);
            Assert.DoesNotContain("iframe", result);
            Assert.Contains("Hello <b>Bob</b>", result);
            Assert.Contains("framed", result);
            Assert.Contains("<a href=\"#\">click</a>", result);
            Assert.Contains("<a target=\"_blank\" href=\"http://example.com/a\">site</a>", result);
            Assert.Contains("<img src=\"/att/logo@example.com\"/>", result);
            // CSS: the style block moves to the head, embedded images are converted, external ones dropped
            Assert.Contains("url('/att/logo@example.com')", result);
            Assert.DoesNotContain("tracker", result);
            Assert.Contains("font-family: Arial , Verdana;", result);
            Assert.False(sanitizer.CssErrorsEncountered);
            // the CSS parser left the process's encodings alone (AngleSharp's default configuration registers the code-pages
            // provider, whose ANSI code page lookup fails under Mono and with it every HTTP request the process receives)
            Encoding.GetEncoding(0);
        }

        [Fact]
        public void TooDeeplyNestedHtmlIsRefused()
        {
            string html = "<body>" + string.Concat(Enumerable.Repeat("<div>", 600)) + "x" + "</body>";
            var e = Assert.Throws<HtmlSanitizerException>(() => new HtmlSanitizer().Convert(html));
            Assert.Contains("512", e.Message);
        }
    }
}
