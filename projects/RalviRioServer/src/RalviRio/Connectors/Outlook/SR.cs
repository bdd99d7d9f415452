/*
 * Exposes the display names and the auto-excluded folder text through ResourceStore.GetString,
 * plus one message that takes an argument.
 */
namespace RalviRio.Connectors.Outlook {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        public static string AutoExcludedSourceFolders {
            get {
                return ResourceStore.GetString("AutoExcludedSourceFolders");
            }
        }

        public static string DisplayName {
            get {
                return ResourceStore.GetString("DisplayName");
            }
        }

        public static string DisplayNameMsg {
            get {
                return ResourceStore.GetString("DisplayNameMsg");
            }
        }

        /// <summary>
        /// The single argument is passed as a one-element array for the stored text to fill in.
        /// </summary>
        public static string PstFileNotFound(object arg0) {
            return ResourceStore.GetString("PstFileNotFound", new object[] { arg0 });
        }
    }
}
