/*
 * Builds the client's master navigation tree for the current user and answers where a well-known
 * page sits in it. SR supplies the localized captions: each SR member asks its nested Keys class,
 * which looks the resource up with one shared culture setting. The MasterTreeModel constructor
 * reads the current user, rights, product type and server audit settings, appends the top-level
 * nodes in display order, and registers well-known pages in a dictionary. Only after the whole
 * tree is built does it walk every top-level node to record each node's parent.
 * GetWellKnownPagePath then follows those parent links to produce a caption path from the root.
 */
using RalviRio.Common.Types;
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace RalviRio.Client.MasterTree
{
	/// <summary>
	/// Strongly typed access to the localized node captions; every member looks its string up again
	/// on each call, so a change to Culture affects all later reads.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	public class SR
	{

		/// <summary>
		///   Gets or sets the culture to use when performing resource lookups
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				// SR and Keys share the one static culture field held by Keys, so setting it
				// through either class has the same effect.
				return Keys.Culture;
			}
			set
			{
				Keys.Culture = value;
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeActiveSessions.
		/// </summary>
		public static string NodeActiveSessions
		{
			get
			{
				// No value is cached here; ResourceManager.GetString returns null when the
				// resource has no entry for this key.
				return Keys.GetString(Keys.NodeActiveSessions);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeAdminToolsFolder.
		/// </summary>
		public static string NodeAdminToolsFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeAdminToolsFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeArchive.
		/// </summary>
		public static string NodeArchive
		{
			get
			{
				return Keys.GetString(Keys.NodeArchive);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeArchiveManagement.
		/// </summary>
		public static string NodeArchiveManagement
		{
			get
			{
				return Keys.GetString(Keys.NodeArchiveManagement);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeAuditing.
		/// </summary>
		public static string NodeAuditing
		{
			get
			{
				return Keys.GetString(Keys.NodeAuditing);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeAuditLog.
		/// </summary>
		public static string NodeAuditLog
		{
			get
			{
				return Keys.GetString(Keys.NodeAuditLog);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeBackup.
		/// </summary>
		public static string NodeBackup
		{
			get
			{
				return Keys.GetString(Keys.NodeBackup);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeComplianceFolder.
		/// </summary>
		public static string NodeComplianceFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeComplianceFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeComplianceGeneral.
		/// </summary>
		public static string NodeComplianceGeneral
		{
			get
			{
				return Keys.GetString(Keys.NodeComplianceGeneral);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeDeployment.
		/// </summary>
		public static string NodeDeployment
		{
			get
			{
				return Keys.GetString(Keys.NodeDeployment);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeDirectoryServices.
		/// </summary>
		public static string NodeDirectoryServices
		{
			get
			{
				return Keys.GetString(Keys.NodeDirectoryServices);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeExportBackup.
		/// </summary>
		public static string NodeExportBackup
		{
			get
			{
				return Keys.GetString(Keys.NodeExportBackup);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeFullTextSearch.
		/// </summary>
		public static string NodeFullTextSearch
		{
			get
			{
				return Keys.GetString(Keys.NodeFullTextSearch);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeHomeGeneral.
		/// </summary>
		public static string NodeHomeGeneral
		{
			get
			{
				return Keys.GetString(Keys.NodeHomeGeneral);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeJobResults.
		/// </summary>
		public static string NodeJobResults
		{
			get
			{
				return Keys.GetString(Keys.NodeJobResults);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeJobs.
		/// </summary>
		public static string NodeJobs
		{
			get
			{
				return Keys.GetString(Keys.NodeJobs);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeLicenseManager.
		/// </summary>
		public static string NodeLicenseManager
		{
			get
			{
				return Keys.GetString(Keys.NodeLicenseManager);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeManagementShell.
		/// </summary>
		public static string NodeManagementShell
		{
			get
			{
				return Keys.GetString(Keys.NodeManagementShell);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeManagementShellFolder.
		/// </summary>
		public static string NodeManagementShellFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeManagementShellFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeMiscFolder.
		/// </summary>
		public static string NodeMiscFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeMiscFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeMyArchive.
		/// </summary>
		public static string NodeMyArchive
		{
			get
			{
				return Keys.GetString(Keys.NodeMyArchive);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeOtherArchives.
		/// </summary>
		public static string NodeOtherArchives
		{
			get
			{
				return Keys.GetString(Keys.NodeOtherArchives);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeOtherArchivesBlocked.
		/// </summary>
		public static string NodeOtherArchivesBlocked
		{
			get
			{
				return Keys.GetString(Keys.NodeOtherArchivesBlocked);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodePrivileges.
		/// </summary>
		public static string NodePrivileges
		{
			get
			{
				return Keys.GetString(Keys.NodePrivileges);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeProductUpdates.
		/// </summary>
		public static string NodeProductUpdates
		{
			get
			{
				return Keys.GetString(Keys.NodeProductUpdates);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeSearch.
		/// </summary>
		public static string NodeSearch
		{
			get
			{
				return Keys.GetString(Keys.NodeSearch);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeSearchResult.
		/// </summary>
		public static string NodeSearchResult
		{
			get
			{
				return Keys.GetString(Keys.NodeSearchResult);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeSmtpSettings.
		/// </summary>
		public static string NodeSmtpSettings
		{
			get
			{
				return Keys.GetString(Keys.NodeSmtpSettings);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeStartPage.
		/// </summary>
		public static string NodeStartPage
		{
			get
			{
				return Keys.GetString(Keys.NodeStartPage);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeStatistics.
		/// </summary>
		public static string NodeStatistics
		{
			get
			{
				return Keys.GetString(Keys.NodeStatistics);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeStorageFolder.
		/// </summary>
		public static string NodeStorageFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeStorageFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeStorageLocations.
		/// </summary>
		public static string NodeStorageLocations
		{
			get
			{
				return Keys.GetString(Keys.NodeStorageLocations);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeTasks.
		/// </summary>
		public static string NodeTasks
		{
			get
			{
				return Keys.GetString(Keys.NodeTasks);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeUsers.
		/// </summary>
		public static string NodeUsers
		{
			get
			{
				return Keys.GetString(Keys.NodeUsers);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeUsersAndPrivilegesFolder.
		/// </summary>
		public static string NodeUsersAndPrivilegesFolder
		{
			get
			{
				return Keys.GetString(Keys.NodeUsersAndPrivilegesFolder);
			}
		}

		/// <summary>
		///   Returns the cultured resource for NodeAbout.
		/// </summary>
		public static string NodeAbout(string appname)
		{
			// The resource text is a format string whose {0} receives appname; for example, if the
			// text were "About {0}" and appname "Suite", the caption would be "About Suite".
			return string.Format(Keys.GetString(Keys.NodeAbout), appname);
		}

		/// <summary>
		///   Returns the cultured resource for NodeArchiveOf.
		/// </summary>
		public static string NodeArchiveOf(string name)
		{
			// Inserts the folder name into the resource's {0} placeholder; the constructor uses
			// this as the caption of each archive listed under the other-archives folder.
			return string.Format(Keys.GetString(Keys.NodeArchiveOf), name);
		}

		/// <summary>
		///   Returns the cultured resource for NodeScheduledTasks.
		/// </summary>
		public static string NodeScheduledTasks(string machineName)
		{
			// Inserts machineName into the resource's {0} placeholder.
			return string.Format(Keys.GetString(Keys.NodeScheduledTasks), machineName);
		}

		/// <summary>
		/// Provides access to all cultured resource keys for "RalviRio.Client.MasterTree.SR"
		///</summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class Keys
		{
			/// <summary>
			/// Each constant's value equals its own name, and that name is the resource name looked
			/// up in the SR resource file.
			/// </summary>
			public const string NodeAbout = "NodeAbout";
			public const string NodeActiveSessions = "NodeActiveSessions";
			public const string NodeAdminToolsFolder = "NodeAdminToolsFolder";
			public const string NodeArchive = "NodeArchive";
			public const string NodeArchiveManagement = "NodeArchiveManagement";
			public const string NodeArchiveOf = "NodeArchiveOf";
			public const string NodeAuditing = "NodeAuditing";
			public const string NodeAuditLog = "NodeAuditLog";
			public const string NodeBackup = "NodeBackup";
			public const string NodeComplianceFolder = "NodeComplianceFolder";
			public const string NodeComplianceGeneral = "NodeComplianceGeneral";
			public const string NodeDeployment = "NodeDeployment";
			public const string NodeDirectoryServices = "NodeDirectoryServices";
			public const string NodeExportBackup = "NodeExportBackup";
			public const string NodeFullTextSearch = "NodeFullTextSearch";
			public const string NodeHomeGeneral = "NodeHomeGeneral";
			public const string NodeJobResults = "NodeJobResults";
			public const string NodeJobs = "NodeJobs";
			public const string NodeLicenseManager = "NodeLicenseManager";
			public const string NodeManagementShell = "NodeManagementShell";
			public const string NodeManagementShellFolder = "NodeManagementShellFolder";
			public const string NodeMiscFolder = "NodeMiscFolder";
			public const string NodeMyArchive = "NodeMyArchive";
			public const string NodeOtherArchives = "NodeOtherArchives";
			public const string NodeOtherArchivesBlocked = "NodeOtherArchivesBlocked";
			public const string NodePrivileges = "NodePrivileges";
			public const string NodeProductUpdates = "NodeProductUpdates";
			public const string NodeScheduledTasks = "NodeScheduledTasks";
			public const string NodeSearch = "NodeSearch";
			public const string NodeSearchResult = "NodeSearchResult";
			public const string NodeSmtpSettings = "NodeSmtpSettings";
			public const string NodeStartPage = "NodeStartPage";
			public const string NodeStatistics = "NodeStatistics";
			public const string NodeStorageFolder = "NodeStorageFolder";
			public const string NodeStorageLocations = "NodeStorageLocations";
			public const string NodeTasks = "NodeTasks";
			public const string NodeUsers = "NodeUsers";
			public const string NodeUsersAndPrivilegesFolder = "NodeUsersAndPrivilegesFolder";
			/// <summary>
			/// Created once when Keys is first used; it reads resources named
			/// "RalviRio.Client.MasterTree.SR" from the assembly that contains SR.
			/// </summary>
			private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Client.MasterTree.SR", typeof(SR).Assembly);
			/// <summary>
			/// Null by default, which makes ResourceManager use the thread's current UI culture for
			/// lookups.
			/// </summary>
			private static global::System.Globalization.CultureInfo _culture = null;

			/// <summary>
			///   Gets or sets the culture to use when performing resource lookups
			/// </summary>
			public static global::System.Globalization.CultureInfo Culture
			{
				get
				{
					return _culture;
				}
				set
				{
					_culture = value;
				}
			}

			/// <summary>
			///   Performs a culture aware string resource lookup
			/// </summary>
			public static string GetString(string key)
			{
				// Every SR property and formatting method comes through here, passing the shared
				// culture setting to the lookup.
				return resourceManager.GetString(key, _culture);
			}

			/// <summary>
			///   Performs a culture aware string resource lookup with args
			/// </summary>
			public static string GetString(string key, object[] args)
			{
				// args are passed straight to string.Format, so the resource text must contain
				// placeholders for them.
				return string.Format(resourceManager.GetString(key, _culture), args);
			}
		}
	}

	/// <summary>
	/// Holds the tree built at construction: the top-level node list, a lookup from well-known page
	/// to node, and a child-to-parent map that is used to build caption paths.
	/// </summary>
	public class MasterTreeModel : INodeInfoProvider
	{
		/// <summary>
		/// The tree is built once from the user and server state read here; nodes are appended to
		/// _nodes in the order they should appear.
		/// </summary>
		public MasterTreeModel()
		{
			string userName = ClientContext.Current.UserName;
			bool isAdmin = ClientContext.Current.UserInfo.IsAdmin;
			UserRights effectiveRights = ClientContext.Current.UserEffectiveRights;
			bool isServiceProviderEdition = (ClientContext.Current.ProductType == RalviRio.Common.Types.ProductType.ServiceProviderEdition);
			bool isCloudArchiveAdmin = (ClientContext.Current.UserInfo.IsCloudArchiveAdmin);

			{ // START PAGE
				// The start page is added unconditionally, so it is always the first top-level
				// node.
				Type pageType = typeof(StartPage);
				_nodes.Add(Register(WellKnownPage.StartPage, new PageNode(SR.NodeStartPage, MasterTreeImages.StartPageImageKey, pageType)));
			}

			// The archives offered in the tree are the child folders of this returned root node;
			// when it reports none, neither the own-archive node nor the other-archives folder is
			// created.
			RalviRio.Common.Types.FolderTreeNode otherArchives = ClientContext.Current.Intf.FolderGetChildFolders(null, 1, true);
			if (otherArchives.HasChildFolders)
			{

				// The children are copied into a new list, so sorting it by name, ignoring case
				// under the current culture, leaves the returned node unchanged and lists the
				// other archives alphabetically.
				List<RalviRio.Common.Types.FolderTreeNode> allArchives = new List<RalviRio.Common.Types.FolderTreeNode>(otherArchives.ChildFolders);
				allArchives.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));

				// Try to find own archive by name
				var myArchive = allArchives.Find(x => string.Compare(x.Name, userName, StringComparison.InvariantCultureIgnoreCase) == 0);

				// The user's own archive is the first folder whose name equals the user name,
				// ignoring case under the invariant culture; it becomes a separate top-level node
				// and is registered as MyArchiveRootFolder.
				if (myArchive != null)
				{
					var myArchiveNode = new FolderNode2(ClientContext.Current.Intf, myArchive, MasterTreeImages.FolderClosedImageKey);
					// Shows the fixed "my archive" caption instead of the folder's own name.
					myArchiveNode.OverrideText = SR.NodeMyArchive;
					_nodes.Add(myArchiveNode);
					Register(WellKnownPage.MyArchiveRootFolder, myArchiveNode);
				}

				// True only when at least one archive besides the user's own exists; for example,
				// own archive found with 3 archives gives a folder with 2 children, own archive
				// found with 1 archive gives no folder, and no own archive with 1 archive gives a
				// folder with 1 child.
				if ((myArchive != null && allArchives.Count > 1) || (myArchive == null && allArchives.Count > 0))
				{
					// Only admins can see the blocked state: it is set when the global property
					// "compliance.adminPreviewBlocked" equals "1" or the user is a cloud archive
					// admin, and it switches both the caption and the grayscale icon.
					bool isOtherArchivesBlocked = false;
					if (ClientContext.Current.UserInfo.IsAdmin)
					{
						isOtherArchivesBlocked =
							(ClientContext.Current.StoreGetGlobalProperty("compliance.adminPreviewBlocked") == "1") ||
							ClientContext.Current.UserInfo.IsCloudArchiveAdmin;
					}
					// A PageNode with a null page acts as a plain container folder for the
					// archives below it.
					var otherArchivesFolderNode = new PageNode(
						isOtherArchivesBlocked ? SR.NodeOtherArchivesBlocked : SR.NodeOtherArchives,
						isOtherArchivesBlocked ? MasterTreeImages.FolderClosedGrayscaleImageKey : MasterTreeImages.FolderClosedImageKey,
						null);
					foreach (RalviRio.Common.Types.FolderTreeNode folderTreeNode in allArchives)
					{
						// Reference comparison skips the own archive, which already has its own
						// top-level node.
						if (folderTreeNode != myArchive)
						{
							// Each child reuses the parent folder's image key, so blocked archives
							// also appear grayed.
							FolderNode2 otherArchive = new FolderNode2(
								ClientContext.Current.Intf,
								folderTreeNode,
								otherArchivesFolderNode.ImageKey);
							otherArchive.OverrideText = SR.NodeArchiveOf(folderTreeNode.Name);
							otherArchivesFolderNode.Children.Add(otherArchive);
						}
					}
					_nodes.Add(otherArchivesFolderNode);
				}

			}

			// Cloud archive admins get no search node; other users get the search page, a results
			// node keyed with a null search folder, and one child for each saved search folder.
			if (!isCloudArchiveAdmin)
			{
				PageNode searchNode = (PageNode)Register(WellKnownPage.Search, new PageNode(SR.NodeSearch, MasterTreeImages.SearchImageKey, typeof(ExtendedSearch)));
				searchNode.Children.Add(Register(WellKnownPage.SearchResult, new PageNode(SR.NodeSearchResult, MasterTreeImages.SearchImageKey, new SearchFolderKey(null))));
				foreach (SearchFolderKey key in SearchFolderManager.EnumSearchFolders())
				{
					searchNode.Children.Add(new PageNode(key.Name, MasterTreeImages.SearchImageKey, key));
				}
				_nodes.Add(searchNode);
			}

			// Bitwise test: either the Import or the ModifyImportProfiles right is enough to show
			// the profiles page in import mode ('I').
			if ((effectiveRights & (UserRights.Import | UserRights.ModifyImportProfiles)) != 0)
			{
				PageNode archiveNode = (PageNode)Register(WellKnownPage.Archive, new PageNode(SR.NodeArchive, MasterTreeImages.ImportImageKey, new PageInfo(typeof(RalviRio.Client.AdminTools.PageProfiles), 'I')));
				_nodes.Add(archiveNode);
			}

			// The same profiles page opens in export mode ('E'), and the node is hidden from cloud
			// archive admins even when they have the rights.
			if (!isCloudArchiveAdmin && (effectiveRights & (UserRights.Export | UserRights.ModifyExportProfiles)) != 0)
			{
				PageNode exportBackupNode = (PageNode)Register(WellKnownPage.ExportBackup, new PageNode(SR.NodeExportBackup, MasterTreeImages.ExportImageKey, new PageInfo(typeof(RalviRio.Client.AdminTools.PageProfiles), 'E')));
				_nodes.Add(exportBackupNode);
			}

			// Any one of the four import or export rights shows the task results page, which is
			// opened for profile results.
			if ((effectiveRights & (UserRights.Import | UserRights.ModifyImportProfiles | UserRights.Export | UserRights.ModifyExportProfiles)) != 0)
			{
				// WorkerResults
				_nodes.Add(Register(WellKnownPage.WorkerResults, new PageNode(SR.NodeTasks, MasterTreeImages.JobOrWorkerResultsImageKey, new PageInfo(typeof(RalviRio.Client.AdminTools.PageWorkerResults), RalviRio.Client.AdminTools.PageWorkerResults.ResultType.Profiles))));
			}

			// The Home edition gets only the general and about pages at top level, with no admin
			// tools folder even when the user is an admin.
			if (ProductInfo.ProductType == RalviRio.Common.Types.ProductType.Home)
			{

				{ // GENERAL
					Type userPageType = typeof(RalviRio.Client.AdminTools.PageHomeGeneral);
					_nodes.Add(Register(WellKnownPage.HomeGeneral, new PageNode(SR.NodeHomeGeneral, MasterTreeImages.PreferencesImageKey, userPageType)));
				}

				{ // ABOUT
					Type userPageType = typeof(RalviRio.Client.AdminTools.PageAbout);
					_nodes.Add(Register(WellKnownPage.About, new PageNode(SR.NodeAbout(ProductInfo.GetFullAppName(false)), MasterTreeImages.AboutImageKey, userPageType)));
				}

			}
			else if (isAdmin)
			{

				// The admin tools folder collects its subfolders first and is appended to _nodes
				// only at the end of this branch, so it appears below all nodes added before it.
				PageNode adminTools = (PageNode)Register(WellKnownPage.AdminToolsRootFolder, new PageNode(SR.NodeAdminToolsFolder, MasterTreeImages.PreferencesImageKey, null));

				// USERS & PRIVILEGES
				{
					// The array initializer runs each Register call while building the array, so
					// the child pages are registered, but the containing folder itself is not.
					PageNode usersPrivilegesFolderNode = new PageNode(SR.NodeUsersAndPrivilegesFolder, MasterTreeImages.FolderClosedImageKey, null, new ITreeNodeInfo[] {
						Register(WellKnownPage.Users, new PageNode(SR.NodeUsers, MasterTreeImages.UsersImageKey, typeof(RalviRio.Client.AdminTools.PageUsers))),
						Register(WellKnownPage.DirectoryServices, new PageNode(SR.NodeDirectoryServices, MasterTreeImages.DirectoryServicesImageKey, typeof(RalviRio.Client.AdminTools.PageDirectoryServices))),
						Register(WellKnownPage.Privileges, new PageNode(SR.NodePrivileges, MasterTreeImages.PrivilegesImageKey, typeof(RalviRio.Client.AdminTools.PagePrivileges))),
						Register(WellKnownPage.ArchiveManagement, new PageNode(SR.NodeArchiveManagement, MasterTreeImages.ArchiveManagementImageKey, typeof(RalviRio.Client.AdminTools.PageArchives))),
					});
					adminTools.Children.Add(usersPrivilegesFolderNode);
				}

				// COMPLIANCE
				{
					List<ITreeNodeInfo> complianceFolderChildren = new List<ITreeNodeInfo>();

					{ // GENERAL
						Type userPageType = typeof(RalviRio.Client.AdminTools.PageComplianceGeneral);
						complianceFolderChildren.Add(Register(WellKnownPage.ComplianceGeneral, new PageNode(SR.NodeComplianceGeneral, MasterTreeImages.ComplianceGeneralImageKey, userPageType)));
					}

					// The auditing page is offered when FlagsHelper.In accepts the server's audit
					// log type against EventLog and FileSystem.
					if (FlagsHelper.In<LogDestination>(ClientContext.Current.ServerEnvironmentInfo.AuditLogType, LogDestination.EventLog, LogDestination.FileSystem))
					{ // AUDITING
						Type userPageType = typeof(RalviRio.Client.AdminTools.PageAuditing);
						complianceFolderChildren.Add(Register(WellKnownPage.Auditing, new PageNode(SR.NodeAuditing, MasterTreeImages.AuditingImageKey, userPageType)));
					}

					// The audit log page needs an exact match with FileSystem.
					if (ClientContext.Current.ServerEnvironmentInfo.AuditLogType == LogDestination.FileSystem)
					{ // AUDIT LOG
						Type userPageType = typeof(RalviRio.Client.AdminTools.PageAuditLog);
						complianceFolderChildren.Add(Register(WellKnownPage.AuditLog, new PageNode(SR.NodeAuditLog, MasterTreeImages.AuditLogImageKey, userPageType)));
					}

					adminTools.Children.Add(new PageNode(SR.NodeComplianceFolder, MasterTreeImages.FolderClosedImageKey, null, complianceFolderChildren));

				}

				// The service provider edition gets no storage folder, and its miscellaneous
				// folder has no license manager or product updates page.
				if (isServiceProviderEdition)
				{

					// MANAGEMENT SHELL
					adminTools.Children.Add(new PageNode(SR.NodeManagementShellFolder, MasterTreeImages.FolderClosedImageKey, null, new ITreeNodeInfo[] {
						Register(WellKnownPage.ManagementShell, new PageNode(SR.NodeManagementShell, MasterTreeImages.ManagementShellImageKey, typeof(RalviRio.Client.AdminTools.PageManagementShell))),
						Register(WellKnownPage.Jobs, new PageNode(SR.NodeJobs, MasterTreeImages.JobsImageKey, typeof(RalviRio.Client.AdminTools.PageJobs))),
						Register(WellKnownPage.JobResults, new PageNode(SR.NodeJobResults, MasterTreeImages.JobOrWorkerResultsImageKey, new PageInfo(typeof(RalviRio.Client.AdminTools.PageWorkerResults), RalviRio.Client.AdminTools.PageWorkerResults.ResultType.Job)))
					}));

					// MISCELLANEOUS
					{
						adminTools.Children.Add(new PageNode(SR.NodeMiscFolder, MasterTreeImages.FolderClosedImageKey, null, new ITreeNodeInfo[] {
							Register(WellKnownPage.SmtpSettings, new PageNode(SR.NodeSmtpSettings, MasterTreeImages.SmtpImageKey, typeof(RalviRio.Client.AdminTools.PageSmtpSettings))),
							Register(WellKnownPage.ActiveSessions, new PageNode(SR.NodeActiveSessions, MasterTreeImages.SessionsImageKey, typeof(RalviRio.Client.AdminTools.PageActiveSessions))),
							Register(WellKnownPage.Deployment, new PageNode(SR.NodeDeployment, MasterTreeImages.DeploymentImageKey, typeof(RalviRio.Client.AdminTools.PageDeployment))),
							Register(WellKnownPage.About, new PageNode(SR.NodeAbout(ProductInfo.GetFullAppName(false)), MasterTreeImages.AboutImageKey, typeof(RalviRio.Client.AdminTools.PageAbout)))
						}));
					}

				}
				else
				{

					// STORAGE
					{
						// Storage locations and full-text search are offered only outside the
						// service provider edition.
						adminTools.Children.Add(
							new PageNode(
								SR.NodeStorageFolder,
								MasterTreeImages.FolderClosedImageKey,
								null,
								new ITreeNodeInfo[]
								{
										Register(WellKnownPage.StorageLocations, new PageNode(SR.NodeStorageLocations, MasterTreeImages.StorageLocationsImageKey, typeof(RalviRio.Client.AdminTools.PageStorageLocations))),
										Register(WellKnownPage.FullTextSearch, new PageNode(SR.NodeFullTextSearch, MasterTreeImages.FullTextSearchImageKey, typeof(RalviRio.Client.AdminTools.PageFullTextSearch)))
								})
							);
					}

					// MANAGEMENT SHELL
					adminTools.Children.Add(new PageNode(SR.NodeManagementShellFolder, MasterTreeImages.FolderClosedImageKey, null, new ITreeNodeInfo[] {
						Register(WellKnownPage.ManagementShell, new PageNode(SR.NodeManagementShell, MasterTreeImages.ManagementShellImageKey, typeof(RalviRio.Client.AdminTools.PageManagementShell))),
						Register(WellKnownPage.Jobs, new PageNode(SR.NodeJobs, MasterTreeImages.JobsImageKey, typeof(RalviRio.Client.AdminTools.PageJobs))),
						Register(WellKnownPage.JobResults, new PageNode(SR.NodeJobResults, MasterTreeImages.JobOrWorkerResultsImageKey, new PageInfo(typeof(RalviRio.Client.AdminTools.PageWorkerResults), RalviRio.Client.AdminTools.PageWorkerResults.ResultType.Job)))
					}));



					// MISCELLANEOUS
					{
						adminTools.Children.Add(new PageNode(SR.NodeMiscFolder, MasterTreeImages.FolderClosedImageKey, null, new ITreeNodeInfo[] {
							Register(WellKnownPage.LicenseManager, new PageNode(SR.NodeLicenseManager, MasterTreeImages.LicenseManagerImageKey, typeof(RalviRio.Client.AdminTools.PageLicenseManager))),
							Register(WellKnownPage.SmtpSettings, new PageNode(SR.NodeSmtpSettings, MasterTreeImages.SmtpImageKey, typeof(RalviRio.Client.AdminTools.PageSmtpSettings))),
							Register(WellKnownPage.ActiveSessions, new PageNode(SR.NodeActiveSessions, MasterTreeImages.SessionsImageKey, typeof(RalviRio.Client.AdminTools.PageActiveSessions))),
							Register(WellKnownPage.ProductUpdates, new PageNode(SR.NodeProductUpdates, MasterTreeImages.ProductUpdatesImageKey, typeof(RalviRio.Client.AdminTools.PageProductUpdates))),
							Register(WellKnownPage.About, new PageNode(SR.NodeAbout(ProductInfo.GetFullAppName(false)), MasterTreeImages.AboutImageKey, typeof(RalviRio.Client.AdminTools.PageAbout)))
						}));
					}
				}

				// Other admin branches fill only adminTools.Children; this one line makes the
				// whole admin subtree visible.
				_nodes.Add(adminTools);

			}
			else
			{
				// ABOUT
				{
					Type userPageType = typeof(RalviRio.Client.AdminTools.PageAbout);
					// Each edition path registers About exactly once, since the three branches are
					// mutually exclusive.
					_nodes.Add(Register(WellKnownPage.About, new PageNode(SR.NodeAbout(ProductInfo.GetFullAppName(false)), MasterTreeImages.AboutImageKey, userPageType)));
				}
			}

			// Parent links are recorded only now that the whole tree exists; top-level nodes get a
			// null parent, and that null ends the walk in GetWellKnownPagePath.
			foreach (ITreeNodeInfo node in _nodes)
			{
				InternalSetParentNodeOfLoadedChildren(node, null);
			}

		}

		/// <summary>
		/// Recursive walk that stores each node's parent; it descends only into children that are
		/// already loaded, so nodes whose children load later add only themselves.
		/// </summary>
		private void InternalSetParentNodeOfLoadedChildren(ITreeNodeInfo node, ITreeNodeInfo parentNode)
		{
			// The indexer assignment overwrites, so a node reached twice keeps the parent from the
			// last visit.
			_parentNodes[node] = parentNode;
			if (node.HasChildren && node.ChildrenLoaded)
			{
				foreach (ITreeNodeInfo childNode in node.Children)
				{
					InternalSetParentNodeOfLoadedChildren(childNode, node);
				}
			}
		}

		/// <summary>
		/// Dictionary.Add throws when a key already exists, so each WellKnownPage may be registered
		/// on only one path through the constructor; the node is returned so the call can be nested
		/// inside node and array construction.
		/// </summary>
		private ITreeNodeInfo Register(WellKnownPage wellKnownPage, ITreeNodeInfo node)
		{
			_wellKnownPageDict.Add(wellKnownPage, node);
			return node;
		}

		/// <summary>
		/// Top-level nodes only; deeper nodes are reached through each node's Children.
		/// </summary>
		private List<ITreeNodeInfo> _nodes = new List<ITreeNodeInfo>();
		private Dictionary<WellKnownPage, ITreeNodeInfo> _wellKnownPageDict = new Dictionary<WellKnownPage, ITreeNodeInfo>();
		/// <summary>
		/// Maps each node to its parent, with null for top-level nodes; it is filled only by
		/// InternalSetParentNodeOfLoadedChildren.
		/// </summary>
		private Dictionary<ITreeNodeInfo, ITreeNodeInfo> _parentNodes = new Dictionary<ITreeNodeInfo, ITreeNodeInfo>();

		public IEnumerable<ITreeNodeInfo> NodeInfos
		{
			get
			{
				// The internal list itself is returned, not a copy.
				return _nodes;
			}
		}

		/// <summary>
		/// Returns null for a page that was never registered; otherwise returns the captions from
		/// the root down, for example [admin tools folder, users and privileges folder, users] for
		/// Users.
		/// </summary>
		public string[] GetWellKnownPagePath(WellKnownPage page)
		{
			ITreeNodeInfo nodeItem;
			if (!_wellKnownPageDict.TryGetValue(page, out nodeItem))
			{
				return null;
			}
			List<string> result = new List<string>();
			while (nodeItem != null)
			{
				result.Add(nodeItem.Text);
				// When the node has no entry, TryGetValue sets nodeItem to null, which also ends
				// the loop; a top-level node's stored null ends it the same way.
				_parentNodes.TryGetValue(nodeItem, out nodeItem);
			}
			// The loop collected captions from the leaf upward, so reversing puts the root first.
			result.Reverse();
			return result.ToArray();
		}

	}

}
