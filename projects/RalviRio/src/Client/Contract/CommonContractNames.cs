// Contract types of 002's IRalviRioApi that stand in Common under their own namespaces (001's files).
global using AuthenticationSessionState = RalviRio.Common.Communication.AuthenticationSessionState;
global using RecoveryKey = RalviRio.Common.Security.RecoveryKey;
global using FileGroupCollection = global::FileGroupList;
global using RetentionPolicyCollection = global::RetentionPolicies;
