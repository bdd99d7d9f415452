/*
 * Drives FolderPath's string helpers. It builds paths from names that contain separators and
 * splits them back, matches one path below another on whole folder names, and filters folders
 * through include and exclude lists.
 */
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>Archive folder paths: names holding the separator survive, and "below a folder" means below it, not a sibling with a longer name.</summary>
    public class FolderPathTests
    {
        [Fact]
        public void NamesWithSeparatorsRoundTrip()
        {
            // The slash and backslash inside the names must be escaped by FromPath, so that ToPath
            // splits back into the same three names, with the owner first.
            string path = FolderPath.FromPath(new[] { "jdoe", "Sales/2024", @"a\b" });
            Assert.Equal(new[] { "jdoe", "Sales/2024", @"a\b" }, FolderPath.ToPath(path));
            Assert.Equal("jdoe", FolderPath.ToPath(path)[0]);
        }

        [Fact]
        public void StartsWithMatchesTheFolderAndItsSubfoldersOnly()
        {
            Assert.True(FolderPath.StartsWith("jdoe/Inbox/Sub", "jdoe/Inbox"));
            Assert.True(FolderPath.StartsWith("jdoe/Inbox", "jdoe/Inbox"));
            // "jdoe/Inbox2" begins with the text "jdoe/Inbox" but is a sibling, so a match has to
            // end at a separator or at the end of the path.
            Assert.False(FolderPath.StartsWith("jdoe/Inbox2", "jdoe/Inbox"));
            Assert.False(FolderPath.FoldersInSameArchive("jdoe/Inbox", "jdoe2/Inbox"));
        }

        [Fact]
        public void ProfileFolderFilterIncludesAndExcludesSubtrees()
        {
            string[] include = { "Inbox" };
            string[] exclude = { "inbox/Spam" };
            // The lists match ignoring case and cover whole subtrees. Exclude "inbox/Spam" removes
            // Inbox/Spam/Old even though Inbox is included. Drafts is refused while an include
            // list exists, but passes with an empty one.
            Assert.True(FolderPath.IsFolderIncluded_IgnoreCase("Inbox/Customers", include, exclude));
            Assert.False(FolderPath.IsFolderIncluded_IgnoreCase("Inbox/Spam/Old", include, exclude));
            Assert.False(FolderPath.IsFolderIncluded_IgnoreCase("Drafts", include, exclude));
            Assert.True(FolderPath.IsFolderIncluded_IgnoreCase("Drafts", new string[0], exclude));
        }
    }
}
