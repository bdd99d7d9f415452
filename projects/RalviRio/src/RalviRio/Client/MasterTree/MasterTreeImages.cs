/*
 * Builds the image list for the master tree and gives each image a string key, which tree nodes
 * use to choose their icons, as MasterTreeModel does with these constants. The position of each
 * icon in the call to CreateImageList must match the index given to its key in the SetKeyName
 * calls. Adding an icon therefore needs three changes that agree: a new argument, a new SetKeyName
 * call with its position, and a key constant.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;

namespace RalviRio.Client.MasterTree
{
	public static class MasterTreeImages
	{

		public static ImageList CreateMasterTreeImageList()
		{

			// 29 icons are passed, filling positions 0 through 28 in argument order; the
			// SetKeyName calls below depend on this order.
			ImageList imglst = ImageListFactory.CreateImageList(
				16,
				new Padding(0),
				RalviRio.Resources.Icons.DirectorySync16,
				RalviRio.Resources.Icons.Software16,
				RalviRio.Resources.Icons.Schedule16,
				RalviRio.Resources.Icons.Certificate16,
				RalviRio.Resources.Icons.ChartPie16,
				RalviRio.Resources.Icons.CodesOfLaw16,
				RalviRio.Resources.Icons.ConsoleNetwork16,
				RalviRio.Resources.Icons.DataCopy16,
				RalviRio.Resources.Icons.DataScroll16,
				RalviRio.Resources.Icons.DateTime16,
				RalviRio.Resources.Icons.RebuildIndex16,
				RalviRio.Resources.Icons.Export16,
				RalviRio.Resources.Icons.FolderClosed16,
				RalviRio.Resources.Icons.FolderClosedGray16,
				RalviRio.Resources.Icons.Home16,
				RalviRio.Resources.Icons.Import16,
				RalviRio.Resources.Icons.Info16,
				RalviRio.Resources.Icons.Key16,
				RalviRio.Resources.Icons.Connection16,
				RalviRio.Resources.Icons.Preferences16,
				RalviRio.Resources.Icons.ServerMail16,
				RalviRio.Resources.Icons.TableInfo16,
				RalviRio.Resources.Icons.User16,
				RalviRio.Resources.Icons.Backup16,
				RalviRio.Resources.Icons.Search16,
				RalviRio.Resources.Icons.DataSearch16,
				RalviRio.Resources.Icons.Clock16,
				RalviRio.Resources.Icons.DataMail16,
				RalviRio.Resources.Icons.ServerClientExchange16);

			// Sets the ImageList's transparent color to Color.Transparent.
			imglst.TransparentColor = Color.Transparent;

			// Names follow argument positions; for example, position 12 is FolderClosed16 under
			// FolderClosedImageKey, and position 13 is the gray folder used for blocked archives.
			imglst.Images.SetKeyName(0, DirectoryServicesImageKey);
			imglst.Images.SetKeyName(1, DeploymentImageKey);
			imglst.Images.SetKeyName(2, ScheduleImageKey);
			imglst.Images.SetKeyName(3, LicenseManagerImageKey);
			imglst.Images.SetKeyName(4, StatisticsImageKey);
			imglst.Images.SetKeyName(5, ComplianceGeneralImageKey);
			imglst.Images.SetKeyName(6, ManagementShellImageKey);
			imglst.Images.SetKeyName(7, StorageLocationsImageKey);
			imglst.Images.SetKeyName(8, AuditingImageKey);
			imglst.Images.SetKeyName(9, DateTimeImageKey);
			imglst.Images.SetKeyName(10, FullTextSearchImageKey);
			imglst.Images.SetKeyName(11, ExportImageKey);
			imglst.Images.SetKeyName(12, FolderClosedImageKey);
			imglst.Images.SetKeyName(13, FolderClosedGrayscaleImageKey);
			imglst.Images.SetKeyName(14, StartPageImageKey);
			imglst.Images.SetKeyName(15, ImportImageKey);
			imglst.Images.SetKeyName(16, AboutImageKey);
			imglst.Images.SetKeyName(17, PrivilegesImageKey);
			imglst.Images.SetKeyName(18, SessionsImageKey);
			imglst.Images.SetKeyName(19, PreferencesImageKey);
			imglst.Images.SetKeyName(20, SmtpImageKey);
			imglst.Images.SetKeyName(21, JobOrWorkerResultsImageKey);
			imglst.Images.SetKeyName(22, UsersImageKey);
			imglst.Images.SetKeyName(23, BackupImageKey);
			imglst.Images.SetKeyName(24, SearchImageKey);
			imglst.Images.SetKeyName(25, AuditLogImageKey);
			imglst.Images.SetKeyName(26, JobsImageKey);
			imglst.Images.SetKeyName(27, ArchiveManagementImageKey);
			// The last index, 28, names the 29th icon, ServerClientExchange16; any icon appended
			// to the list needs its own SetKeyName call at the next index.
			imglst.Images.SetKeyName(28, ProductUpdatesImageKey);

			return imglst;

		}

		/// <summary>
		/// These static readonly values are set before CreateMasterTreeImageList first runs, and
		/// each must be distinct so that a key names only one image.
		/// </summary>
		public static readonly string ProductUpdatesImageKey = "ProductUpdates";
		public static readonly string ArchiveManagementImageKey = "ArchiveManagement";
		public static readonly string JobsImageKey = "Jobs";
		public static readonly string AuditLogImageKey = "AuditLog";
		public static readonly string SearchImageKey = "Search";
		public static readonly string BackupImageKey = "Backup";
		public static readonly string UsersImageKey = "Users";
		public static readonly string JobOrWorkerResultsImageKey = "JobOrWorkerResults";
		public static readonly string SmtpImageKey = "Smtp";
		public static readonly string PreferencesImageKey = "Preferences";
		public static readonly string SessionsImageKey = "Sessions";
		public static readonly string PrivilegesImageKey = "Privileges";
		public static readonly string AboutImageKey = "About";
		public static readonly string ImportImageKey = "Import";
		public static readonly string StartPageImageKey = "StartPage";
		public static readonly string FolderClosedGrayscaleImageKey = "FolderClosedGrayscale";
		public static readonly string FolderClosedImageKey = "FolderClosed";
		public static readonly string ExportImageKey = "Export";
		public static readonly string FullTextSearchImageKey = "FullTextSearch";
		public static readonly string DateTimeImageKey = "DateTime";
		public static readonly string AuditingImageKey = "Auditing";
		public static readonly string StorageLocationsImageKey = "StorageLocations";
		public static readonly string ManagementShellImageKey = "ManagementShell";
		public static readonly string ComplianceGeneralImageKey = "ComplianceGeneral";
		public static readonly string StatisticsImageKey = "Statistics";
		public static readonly string LicenseManagerImageKey = "LicenseManager";
		public static readonly string ScheduleImageKey = "Schedule";
		public static readonly string DeploymentImageKey = "Deployment";
		public static readonly string DirectoryServicesImageKey = "DirectoryServices";

	}
}
