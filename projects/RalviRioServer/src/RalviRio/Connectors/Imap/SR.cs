/*
 * Exposes five localized strings, each fetched from the inherited ResourceStore by a key equal to
 * its property name.
 */
namespace RalviRio.Connectors.Imap {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        /// <summary>
        /// Nothing is cached, so each get repeats the lookup.
        /// </summary>
        public static string DisplayName {
            get {
                return ResourceStore.GetString("DisplayName");
            }
        }

        /// <summary>
        /// Each variant is its own resource key, and this class does no selection among them.
        /// </summary>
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

        public static string DisplayNameMulti {
            get {
                return ResourceStore.GetString("DisplayNameMulti");
            }
        }
    }
}
