/*
 * The server's signed licence file (config/RalviRioServerLicense.lic beside the program, as ConfigFilePaths
 * names the hosting edition's): read into LicenseDetails, and replaced by a newly activated licence.
 */
using System.IO;
using System.Runtime.Serialization;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

internal static class LicenseFile
{
    private static string GetPath()
    {
        var path = Path.Combine(MSEnv.AppDir, "config");
        Directory.CreateDirectory(path);
        return Path.Combine(path, "RalviRioServerLicense.lic");
    }

    /// <summary>
    /// Reads the licence of the product. A missing file gives details that do not exist; a file that
    /// cannot be read as a licence throws.
    /// </summary>
    public static LicenseDetails GetProductSpecificLicenseInfo(ProductType productType)
    {
        string path = GetPath();
        if (!File.Exists(path))
        {
            return new LicenseDetails(false, null);
        }

        MSLicenseV3 license = new MSLicenseV3();
        license.FromString(File.ReadAllText(path));
        return new LicenseDetails(true, license);
    }

    /// <summary>
    /// Writes a signed licence as the server's licence file; a text that does not read as a licence is refused.
    /// </summary>
    public static void WriteSignedLicense(string signedLicense)
    {
        try
        {
            new MSLicenseV3().FromString(signedLicense);
        }
        catch (SerializationException)
        {
            throw new UserErrorException(SR.LicenseFileInvalid);
        }
        File.WriteAllText(GetPath(), signedLicense);
    }
}
