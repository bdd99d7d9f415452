namespace RalviRio.Connectors.Belvarex {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return SR.BelvarexResourceLookup.Culture;
            }
            set {
                SR.BelvarexResourceLookup.Culture = value;
            }
        }
        
        public static string DisplayNameBulkMigration {
            get {
                return SR.BelvarexResourceLookup.GetString("DisplayNameBulkMigration");
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class BelvarexResourceLookup {
            
            public const string DisplayNameBulkMigration = "DisplayNameBulkMigration";
            
            public static global::System.Globalization.CultureInfo Culture {
                get {
                    return _culture;
                }
                set {
                    _culture = value;
                }
            }


// Methods
            public static string GetString(string key) {
                return resourceManager.GetString(key, _culture);
            }


// Methods
            public static string GetString(string key, params object[] args) {
                return string.Format(resourceManager.GetString(key, _culture), args);
            }

			// Fields
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Connectors.Belvarex.SR", typeof(SR).Assembly);

			// Fields
            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
