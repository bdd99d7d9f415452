/*
 * Checks that a missing licence file and a licence with a non-genuine signature are reported as
 * neither usable nor valid, and that made-up licence text is rejected without being written.
 */
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>The server's start refuses unless the licence file holds a genuine licence (WindowsService.Start).</summary>
    public class LicenseTests
    {
        [Fact]
        public void MissingLicenceFileIsNeitherPresentNorUsable()
        {
            // These tests assume no server licence file is present where the test runs.
            LicenseDetails license = LicenseFile.GetProductSpecificLicenseInfo(ProductType.Server);

            Assert.False(license.Exists);
            Assert.False(license.IsUsable);
            Assert.False(license.IsValid);
        }

        [Fact]
        public void LicenceWithoutGenuineSignatureIsRefused()
        {
            MSLicenseV3 forged = new MSLicenseV3();
            // The text parses as an MSL3 licence, but its signature field is not a genuine
            // signature.
            forged.FromString("{\"LT\":\"MSL3\",\"LID\":\"1\",\"PN\":\"RalviRio Server\",\"PK\":\"ABCDE-FGHIJ\",\"CN\":\"Test\",\"$\":\"forged\"}");

            LicenseDetails license = new LicenseDetails(true, forged);

            Assert.True(license.Exists);
            Assert.Equal(MSLicenseV3.ValidateLicenseResult.InvalidSignature, license.ValidationResult);
            Assert.False(license.IsUsable);
            Assert.False(license.IsValid);
        }

        [Fact]
        public void AMadeUpLicenceTextIsRefusedAndNotStored()
        {
            // The write throws before storing, so the file check below still finds no licence.
            Assert.Throws<UserErrorException>(() => LicenseFile.WriteSignedLicense("MY-LICENCE-1234"));

            Assert.False(LicenseFile.GetProductSpecificLicenseInfo(ProductType.Server).Exists);
        }
    }
}
