using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

namespace RalviRio.Connectors.GoogleApps
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public static CultureInfo Culture {
            get {
                return ResourceLookup.Culture;
            }
            set {
                ResourceLookup.Culture = value;
            }
        }
        
        public static string AllMailFolderNotFound {
            get {
                return ResourceLookup.GetString("AllMailFolderNotFound");
            }
        }

        public static string AutoExcludedSourceFolders {
            get {
                return ResourceLookup.GetString("AutoExcludedSourceFolders");
            }
        }

        public static string DefaultInboxTargetFolder {
            get {
                return ResourceLookup.GetString("DefaultInboxTargetFolder");
            }
        }

        public static string DefaultSentItemsTargetFolder {
            get {
                return ResourceLookup.GetString("DefaultSentItemsTargetFolder");
            }
        }

        public static string DisplayNameGoogleApps {
            get {
                return ResourceLookup.GetString("DisplayNameGoogleApps");
            }
        }

        public static string DisplayNameGoogleMail {
            get {
                return ResourceLookup.GetString("DisplayNameGoogleMail");
            }
        }

        public static string DisplayNameMulti {
            get {
                return ResourceLookup.GetString("DisplayNameMulti");
            }
        }

        public static string SpamMailFolderNotFound {
            get {
                return ResourceLookup.GetString("SpamMailFolderNotFound");
            }
        }

        [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ResourceLookup {
            public const string AllMailFolderNotFound = "AllMailFolderNotFound";
            public const string AutoExcludedSourceFolders = "AutoExcludedSourceFolders";
            public const string DefaultInboxTargetFolder = "DefaultInboxTargetFolder";
            public const string DefaultSentItemsTargetFolder = "DefaultSentItemsTargetFolder";
            public const string DisplayNameGoogleApps = "DisplayNameGoogleApps";
            public const string DisplayNameGoogleMail = "DisplayNameGoogleMail";
            public const string DisplayNameMulti = "DisplayNameMulti";
            public const string SpamMailFolderNotFound = "SpamMailFolderNotFound";

            private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.GoogleApps.SR", typeof(SR).Assembly);
            private static CultureInfo _culture = null;

            public static CultureInfo Culture {
                get {
                    return _culture;
                }
                set {
                    _culture = value;
                }
            }

            public static string GetString(string key) {
                return resourceManager.GetString(key, _culture);
            }

            public static string GetString(string key, object[] args) {
                return string.Format(resourceManager.GetString(key, _culture), args);
            }
        }
    }
}
