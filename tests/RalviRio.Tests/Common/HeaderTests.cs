/*
 * Parses header blocks with Header.Parse and reads fields by name, the normalized Message-ID and
 * the header-hash fallback. It also sets a field whose value holds a blank line.
 */
using RalviRio.Common.Mime;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The connectors identify a message by the Message-ID its header gives, else by the hash of the header.</summary>
    public class HeaderTests
    {
        [Fact]
        public void ReadsTheHeaderBlockAndItsMessageIdentity()
        {
            // The folded Subject continues on " second". The line after the blank line is body, so
            // header["Body"] finds nothing.
            Header header = Header.Parse("Subject: first\r\n second\r\nMessage-ID: <ABC@Example.com>\r\nX-RalviRio-Gateway-Report: 1\r\n\r\nBody: not a field\r\n");

            // The identity drops the angle brackets and lowers the case.
            Assert.Equal("abc@example.com", header.NormalizedMessageID);
            Assert.Equal("1", header.XRalviRioGatewayReport);
            Assert.Null(header["Body"]);
            Assert.Contains("second", header["Subject"]);

            Header noId = Header.Parse("Subject: x\r\n\r\n");
            // Without a Message-ID, the identity is "pehash*" followed by the 40-character header
            // hash.
            Assert.Equal("pehash*" + noId.NormalizedHeaderHash, noId.NormalizedMessageID);
            Assert.Equal(40, noId.NormalizedHeaderHash.Length);
        }

        [Fact]
        public void SettingAFieldWithABlankLineKeepsItsLinesTogether()
        {
            Header header = Header.Parse("Subject: old\r\nTo: bob@example.org\r\n\r\n");

            header["Subject"] = "first\r\n\r\nsecond";

            // A blank line inside the value would end the header block, so setting the field folds
            // it into "first \tsecond". The To field after it stays readable.
            Assert.Equal("first \tsecond", header["Subject"]);
            Assert.Equal("bob@example.org", header["To"]);
        }
    }
}
