/*
 * Exposes two localized strings through the inherited ResourceStore, looked up on each access by a
 * key equal to the property name.
 */
namespace RalviRio.Connectors.Gateway {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SR : ResourceStrings<SR> {

        public static string DefaultCatchallRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultCatchallRelativeTargetFolder");
            }
        }

        /// <summary>
        /// The quoted key, not the property name, drives the lookup.
        /// </summary>
        public static string DefaultSentRelativeTargetFolder {
            get {
                return ResourceStore.GetString("DefaultSentRelativeTargetFolder");
            }
        }
    }
}
