// The export's signing certificate is a credential whose settings hold a certificate (Common's CredentialSettings);
// the export profiles call them CredentialSettings2.
global using CredentialSettings2 = RalviRio.Common.Types.CredentialSettings;
