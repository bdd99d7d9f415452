namespace RalviRio.Client.AdminTools {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class SRTasks {
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return SRTasks.Keys.Culture;
            }
            set {
                SRTasks.Keys.Culture = value;
            }
        }
        
        public static string CopyCmdSucceeded {
            get {
                return SRTasks.Keys.GetString("CopyCmdSucceeded");
            }
        }
        
        public static string LastResultFailed {
            get {
                return SRTasks.Keys.GetString("LastResultFailed");
            }
        }
        
        public static string LastResultOK {
            get {
                return SRTasks.Keys.GetString("LastResultOK");
            }
        }
        
        public static string LastResultRunning {
            get {
                return SRTasks.Keys.GetString("LastResultRunning");
            }
        }
        
        public static string PasswordSecurityWarningForCommandLine {
            get {
                return SRTasks.Keys.GetString("PasswordSecurityWarningForCommandLine");
            }
        }
        
        public static string PasswordSecurityWarningForTask {
            get {
                return SRTasks.Keys.GetString("PasswordSecurityWarningForTask");
            }
        }
        
        public static string PwdDlgPassword {
            get {
                return SRTasks.Keys.GetString("PwdDlgPassword");
            }
        }
        
        public static string PwdDlgRepeatPassword {
            get {
                return SRTasks.Keys.GetString("PwdDlgRepeatPassword");
            }
        }
        
        public static string PwdDlgWindowsUser {
            get {
                return SRTasks.Keys.GetString("PwdDlgWindowsUser");
            }
        }
        
        public static string WindowsUserPrompt {
            get {
                return SRTasks.Keys.GetString("WindowsUserPrompt");
            }
        }

        public static string ConfirmDelete(string name) {
            return SRTasks.Keys.GetString("ConfirmDelete", new object[] {
                        name});
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class Keys {
            
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Client.AdminTools.SRTasks", typeof(SRTasks).Assembly);
            
            private static global::System.Globalization.CultureInfo _culture = null;
            
            public const string ConfirmDelete = "ConfirmDelete";
            
            public const string CopyCmdSucceeded = "CopyCmdSucceeded";
            
            public const string LastResultFailed = "LastResultFailed";
            
            public const string LastResultOK = "LastResultOK";
            
            public const string LastResultRunning = "LastResultRunning";
            
            public const string PasswordSecurityWarningForCommandLine = "PasswordSecurityWarningForCommandLine";
            
            public const string PasswordSecurityWarningForTask = "PasswordSecurityWarningForTask";
            
            public const string PwdDlgPassword = "PwdDlgPassword";
            
            public const string PwdDlgRepeatPassword = "PwdDlgRepeatPassword";
            
            public const string PwdDlgWindowsUser = "PwdDlgWindowsUser";
            
            public const string WindowsUserPrompt = "WindowsUserPrompt";
            
            /// <summary>
            ///   Overrides the current thread's CurrentUICulture property for all
            ///   resource lookups using this strongly typed resource class.
            /// </summary>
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
        }
    }
}
