/*
 * Serves a packed web client from memory as an OWIN file system. Every stream in the container
 * file is read into a dictionary keyed by a normalized, lower-case path, with an entry for each
 * ancestor directory; branding-based files are then added to or patched in that same dictionary.
 * TryGetFileInfo and TryGetDirectoryContents normalize the requested path and put the current
 * thread's Language folder in front, unless the path points into assets or customjs or already
 * names a language folder. ReloadContainer rebuilds the dictionary from a container file and swaps
 * it in; the branding given at construction is kept unless a new one is passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Owin.FileSystems;
using RalviRio.Common.Types;
using Newtonsoft.Json;

internal sealed class VirtualFileSystem : IFileSystem
{
    private const string DefaultLanguage = "en";

    /// <summary>
    /// Each thread has its own value; it starts as null, which the getter reports as "en".
    /// </summary>
    [ThreadStatic] private static string language;

    private static IEnumerable<string> _supportedLanguages;

    /// <summary>
    /// These are the fallback colors CreateBrandingCss uses when the branding leaves a color empty.
    /// </summary>
    private const string darkAccentColor = "#111b58";
    private const string accentColor = "#2e3d98";
    private const string speAccentColor = "#6aabce";

    public static string Language
    {
        get => language ?? DefaultLanguage;
        set
        {
            // A supported code is stored in lower case, e.g. "DE" becomes "de". Null, empty or
            // unknown values reset the field to "en", so no earlier value survives.
            if (!string.IsNullOrEmpty(value) && SupportedLanguages.Contains(value, StringComparer.InvariantCultureIgnoreCase))
            {
                language = value.ToLower();
                return;
            }
            language = DefaultLanguage;
        }
    }

    /// <summary>
    /// This is part of the unit test infrastructure for virtual locale testing,
    /// where we do not want to set the product current culture, but only the locales
    /// relevant for WebAccess
    /// </summary>
    internal static IEnumerable<string> SupportedLanguages
    {
        get => _supportedLanguages ?? CultureSetup.LanguagesCodes;
        set => _supportedLanguages = value;
    }

    /// <summary>
    /// The keys are FixFile/FixDirectory forms such as "\de\index.html" or "\de\css\", written here
    /// with backslashes for the platform separator.
    /// </summary>
    private Dictionary<string, IFileInfo> files;

    /// <summary>
    /// This may be null; every Create… method checks it before use. A reload only replaces it when
    /// a non-null value is passed.
    /// </summary>
    private WebBranding2 webBranding;

    /// <summary>
    /// This is the container file; its last write time stamps directories and unmodified entries.
    /// </summary>
    private FileInfo selfFileInfo;

    /// <summary>
    /// Empty until the first load. PrependLanguageFolderIfNecessary reads it and the per-language
    /// branding loop walks it.
    /// </summary>
    private List<string> availableLanguageDirectories = new List<string>();

    /// <summary>
    /// Calls to this method, including their argument expressions, are removed from builds that
    /// lack the DEBUG symbol.
    /// </summary>
    [Conditional("DEBUG")]
    private static void AddDirectoryToContainer(ContainerFile cf2, DirectoryInfo dirInfo, string basePath)
    {
        // add files
        foreach (var file in dirInfo.GetFiles())
        {
            using (var stream = file.OpenRead())
            {
                // For example, basePath "de" and file "index.html" give the archive entry
                // "de\index.html".
                var archivePath = Path.Combine(basePath, file.Name);
                var length = stream.Length;
                stream.Seek(0, SeekOrigin.Begin);
                cf2.CreateStream(archivePath, stream, length);
            }
        }

        // add sub-dirs
        foreach (var subDirInfo in dirInfo.GetDirectories())
        {
            if (subDirInfo.Name.StartsWith("."))
            {
                // skip hidden directories without content
                continue;
            }
        }
    }

    /// <summary>
    /// The branding is stored first because ReloadContainer keeps the field as it is when its own
    /// branding argument is null.
    /// </summary>
    public VirtualFileSystem(string containerFilePath, WebBranding2 webBranding)
    {
        if (!File.Exists(containerFilePath))
        {
            throw new ArgumentException($"Container file for virtual file system '{containerFilePath}' does not exist.", "containerFilePath");
        }

        this.webBranding = webBranding;

        ReloadContainer(containerFilePath);
    }

    /// <summary>
    /// It throws if the file is missing, before any state changes.
    /// </summary>
    public void ReloadContainer(string containerFilePath, WebBranding2 webBranding = null)
    {
        if (!File.Exists(containerFilePath))
        {
            throw new ArgumentException($"Container file for virtual file system '{containerFilePath}' does not exist.", "containerFilePath");
        }

        if (webBranding != null)
        {
            // No webBranding Update then previous data should still be loaded
            this.webBranding = webBranding;
        }

        // The new dictionary is assigned in one step once it is fully built; if building throws,
        // for example on missing languages, lookups keep the previous files.
        files = InitializeFiles(containerFilePath);
    }

    /// <summary>
    /// Reads the client's version file from the assets folder without a language prefix. It returns
    /// null when the file is absent or its JSON cannot be deserialized; deserialization errors are
    /// logged.
    /// </summary>
    public WebClientInfo GetWebClientVersion()
    {
        // assets/app.info.json
        if (TryGetFileInfo(Sep(@"\assets\app.info.json"), out var fileInfo))
        {
            using (var stream = fileInfo.CreateReadStream())
            using (var sr = new StreamReader(stream, System.Text.Encoding.UTF8))
            {
                try
                {
                    // Unknown JSON properties are skipped, so extra fields in the file do not fail
                    // the read.
                    var serializer = new JsonSerializer
                    {
                        MissingMemberHandling = MissingMemberHandling.Ignore,
                    };

                    var reader = new JsonTextReader(sr);
                    return serializer.Deserialize<WebClientInfo>(reader);
                }
                catch (Exception ex)
                {
                    Logger.ExceptionInContext("ContainerFile2VirtualFileSystem", ex, "GetWebClientVersion");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// This also sets selfFileInfo, whose timestamp the later branding steps use.
    /// </summary>
    private Dictionary<string, IFileInfo> InitializeFiles(string containerFilePath)
    {
        var temp = new Dictionary<string, IFileInfo>();
        selfFileInfo = new FileInfo(containerFilePath);

        using (var cf = new ContainerFile(containerFilePath))
        {
            foreach (var streamName in cf.EnumStreams())
            {
                // A stream "de/css/app.css" gives the directory key "\de\css\" and the file key
                // "\de\css\app.css".
                var fixedDirectoryPath = FixDirectory(Path.GetDirectoryName(streamName));
                var fixedFilePath = FixFile(streamName);

                var entryDirectories = ExtractDirectoriesFromPath(fixedDirectoryPath);
                foreach (string directoryEntryName in entryDirectories)
                {
                    // Many files share ancestors, so each directory entry is created only once; a
                    // later stream with the same file key overwrites the earlier one.
                    if (!temp.ContainsKey(directoryEntryName))
                    {
                        temp[directoryEntryName] = new DirectoryFileInfo(directoryEntryName, selfFileInfo.LastWriteTime);
                    }
                }

                using (var stream = cf.OpenStreamReadOnly(streamName))
                {
                    // The whole stream is copied into memory, so the container can be closed when
                    // the using block ends.
                    var buffer = StreamHelper.ToByteArray(stream);
                    temp[fixedFilePath] = new MemoryFileInfo(buffer, fixedFilePath, selfFileInfo.LastWriteTime);
                }
            }
        }

        // This runs after all streams are loaded, because the generated files replace or look up
        // container entries.
        InitializeVirtualVirtualFiles(temp);

        return temp;
    }

    /// <summary>
    /// Languages are detected first so the loop knows which folders to brand. CSS is generated
    /// before index.html in each folder because the index patch only links runtime_branding.css if
    /// that entry already exists.
    /// </summary>
    private void InitializeVirtualVirtualFiles(Dictionary<string, IFileInfo> temp)
    {
        availableLanguageDirectories = GetAvailableLanguages(temp);
        InitializeAboutPages(temp);
        CreateBrandingHelperJs(temp);
        CreateBrandingImages(temp);

        foreach (var languageDirectory in availableLanguageDirectories)
        {
            CreateBrandingCss(temp, languageDirectory);
            CreateBrandingIndexHtml(temp, languageDirectory);
        }
    }

    private void CreateBrandingCss(Dictionary<string, IFileInfo> temp, string languageDirectory)
    {
        // With no branding, or with both colors empty, no CSS file is added; the index page then
        // gets no link tag.
        if (string.IsNullOrEmpty(webBranding?.WebHeaderBackgroundColor) && string.IsNullOrEmpty(webBranding?.HighlightColor))
        {
            return;
        }

        var darkAccentColorOrDefault = !string.IsNullOrEmpty(webBranding.WebHeaderBackgroundColor) ? webBranding.WebHeaderBackgroundColor : darkAccentColor;
        // When no highlight color is set, the accent comes from the product type.
        var accentColorOrDefault = !string.IsNullOrEmpty(webBranding.HighlightColor) ? webBranding.HighlightColor : ProductInfo.ProductType == ProductType.ServiceProviderEdition ? speAccentColor : accentColor;

        var fileName = Sep($@"\{languageDirectory}\css\runtime_branding.css");
        // The template receives {0} accent, {1} dark accent and {2} the accent at alpha 0.1; for
        // "#2e3d98" that is "rgba(46, 61, 152, 0.1)".
        var styles = string.Format(brandingCSS, accentColorOrDefault, darkAccentColorOrDefault, ColorConstantToOpaqueRGBA(accentColorOrDefault));
        temp[fileName] = new MemoryFileInfo(System.Text.Encoding.UTF8.GetBytes(styles), fileName, DateTime.UtcNow);
    }

    /// <summary>
    /// This only acts if the container has customjs\helpers.js. It replaces that file's whole
    /// content with the generated script, then stores it with the current time.
    /// </summary>
    private void CreateBrandingHelperJs(Dictionary<string, IFileInfo> temp)
    {
        string helperJs = Sep(@"\customjs\helpers.js");

        if (!temp.TryGetValue(helperJs, out IFileInfo info))
        {
            return;
        }

        string openHelpUrlStr;
        string legacyWebAccessUrl;
        // With no custom help URL, the script picks the German page when the browser locale starts
        // with "de" and the English page otherwise. Both URLs are registered with the validator
        // and opened through the derefer API.
        if (string.IsNullOrEmpty(webBranding?.WebHelpUrl))
        {
            var helpUrlPathDe = UrlValidator.Instance.ProtectAndRegisterWhitelistedUrl(HelpUrlBuilder.CreateHomePageGo("help", "accs_web").Product("RalviRio Server").Language("de").ToUrlString());
            var helpUrlPathEn = UrlValidator.Instance.ProtectAndRegisterWhitelistedUrl(HelpUrlBuilder.CreateHomePageGo("help", "accs_web").Product("RalviRio Server").Language(DefaultLanguage).ToUrlString());

            openHelpUrlStr =
                    "function openHelpUrl() {\r\n" +
                    "  switch(window['_current_locale'].substring(0,2)) {\r\n" +
                    "    case 'de':\r\n" +
                    $"      window.open(window['_app_base'] + '../api/derefer{helpUrlPathDe}', '_blank');\r\n" +
                    "      break;\r\n" +
                    "    default:\r\n" +
                    $"      window.open(window['_app_base'] + '../api/derefer{helpUrlPathEn}', '_blank');\r\n" +
                    "  }\r\n" +
                    "}\r\n";
        }
        else
        {
            var helpUrlPath = UrlValidator.Instance.ProtectAndRegisterWhitelistedUrl(webBranding.WebHelpUrl);
            openHelpUrlStr = $"function openHelpUrl() {{ window.open(window['_app_base'] + '../api/derefer{helpUrlPath}', '_blank'); }}\r\n";
        }

        // The legacy link target depends only on the product type, not on the branding.
        legacyWebAccessUrl = ProductInfo.ProductType == ProductType.ServiceProviderEdition ? "../web/a/current/main" : "../a/current/main";
        openHelpUrlStr += $"function setLegacyWebAccessUrl() {{ document.getElementById('login-legacy-web-access-link').setAttribute('href', '{legacyWebAccessUrl}'); }}\r\n";
        (info as MemoryFileInfo)?.ReplaceBuffer(System.Text.Encoding.UTF8.GetBytes(openHelpUrlStr));
    }

    /// <summary>
    /// With no branding, every image stays as packed.
    /// </summary>
    private void CreateBrandingImages(Dictionary<string, IFileInfo> temp)
    {
        if (webBranding == null)
        {
            return;
        }

        // The favicons are dropped from the dictionary whenever the branding does not supply
        // non-empty bytes for them, so the packed defaults are not served.
        if ((webBranding.Favicon != null
            && webBranding.Favicon.Length > 0)
            && temp.TryGetValue(Sep(@"\assets\img\favicon.ico"), out IFileInfo faviconIcoInfo))
        {
            (faviconIcoInfo as MemoryFileInfo)?.ReplaceBuffer(webBranding.Favicon);
        }
        else
        {
            temp.Remove(Sep(@"\assets\img\favicon.ico"));
        }
        if ((webBranding.FaviconPng != null
            && webBranding.FaviconPng.Length > 0)
            && temp.TryGetValue(Sep(@"\assets\img\favicon.png"), out IFileInfo faviconPngInfo))
        {
            (faviconPngInfo as MemoryFileInfo)?.ReplaceBuffer(webBranding.FaviconPng);
        }
        else
        {
            temp.Remove(Sep(@"\assets\img\favicon.png"));
        }
        // Unlike the favicons, these images keep the packed version when the branding value is
        // null; any non-null array, even an empty one, replaces it.
        if (webBranding.WebLoginHeaderImage != null
            && temp.TryGetValue(Sep(@"\assets\img\login-header.png"), out IFileInfo webLoginHeaderInfo))
        {
            (webLoginHeaderInfo as MemoryFileInfo)?.ReplaceBuffer(webBranding.WebLoginHeaderImage);
        }

        if (webBranding.WatermarkImage != null
            && temp.TryGetValue(Sep(@"\assets\img\watermark.png"), out IFileInfo watermarkInfo))
        {
            (watermarkInfo as MemoryFileInfo)?.ReplaceBuffer(webBranding.WatermarkImage);
        }

        if (webBranding.WebHeaderBackgroundImage != null &&
            temp.TryGetValue(Sep(@"\assets\img\logo.png"), out IFileInfo webHeaderBackgroundInfo))
        {
            (webHeaderBackgroundInfo as MemoryFileInfo)?.ReplaceBuffer(webBranding.WebHeaderBackgroundImage);
        }
    }

    /// <summary>
    /// This patches the language folder's index.html in memory. The title is changed only if the
    /// default title text matches exactly.
    /// </summary>
    private void CreateBrandingIndexHtml(Dictionary<string, IFileInfo> temp, string languageDirectory)
    {
        if (webBranding == null)
        {
            return;
        }

        var fileName = Sep($@"\{languageDirectory}\index.html");

        if (!temp.TryGetValue(fileName, out IFileInfo info))
        {
            return;
        }

        var str = System.Text.Encoding.UTF8.GetString((info as MemoryFileInfo)?.Buffer);
        if (!string.IsNullOrEmpty(webBranding?.WebName))
        {
            str = str.Replace(@"<title>RalviRio Web Access</title>", $@"<title>{webBranding.WebName}</title>");
        }

        var tag = "";
        if (temp.ContainsKey(Sep($@"\{languageDirectory}\css\runtime_branding.css")))
        {
            tag = $@"<link rel=""stylesheet"" href=""./css/runtime_branding.css"" type=""text/css""/>";
        }

        // The marker must match with its CRLF. It is replaced by the link tag, or by nothing when
        // there is no branding CSS, placed before </head>.
        str = str.Replace("</head>\r\n<!-- branding-css -->", tag + "\r\n</head>");
        (info as MemoryFileInfo)?.ReplaceBuffer(System.Text.Encoding.UTF8.GetBytes(str));
    }


    /// <summary>
    /// This is a string.Format template: braces in the CSS are doubled, and {0}, {1} and {2} are
    /// filled in by CreateBrandingCss.
    /// </summary>
    private const string brandingCSS =

@"
.ms-foreground-accent, .ms-foreground-accent:focus, .ms-foreground-accent:active {{
  color: {0};
  fill: {0};
}}

.ms-border-accent {{
  border-color: {0};
}}

.ms-background-accent {{
  background-color: {0};
}}

.ms-foreground-dark-accent {{
  color: {1};
  fill: {1};
}}

.ms-background-dark-accent {{
  background-color: {1};
}}

.ms-hover-foreground-accent:hover {{
  color: {0};
  fill: {0};
}}

.ms-hover-foreground-accent:hover a {{
  color: {0};
}}

.ms-hover-background-accent:hover {{
  background-color: {0};
}}

.ms-hover-foreground-dark-accent:hover {{
  color: {1};
  fill: {1};
}}

.ms-hover-background-dark-accent:hover {{
  background-color: {1};
}}

.ms-checkbox :checked ~ span,
.ms-radio :checked ~ span {{
  border-color: {0};
  background-color: {0};
}}

.ms-spinner-accent {{
  border-top-color: {0};
  border-right-color: {2};
  border-bottom-color: {2};
  border-left-color: {2};
}}";

    /// <summary>
    /// This always adds the assets\about\ directory entry, then one HTML page per culture, named
    /// after the culture in lower case.
    /// </summary>
    private void InitializeAboutPages(Dictionary<string, IFileInfo> temp)
    {
        var aboutPath = Sep(@"\assets\about\");
        temp[aboutPath] = new DirectoryFileInfo(aboutPath, selfFileInfo.LastWriteTime);

        if (webBranding != null && !string.IsNullOrWhiteSpace(webBranding.WebAboutHtml))
        {
            var buffer = System.Text.Encoding.UTF8.GetBytes(webBranding.WebAboutHtml);
            // Custom about HTML gives every culture the same bytes, stamped with the current time.
            foreach (var culture in CultureSetup.Cultures)
            {
                var fileName = aboutPath + culture.Name.ToLowerInvariant() + ".html";
                temp[fileName] = new MemoryFileInfo(buffer, fileName, DateTime.UtcNow);
            }
        }
        else
        {
            // Use german about text for web
            using (CultureScope.UseLocale("de-DE"))
            {
                // de.html gets the German text. The following loop skips the culture named "de",
                // so this entry is not overwritten with English.
                string germanHtml = Sep(@"\assets\about\" + "de.html");
                temp[germanHtml] = new MemoryFileInfo(System.Text.Encoding.UTF8.GetBytes(ProductInfo.GetProductAboutHtml()), germanHtml, selfFileInfo.LastWriteTime);
            }
            using (CultureScope.UseLocale("en-US"))
            {
                // Fallback is en-US
                var buffer = System.Text.Encoding.UTF8.GetBytes(ProductInfo.GetProductAboutHtml());
                // Every other culture gets the text produced under en-US.
                foreach (var culture in CultureSetup.Cultures.Where(x => x.Name != "de"))
                {
                    var fileName = aboutPath + culture.Name.ToLowerInvariant() + ".html";
                    temp[fileName] = new MemoryFileInfo(buffer, fileName, selfFileInfo.LastWriteTime);
                }
            }
        }
    }

    /// <summary>
    /// Returns the folder names taken as languages and throws if any code from
    /// CultureSetup.LanguagesCodes has none.
    /// </summary>
    private List<string> GetAvailableLanguages(Dictionary<string, IFileInfo> temp)
    {
        // Directory keys 3 to 7 characters long qualify, with their separators removed; for
        // example "\de\" gives "de".
        var availableLanguageDirectories = temp
            .Where(t => t.Value.IsDirectory && t.Key.Length >= 3 && t.Key.Length <= 7)
            .Select(t => t.Key.Replace(Sep(@"\"), ""))
            .Distinct()
            .ToList();

        // Matching ignores case, so a folder "\DE\" would still satisfy "de".
        var missingLanguages = CultureSetup.LanguagesCodes.Where(code => !availableLanguageDirectories.Contains(code, StringComparer.InvariantCultureIgnoreCase)).ToList();
        if (missingLanguages.Any())
        {
            throw new Exception("Missing languages in VirtualFileSystem: " + string.Join(", ", missingLanguages));
        }

        return availableLanguageDirectories;
    }


    /// <summary>
    /// Yields the directory itself and then each ancestor up to the root. For example, "\de\css\"
    /// gives "\de\css\", "\de\" and "\"; the root "\" alone gives only "\".
    /// </summary>
    private static IEnumerable<string> ExtractDirectoriesFromPath(string dir)
    {
        yield return dir;
        while (!string.IsNullOrEmpty(dir) && dir != Path.DirectorySeparatorChar.ToString())
        {
            dir = dir.TrimEnd(Path.DirectorySeparatorChar);
            dir = FixDirectory(Path.GetDirectoryName(dir));
            yield return dir;
        }
    }

    /// <summary>
    /// Lists the immediate children, both files and subdirectories, of a directory entry. It
    /// returns false with null contents when the path is not a directory or the directory has no
    /// children.
    /// </summary>
    public bool TryGetDirectoryContents(string subpath, out IEnumerable<IFileInfo> contents)
    {
        subpath = FixDirectory(subpath);
        // A request for the root becomes "\en\" or the current language folder, so listings come
        // from that folder.
        subpath = PrependLanguageFolderIfNecessary(subpath);

        var result = new List<IFileInfo>();
        if (TryGetFileInfoRaw(subpath, out var fileInfo))
        {
            if (fileInfo is DirectoryFileInfo)
            {
                foreach (var kvp in files)
                {
                    if (subpath != kvp.Key)
                    {
                        if (kvp.Key.StartsWith(subpath))
                        {
                            // Under "\de\", "\de\css\" is trimmed to "\de\css" and has no
                            // separator past index 4, so it is listed; "\de\css\a.css" has one, so
                            // it is not.
                            if (kvp.Key.TrimEnd(Path.DirectorySeparatorChar).IndexOf(Path.DirectorySeparatorChar, subpath.Length) == -1)
                            {
                                result.Add(kvp.Value);
                            }
                        }
                    }
                }
            }
        }

        if (result.Count > 0)
        {
            contents = result;
            return true;
        }
        else
        {
            contents = null;
            return false;
        }
    }

    /// <summary>
    /// The lookup is used exactly as given, so the path must already be in key form.
    /// </summary>
    public bool TryGetFileInfoRaw(string subpath, out IFileInfo fileInfo)
    {
        return files.TryGetValue(subpath, out fileInfo);
    }

    public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
    {
        subpath = FixFile(subpath);
        subpath = PrependLanguageFolderIfNecessary(subpath);

        return TryGetFileInfoRaw(subpath, out fileInfo);
    }

    /// <summary>
    /// For example, "\main.js" with Language "de" becomes "\de\main.js"; "\de\main.js" and
    /// "\assets\x.png" are returned as they are.
    /// </summary>
    private string PrependLanguageFolderIfNecessary(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }

        // The "assets" check ignores case and matches anywhere in the path; the "customjs" check
        // is case-sensitive, which suits lower-cased keys.
        if (StringNormalizer.Contains(path, @"assets", StringComparison.InvariantCultureIgnoreCase) || path.Contains(@"customjs"))
        {
            return path;
        }

        if (availableLanguageDirectories.Any(language => path.StartsWith(Sep($@"\{language}\"), StringComparison.InvariantCultureIgnoreCase)))
        {
            return path;
        }

        return Sep($@"\{Language}") + path;
    }

    /// <summary>
    /// A path written with '\' in the separator of the keys (FixDirectory, FixFile): the platform's.
    /// </summary>
    private static string Sep(string path) => path.Replace('\\', Path.DirectorySeparatorChar);

    /// <summary>
    /// Directory key form: platform separators, one leading and one trailing separator, lower case.
    /// For example, "De/Css" becomes "\de\css\", and an empty path becomes "\".
    /// </summary>
    private static string FixDirectory(string path)
    {
        path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        if (!path.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            path = Path.DirectorySeparatorChar + path;
        }

        if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            path = path + Path.DirectorySeparatorChar;
        }

        return path.ToLowerInvariant();
    }

    /// <summary>
    /// File key form: like FixDirectory but without a trailing separator. For example,
    /// "Assets/App.js" becomes "\assets\app.js".
    /// </summary>
    private static string FixFile(string path)
    {
        path = path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

        if (!path.StartsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        {
            path = Path.DirectorySeparatorChar + path;
        }
        
        return path.ToLowerInvariant();
    }

    /// <summary>
    /// An in-memory file entry whose bytes can be swapped by the branding steps.
    /// </summary>
    private sealed class MemoryFileInfo : IFileInfo
    {
        private byte[] buffer;
        private readonly string path;
        private DateTime lastModified;
        public MemoryFileInfo(byte[] buffer, string path, DateTime lastModified)
        {
            this.buffer = buffer;
            this.path = path;
            this.lastModified = lastModified;
        }

        public long Length => buffer.Length;

        public string PhysicalPath => null;

        public string Name => Path.GetFileName(path);

        public DateTime LastModified => lastModified;

        public bool IsDirectory => false;

        internal byte[] Buffer => buffer;

        /// <summary>
        /// Updating the timestamp gives patched files a newer LastModified than the container's.
        /// </summary>
        public void ReplaceBuffer(byte[] bytes)
        {
            buffer = bytes;
            lastModified = DateTime.UtcNow;
        }

        /// <summary>
        /// Each call wraps the current buffer in a new stream, so readers keep independent
        /// positions.
        /// </summary>
        public Stream CreateReadStream()
        {
            return new MemoryStream(buffer);
        }
    }

    /// <summary>
    /// A synthetic directory entry; it has no content, reports length -1 and returns no stream.
    /// </summary>
    private sealed class DirectoryFileInfo : IFileInfo
    {
        private readonly string path;
        private readonly DateTime lastModified;
        public DirectoryFileInfo(string path, DateTime lastModified)
        {
            this.path = path;
            this.lastModified = lastModified;
        }

        public long Length => -1;

        public string PhysicalPath => null;

        /// <summary>
        /// For example, "\de\css\" gives "css", and the root "\" gives an empty name.
        /// </summary>
        public string Name
        {
            get
            {
                var p = path.TrimEnd(Path.DirectorySeparatorChar);

                var pos = p.LastIndexOf(Path.DirectorySeparatorChar);
                if (pos > 0)
                {
                    return p.Substring(pos + 1);
                }

                return p;
            }
        }

        public DateTime LastModified => lastModified;

        public bool IsDirectory => true;

        public Stream CreateReadStream()
        {
            return null;
        }

    }

    /// <summary>
    /// Accepts any format ColorTranslator.FromHtml reads, such as "#2e3d98" or a named color, and
    /// returns it at alpha 0.1.
    /// </summary>
    private static string ColorConstantToOpaqueRGBA(string htmlColor)
    {
        if (string.IsNullOrEmpty(htmlColor))
        {
            throw new ArgumentNullException(nameof(htmlColor));
        }

        var color = ColorTranslator.FromHtml(htmlColor);

        return $"rgba({color.R}, {color.G}, {color.B}, 0.1)";
    }
}
