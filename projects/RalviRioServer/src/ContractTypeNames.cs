// Contract data types the server shares with the client live in RalviRio.Common.Types (Common); the server's global-namespace files name them unqualified.
global using ArchiveJob = RalviRio.Common.Types.ArchiveJob;
global using ArchivedMessageResult = RalviRio.Common.Types.ArchivedMessageResult;
global using FolderStatistics = RalviRio.Common.Types.FolderStatistics;
global using FolderStatItem = RalviRio.Common.Types.FolderStatItem;
global using MessageArchiveInfo = RalviRio.Common.Types.MessageArchiveInfo;
global using DirectoryGroup = RalviRio.Common.Types.DirectoryGroupInfo;
global using PassphraseDescription = RalviRio.Common.Types.PassphraseDescription;
global using AuditEventRecord = RalviRio.Common.Types.AuditEvent;
global using RecoveryKey = RalviRio.Common.Security.RecoveryKey;
global using FolderTreeNode = RalviRio.Common.Types.FolderTreeNode;
global using UserRights2 = RalviRio.Common.Types.UserRights;
// The licence as the management API and the status report read it (LicenseInfo) is MSLicenseV3 (Common).
global using LicenseInfo = RalviRio.Common.MSLicenseV3;
// The stored profile record is ProfileInfo (Common, the client's name); the server's files call it Profile2.
global using Profile2 = global::ProfileInfo;
