namespace RalviRio.Connectors.FileSystemMultidrop {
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

        public static string DefaultCatchallRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultCatchallRelativeTargetFolder");
            }
        }
        public static string DefaultInboxRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultInboxRelativeTargetFolder");
            }
        }
        public static string DefaultSentRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultSentRelativeTargetFolder");
            }
        }
        public static string DisplayName {
            get {
                return ResourceStore.GetString("DisplayName");
            }
        }

        public class ResourceStore {

            private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.FileSystemMultidrop.SR", typeof(SR).Assembly);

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
