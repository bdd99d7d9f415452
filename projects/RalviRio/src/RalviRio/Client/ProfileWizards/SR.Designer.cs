namespace RalviRio.Client.ProfileWizards {
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der ResourcesSingleFileGenerator-Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ausgewählte RESX-Datei und führen Sie dann ResGen mit der
    // Option /str erneut aus, oder erstellen Sie Ihr Visual Studio-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    public class SR {
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return SR.Keys.Culture;
            }
            set {
                SR.Keys.Culture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die DefaultSentRelativeTargetFolder ähnelt.
        /// </summary>
        public static string DefaultSentRelativeTargetFolder {
            get {
                return SR.Keys.GetString("DefaultSentRelativeTargetFolder");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountDetectFailed ähnelt.
        /// </summary>
        public static string EmailAccountDetectFailed {
            get {
                return SR.Keys.GetString("EmailAccountDetectFailed");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountDetecting ähnelt.
        /// </summary>
        public static string EmailAccountDetecting {
            get {
                return SR.Keys.GetString("EmailAccountDetecting");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountPop3Warning ähnelt.
        /// </summary>
        public static string EmailAccountPop3Warning {
            get {
                return SR.Keys.GetString("EmailAccountPop3Warning");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountSelectServerType ähnelt.
        /// </summary>
        public static string EmailAccountSelectServerType {
            get {
                return SR.Keys.GetString("EmailAccountSelectServerType");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountTesting ähnelt.
        /// </summary>
        public static string EmailAccountTesting {
            get {
                return SR.Keys.GetString("EmailAccountTesting");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupArchiveFiles ähnelt.
        /// </summary>
        public static string GroupArchiveFiles {
            get {
                return SR.Keys.GetString("GroupArchiveFiles");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupArchiveMailUserAgents ähnelt.
        /// </summary>
        public static string GroupArchiveMailUserAgents {
            get {
                return SR.Keys.GetString("GroupArchiveMailUserAgents");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupArchiveServers ähnelt.
        /// </summary>
        public static string GroupArchiveServers {
            get {
                return SR.Keys.GetString("GroupArchiveServers");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupExportFiles ähnelt.
        /// </summary>
        public static string GroupExportFiles {
            get {
                return SR.Keys.GetString("GroupExportFiles");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupExportMailUserAgents ähnelt.
        /// </summary>
        public static string GroupExportMailUserAgents {
            get {
                return SR.Keys.GetString("GroupExportMailUserAgents");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die GroupExportServers ähnelt.
        /// </summary>
        public static string GroupExportServers {
            get {
                return SR.Keys.GetString("GroupExportServers");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WizardEmailFiles ähnelt.
        /// </summary>
        public static string WizardEmailFiles {
            get {
                return SR.Keys.GetString("WizardEmailFiles");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WizardGenericServer ähnelt.
        /// </summary>
        public static string WizardGenericServer {
            get {
                return SR.Keys.GetString("WizardGenericServer");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WizardOutlookPSTFile ähnelt.
        /// </summary>
        public static string WizardOutlookPSTFile {
            get {
                return SR.Keys.GetString("WizardOutlookPSTFile");
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountPleaseVisitUrl ähnelt.
        /// </summary>
        public static string EmailAccountPleaseVisitUrl(string url) {
            return SR.Keys.GetString("EmailAccountPleaseVisitUrl", new object[] {
                        url});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die EmailAccountTestFailed ähnelt.
        /// </summary>
        public static string EmailAccountTestFailed(string details) {
            return SR.Keys.GetString("EmailAccountTestFailed", new object[] {
                        details});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die ExchangeArchivingNeedsSmtpAddresses ähnelt.
        /// </summary>
        public static string ExchangeArchivingNeedsSmtpAddresses(string option) {
            return SR.Keys.GetString("ExchangeArchivingNeedsSmtpAddresses", new object[] {
                        option});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft365PublicFoldersDesc ähnelt.
        /// </summary>
        public static string Microsoft365PublicFoldersDesc(string environment) {
            return SR.Keys.GetString("Microsoft365PublicFoldersDesc", new object[] {
                        environment});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft365SingleArchiveMailboxDesc ähnelt.
        /// </summary>
        public static string Microsoft365SingleArchiveMailboxDesc(string environment) {
            return SR.Keys.GetString("Microsoft365SingleArchiveMailboxDesc", new object[] {
                        environment});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft365SingleMailboxDesc ähnelt.
        /// </summary>
        public static string Microsoft365SingleMailboxDesc(string environment) {
            return SR.Keys.GetString("Microsoft365SingleMailboxDesc", new object[] {
                        environment});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Microsoft365WizardTitle ähnelt.
        /// </summary>
        public static string Microsoft365WizardTitle(string environment) {
            return SR.Keys.GetString("Microsoft365WizardTitle", new object[] {
                        environment});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WizardGatewayMenuText ähnelt.
        /// </summary>
        public static string WizardGatewayMenuText(string gatewayName) {
            return SR.Keys.GetString("WizardGatewayMenuText", new object[] {
                        gatewayName});
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die WizardGatewayTitle ähnelt.
        /// </summary>
        public static string WizardGatewayTitle(string gatewayName) {
            return SR.Keys.GetString("WizardGatewayTitle", new object[] {
                        gatewayName});
        }
        
        /// <summary>
        ///   Eine Hilfsklasse zum typsicheren Nachschlagen von Ressourcen.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
        public class Keys {
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit DefaultSentRelativeTargetFolder.
            /// </summary>
            public const string DefaultSentRelativeTargetFolder = "DefaultSentRelativeTargetFolder";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountDetectFailed.
            /// </summary>
            public const string EmailAccountDetectFailed = "EmailAccountDetectFailed";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountDetecting.
            /// </summary>
            public const string EmailAccountDetecting = "EmailAccountDetecting";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountPleaseVisitUrl.
            /// </summary>
            public const string EmailAccountPleaseVisitUrl = "EmailAccountPleaseVisitUrl";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountPop3Warning.
            /// </summary>
            public const string EmailAccountPop3Warning = "EmailAccountPop3Warning";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountSelectServerType.
            /// </summary>
            public const string EmailAccountSelectServerType = "EmailAccountSelectServerType";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountTestFailed.
            /// </summary>
            public const string EmailAccountTestFailed = "EmailAccountTestFailed";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit EmailAccountTesting.
            /// </summary>
            public const string EmailAccountTesting = "EmailAccountTesting";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit ExchangeArchivingNeedsSmtpAddresses.
            /// </summary>
            public const string ExchangeArchivingNeedsSmtpAddresses = "ExchangeArchivingNeedsSmtpAddresses";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupArchiveFiles.
            /// </summary>
            public const string GroupArchiveFiles = "GroupArchiveFiles";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupArchiveMailUserAgents.
            /// </summary>
            public const string GroupArchiveMailUserAgents = "GroupArchiveMailUserAgents";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupArchiveServers.
            /// </summary>
            public const string GroupArchiveServers = "GroupArchiveServers";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupExportFiles.
            /// </summary>
            public const string GroupExportFiles = "GroupExportFiles";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupExportMailUserAgents.
            /// </summary>
            public const string GroupExportMailUserAgents = "GroupExportMailUserAgents";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit GroupExportServers.
            /// </summary>
            public const string GroupExportServers = "GroupExportServers";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit Microsoft365PublicFoldersDesc.
            /// </summary>
            public const string Microsoft365PublicFoldersDesc = "Microsoft365PublicFoldersDesc";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit Microsoft365SingleArchiveMailboxDesc.
            /// </summary>
            public const string Microsoft365SingleArchiveMailboxDesc = "Microsoft365SingleArchiveMailboxDesc";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit Microsoft365SingleMailboxDesc.
            /// </summary>
            public const string Microsoft365SingleMailboxDesc = "Microsoft365SingleMailboxDesc";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit Microsoft365WizardTitle.
            /// </summary>
            public const string Microsoft365WizardTitle = "Microsoft365WizardTitle";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit WizardEmailFiles.
            /// </summary>
            public const string WizardEmailFiles = "WizardEmailFiles";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit WizardGatewayMenuText.
            /// </summary>
            public const string WizardGatewayMenuText = "WizardGatewayMenuText";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit WizardGatewayTitle.
            /// </summary>
            public const string WizardGatewayTitle = "WizardGatewayTitle";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit WizardGenericServer.
            /// </summary>
            public const string WizardGenericServer = "WizardGenericServer";
            
            /// <summary>
            ///   Eine konstante Zeichenfolge mit WizardOutlookPSTFile.
            /// </summary>
            public const string WizardOutlookPSTFile = "WizardOutlookPSTFile";
            
            /// <summary>
            ///   Die verwendeten Ressourcen für komplexe Ressourcen abrufen.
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
            
            private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Client.ProfileWizards.SR", typeof(SR).Assembly);

            private static global::System.Globalization.CultureInfo _culture = null;
        }
    }
}
