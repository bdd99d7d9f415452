using System.Globalization;
using System.Resources;

/// <summary>
/// What the string resource classes of the connectors and web access (RalviRio.Connectors.*.SR, RalviRio.Web.SR) share,
/// in the shape of the REST API's SR (projects/RalviRioServer/src/RalviRio/RestApi/SR.cs): the resources named after the class T, their
/// culture and resource manager. Each SR derives from it and reads its strings through ResourceStore.
/// </summary>
internal abstract class ResourceStrings<T>
{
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

    public static class ResourceStore {

        private static ResourceManager resourceManager = new ResourceManager(typeof(T).FullName, typeof(T).Assembly);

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
