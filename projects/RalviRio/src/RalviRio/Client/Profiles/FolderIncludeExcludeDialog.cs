/*
 * Shows a modal dialog where the user edits a profile's include, exclude and sent-items folder
 * lists as multiline text, plus two automatic options. The static ShowDialog fills the memos from
 * the caller's lists and hides panels and buttons to suit the profile type. On OK it writes
 * trimmed, sorted entries back into those same lists and ref flags. The source folder tree is
 * fetched once, on demand, on a worker thread under a progress dialog, and handed back through
 * volatile fields. Each browse clones that tree and marks it from the current memo text before
 * showing it.
 */
using RalviRio.Common.Dialogs;
using RalviRio.Common.Progress;
using RalviRio.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RalviRio.Client.Profiles
{
	#region class FolderIncludeExcludeDialog ------------------------
	[HelpTopic( "arch_selfolders" )]
	public class FolderIncludeExcludeDialog : MSForm
	{
		#region defs --------------------------------------------------
		private IProfileEditorHost _profileEditorHost;
		private Profile2 profile;
		/// <summary>
		/// Cached source folder tree; null until a retrieval succeeds and then never fetched again,
		/// so a failed attempt is retried on the next click.
		/// </summary>
		private volatile FolderNode folders = null;
		/// <summary>
		/// Exception from the worker thread; reset before each retrieval, and a non-null value
		/// means that retrieval failed.
		/// </summary>
		private volatile Exception rsfex = null;
		/// <summary>
		/// Messages gathered on the worker thread; replaced before retrieval and overwritten in the
		/// worker's finally block.
		/// </summary>
		private volatile UserMessageList userMessages = null;

		private IContainer components;
		private GroupLabel lblIncludeTitle;
		private MSTextBox memInclude;
		private MSLabel lblIncludePrompt;
		private MSButton btnIncludeAdd;
		private MSButton btnExcludeAdd;
		private MSTextBox memExclude;
		private GroupLabel lblExcludeTitle;
		private MSButton btnOK;
		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private MSButton btnEffectiveFolders;
		private MSCheckBox chkAutoExcludeSourceFolders;
		private MSButton btnHelp;
		private MSCheckBox chkAutomaticSentFolders;
		private MSButton btnSentAdd;
		private MSTextBox memSentFolders;
		private GroupLabel lblSentItems;
		private Panel pnlSentFolders;
		private Panel pnlButtons;
		private Panel pnlSentFoldersAutomatic;
		private Panel pnlSentItemsHeader;
		private Panel pnlExcludeFolders;
		private Panel pnlExcludeFoldersAutoExclude;
		private Panel pnlExcludeFoldersHEader;
		private Panel pnlIncludeFolders;
		private Panel pnlIncludeFoldersHeader;
		private Panel panelSentFolderMemo;

		public FolderIncludeExcludeDialog()
		{
			InitializeComponent();
		}
		#endregion

		private void FolderIncludeExcludeDialog_Load( Object sender, EventArgs e )
		{
			localizer.Execute( this.GetType().Assembly );
			// Puts the caret at the start of the include memo with nothing selected.
			memInclude.Select( 0, 0 );
		}

		/// <summary>
		/// Throws for a null host, include list or exclude list; a null sentItemsFolders hides the
		/// sent-items section. Returns true only on OK, and otherwise leaves the lists and ref
		/// flags as they were.
		/// </summary>
		public static Boolean ShowDialog( IWin32Window owner,
			IProfileEditorHost profileEditorHost, List<String> includeSourceFolders, List<String> excludeSourceFolders,
			List<String>? sentItemsFolders,
			ref Boolean autoExcludeSourceFolders, ref Boolean autoDetectSentItemsFolders )
		{
			if( profileEditorHost == null )
				throw new ArgumentNullException( "profileEditorHost" );
			if( includeSourceFolders == null )
				throw new ArgumentNullException( "includeSourceFolders" );
			if( excludeSourceFolders == null )
				throw new ArgumentNullException( "excludeSourceFolders" );

			Profile2 profile = profileEditorHost.Profile;
			Boolean showSentItems = ( sentItemsFolders != null );

			using( FolderIncludeExcludeDialog dlg = new FolderIncludeExcludeDialog() )
			{
				dlg._profileEditorHost = profileEditorHost;
				dlg.profile = profile;
				dlg.memInclude.Lines = includeSourceFolders.ToArray();
				dlg.memExclude.Lines = excludeSourceFolders.ToArray();

				if( showSentItems )
				{
					dlg.memSentFolders.Lines = sentItemsFolders!.ToArray();
				}
				else
				{
					// Shrinks the form before hiding the bottom-docked panel, so the fill-docked
					// include panel does not grow into the freed space.
					dlg.Height -= dlg.pnlSentFolders.Height;
					dlg.pnlSentFolders.Visible = false;
				}

				String? automaticallyExcludedSourceFolders = null;
				if( profile is ImportProfile2 importProfile )
					automaticallyExcludedSourceFolders = importProfile.AutoExcludedSourceFolders;
				else if( profile is ImportProfileBase importProfileBase )
					automaticallyExcludedSourceFolders = importProfileBase.AutoExcludedSourceFolders;

				// A null auto-excluded string hides the checkbox panel, but the checkbox state is
				// still copied back on OK.
				if( automaticallyExcludedSourceFolders != null )
				{
					dlg.chkAutoExcludeSourceFolders.Text = StringResources.FolderInExAutoExclude( automaticallyExcludedSourceFolders );
					dlg.chkAutoExcludeSourceFolders.Checked = autoExcludeSourceFolders;
				}
				else
				{
					dlg.pnlExcludeFoldersAutoExclude.Visible = false;
				}

				// The automatic sent-folder option is shown only when the profile supports
				// automatic detection and has it enabled.
				if( profile is ISentFolderDetection sentFolderDetection && sentFolderDetection.AutomaticDetectionOfSentFolders )
				{
					dlg.chkAutomaticSentFolders.Checked = autoDetectSentItemsFolders;
				}
				else
				{
					dlg.pnlSentFoldersAutomatic.Visible = false;
				}

				// Browsing for folders and previewing effective folders need ImportProfile2.
				dlg.btnIncludeAdd.Visible = ( profile is ImportProfile2 );
				dlg.btnExcludeAdd.Visible = ( profile is ImportProfile2 );
				dlg.btnSentAdd.Visible = ( profile is ImportProfile2 );
				dlg.btnEffectiveFolders.Visible = ( profile is ImportProfile2 );

				if( dlg.ShowDialog( owner ) == DialogResult.OK )
				{
					SetInExList( includeSourceFolders, dlg.memInclude.Lines );
					SetInExList( excludeSourceFolders, dlg.memExclude.Lines );
					if( showSentItems )
					{
						SetInExList( sentItemsFolders!, dlg.memSentFolders.Lines );
					}
					autoExcludeSourceFolders = dlg.chkAutoExcludeSourceFolders.Checked;
					autoDetectSentItemsFolders = dlg.chkAutomaticSentFolders.Checked;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Clears the list, keeps trimmed non-blank lines and sorts them with the default string
		/// comparer; for example, [" /b ", "", "/a"] becomes ["/a", "/b"]. Duplicates are kept.
		/// </summary>
		private static void SetInExList( List<String> list, String[] entries )
		{
			list.Clear();
			foreach( String s in entries )
			{
				String trimmed = s.Trim();
				if( trimmed != String.Empty )
					list.Add( trimmed );
			}
			list.Sort();
		}

		private void btnIncludeAdd_Click( Object sender, EventArgs e )
		{
			DoAdd( memInclude );
		}

		private void btnExcludeAdd_Click( Object sender, EventArgs e )
		{
			DoAdd( memExclude );
		}

		private void btnSendAdd_Click( Object sender, EventArgs e )
		{
			DoAdd( memSentFolders );
		}

		/// <summary>
		/// Normalises the memo's lines into a list and adds the chosen path only when no exact,
		/// case-sensitive match exists. It then rewrites the memo, so the memo text is left
		/// untouched when nothing is added.
		/// </summary>
		private void DoAdd( MSTextBox memo )
		{
			// Returns early when retrieval fails; the error has already been shown to the user.
			if( !RetrieveSourceFoldersIfNeeded() )
				return;

			FolderNode nonNullFolders = folders!;
			FolderNode root = PrepareFolderTree( nonNullFolders );

			// Passed in as true; the browser may change it, and false appends a "." segment, so
			// ["a","b"] becomes ["a","b","."].
			Boolean? restrictToStructure = true;
			FolderNode? selected = GenericFolderBrowserDialog.ShowDialog( this, root, null, null, true, ref restrictToStructure );
			if( selected != null )
			{
				List<String> list = new List<String>();
				SetInExList( list, memo.Lines );

				String[] path = FolderPathHelper.ToPath( selected.Path );

				if( ! restrictToStructure!.Value )
				{
					String[] newPath = new String[ path.Length + 1 ];
					Array.Copy( path, newPath, path.Length );
					newPath[ newPath.Length - 1 ] = ".";
					path = newPath;
				}

				String folderString = FolderPathHelper.FromPath( path );
				// A path that formats to a bare "." is stored as "/.".
				if( folderString == "." )
					folderString = "/.";

				if( ! list.Contains( folderString ) )
				{
					list.Add( folderString );
					list.Sort();
					memo.Lines = list.ToArray();
				}
			}
		}

		/// <summary>
		/// Retrieves the source folders only if necessary.
		/// </summary>
		/// <returns>
		/// if retrieving the source folders was not necessary <c>true</c>;<br/>
		/// otherwise, if the source folders could be retrieved <c>true</c>, else <c>false</c>.
		/// </returns>
		private Boolean RetrieveSourceFoldersIfNeeded()
		{
			// Runs only while no tree is cached. Messages are shown even when retrieval succeeds,
			// and a failure is reported here and yields false.
			if( folders == null )
			{
				rsfex = null;
				userMessages = new UserMessageList();
				ProgressDialog.Show( this, StringResources.FolderInExRetrieving, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, delegate( ProgressContext runContext ) { RetrieveSourceFolders(); } );

				if( ( userMessages != null ) && ( userMessages.Count > 0 ) )
				{
					HtmlViewerDialog.ShowUserMessages( this, InternalGetMessages() );
				}

				if( rsfex == null )
					return true;

				MessageDisplay.Exception( this, rsfex, StringResources.FolderInExRetrieveError( ExceptionHelper.Format( rsfex ) ) );
				return false;
			}
			return true;
		}

		/// <summary>
		/// Lazy iterator, so userMessages is read when the viewer enumerates it.
		/// </summary>
		private IEnumerable<ReportMessage> InternalGetMessages()
		{
			foreach( ReportMessage message in userMessages! )
			{
				yield return message;
			}
		}

		private void RetrieveSourceFolders()
		{
			// Uses the apartment state the profile requires, and Join keeps the progress callback
			// running until the worker has finished.
			Thread thread = ThreadFactory.CreateSafeThread( new ThreadStart( this.InternalRetrieveSourceFolders ) );
			thread.SetApartmentState( profile!.GetRequiredApartmentState() );
			thread.Start();
			thread.Join();
		}

		private void InternalRetrieveSourceFolders()
		{
			// Each retrieval collects into a fresh list; the finally block captures it even when
			// GetSourceFolders throws.
			UserMessageList.Current = new UserMessageList();
			try
			{
				folders = _profileEditorHost.GetSourceFolders()!;
			}
			catch( Exception ex )
			{
				Logger.Exception( ex );
				rsfex = ex;
			}
			finally
			{
				userMessages = UserMessageList.Current;
			}
		}

		private void btnEffectiveFolders_Click( Object sender, EventArgs e )
		{
			DoShowEffectiveFolders();
		}

		private void DoShowEffectiveFolders()
		{
			if( !RetrieveSourceFoldersIfNeeded() )
				return;

			FolderNode nonNullFolders = folders!;
			FolderNode root = PrepareFolderTree( nonNullFolders );

			Boolean? restrictToStructure;
			restrictToStructure = null;
			// Preview only: restrictToStructure starts null and the browser's result is ignored.
			GenericFolderBrowserDialog.ShowDialog( this, root, btnEffectiveFolders.Text, String.Empty, true, ref restrictToStructure );
		}

		/// <summary>
		/// Works on a clone so the cached tree keeps its retrieved state. It reads the raw,
		/// untrimmed memo lines, so edits the user has not yet confirmed take effect.
		/// </summary>
		private FolderNode PrepareFolderTree( FolderNode root )
		{
			FolderNode clone = root.Clone();
			List<FolderNode> allFolders = clone.GetAllFolders();
			String[] include = memInclude.Lines;
			String[] exclude = memExclude.Lines;
			String[] sentItems = memSentFolders.Lines;
			Boolean excludeAutoInbox = chkAutoExcludeSourceFolders.Checked;
			Boolean excludeSentItemsDetection = !chkAutomaticSentFolders.Checked;
			String[] sendItemsExclude = Array.Empty<String>();
			foreach( FolderNode folder in allFolders )
			{
				String path = folder.Path;
				Boolean included = FolderPathHelper.IsFolderIncluded_IgnoreCase( path, include, exclude );
				// With the checkbox set, a folder flagged as auto-excluded is dropped even if the
				// include patterns match it.
				if( included && excludeAutoInbox && folder.IsAutoExcluded )
					included = false;

				// A null Key marks the folder as not included.
				if( !included )
					folder.Key = null;

				// Sent-items matching uses an empty exclude list. When nothing matches and
				// auto-detection is off, the purpose is cleared; otherwise the retrieved purpose
				// is kept.
				if( ( sentItems != null ) && ( sentItems.Length > 0 ) && FolderPathHelper.IsFolderIncluded_IgnoreCase( path, sentItems, sendItemsExclude ) )
				{
					folder.Purpose = SentItemsMode.SentItems;
				}
				else if( excludeSentItemsDetection )
				{
					folder.Purpose = SentItemsMode.None;
				}
			}

			return clone;
		}

		private void btnHelp_Click( Object sender, EventArgs e )
		{
			HelpService.ProcessHelpRequest( this );
		}

		protected override void Dispose( Boolean disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// WinForms docks children in reverse order of addition, so pnlButtons, added last, takes
		/// the very bottom and the other panels stack above it. The fill-docked include panel,
		/// added first, gets the remaining space.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.lblIncludeTitle = new GroupLabel();
			this.memInclude = new MSTextBox();
			this.lblIncludePrompt = new MSLabel();
			this.btnIncludeAdd = new MSButton();
			this.btnExcludeAdd = new MSButton();
			this.memExclude = new MSTextBox();
			this.lblExcludeTitle = new GroupLabel();
			this.btnOK = new MSButton();
			this.btnCancel = new MSButton();
			this.localizer = new ResourceLocalizer( this.components );
			this.btnEffectiveFolders = new MSButton();
			this.chkAutoExcludeSourceFolders = new MSCheckBox();
			this.btnHelp = new MSButton();
			this.chkAutomaticSentFolders = new MSCheckBox();
			this.btnSentAdd = new MSButton();
			this.memSentFolders = new MSTextBox();
			this.lblSentItems = new GroupLabel();
			this.pnlSentFolders = new Panel();
			this.panelSentFolderMemo = new Panel();
			this.pnlSentFoldersAutomatic = new Panel();
			this.pnlSentItemsHeader = new Panel();
			this.pnlButtons = new Panel();
			this.pnlExcludeFolders = new Panel();
			this.pnlExcludeFoldersAutoExclude = new Panel();
			this.pnlExcludeFoldersHEader = new Panel();
			this.pnlIncludeFolders = new Panel();
			this.pnlIncludeFoldersHeader = new Panel();
			( (ISupportInitialize)this.localizer ).BeginInit();
			this.pnlSentFolders.SuspendLayout();
			this.panelSentFolderMemo.SuspendLayout();
			this.pnlSentFoldersAutomatic.SuspendLayout();
			this.pnlSentItemsHeader.SuspendLayout();
			this.pnlButtons.SuspendLayout();
			this.pnlExcludeFolders.SuspendLayout();
			this.pnlExcludeFoldersAutoExclude.SuspendLayout();
			this.pnlExcludeFoldersHEader.SuspendLayout();
			this.pnlIncludeFolders.SuspendLayout();
			this.pnlIncludeFoldersHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblIncludeTitle
			// 
			this.lblIncludeTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblIncludeTitle.Font = new Font( "Tahoma", 8.25f, FontStyle.Bold );
			this.lblIncludeTitle.Location = new Point( 12, 15 );
			this.lblIncludeTitle.Name = "lblIncludeTitle";
			this.localizer.SetPropertyName( this.lblIncludeTitle, "" );
			this.localizer.SetResourceName( this.lblIncludeTitle, "IncludeTitle" );
			this.lblIncludeTitle.Size = new Size( 468, 13 );
			this.lblIncludeTitle.TabIndex = 0;
			// 
			// memInclude
			// 
			this.memInclude.AcceptsReturn = true;
			this.memInclude.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.memInclude.Location = new Point( 41, 34 );
			this.memInclude.Multiline = true;
			this.memInclude.Name = "memInclude";
			this.localizer.SetPropertyName( this.memInclude, "" );
			this.localizer.SetResourceName( this.memInclude, "" );
			this.memInclude.ScrollBars = ScrollBars.Vertical;
			this.memInclude.Size = new Size( 358, 97 );
			this.memInclude.TabIndex = 1;
			// 
			// lblIncludePrompt
			// 
			this.lblIncludePrompt.AutoSize = true;
			this.lblIncludePrompt.Location = new Point( 41, 14 );
			this.lblIncludePrompt.Name = "lblIncludePrompt";
			this.localizer.SetPropertyName( this.lblIncludePrompt, "" );
			this.localizer.SetResourceName( this.lblIncludePrompt, "IncludePrompt" );
			this.lblIncludePrompt.Size = new Size( 92, 13 );
			this.lblIncludePrompt.TabIndex = 0;
			// 
			// btnIncludeAdd
			// 
			this.btnIncludeAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnIncludeAdd.Location = new Point( 405, 109 );
			this.btnIncludeAdd.Name = "btnIncludeAdd";
			this.localizer.SetPropertyName( this.btnIncludeAdd, "" );
			this.localizer.SetResourceName( this.btnIncludeAdd, "IncludeAdd" );
			this.btnIncludeAdd.Size = new Size( 75, 23 );
			this.btnIncludeAdd.TabIndex = 2;
			this.btnIncludeAdd.Click += new EventHandler( this.btnIncludeAdd_Click );
			// 
			// btnExcludeAdd
			// 
			this.btnExcludeAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnExcludeAdd.Location = new Point( 405, 66 );
			this.btnExcludeAdd.Name = "btnExcludeAdd";
			this.localizer.SetPropertyName( this.btnExcludeAdd, "" );
			this.localizer.SetResourceName( this.btnExcludeAdd, "ExcludeAdd" );
			this.btnExcludeAdd.Size = new Size( 75, 23 );
			this.btnExcludeAdd.TabIndex = 1;
			this.btnExcludeAdd.Click += new EventHandler( this.btnExcludeAdd_Click );
			// 
			// memExclude
			// 
			this.memExclude.AcceptsReturn = true;
			this.memExclude.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.memExclude.Location = new Point( 41, 11 );
			this.memExclude.Multiline = true;
			this.memExclude.Name = "memExclude";
			this.localizer.SetPropertyName( this.memExclude, "" );
			this.localizer.SetResourceName( this.memExclude, "" );
			this.memExclude.ScrollBars = ScrollBars.Vertical;
			this.memExclude.Size = new Size( 358, 77 );
			this.memExclude.TabIndex = 0;
			// 
			// lblExcludeTitle
			// 
			this.lblExcludeTitle.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lblExcludeTitle.Font = new Font( "Tahoma", 8.25f, FontStyle.Bold );
			this.lblExcludeTitle.Location = new Point( 12, 15 );
			this.lblExcludeTitle.Name = "lblExcludeTitle";
			this.localizer.SetPropertyName( this.lblExcludeTitle, "" );
			this.localizer.SetResourceName( this.lblExcludeTitle, "ExcludeTitle" );
			this.lblExcludeTitle.Size = new Size( 468, 13 );
			this.lblExcludeTitle.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new Point( 243, 13 );
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName( this.btnOK, "" );
			this.localizer.SetResourceName( this.btnOK, "OK" );
			this.btnOK.Size = new Size( 75, 23 );
			this.btnOK.TabIndex = 1;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point( 324, 13 );
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName( this.btnCancel, "" );
			this.localizer.SetResourceName( this.btnCancel, "Cancel" );
			this.btnCancel.Size = new Size( 75, 23 );
			this.btnCancel.TabIndex = 2;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "FolderIncludeExcludeDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// btnEffectiveFolders
			// 
			this.btnEffectiveFolders.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.btnEffectiveFolders.Location = new Point( 12, 13 );
			this.btnEffectiveFolders.Name = "btnEffectiveFolders";
			this.localizer.SetPropertyName( this.btnEffectiveFolders, "" );
			this.localizer.SetResourceName( this.btnEffectiveFolders, "ShowEffectiveFolders" );
			this.btnEffectiveFolders.Size = new Size( 150, 23 );
			this.btnEffectiveFolders.TabIndex = 0;
			this.btnEffectiveFolders.Click += new EventHandler( this.btnEffectiveFolders_Click );
			// 
			// chkAutoExcludeSourceFolders
			// 
			this.chkAutoExcludeSourceFolders.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.chkAutoExcludeSourceFolders.AutoSize = true;
			this.chkAutoExcludeSourceFolders.Location = new Point( 41, 8 );
			this.chkAutoExcludeSourceFolders.Name = "chkAutoExcludeSourceFolders";
			this.localizer.SetPropertyName( this.chkAutoExcludeSourceFolders, "" );
			this.localizer.SetResourceName( this.chkAutoExcludeSourceFolders, "" );
			this.chkAutoExcludeSourceFolders.Size = new Size( 89, 17 );
			this.chkAutoExcludeSourceFolders.TabIndex = 0;
			this.chkAutoExcludeSourceFolders.Text = "[Placeholder]";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnHelp.Location = new Point( 405, 13 );
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName( this.btnHelp, "" );
			this.localizer.SetResourceName( this.btnHelp, "Help" );
			this.btnHelp.Size = new Size( 75, 23 );
			this.btnHelp.TabIndex = 3;
			this.btnHelp.Click += new EventHandler( this.btnHelp_Click );
			// 
			// chkAutomaticSentFolders
			// 
			this.chkAutomaticSentFolders.AutoSize = true;
			this.chkAutomaticSentFolders.Location = new Point( 41, 8 );
			this.chkAutomaticSentFolders.Name = "chkAutomaticSentFolders";
			this.localizer.SetPropertyName( this.chkAutomaticSentFolders, "" );
			this.localizer.SetResourceName( this.chkAutomaticSentFolders, "detectSentFolders" );
			this.chkAutomaticSentFolders.Size = new Size( 130, 17 );
			this.chkAutomaticSentFolders.TabIndex = 0;
			// 
			// btnSentAdd
			// 
			this.btnSentAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btnSentAdd.Location = new Point( 405, 66 );
			this.btnSentAdd.Name = "btnSentAdd";
			this.localizer.SetPropertyName( this.btnSentAdd, "" );
			this.localizer.SetResourceName( this.btnSentAdd, "SentItemsAdd" );
			this.btnSentAdd.Size = new Size( 75, 23 );
			this.btnSentAdd.TabIndex = 1;
			this.btnSentAdd.Click += new EventHandler( this.btnSendAdd_Click );
			// 
			// memSentFolders
			// 
			this.memSentFolders.AcceptsReturn = true;
			this.memSentFolders.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.memSentFolders.Location = new Point( 41, 11 );
			this.memSentFolders.Multiline = true;
			this.memSentFolders.Name = "memSentFolders";
			this.localizer.SetPropertyName( this.memSentFolders, "" );
			this.localizer.SetResourceName( this.memSentFolders, "" );
			this.memSentFolders.ScrollBars = ScrollBars.Vertical;
			this.memSentFolders.Size = new Size( 358, 77 );
			this.memSentFolders.TabIndex = 0;
			// 
			// lblSentItems
			// 
			this.lblSentItems.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lblSentItems.Font = new Font( "Tahoma", 8.25f, FontStyle.Bold );
			this.lblSentItems.Location = new Point( 12, 15 );
			this.lblSentItems.Name = "lblSentItems";
			this.localizer.SetPropertyName( this.lblSentItems, "" );
			this.localizer.SetResourceName( this.lblSentItems, "SentItemsTitle" );
			this.lblSentItems.Size = new Size( 468, 13 );
			this.lblSentItems.TabIndex = 0;
			// 
			// pnlSentFolders
			// 
			this.pnlSentFolders.Controls.Add( this.panelSentFolderMemo );
			this.pnlSentFolders.Controls.Add( this.pnlSentFoldersAutomatic );
			this.pnlSentFolders.Controls.Add( this.pnlSentItemsHeader );
			this.pnlSentFolders.Dock = DockStyle.Bottom;
			this.pnlSentFolders.Location = new Point( 0, 306 );
			this.pnlSentFolders.Name = "pnlSentFolders";
			this.localizer.SetPropertyName( this.pnlSentFolders, "" );
			this.localizer.SetResourceName( this.pnlSentFolders, "" );
			this.pnlSentFolders.Size = new Size( 492, 145 );
			this.pnlSentFolders.TabIndex = 5;
			// 
			// panelSentFolderMemo
			// 
			this.panelSentFolderMemo.Controls.Add( this.btnSentAdd );
			this.panelSentFolderMemo.Controls.Add( this.memSentFolders );
			this.panelSentFolderMemo.Dock = DockStyle.Fill;
			this.panelSentFolderMemo.Location = new Point( 0, 57 );
			this.panelSentFolderMemo.Name = "panelSentFolderMemo";
			this.localizer.SetPropertyName( this.panelSentFolderMemo, "" );
			this.localizer.SetResourceName( this.panelSentFolderMemo, "" );
			this.panelSentFolderMemo.Size = new Size( 492, 88 );
			this.panelSentFolderMemo.TabIndex = 2;
			// 
			// pnlSentFoldersAutomatic
			// 
			this.pnlSentFoldersAutomatic.Controls.Add( this.chkAutomaticSentFolders );
			this.pnlSentFoldersAutomatic.Dock = DockStyle.Top;
			this.pnlSentFoldersAutomatic.Location = new Point( 0, 30 );
			this.pnlSentFoldersAutomatic.Name = "pnlSentFoldersAutomatic";
			this.localizer.SetPropertyName( this.pnlSentFoldersAutomatic, "" );
			this.localizer.SetResourceName( this.pnlSentFoldersAutomatic, "" );
			this.pnlSentFoldersAutomatic.Size = new Size( 492, 27 );
			this.pnlSentFoldersAutomatic.TabIndex = 1;
			// 
			// pnlSentItemsHeader
			// 
			this.pnlSentItemsHeader.Controls.Add( this.lblSentItems );
			this.pnlSentItemsHeader.Dock = DockStyle.Top;
			this.pnlSentItemsHeader.Location = new Point( 0, 0 );
			this.pnlSentItemsHeader.Name = "pnlSentItemsHeader";
			this.localizer.SetPropertyName( this.pnlSentItemsHeader, "" );
			this.localizer.SetResourceName( this.pnlSentItemsHeader, "" );
			this.pnlSentItemsHeader.Size = new Size( 492, 30 );
			this.pnlSentItemsHeader.TabIndex = 0;
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add( this.btnEffectiveFolders );
			this.pnlButtons.Controls.Add( this.btnOK );
			this.pnlButtons.Controls.Add( this.btnCancel );
			this.pnlButtons.Controls.Add( this.btnHelp );
			this.pnlButtons.Dock = DockStyle.Bottom;
			this.pnlButtons.Location = new Point( 0, 451 );
			this.pnlButtons.Name = "pnlButtons";
			this.localizer.SetPropertyName( this.pnlButtons, "" );
			this.localizer.SetResourceName( this.pnlButtons, "" );
			this.pnlButtons.Size = new Size( 492, 48 );
			this.pnlButtons.TabIndex = 6;
			// 
			// pnlExcludeFolders
			// 
			this.pnlExcludeFolders.Controls.Add( this.memExclude );
			this.pnlExcludeFolders.Controls.Add( this.btnExcludeAdd );
			this.pnlExcludeFolders.Dock = DockStyle.Bottom;
			this.pnlExcludeFolders.Location = new Point( 0, 218 );
			this.pnlExcludeFolders.Name = "pnlExcludeFolders";
			this.localizer.SetPropertyName( this.pnlExcludeFolders, "" );
			this.localizer.SetResourceName( this.pnlExcludeFolders, "" );
			this.pnlExcludeFolders.Size = new Size( 492, 88 );
			this.pnlExcludeFolders.TabIndex = 4;
			// 
			// pnlExcludeFoldersAutoExclude
			// 
			this.pnlExcludeFoldersAutoExclude.Controls.Add( this.chkAutoExcludeSourceFolders );
			this.pnlExcludeFoldersAutoExclude.Dock = DockStyle.Bottom;
			this.pnlExcludeFoldersAutoExclude.Location = new Point( 0, 191 );
			this.pnlExcludeFoldersAutoExclude.Name = "pnlExcludeFoldersAutoExclude";
			this.localizer.SetPropertyName( this.pnlExcludeFoldersAutoExclude, "" );
			this.localizer.SetResourceName( this.pnlExcludeFoldersAutoExclude, "" );
			this.pnlExcludeFoldersAutoExclude.Size = new Size( 492, 27 );
			this.pnlExcludeFoldersAutoExclude.TabIndex = 3;
			// 
			// pnlExcludeFoldersHEader
			// 
			this.pnlExcludeFoldersHEader.Controls.Add( this.lblExcludeTitle );
			this.pnlExcludeFoldersHEader.Dock = DockStyle.Bottom;
			this.pnlExcludeFoldersHEader.Location = new Point( 0, 161 );
			this.pnlExcludeFoldersHEader.Name = "pnlExcludeFoldersHEader";
			this.localizer.SetPropertyName( this.pnlExcludeFoldersHEader, "" );
			this.localizer.SetResourceName( this.pnlExcludeFoldersHEader, "" );
			this.pnlExcludeFoldersHEader.Size = new Size( 492, 30 );
			this.pnlExcludeFoldersHEader.TabIndex = 2;
			// 
			// pnlIncludeFolders
			// 
			this.pnlIncludeFolders.Controls.Add( this.memInclude );
			this.pnlIncludeFolders.Controls.Add( this.btnIncludeAdd );
			this.pnlIncludeFolders.Controls.Add( this.lblIncludePrompt );
			this.pnlIncludeFolders.Dock = DockStyle.Fill;
			this.pnlIncludeFolders.Location = new Point( 0, 30 );
			this.pnlIncludeFolders.Name = "pnlIncludeFolders";
			this.localizer.SetPropertyName( this.pnlIncludeFolders, "" );
			this.localizer.SetResourceName( this.pnlIncludeFolders, "" );
			this.pnlIncludeFolders.Size = new Size( 492, 131 );
			this.pnlIncludeFolders.TabIndex = 1;
			// 
			// pnlIncludeFoldersHeader
			// 
			this.pnlIncludeFoldersHeader.Controls.Add( this.lblIncludeTitle );
			this.pnlIncludeFoldersHeader.Dock = DockStyle.Top;
			this.pnlIncludeFoldersHeader.Location = new Point( 0, 0 );
			this.pnlIncludeFoldersHeader.Name = "pnlIncludeFoldersHeader";
			this.localizer.SetPropertyName( this.pnlIncludeFoldersHeader, "" );
			this.localizer.SetResourceName( this.pnlIncludeFoldersHeader, "" );
			this.pnlIncludeFoldersHeader.Size = new Size( 492, 30 );
			this.pnlIncludeFoldersHeader.TabIndex = 0;
			// 
			// FolderIncludeExcludeDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new SizeF( 96f, 96f );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size( 492, 499 );
			this.Controls.Add( this.pnlIncludeFolders );
			this.Controls.Add( this.pnlIncludeFoldersHeader );
			this.Controls.Add( this.pnlExcludeFoldersHEader );
			this.Controls.Add( this.pnlExcludeFoldersAutoExclude );
			this.Controls.Add( this.pnlExcludeFolders );
			this.Controls.Add( this.pnlSentFolders );
			this.Controls.Add( this.pnlButtons );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FolderIncludeExcludeDialog";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "Title" );
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += new EventHandler( this.FolderIncludeExcludeDialog_Load );
			( (ISupportInitialize)this.localizer ).EndInit();
			this.pnlSentFolders.ResumeLayout( false );
			this.panelSentFolderMemo.ResumeLayout( false );
			this.panelSentFolderMemo.PerformLayout();
			this.pnlSentFoldersAutomatic.ResumeLayout( false );
			this.pnlSentFoldersAutomatic.PerformLayout();
			this.pnlSentItemsHeader.ResumeLayout( false );
			this.pnlButtons.ResumeLayout( false );
			this.pnlExcludeFolders.ResumeLayout( false );
			this.pnlExcludeFolders.PerformLayout();
			this.pnlExcludeFoldersAutoExclude.ResumeLayout( false );
			this.pnlExcludeFoldersAutoExclude.PerformLayout();
			this.pnlExcludeFoldersHEader.ResumeLayout( false );
			this.pnlIncludeFolders.ResumeLayout( false );
			this.pnlIncludeFolders.PerformLayout();
			this.pnlIncludeFoldersHeader.ResumeLayout( false );
			this.ResumeLayout( false );
		}
	}
	#endregion
}
