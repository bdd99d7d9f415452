// ArchiveComplianceService.UsersAndProfiles.cs calls projects/RalviRioServer/src/AutoConfig.cs's autoconfigurators ThunderbirdAutoConfigurator and
// EwsAutoConfigurator: one class each, two names.
global using ThunderbirdAutoConfigurator = global::ThunderbirdAutoConfig;
global using EwsAutoConfigurator = global::EwsProfileFactory;
