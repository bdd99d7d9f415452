// Other names the server's files give classes (one class each; these names point at it).
// The directory-service readers (GoogleWorkspaceDirectory, AzureADClient, Office365DirectoryReader) name the
// directory services' string resources StringResources.
global using StringResources = global::RalviRio.Storage.DirectoryServices.SR;
// The MDaemon adapter's INI property is the common library's IniFileProperty.
global using IniProperty = global::RalviRio.Common.IO.IniFileProperty;
// The Kerio Admin API client's names for the product information and the outside-certificate check.
global using AppInfo = global::ProductInfo;
global using CertificateValidation = global::CertificateHelper;
// The server's name for the named arguments of a command line (a job's action, the recovery tool's arguments).
global using ApiCallArguments = global::CommandArguments;
