namespace RalviRio.Client.Home {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class SR {

        public static global::System.Globalization.CultureInfo Culture {
            get {
                return Keys.Culture;
            }
            set {
                Keys.Culture = value;
            }
        }

        public static string AutoUpdateCheck {
            get {
                return Keys.GetString(SR.Keys.AutoUpdateCheck);
            }
        }

        public static string AutoUpdateDownload {
            get {
                return Keys.GetString(SR.Keys.AutoUpdateDownload);
            }
        }

        public static string AutoUpdateNotAvailable {
            get {
                return Keys.GetString(SR.Keys.AutoUpdateNotAvailable);
            }
        }

        public static string BackupToFSDescription {
            get {
                return Keys.GetString(SR.Keys.BackupToFSDescription);
            }
        }

        public static string BurnBackupCDDVD {
            get {
                return Keys.GetString(SR.Keys.BurnBackupCDDVD);
            }
        }

        public static string FinishButtonText {
            get {
                return Keys.GetString(SR.Keys.FinishButtonText);
            }
        }

        public static string FinishMessageChangePassword {
            get {
                return Keys.GetString(SR.Keys.FinishMessageChangePassword);
            }
        }

        public static string FinishMessageNewPassword {
            get {
                return Keys.GetString(SR.Keys.FinishMessageNewPassword);
            }
        }

        public static string FinishMessageRemovePassword {
            get {
                return Keys.GetString(SR.Keys.FinishMessageRemovePassword);
            }
        }

        public static string InvalidPassword {
            get {
                return Keys.GetString(SR.Keys.InvalidPassword);
            }
        }

        public static string InvalidRecoveryKey {
            get {
                return Keys.GetString(SR.Keys.InvalidRecoveryKey);
            }
        }

        public static string NextButtonText {
            get {
                return Keys.GetString(SR.Keys.NextButtonText);
            }
        }

        public static string NextButtonTextFinish {
            get {
                return Keys.GetString(SR.Keys.NextButtonTextFinish);
            }
        }

        public static string NextButtonTextNext {
            get {
                return Keys.GetString(SR.Keys.NextButtonTextNext);
            }
        }

        public static string NextButtonTextOk {
            get {
                return Keys.GetString(SR.Keys.NextButtonTextOk);
            }
        }

        public static string OldPasswordEmpty {
            get {
                return Keys.GetString(SR.Keys.OldPasswordEmpty);
            }
        }

        public static string RecoveryKeyNotExported {
            get {
                return Keys.GetString(SR.Keys.RecoveryKeyNotExported);
            }
        }

        public static string RemoveProtectionQuery {
            get {
                return Keys.GetString(SR.Keys.RemoveProtectionQuery);
            }
        }

        public static string SaveRecoveryKey {
            get {
                return Keys.GetString(SR.Keys.SaveRecoveryKey);
            }
        }

        public static string TitleArchiveNotProtected {
            get {
                return Keys.GetString(SR.Keys.TitleArchiveNotProtected);
            }
        }

        public static string TitleArchiveProtected {
            get {
                return Keys.GetString(SR.Keys.TitleArchiveProtected);
            }
        }

        public static string TitleChangePassword {
            get {
                return Keys.GetString(SR.Keys.TitleChangePassword);
            }
        }

        public static string TitleRecoveryKey {
            get {
                return Keys.GetString(SR.Keys.TitleRecoveryKey);
            }
        }

        public static string TitleSetPassword {
            get {
                return Keys.GetString(SR.Keys.TitleSetPassword);
            }
        }

        public static string WizardTitleChangePassword {
            get {
                return Keys.GetString(SR.Keys.WizardTitleChangePassword);
            }
        }

        public static string WizardTitleNewPassword {
            get {
                return Keys.GetString(SR.Keys.WizardTitleNewPassword);
            }
        }

        public static string AutoUpdateAvailable(string fullAppName, string version) {
            return Keys.GetString(SR.Keys.AutoUpdateAvailable, new object[] {
                        fullAppName,
                        version});
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class Keys {

            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Client.Home.SR", typeof(SR).Assembly);
            private static global::System.Globalization.CultureInfo _culture = null;

            public const string AutoUpdateAvailable = "AutoUpdateAvailable";

            public const string AutoUpdateCheck = "AutoUpdateCheck";

            public const string AutoUpdateDownload = "AutoUpdateDownload";

            public const string AutoUpdateNotAvailable = "AutoUpdateNotAvailable";

            public const string BackupToFSDescription = "BackupToFSDescription";

            public const string BurnBackupCDDVD = "BurnBackupCDDVD";

            public const string FinishButtonText = "FinishButtonText";

            public const string FinishMessageChangePassword = "FinishMessageChangePassword";

            public const string FinishMessageNewPassword = "FinishMessageNewPassword";

            public const string FinishMessageRemovePassword = "FinishMessageRemovePassword";

            public const string InvalidPassword = "InvalidPassword";

            public const string InvalidRecoveryKey = "InvalidRecoveryKey";

            public const string NextButtonText = "NextButtonText";

            public const string NextButtonTextFinish = "NextButtonTextFinish";

            public const string NextButtonTextNext = "NextButtonTextNext";

            public const string NextButtonTextOk = "NextButtonTextOk";

            public const string OldPasswordEmpty = "OldPasswordEmpty";

            public const string RecoveryKeyNotExported = "RecoveryKeyNotExported";

            public const string RemoveProtectionQuery = "RemoveProtectionQuery";

            public const string SaveRecoveryKey = "SaveRecoveryKey";

            public const string TitleArchiveNotProtected = "TitleArchiveNotProtected";

            public const string TitleArchiveProtected = "TitleArchiveProtected";

            public const string TitleChangePassword = "TitleChangePassword";

            public const string TitleRecoveryKey = "TitleRecoveryKey";

            public const string TitleSetPassword = "TitleSetPassword";

            public const string WizardTitleChangePassword = "WizardTitleChangePassword";

            public const string WizardTitleNewPassword = "WizardTitleNewPassword";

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
