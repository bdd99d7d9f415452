namespace RalviRio.Connectors.Gateway {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return SR.GatewayResourceLookup.Culture;
            }
            set {
                SR.GatewayResourceLookup.Culture = value;
            }
        }
        
        public static string DefaultCatchallRelativeTargetFolder {
            get {
                return SR.GatewayResourceLookup.GetString("DefaultCatchallRelativeTargetFolder");
            }
        }
        
        public static string DefaultSentRelativeTargetFolder {
            get {
                return SR.GatewayResourceLookup.GetString("DefaultSentRelativeTargetFolder");
            }
        }
        
        public static string WizardGatewayTitle(string gatewayName) {
            return SR.GatewayResourceLookup.GetString("WizardGatewayTitle", new object[] { gatewayName});
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class GatewayResourceLookup {
            
            public const string DefaultCatchallRelativeTargetFolder = "DefaultCatchallRelativeTargetFolder";
            
            public const string DefaultSentRelativeTargetFolder = "DefaultSentRelativeTargetFolder";
            
            public const string WizardGatewayTitle = "WizardGatewayTitle";
            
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
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Connectors.Gateway.SR", typeof(SR).Assembly);

			// Fields
            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
