namespace RalviRio.Connectors.Microsoft365.China {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR {

        public static CultureInfo Culture {
            get {
                return ResourceStore.Culture;
            }
            set {
                ResourceStore.Culture = value;
            }
        }

        public static ResourceManager ResourceManager {
            get {
                return ResourceStore.ResourceManager;
            }
        }

        public static string DisplayName {
            get {
                return ResourceStore.GetString("DisplayName");
            }
        }

        public static string DisplayNameArchiveMailbox {
            get {
                return ResourceStore.GetString("DisplayNameArchiveMailbox");
            }
        }

        public static string DisplayNameBatch {
            get {
                return ResourceStore.GetString("DisplayNameBatch");
            }
        }

        public static string DisplayNameArchiveMailboxBatch {
            get {
                return ResourceStore.GetString("DisplayNameArchiveMailboxBatch");
            }
        }

        public static string DisplayNamePublicFolders {
            get {
                return ResourceStore.GetString("DisplayNamePublicFolders");
            }
        }

        public class ResourceStore {

            private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.Microsoft365.China.SR", typeof(SR).Assembly);

            private static CultureInfo _culture = null;

            public static CultureInfo Culture {
                get {
                    return _culture;
                }
                set {
                    _culture = value;
                }
            }

            public static ResourceManager ResourceManager {
                get {
                    return resourceManager;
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
