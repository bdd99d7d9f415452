// Classes 002 uses under its own names that stand in Common under the names 001 gives them.
global using MessageHeader = RalviRio.Common.Mime.Header;
global using ServerSideExecution2 = ProfileExecutionSettings;
global using MaintenanceTimeWindow = MaintenanceWindows;
global using ConnectorResources = RalviRio.Connectors.ConnectorResources;
global using SignatureHelper = SerializationHelper;
global using TerminalCompletionMessage = TerminalEndMessage;
global using MessageReporter = MessageDisplay;
global using LicenseInfo = RalviRio.Common.MSLicenseV3;
global using FolderNode = global::FolderTree;
global using SentItemsMode = FolderPurpose;
global using FileOpener = FileOperations;
global using HelpRequester = HelpService;
global using StoragePathBuilder = FileGroupPaths;
global using DateIntervalFormatter = DateCalculator;
global using LogDestination = RalviRio.Common.Types.AuditLogType;
global using PathHelper = FileNameHelper;
global using TerminalProgressMessage = ProgressTerminalMessage;
