/*
 * Gives typed access to the program's localized message strings, read from the embedded resource
 * RalviRio.Server.Config.SR through one shared ResourceManager. Each string property looks up its
 * own name in the culture set through Culture. While Culture is null, the lookup uses the current
 * UI culture.
 */
namespace RalviRio.Server.Config {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class SR {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal SR() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is made on the first access and kept for every later lookup.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RalviRio.Server.Config.SR", typeof(SR).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // This is null by default, so every lookup uses the thread's current UI culture,
                // with the resource manager's fallback to the neutral resources.
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Like every property below, this returns null if the resources hold no string by that
        /// name. This one is the error CheckPassphraseDialog shows for a wrong or empty passphrase.
        /// </summary>
        internal static string CheckPassphraseWrong {
            get {
                return ResourceManager.GetString("CheckPassphraseWrong", resourceCulture);
            }
        }
        
        /// <summary>
        /// The name is looked up again on each access, so a change of Culture takes effect on the
        /// next read.
        /// </summary>
        internal static string RecoveryError {
            get {
                return ResourceManager.GetString("RecoveryError", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseChangeNoChange {
            get {
                return ResourceManager.GetString("RecoveryPassphraseChangeNoChange", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseChangeNoKeyFile {
            get {
                return ResourceManager.GetString("RecoveryPassphraseChangeNoKeyFile", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseChangeSuccess {
            get {
                return ResourceManager.GetString("RecoveryPassphraseChangeSuccess", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseKindProductKey {
            get {
                return ResourceManager.GetString("RecoveryPassphraseKindProductKey", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseKindRandom {
            get {
                return ResourceManager.GetString("RecoveryPassphraseKindRandom", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseReallyReset {
            get {
                return ResourceManager.GetString("RecoveryPassphraseReallyReset", resourceCulture);
            }
        }
        
        internal static string RecoveryPassphraseResetSuccess {
            get {
                return ResourceManager.GetString("RecoveryPassphraseResetSuccess", resourceCulture);
            }
        }
        
        internal static string RecoverySuccess {
            get {
                return ResourceManager.GetString("RecoverySuccess", resourceCulture);
            }
        }
        
        internal static string SecurityPagePassphraseKindUnknown {
            get {
                return ResourceManager.GetString("SecurityPagePassphraseKindUnknown", resourceCulture);
            }
        }
    }
}
