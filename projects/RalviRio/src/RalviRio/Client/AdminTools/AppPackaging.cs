using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// The Microsoft Teams app package of the web access (PageDeployment): the manifest of schema version 1.16 (one personal
    /// tab showing the web access) and the ZIP file that holds it with the app's color and outline icons. The length limits
    /// are those of the manifest schema.
    /// </summary>
    internal static class AppPackaging
    {
        public const int AppShortNameMaxLength = 30;
        public const int AppFullNameMaxLength = 100;
        public const int AppShortDescriptionMaxLength = 80;
        public const int AppPublisherNameMaxLength = 32;
        public const int TabNameMaxLength = 128;

        private const string ColorIconName = "color.png";
        private const string OutlineIconName = "outline.png";

        /// <summary>
        /// The version of a new package: the program's version (major.minor.build) when newer than the last package's,
        /// else the last package's with its third part counted up.
        /// </summary>
        public static Version GetNextAppVersion(Version lastAppVersion, Version programVersion)
        {
            var program = new Version(programVersion.Major, programVersion.Minor, Math.Max(0, programVersion.Build));
            if (lastAppVersion == null)
                return program;
            var last = new Version(lastAppVersion.Major, lastAppVersion.Minor, Math.Max(0, lastAppVersion.Build));
            return program > last ? program : new Version(last.Major, last.Minor, last.Build + 1);
        }

        public static string CreateV116Content(Guid id, string version, string shortAppName, string fullAppName, string shortAppDescription,
            string longAppDescription, string appPublisherName, string appPrivacyUrl, string appTermsOfUseUrl, string localAppName,
            string tabUrl, string webAccessUrl, string helpUrl)
        {
            var manifest = new JObject
            {
                ["$schema"] = "https://developer.microsoft.com/en-us/json-schemas/teams/v1.16/MicrosoftTeams.schema.json",
                ["manifestVersion"] = "1.16",
                ["version"] = version,
                ["id"] = id.ToString(),
                ["developer"] = new JObject
                {
                    ["name"] = appPublisherName,
                    ["websiteUrl"] = helpUrl,
                    ["privacyUrl"] = appPrivacyUrl,
                    ["termsOfUseUrl"] = appTermsOfUseUrl,
                },
                ["name"] = new JObject { ["short"] = shortAppName, ["full"] = fullAppName },
                ["description"] = new JObject { ["short"] = shortAppDescription, ["full"] = longAppDescription },
                ["icons"] = new JObject { ["color"] = ColorIconName, ["outline"] = OutlineIconName },
                ["accentColor"] = "#FFFFFF",
                ["staticTabs"] = new JArray
                {
                    new JObject
                    {
                        ["entityId"] = "webaccess",
                        ["name"] = localAppName,
                        ["contentUrl"] = tabUrl,
                        ["websiteUrl"] = webAccessUrl,
                        ["scopes"] = new JArray("personal"),
                    }
                },
                ["permissions"] = new JArray("identity"),
                ["validDomains"] = new JArray(new Uri(webAccessUrl).Host),
            };
            return manifest.ToString(Formatting.Indented);
        }

        /// <summary>
        /// Writes the package: manifest.json and the branding's color and outline icons.
        /// </summary>
        public static void CreateZipV116(string path, string manifest, ClientBranding branding)
        {
            using (var zip = new ZipOutputStream(File.Create(path)))
            {
                AddEntry(zip, "manifest.json", Encoding.UTF8.GetBytes(manifest));
                AddEntry(zip, ColorIconName, branding.AppColorImage ?? new byte[0]);
                AddEntry(zip, OutlineIconName, branding.AppOutlineImage ?? new byte[0]);
            }
        }

        private static void AddEntry(ZipOutputStream zip, string name, byte[] data)
        {
            zip.PutNextEntry(new ZipEntry(name) { DateTime = DateTime.Now, Size = data.Length });
            zip.Write(data, 0, data.Length);
            zip.CloseEntry();
        }
    }
}
