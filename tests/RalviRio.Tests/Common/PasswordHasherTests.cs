using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>Stored password hashes accept the password they were made of and nothing else.</summary>
    public class PasswordHasherTests
    {
        [Fact]
        public void SaltedHashAcceptsOnlyItsPassword()
        {
            string hash = PasswordHasher.GetPBKDF2SaltedHash("s3cret");
            Assert.NotEqual(hash, PasswordHasher.GetPBKDF2SaltedHash("s3cret"));
            Assert.True(PasswordHasher.IsPBKDF2HashOf(hash, "s3cret"));
            Assert.False(PasswordHasher.IsPBKDF2HashOf(hash, "S3cret"));
            Assert.False(PasswordHasher.IsPBKDF2HashOf("garbage", "s3cret"));
        }
    }
}
