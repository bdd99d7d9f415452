namespace RalviRio.Common
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal sealed class SRUI
	{
		public static string DialogCaption {
			get {
				return ResourceLookup.GetString("DialogCaption");
			}
		}

		public static string BugReportSendSucceeded {
			get {
				return ResourceLookup.GetString("BugReportSendSucceeded");
			}
		}

		public static string BugReportSending {
			get {
				return ResourceLookup.GetString("BugReportSending");
			}
		}

		public static string WorkerCancellationRequested {
			get {
				return ResourceLookup.GetString("WorkerCancellationRequested");
			}
		}

		public static string WorkerManagerTasksRunning {
			get {
				return ResourceLookup.GetString("WorkerManagerTasksRunning");
			}
		}

		public static string WorkerManagerCantCloseWindow {
			get {
				return ResourceLookup.GetString("WorkerManagerCantCloseWindow");
			}
		}

		public static string WorkerControllerUIDetails {
			get {
				return ResourceLookup.GetString("WorkerControllerUIDetails");
			}
		}

		public static string WorkerControllerUICancel {
			get {
				return ResourceLookup.GetString("WorkerControllerUICancel");
			}
		}

		public static string ManagedWorkerCancelTimerElapsed {
			get {
				return ResourceLookup.GetString("ManagedWorkerCancelTimerElapsed");
			}
		}

		public static string ProgressDialog_DefaultTitle {
			get {
				return ResourceLookup.GetString("ProgressDialog_DefaultTitle");
			}
		}

		public static string DetailsCopiedToClipboard {
			get {
				return ResourceLookup.GetString("DetailsCopiedToClipboard");
			}
		}

		public static string GridCopiedToClipboard {
			get {
				return ResourceLookup.GetString("GridCopiedToClipboard");
			}
		}

		public static string CollapseTerminal {
			get {
				return ResourceLookup.GetString("CollapseTerminal");
			}
		}

		public static string ExpandTerminal {
			get {
				return ResourceLookup.GetString("ExpandTerminal");
			}
		}

		public static string TerminalProgressDialog_Succeeded {
			get {
				return ResourceLookup.GetString("TerminalProgressDialog_Succeeded");
			}
		}

		public static string TerminalProgressDialog_Failed {
			get {
				return ResourceLookup.GetString("TerminalProgressDialog_Failed");
			}
		}

		public static string TerminalProgressDialog_Cancelled {
			get {
				return ResourceLookup.GetString("TerminalProgressDialog_Cancelled");
			}
		}

		public static System.Globalization.CultureInfo Culture {
			get {
				return ResourceLookup.Culture;
			}
			set {
				ResourceLookup.Culture = value;
			}
		}

		public static string BugReportSendFailed(string message)
		{
			return ResourceLookup.GetString("BugReportSendFailed", new object[] { message });
		}

		public static string WorkerStatItemsProcessed(int count)
		{
			return ResourceLookup.GetString("WorkerStatItemsProcessed", new object[] { count });
		}

		public static string WorkerStatItemsArchived(int count)
		{
			return ResourceLookup.GetString("WorkerStatItemsArchived", new object[] { count });
		}

		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class ResourceLookup
		{
			public const string BugReportSendFailed = "BugReportSendFailed";
			public const string BugReportSending = "BugReportSending";
			public const string BugReportSendSucceeded = "BugReportSendSucceeded";
			public const string CollapseTerminal = "CollapseTerminal";
			public const string DetailsCopiedToClipboard = "DetailsCopiedToClipboard";
			public const string DialogCaption = "DialogCaption";
			public const string ExpandTerminal = "ExpandTerminal";
			public const string GridCopiedToClipboard = "GridCopiedToClipboard";
			public const string ManagedWorkerCancelTimerElapsed = "ManagedWorkerCancelTimerElapsed";
			public const string ProgressDialog_DefaultTitle = "ProgressDialog_DefaultTitle";
			public const string TerminalProgressDialog_Cancelled = "TerminalProgressDialog_Cancelled";
			public const string TerminalProgressDialog_Failed = "TerminalProgressDialog_Failed";
			public const string TerminalProgressDialog_Succeeded = "TerminalProgressDialog_Succeeded";
			public const string WorkerCancellationRequested = "WorkerCancellationRequested";
			public const string WorkerControllerUICancel = "WorkerControllerUICancel";
			public const string WorkerControllerUIDetails = "WorkerControllerUIDetails";
			public const string WorkerManagerCantCloseWindow = "WorkerManagerCantCloseWindow";
			public const string WorkerManagerTasksRunning = "WorkerManagerTasksRunning";
			public const string WorkerStatItemsArchived = "WorkerStatItemsArchived";
			public const string WorkerStatItemsProcessed = "WorkerStatItemsProcessed";

			private static global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("RalviRio.Common.SRUI", typeof(SRUI).Assembly);

			private static global::System.Globalization.CultureInfo _culture = null;

			public static System.Globalization.CultureInfo Culture {
				get {
					return _culture;
				}
				set {
					_culture = value;
				}
			}

			public static string GetString(string key)
			{
				return resourceManager.GetString(key, _culture);
			}

			public static string GetString(string key, object[] args)
			{
				return string.Format(resourceManager.GetString(key, _culture), args);
			}
		}
	}
}
