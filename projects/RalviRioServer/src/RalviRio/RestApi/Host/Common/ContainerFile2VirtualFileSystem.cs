using Microsoft.Owin.FileSystems;
using RalviRio.Common;
using RalviRio.Common.Types;
using RalviRio.Common.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace RalviRio.RestApi.Host.Common
{
    /// <summary>
    /// File System that uses the file system from within a container file.
    /// </summary>
    public sealed class ContainerFile2VirtualFileSystem : IFileSystem
    {
        #region Themes

        [ThreadStatic]
        static string language;

        static IEnumerable<string> supportedLanguages;

        /// <summary>
        /// Gets or sets the language, will fall back to English if the supplied language culture does not exist.
        /// </summary>
        /// <remarks>
        /// Default is English if not set.
        /// Thread static property.
        /// </remarks>
        public static string Language
        {
            get { return language ?? Locale.InvariantCultureName; }
            set
            {
                if (!string.IsNullOrEmpty(value) && SupportedLanguages.Contains(value, StringComparer.InvariantCultureIgnoreCase))
                    language = value.ToLower();
                else
                    language = Locale.InvariantCultureName;
            }
        }

        internal static IEnumerable<string> SupportedLanguages
        {
            get { return supportedLanguages ?? Locale.LanguagesCodes; }
            set { supportedLanguages = value; }
        }
        #endregion

        Dictionary<string, IFileInfo> files;
        List<string> subDirectories = new List<string>();
        IWebBranding branding;
        FileInfo containerFile;

        public ContainerFile2VirtualFileSystem(string containerFilePath, IWebBranding webBranding)
        {
            if (!File.Exists(containerFilePath))
                throw new ArgumentException(Resources.RestApiHost_OwinContainerFile2InvalidContainerFile, Resources.Common_Path + containerFilePath + Resources.Common_Doesnotexist);

            this.branding = webBranding;
            InvalidateContainer(containerFilePath);
        }

        /// <summary>
        /// Invalidates the current container and subsequently extracts the files from the new container
        /// </summary>
        /// <param name="containerFilePath">File path to the container</param>
        ///  <param name="webBranding">Contains all neccesary assets and information for branding in WebApp</param>
        public void InvalidateContainer(string containerFilePath, IWebBranding webBranding = null)
        {
            if (!File.Exists(containerFilePath))
                throw new ArgumentException(Resources.RestApiHost_OwinContainerFile2InvalidContainerFile, Resources.Common_Path + containerFilePath + Resources.Common_Doesnotexist);

            if (webBranding != null)
                this.branding = webBranding;

            files = ExtractFilesFromContainerFile(containerFilePath);
        }

        #region Additional members

        /// <summary>
        /// Load the settings from the container, or null if none are found.
        /// </summary>
        /// <returns>The general settings</returns>
        public GeneralSettings2 LoadSettings()
        {
            if (TryGetFileInfo(Common.Constants.SettingsKey, out IFileInfo info))
            {
                using (var s = info.CreateReadStream())
                {
                    using (var tr = new StreamReader(s, Encoding.UTF8))
                    {
                        try
                        {
                            var serializer = new JsonSerializer() { MissingMemberHandling = MissingMemberHandling.Ignore };
                            var settings = serializer.Deserialize<GeneralSettings2>(new JsonTextReader(tr));
                            return settings;
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Add("API", ex, nameof(LoadSettings), 100);
                            return null;
                        }
                    }
                }
            }

            return null;
        }


        Dictionary<string, IFileInfo> ExtractFilesFromContainerFile(string containerFilePath)
        {
            var extractedFiles = new Dictionary<string, IFileInfo>(StringComparer.OrdinalIgnoreCase);

            containerFile = new FileInfo(containerFilePath);

            using (var reader = new ContainerFile2.ContainerFileReader(containerFilePath))
            {
                foreach (var file in reader.GetFileList())
                {
                    var directory = GetVirtualPath(Path.GetDirectoryName(file));
                    var virtualPath = GetVirtualFilePath(file);

                    foreach (var subDir in GetSubDirectories(directory))
                    {
                        if (!extractedFiles.ContainsKey(subDir))
                            extractedFiles[subDir] = new DirectoryFileInfo(subDir, containerFile.LastWriteTime);
                    }

                    using (var stream = reader.OpenFileReadStream(file))
                    {
                        extractedFiles[virtualPath] = new VirtualFileInfo(stream.ReadAllBytes(), virtualPath, containerFile.LastWriteTime);
                    }
                }
            }

            OverConfigureExtractedFiles(extractedFiles);
            return extractedFiles;
        }

        void OverConfigureExtractedFiles(Dictionary<string, IFileInfo> extractedFiles)
        {
            subDirectories = GetExtractedTranslationCodes(extractedFiles);

            SetOverrideLocaleFiles(extractedFiles);
            SetOverrideAboutHtmlFiles(extractedFiles);
            SetFaviconOverrides(extractedFiles);

            foreach (var subDirectory in subDirectories)
            {
                SetOverrideCultureFiles(extractedFiles, subDirectory);
                SetOverrideCssFiles(extractedFiles, subDirectory);
            }
        }

        /// <summary>
        /// Set the highlight culture on the culture html files. 
        /// </summary>
        /// <param name="extractedFiles"></param>
        /// <param name="translation"></param>
        void SetOverrideCultureFiles(Dictionary<string, IFileInfo> extractedFiles, string translation)
        {
            if (string.IsNullOrEmpty(branding?.WebHeaderBackgroundColor) && string.IsNullOrEmpty(branding?.HighlightColor))
                return;

            var webHeaderBackgroundColor = !string.IsNullOrEmpty(branding.WebHeaderBackgroundColor) ?
                branding.WebHeaderBackgroundColor : "#FFFFFF";

            var highlightColor = !string.IsNullOrEmpty(branding.HighlightColor) ?
                branding.HighlightColor : Product.Product.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition ? "#1C77D3" : "#31a100";

            var cultureKey = $"/{translation}/Culture.html";
            var overrideContainerCulture =
                $":root {{{Environment.NewLine}" +
                $"--highlight-color:{highlightColor};{Environment.NewLine}" +
                $"--background-color-highlight:{webHeaderBackgroundColor};{Environment.NewLine}" +
                $"--background-color-highlight-rgb:{ConvertHexColorToRbgChannelValues(highlightColor)};{Environment.NewLine}" +
                "}";

            var newCultureFileContent = Encoding.UTF8.GetBytes(overrideContainerCulture);

            extractedFiles[cultureKey] = new VirtualFileInfo(newCultureFileContent, cultureKey, DateTime.UtcNow);
        }

        void SetOverrideAboutHtmlFiles(Dictionary<string, IFileInfo> extractedFiles)
        {
            const string aboutHtmlKey = "/About.html";

            if (!extractedFiles.TryGetValue(aboutHtmlKey, out var aboutHtmlFileInfo))
                return;

            string resultHtml;

            if (string.IsNullOrEmpty(branding?.WebHelpUrl))
            {
                // These are the defaults, only use as fallback
                var feedbackUrlText = RalviRioWebSiteUrl.Instance.GetFinalUrl(WebSiteUrl.Create(Resources.ProductHomePageSite, Resources.ProductHomePageRelativePath)
                    .WithPath(Resources.WebApplicationAboutSpecialRalviRioFeedbackPageSubPath).WithHelpLink(Resources.EN_CultureIdentifier).Build());

                var helpUrlText = RalviRioWebSiteUrl.Instance.GetFinalUrl(WebSiteUrl.Create(Resources.ProductHomePageSite, Resources.ProductHomePageRelativePath)
                    .WithPath(Resources.WebApplicationAboutSpecialRalviRioFeedbackPageSubPath).WithHelpLink(Resources.InvariantCultureIdentifier).Build());

                resultHtml = "<a href='" + feedbackUrlText + "'>Feedback</a><br/>" +
                                "<a href='" + helpUrlText + "'>Help</a><br/>";
            }
            else
            {
                var webHelpUrl = RalviRioWebSiteUrl.Instance.GetFinalUrl(branding.WebHelpUrl);
                resultHtml = "<a href='" + webHelpUrl + "'>Help</a><br/>";

            }

            var markdownHtmlFileName = Product.Product.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition ? @"CMAboutChangeLog" : @"ClientAppAboutChangeLog";

            resultHtml += "${" + markdownHtmlFileName + "}";

            (aboutHtmlFileInfo as VirtualFileInfo)?.ChangeBufferContent(Encoding.UTF8.GetBytes(resultHtml));

        }

        void SetFaviconOverrides(Dictionary<string, IFileInfo> extractedFiles)
        {
            if (branding is null)
                return;

            const string faviconIcoKey = "/favicon.ico";
            if (branding.Favicon != null && branding.Favicon.Length > 0)
            {
                if (extractedFiles.TryGetValue(faviconIcoKey, out var faviconFile))
                    (faviconFile as VirtualFileInfo)?.ChangeBufferContent(branding.Favicon);
            }
            else
            {
                extractedFiles.Remove(faviconIcoKey);
            }

            const string faviconPngKey = "/favicon.png";
            if (branding.FaviconPng != null && branding.FaviconPng.Length > 0)
            {
                if (extractedFiles.TryGetValue(faviconPngKey, out var faviconPng))
                    (faviconPng as VirtualFileInfo)?.ChangeBufferContent(branding.FaviconPng);
            }
            else
            {
                extractedFiles.Remove(faviconPngKey);
            }

            const string loginDialogHeaderKey = "/Resources/WebLoginHeader.png";
            if (branding.WebLoginHeaderImage != null && extractedFiles.TryGetValue(loginDialogHeaderKey, out var loginDialogHeaderPng))
                (loginDialogHeaderPng as VirtualFileInfo)?.ChangeBufferContent(branding.WebLoginHeaderImage);

            const string watermarkKey = "/Resources/Watermark.png";
            if (branding.WatermarkImage != null && extractedFiles.TryGetValue(watermarkKey, out var watermarkPng))
                (watermarkPng as VirtualFileInfo)?.ChangeBufferContent(branding.WatermarkImage);

            const string webHeaderBackgroundImageKey = "/Resources/WebHeaderBackground.png";
            if (branding.WebHeaderBackgroundImage != null && extractedFiles.TryGetValue(webHeaderBackgroundImageKey, out var webHeaderBackgroundImagePng))
                (webHeaderBackgroundImagePng as VirtualFileInfo)?.ChangeBufferContent(branding.WebHeaderBackgroundImage);
        }

        void SetOverrideCssFiles(Dictionary<string, IFileInfo> extractedFiles, string translation)
        {
            if (branding is null)
                return;

            var cssKey = $"/{translation}/Style.css";
            if (!extractedFiles.TryGetValue(cssKey, out var cssFile))
                return;

            var cssText = Encoding.UTF8.GetString((cssFile as VirtualFileInfo)?.Buffer);

            if (!string.IsNullOrEmpty(branding?.WebName))
            {
                cssText = cssText.Replace("body:not(.print)::after {", $"body:not(.print)::after {{content: \"{branding.WebName}\";");
            }

            var cultureIdentifier = String.Empty;

            // If a culture file exists, insert the culture identifier
            if (extractedFiles.ContainsKey($"/{translation}/Culture.html"))
            {
                cultureIdentifier = "MS";
            }

            cssText = cssText.Replace("} /* CULTURE */", $"{cultureIdentifier}}} /* CULTURE */");


            (cssFile as VirtualFileInfo)?.ChangeBufferContent(Encoding.UTF8.GetBytes(cssText));
        }

        /// <summary>
        /// Adds a locales directory that can not be overridden that contains the files for all the cultures available.
        /// </summary>
        /// <param name="extractedFiles"></param>
        void SetOverrideLocaleFiles(Dictionary<string, IFileInfo> extractedFiles)
        {
            const string localeDirectory = "/Locales/";

            extractedFiles[localeDirectory] = new DirectoryFileInfo(localeDirectory, containerFile.LastWriteTime);

            if (branding != null && !string.IsNullOrWhiteSpace(branding.WebAboutHtml))
            {
                var aboutBytes = Encoding.UTF8.GetBytes(branding.WebAboutHtml);

                foreach (var culture in Locale.Cultures)
                {
                    var key = localeDirectory + culture.Name.ToLowerInvariant() + Constants.Extensions.JsonSuffix;
                    extractedFiles[key] = new VirtualFileInfo(aboutBytes, key, DateTime.UtcNow);
                }
            }
            else
            {
                // If the branding is null or the about message is the empty string, add the fallback resources
                #region Default Locales fallback

                using (CultureSwitcher.SetThreadCurrentCulture(Locale.EnglishCultureName))
                {
                    var defaultLocaleKey = localeDirectory + Resources.ProductAppLocale;

                    extractedFiles[defaultLocaleKey] = new VirtualFileInfo(Encoding.UTF8.GetBytes(Product.Product.GetAppLocale()), defaultLocaleKey, containerFile.LastWriteTime);
                }

                using (CultureSwitcher.SetThreadCurrentCulture(Locale.InvariantCultureName))
                {
                    var localeBytes = Encoding.UTF8.GetBytes(Product.Product.GetAppLocale());

                    foreach (var culture in Locale.Cultures.Where(o => o.Name != Locale.InvariantCultureName))
                    {
                        var key = localeDirectory + culture.Name.ToLowerInvariant() + Constants.Extensions.JsonSuffix;
                        extractedFiles[key] = new VirtualFileInfo(localeBytes, key, containerFile.LastWriteTime);
                    }
                }

                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Gets the top directories of the extracted files, which hold the translations.
        /// </summary>
        /// <returns></returns>
        List<string> GetExtractedTranslationCodes(Dictionary<string, IFileInfo> extractedFiles)
        {
            var cultures = extractedFiles
                .Where(o => o.Value.IsDirectory && o.Key.Length >= 3 && o.Key.Length <= 7)
                .Select(o => o.Key.Replace("/", string.Empty))
                .Distinct()
                .ToList();

            var missingLanguages = Locale.LanguagesCodes.Where((arg) => !cultures.Contains(arg, StringComparer.InvariantCultureIgnoreCase)).ToList();
            if (missingLanguages.Any())
                throw new Exception(Resources.Api_MissingWebLanguages + string.Join(", ", missingLanguages));

            return cultures;
        }

        IEnumerable<string> GetSubDirectories(string directory)
        {
            while (directory != Path.DirectorySeparatorChar.ToString() && !string.IsNullOrEmpty(directory))
            {
                // Next one up
                yield return directory;

                // Trim the previous directory
                directory = directory.TrimEnd(Path.DirectorySeparatorChar);
                directory = GetVirtualPath(Path.GetDirectoryName(directory));
            }
        }

        #region IFileSystem members

        public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
        {
            subpath = GetVirtualPath(subpath);
            subpath = AddContainerLanguagePath(subpath);

            var list = new List<IFileInfo>();
            if (TryGetRawFileInfo(subpath, out IFileInfo directoryInfo) && directoryInfo is DirectoryFileInfo)
            {
                foreach (var kvp in files)
                {
                    if (subpath != kvp.Key && kvp.Key.StartsWith(subpath) && kvp.Key.TrimEnd(Path.DirectorySeparatorChar).IndexOf(Path.DirectorySeparatorChar, subpath.Length) == -1)
                        list.Add(kvp.Value);
                }
            }

            if (list.Count > 0)
            {
                contents = list;
                return true;
            }

            contents = null;
            return false;
        }

        public bool TryGetRawFileInfo(string path, out IFileInfo fileInfo)
        {
            return files.TryGetValue(path, out fileInfo);
        }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            subpath = GetVirtualFilePath(subpath);
            subpath = AddContainerLanguagePath(subpath);

            return TryGetRawFileInfo(subpath, out fileInfo);
        }

        #endregion

        /// <summary>
        /// Prefix <paramref name="path"/> with container language folder.
        /// </summary>
        /// <param name="path">Path to prefix</param>
        /// <returns>Prefixed path</returns>
        string AddContainerLanguagePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            // Do not handle translation or locale files
            if (path.Contains("/Translation", StringComparison.InvariantCultureIgnoreCase) || path.Contains(Common.Constants.LocalesDirectoryName))
                return path;

            if (subDirectories.Any((arg) => path.StartsWith($"/{arg}/", StringComparison.InvariantCultureIgnoreCase)))
                return path;

            return $"/{Language}{path}";
        }

        static string GetVirtualPath(string path)
        {
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (!path.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                path = $"{Path.DirectorySeparatorChar}{path}";

            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                path = $"{path}{Path.DirectorySeparatorChar}";

            return path.ToLowerInvariant();
        }

        static string GetVirtualFilePath(string path)
        {
            path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            if (!path.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                path = $"{Path.DirectorySeparatorChar}{path}";

            return path.ToLowerInvariant();
        }

        [Conditional("DEBUG")]
        static void ExtractEmbeddedResourcesIntoFile(ContainerFile2.ContainerFileReader reader, DirectoryInfo directory, string containerPrefix)
        {
            foreach (var fileInfo in directory.GetFiles())
            {
                using (var stream = fileInfo.OpenRead())
                {
                    var path = Path.Combine(containerPrefix, fileInfo.Name);
                    var fileLength = stream.Length;
                    stream.Seek(0, SeekOrigin.Begin);
                    reader.AddFile(path, stream, fileLength);
                }
            }
        }

        static string ConvertHexColorToRbgChannelValues(string hexColor)
        {
            if (string.IsNullOrEmpty(hexColor))
                throw new ArgumentNullException("color");

            var color = ColorTranslator.FromHtml(hexColor);
            return $"{color.R},{color.G},{color.B}";
        }

        sealed class DirectoryFileInfo : IFileInfo
        {
            readonly string mPath;
            readonly DateTime mLastModified;

            public DirectoryFileInfo(string path, DateTime lastModified)
            {
                mPath = path;
                mLastModified = lastModified;
            }

            long IFileInfo.Length { get { return -1; } }
            string IFileInfo.PhysicalPath { get { return null; } }
            string IFileInfo.Name
            {
                get
                {
                    var path = mPath.TrimEnd(Path.DirectorySeparatorChar);
                    var slash = path.LastIndexOf(Path.DirectorySeparatorChar);
                    return (slash <= 0) ? path : path.Substring(slash + 1);
                }
            }
            DateTime IFileInfo.LastModified { get { return mLastModified; } }
            bool IFileInfo.IsDirectory { get { return true; } }
            public Stream CreateReadStream()
            {
                return null;
            }
        }

        sealed class VirtualFileInfo : IFileInfo
        {
            byte[] mBuffer;
            readonly string mPath;
            DateTime mLastModified;

            public VirtualFileInfo(byte[] buffer, string path, DateTime lastModified)
            {
                mBuffer = buffer;
                mPath = path;
                mLastModified = lastModified;
            }

            long IFileInfo.Length { get { return mBuffer.Length; } }
            string IFileInfo.PhysicalPath { get { return null; } }
            string IFileInfo.Name { get { return Path.GetFileName(mPath); } }
            DateTime IFileInfo.LastModified { get { return mLastModified; } }
            bool IFileInfo.IsDirectory { get { return false; } }

            internal byte[] Buffer => mBuffer;

            public void ChangeBufferContent(byte[] newBuffer)
            {
                this.mBuffer = newBuffer;
                this.mLastModified = DateTime.UtcNow;
            }

            public Stream CreateReadStream()
            {
                return new MemoryStream(mBuffer);
            }
        }
    }
}
