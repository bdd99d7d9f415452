/*
 * Exposes five display names for this connector variant as properties. Each one looks up its fixed
 * key through ResourceStore.GetString on every read.
 */
namespace RalviRio.Connectors.Microsoft365.Global {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        public static string DisplayName {
            get {
                return ResourceStore.GetString("DisplayName");
            }
        }

        /// <summary>
        /// The keys match those of the sibling China class, but the lookup goes through this
        /// class's own ResourceStrings&lt;SR&gt; base.
        /// </summary>
        public static string DisplayNameArchiveMailbox {
            get {
                return ResourceStore.GetString("DisplayNameArchiveMailbox");
            }
        }

        public static string DisplayNameArchiveMailboxBatch {
            get {
                return ResourceStore.GetString("DisplayNameArchiveMailboxBatch");
            }
        }

        public static string DisplayNameBatch {
            get {
                return ResourceStore.GetString("DisplayNameBatch");
            }
        }

        public static string DisplayNamePublicFolders {
            get {
                return ResourceStore.GetString("DisplayNamePublicFolders");
            }
        }
    }
}
