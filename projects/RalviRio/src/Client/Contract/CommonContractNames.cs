// Contract types of the client's IRalviRioApi that stand in Common under their own namespaces.
// The client's AuthenticationSessionState is the sign-in state object (Common's AuthenticationSessionState3, what the
// server's AuthenticationSessionGetState returns); its State enum is the one the client calls OpenIdStatus.
global using AuthenticationSessionState = global::AuthenticationSessionState3;
global using OpenIdStatus = RalviRio.Common.Communication.AuthenticationSessionState;
global using RecoveryKey = RalviRio.Common.Security.RecoveryKey;
global using FileGroupCollection = global::FileGroupList;
global using RetentionPolicyCollection = global::RetentionPolicies;
