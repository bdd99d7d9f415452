namespace RalviRio.Connectors.FileSystem {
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

        public static string DisplayNameForImport {
            get {
                return ResourceStore.GetString("DisplayNameForImport");
            }
        }

        public class ResourceStore {

            private static ResourceManager resourceManager = new ResourceManager("RalviRio.Connectors.FileSystem.SR", typeof(SR).Assembly);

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
