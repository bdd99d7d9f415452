namespace RalviRio.Connectors.OutlookCom {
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
    }
}
