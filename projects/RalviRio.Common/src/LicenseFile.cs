/*
 * The signed licence file beside the program (RalviRio<product>.lic): read into LicenseDetails for
 * a product, and replaced by a newly activated licence.
 */
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Core;

internal static class LicenseFile
{
    private static string GetPath(ProductType productType)
    {
        return Path.Combine(MSEnv.AppDir, "RalviRio" + productType + ".lic");
    }

    /// <summary>
    /// Reads the licence of the product. A missing file gives details that do not exist; a file that
    /// cannot be read as a licence throws.
    /// </summary>
    public static LicenseDetails GetProductSpecificLicenseInfo(ProductType productType)
    {
        string path = GetPath(productType);
        if (!File.Exists(path))
        {
            return new LicenseDetails(false, null);
        }

        MSLicenseV3 license = new MSLicenseV3();
        license.FromString(File.ReadAllText(path));
        return new LicenseDetails(true, license);
    }

    /// <summary>
    /// Writes a signed licence as the server's licence file.
    /// </summary>
    public static void WriteSignedLicense(string signedLicense)
    {
        File.WriteAllText(GetPath(ProductType.Server), signedLicense);
    }
}
