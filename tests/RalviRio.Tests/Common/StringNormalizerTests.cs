using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>A list the pages show with SafeJoin(…, true) and read back with SafeSplit (SMTP recipients, groups).</summary>
    public class StringNormalizerTests
    {
        [Fact]
        public void AJoinedListSplitsBackIntoTheSameItems()
        {
            string[] items = { "rcpt@example.com", "Sales, Europe", "[x]" };

            string joined = StringNormalizer.SafeJoin(items, ',', true);

            Assert.Equal("rcpt@example.com,[Sales, Europe],[[x]]", joined);
            Assert.Equal(items, StringNormalizer.SafeSplit(joined, ','));
        }
    }
}
