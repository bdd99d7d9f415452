/*
 * Exposes four localized strings as static properties, each read through the ResourceStore
 * inherited from ResourceStrings<SR> by a key equal to the property name.
 */
namespace RalviRio.Connectors.FileSystemMultidrop {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        /// <summary>
        /// Nothing is cached here, and every access repeats the lookup. A renamed property must
        /// keep its key string in step with the resource entry.
        /// </summary>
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
    }
}
