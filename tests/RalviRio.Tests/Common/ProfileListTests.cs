using System.Linq;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The profile list cmd's import-list and export-list sort (ProfileInfo's order: the names, case-insensitive).</summary>
    public class ProfileListTests
    {
        [Fact]
        public void ProfilesSortByName()
        {
            var profiles = new ProfileList { new ProfileInfo { Name = "zeta" }, new ProfileInfo { Name = "Alpha" } };

            profiles.Sort();

            Assert.Equal(new[] { "Alpha", "zeta" }, profiles.Select(p => p.Name));
        }
    }
}
