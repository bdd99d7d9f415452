namespace RalviRio.Connectors.FileSystemMultidrop {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return SR.FileSystemResourceLookup.Culture;
            }
            set {
                SR.FileSystemResourceLookup.Culture = value;
            }
        }

        public static string DefaultCatchallRelativeTargetFolder {
            get {
                return SR.FileSystemResourceLookup.GetString("DefaultCatchallRelativeTargetFolder");
            }
        }
        
        public static string DefaultInboxRelativeTargetFolder {
            get {
                return SR.FileSystemResourceLookup.GetString("DefaultInboxRelativeTargetFolder");
            }
        }
        
        public static string DefaultSentRelativeTargetFolder {
            get {
                return SR.FileSystemResourceLookup.GetString("DefaultSentRelativeTargetFolder");
            }
        }
        
        public static string DisplayName {
            get {
                return SR.FileSystemResourceLookup.GetString("DisplayName");
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class FileSystemResourceLookup {
            
            public const string DefaultCatchallRelativeTargetFolder = "DefaultCatchallRelativeTargetFolder";
            
            public const string DefaultInboxRelativeTargetFolder = "DefaultInboxRelativeTargetFolder";
            
            public const string DefaultSentRelativeTargetFolder = "DefaultSentRelativeTargetFolder";

            public const string DisplayName = "DisplayName";
            
// Properties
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
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Connectors.FileSystemMultidrop.SR", typeof(SR).Assembly);

			// Fields
            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
