namespace RalviRio.LetsEncrypt {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // この厳密に型指定されたクラスは、ResGen または Visual Studio などのツールを使用して
    // StronglyTypedResourceBuilder クラスによって自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションを指定して
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return ResourceStrings.Culture;
            }
            set {
                ResourceStrings.Culture = value;
            }
        }
        
        public static string ProgressCreatingChallenges {
            get {
                return ResourceStrings.GetString("ProgressCreatingChallenges");
            }
        }
        
        public static string ProgressInitiatingValidation {
            get {
                return ResourceStrings.GetString("ProgressInitiatingValidation");
            }
        }
        
        public static string ProgressRequestingCertificate {
            get {
                return ResourceStrings.GetString("ProgressRequestingCertificate");
            }
        }
        
        public static string ProgressValidationSucceeded {
            get {
                return ResourceStrings.GetString("ProgressValidationSucceeded");
            }
        }
        
        public static string ProgressWaitingForValidation {
            get {
                return ResourceStrings.GetString("ProgressWaitingForValidation");
            }
        }
        
        public static string ProgressCreatingNewAccount(string environment) {
            return ResourceStrings.GetString("ProgressCreatingNewAccount", new object[] {
                        environment});
        }
        
        public static string ProgressErrorOccurred(string errorMessage) {
            return ResourceStrings.GetString("ProgressErrorOccurred", new object[] {
                        errorMessage});
        }
        
        public static string ProgressInitializeEnrollment(string domainNames) {
            return ResourceStrings.GetString("ProgressInitializeEnrollment", new object[] {
                        domainNames});
        }
        
        public static string ProgressSigningIn(string environment) {
            return ResourceStrings.GetString("ProgressSigningIn", new object[] {
                        environment});
        }
        
        public static string ProgressStartingValidationServer(int port) {
            return ResourceStrings.GetString("ProgressStartingValidationServer", new object[] {
                        port});
        }
        
        public static string ProgressValidationFailed(string location, string errorCode, string errorType, string details) {
            return ResourceStrings.GetString("ProgressValidationFailed", new object[] {
                        location,
                        errorCode,
                        errorType,
                        details});
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ResourceStrings {
            
            public const string ProgressCreatingChallenges = "ProgressCreatingChallenges";
            
            public const string ProgressCreatingNewAccount = "ProgressCreatingNewAccount";
            
            public const string ProgressErrorOccurred = "ProgressErrorOccurred";
            
            public const string ProgressInitializeEnrollment = "ProgressInitializeEnrollment";
            
            public const string ProgressInitiatingValidation = "ProgressInitiatingValidation";
            
            public const string ProgressRequestingCertificate = "ProgressRequestingCertificate";
            
            public const string ProgressSigningIn = "ProgressSigningIn";
            
            public const string ProgressStartingValidationServer = "ProgressStartingValidationServer";
            
            public const string ProgressValidationFailed = "ProgressValidationFailed";
            
            public const string ProgressValidationSucceeded = "ProgressValidationSucceeded";
            
            public const string ProgressWaitingForValidation = "ProgressWaitingForValidation";
            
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
            
            public static string GetString(string key, params object[] args) {
                return string.Format(resourceManager.GetString(key, _culture), args);
            }

            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.LetsEncrypt.SR", typeof(SR).Assembly);

            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
