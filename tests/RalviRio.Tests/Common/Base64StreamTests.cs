using System.IO;
using System.Text;
using App.Ranges;
using Xunit;

namespace RalviRio.Tests.Common
{
    public class Base64StreamTests
    {
        [Fact]
        public void FlushWhileReadingGivesBackTheBufferedGroupAndReadingGoesOn()
        {
            var encoded = new MemoryStream(Encoding.ASCII.GetBytes("QUJDREVG")); // "ABCDEF"
            var decoder = new Base64Stream(encoded, true);
            Assert.Equal('A', (char)decoder.ReadByte());
            decoder.Flush();
            Assert.Equal(0, encoded.Position);
            var rest = new byte[8];
            Assert.Equal("BCDEF", Encoding.ASCII.GetString(rest, 0, decoder.Read(rest, 0, rest.Length)));
        }
    }
}
