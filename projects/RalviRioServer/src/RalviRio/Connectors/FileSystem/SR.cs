namespace RalviRio.Connectors.FileSystem {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        public static string DisplayNameForImport {
            get {
                return ResourceStore.GetString("DisplayNameForImport");
            }
        }
    }
}
