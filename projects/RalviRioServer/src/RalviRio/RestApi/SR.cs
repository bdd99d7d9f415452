namespace RalviRio.RestApi {
    using System.CodeDom.Compiler;
    using System.Globalization;
    using System.Resources;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal sealed class SR {
        
        public SR() {
        }
        
        public static CultureInfo Culture {
            get {
                return ResourceStore.Culture;
            }
            set {
                ResourceStore.Culture = value;
            }
        }
        
        public static string ActionNotSupported(string action) {
            return ResourceStore.GetString("ActionNotSupported", new object[] { action });
        }
        
        public static string AttachmentType {
            get {
                return ResourceStore.GetString("AttachmentType");
            }
        }
        
        public static string AuthenticationFailed {
            get {
                return ResourceStore.GetString("AuthenticationFailed");
            }
        }
        
        public static string BodyEmpty {
            get {
                return ResourceStore.GetString("BodyEmpty");
            }
        }
        
        public static string BodyInvalid {
            get {
                return ResourceStore.GetString("BodyInvalid");
            }
        }
        
        public static string DownloadIdInvalid {
            get {
                return ResourceStore.GetString("DownloadIdInvalid");
            }
        }
        
        public static string InvalidParameterCombination(string parameters) {
            return ResourceStore.GetString("InvalidParameterCombination", new object[] { parameters });
        }
        
        public static string InvalidParameterValue2Options(string parameter, string value1, string value2) {
            return ResourceStore.GetString("InvalidParameterValue2Options", new object[] { parameter, value1, value2 });
        }
        
        public static string InvalidParameterValue3Options(string parameter, string value1, string value2, string value3) {
            return ResourceStore.GetString("InvalidParameterValue3Options", new object[] { parameter, value1, value2, value3 });
        }
        
        public static string InvalidRequiredParameterValue(string parameter, string value1, string value2) {
            return ResourceStore.GetString("InvalidRequiredParameterValue", new object[] { parameter, value1, value2 });
        }
        
        public static string InvalidSortCriteriaValue(string value) {
            return ResourceStore.GetString("InvalidSortCriteriaValue", new object[] { value });
        }
        
        public static string InvalidLoginCredentials {
            get {
                return ResourceStore.GetString("InvalidLoginCredentials");
            }
        }
        
        public static string MfaCodeInvalid {
            get {
                return ResourceStore.GetString("MfaCodeInvalid");
            }
        }
        
        public static string ModelValidationFailed {
            get {
                return ResourceStore.GetString("ModelValidationFailed");
            }
        }
        
        public static string RedirectInvalidUrlOrToken {
            get {
                return ResourceStore.GetString("RedirectInvalidUrlOrToken");
            }
        }
        
        public static string RequestNotAuthorized {
            get {
                return ResourceStore.GetString("RequestNotAuthorized");
            }
        }
        
        public static string TokenLifeTimeLowerBoundError(int tokenLifetime) {
            return ResourceStore.GetString("TokenLifeTimeLowerBoundError", new object[] { tokenLifetime });
        }
        
        public static string TokenLifeTimeUpperBoundError(int tokenLifetime) {
            return ResourceStore.GetString("TokenLifeTimeUpperBoundError", new object[] { tokenLifetime });
        }
        
        [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class ResourceStore {
            
            public const string ActionNotSupported = "ActionNotSupported";
            public const string AttachmentType = "AttachmentType";
            public const string AuthenticationFailed = "AuthenticationFailed";
            public const string BodyEmpty = "BodyEmpty";
            public const string BodyInvalid = "BodyInvalid";
            public const string DownloadIdInvalid = "DownloadIdInvalid";
            public const string InvalidLoginCredentials = "InvalidLoginCredentials";
            public const string InvalidParameterCombination = "InvalidParameterCombination";
            public const string InvalidParameterValue2Options = "InvalidParameterValue2Options";
            public const string InvalidParameterValue3Options = "InvalidParameterValue3Options";
            public const string InvalidRequiredParameterValue = "InvalidRequiredParameterValue";
            public const string InvalidSortCriteriaValue = "InvalidSortCriteriaValue";
            public const string MfaCodeInvalid = "MfaCodeInvalid";
            public const string ModelValidationFailed = "ModelValidationFailed";
            public const string RedirectInvalidUrlOrToken = "RedirectInvalidUrlOrToken";
            public const string RequestNotAuthorized = "RequestNotAuthorized";
            public const string TokenLifeTimeLowerBoundError = "TokenLifeTimeLowerBoundError";
            public const string TokenLifeTimeUpperBoundError = "TokenLifeTimeUpperBoundError";
            
            private static ResourceManager resourceManager = new ResourceManager("RalviRio.RestApi.SR", typeof(SR).Assembly);
            
            private static CultureInfo _culture = null;
            
            public ResourceStore() {
            }
            
            public static CultureInfo Culture {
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
        }
    }
}
