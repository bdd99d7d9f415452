/*
 * Exposes the default catch-all and sent target folder names and the display names of several
 * server variants. Every member is a property that looks up its fixed key through
 * ResourceStore.GetString on each read, with no arguments.
 */
namespace RalviRio.Connectors.Multidrop {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        /// <summary>
        /// These two texts are relative target folder names, not display names.
        /// </summary>
        public static string DefaultCatchallRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultCatchallRelativeTargetFolder");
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

        public static string DisplayNameGoogleApps {
            get {
                return ResourceStore.GetString("DisplayNameGoogleApps");
            }
        }

        public static string DisplayNameIceWarp {
            get {
                return ResourceStore.GetString("DisplayNameIceWarp");
            }
        }

        public static string DisplayNameKerio {
            get {
                return ResourceStore.GetString("DisplayNameKerio");
            }
        }

        public static string DisplayNameMDaemon {
            get {
                return ResourceStore.GetString("DisplayNameMDaemon");
            }
        }
    }
}
