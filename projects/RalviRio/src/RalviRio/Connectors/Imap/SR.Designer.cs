namespace RalviRio.Connectors.Imap {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return ImapResources.Culture;
            }
            set {
                ImapResources.Culture = value;
            }
        }
        
        public static string DisplayName {
            get {
                return ImapResources.GetString("DisplayName");
            }
        }
        
        public static string DisplayNameIceWarp {
            get {
                return ImapResources.GetString("DisplayNameIceWarp");
            }
        }
        
        public static string DisplayNameKerio {
            get {
                return ImapResources.GetString("DisplayNameKerio");
            }
        }
        
        public static string DisplayNameMDaemon {
            get {
                return ImapResources.GetString("DisplayNameMDaemon");
            }
        }

        public static string DisplayNameMulti {
            get {
                return ImapResources.GetString("DisplayNameMulti");
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ImapResources {
            public const string DisplayName = "DisplayName";
            public const string DisplayNameIceWarp = "DisplayNameIceWarp";
            public const string DisplayNameKerio = "DisplayNameKerio";
            public const string DisplayNameMDaemon = "DisplayNameMDaemon";
            public const string DisplayNameMulti = "DisplayNameMulti";

            public static global::System.Globalization.CultureInfo Culture {
                get {
                    return _culture;
                }
                set {
                    _culture = value;
                }
            }

            public static string GetString(string key) {
                return resourceManager.GetString(key, _culture);
            }

            public static string GetString(string key, object[] args) {
                return string.Format(resourceManager.GetString(key, _culture), args);
            }

            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Connectors.Imap.SR", typeof(SR).Assembly);

            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
