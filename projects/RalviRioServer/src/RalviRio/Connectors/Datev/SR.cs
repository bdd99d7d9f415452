namespace RalviRio.Connectors.Datev {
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

        public static string DisplayNameForImport {
            get {
                return ResourceStore.GetString("DisplayNameForImport");
            }
        }
    }
}
