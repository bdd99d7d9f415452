/*
 * Hosts a message list on the left and a preview pane on the right. The pane swaps between a
 * MessageInspector and a blank placeholder that can show a reason. Initialize resets state, builds
 * the child controls once, and turns its single argument (a folder node, a search folder key or
 * criteria) into pending search criteria. InitializedAndShown then runs that search once and
 * clears it. OpenMessage takes the selected ids, skips repeats, and checks admin preview blocking
 * before loading. Most other interface members forward to the page host or the explorer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Modules;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Common;

namespace RalviRio.Client
{
	[HelpTopic("accs_preview")]
	public class PageFolderView : RalviRio.Controls.MSUserControl, IHomepage, IPage, IPage2, IMainWindow, IMessageListView
	{
		#region Fields

		private MessageExplorer _explorer;
		private MessageInspector _inspector;
		private MessageInspectorBlank _inspectorBlank;
		private System.ComponentModel.IContainer components;
		private IPageHost _host;
		private MessageSearchCriteria _initCriteria;
		private bool _initHighlight;
		private bool _initSelectFirstResultItem;
		/// <summary>
		/// Guards the one-time creation of the explorer and both preview controls, so later
		/// Initialize calls reuse them.
		/// </summary>
		private bool _isFirstInitialization = true;
		/// <summary>
		/// -2 matches no id and differs from the -1 that means nothing selected, so the first
		/// OpenMessage call, even OpenMessage(-1, -1), always goes through.
		/// </summary>
		private int _lastGid = -2;
		private long _lastMid = -2;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		/// <summary>
		/// A new GUID per page instance, returned by CurrentSelectionIdentifier.
		/// </summary>
		public readonly string _currentSelectionIdentifier = Guid.NewGuid().ToString();

		#endregion Fields

		#region Constructors and Destructors

		public PageFolderView()
		{
			InitializeComponent();
		}

		#endregion Constructors and Destructors

		#region Properties

		public IPageHost Host 
		{
			set { _host = value; }
			get { return _host; }
		}

		public InternetCache2 InternetCache
		{
			get { return Host.InternetCache; }
		}

		#endregion Properties

		#region Methods


		void IPage.Initialize()
		{
			// Callers must use the overload that takes arguments; this parameterless form always
			// throws.
			throw new InvalidOperationException();
		}

		public void Initialize(object[] args)
		{
			// Pending values are reset on every call, because a page whose Options include
			// Recyclable can be initialized again.
			_initCriteria = null;
			_initHighlight = false;
			_initSelectFirstResultItem = false;

			if (_isFirstInitialization)
			{
				_isFirstInitialization = false;
				_explorer = new MessageExplorer(this);
				_explorer.Location = Point.Empty;
				_explorer.Bounds = this.panel1.ClientRectangle;
				this.panel1.Controls.Add(_explorer);
				_explorer.Dock = DockStyle.Fill;

				_inspector = new MessageInspector(this);
				Embed(_inspector);
				_inspectorBlank = new MessageInspectorBlank();
				Embed(_inspectorBlank);
			}

			_explorer.Clear();
			// Switches the pane to the blank placeholder and records -1/-1 as the last selection.
			OpenMessage(-1, -1);

			// Did anyone try to call us with a search criteria?
			bool error = false;
			// Any other argument count or type leaves _initCriteria null, so InitializedAndShown
			// runs no search.
			if (args != null && args.Length == 1)
			{
				if (args[0] is FolderTreeNode)
				{
					// A folder was passed. Search the folder.
					FolderTreeNode node = (FolderTreeNode) args[0];
					_initCriteria = new MessageSearchCriteria();
					_initCriteria.Folder = node.FullName;
					_initCriteria.FolderRecurse = false;
				}
				else if (args[0] is SearchFolderKey)
				{
					// A search folder was passed. Lookup name, load and search search folder.
					if (ClientContext.Current.ValidLicense == null)
					{
						// Without a valid license the search folder is not loaded, and an error is
						// shown once the type checks finish.
						error = true;
					}
					else
					{
						_initHighlight = true; // Highlight the search terms
						SearchFolderKey key = (SearchFolderKey) args[0];
						if (key.Name == null)
						{
							// A key without a name takes the criteria the host holds for search
							// results.
							_initCriteria = Host.SearchResultFolderCriteria;
						} 
						else
						{
							_initCriteria = SearchFolderManager.Load(key, true);
						}
					}
				}
				else if (args[0] is MessageSearchCriteria)
				{
					_initCriteria = (MessageSearchCriteria) args[0];
					_initHighlight = true; // Highlight the search terms
					_initSelectFirstResultItem = true;
				}
			}

			if (error)
			{
				_initCriteria = null;
				MessageDisplay.Error(this, ResourceStrings.ExpLicenseExpired);
			}

		}

		public void InitializedAndShown()
		{
			// Do initial search
			if (_initCriteria != null) 
			{
				// Repaints the page before DoSearch runs.
				this.Refresh();
				_explorer.DoSearch(_initCriteria, _initHighlight, _initSelectFirstResultItem);
				// Cleared so a later call runs no second search until Initialize sets new
				// criteria.
				_initCriteria = null;
				_initHighlight = false;
				_initSelectFirstResultItem = false;
			}			
		}

		void Embed(Control control)
		{
			// Both preview controls start hidden; OpenMessage and HideInspector decide which one
			// shows.
			control.Visible = false;
			control.Location = Point.Empty;
			control.Bounds = this.panel2.ClientRectangle;
			this.panel2.Controls.Add(control);
			control.Dock = DockStyle.Fill;
		}

		public bool CloseQuery()
		{
			return true;
		}

		PageOptions IPage2.Options
		{
			get
			{
				return PageOptions.NoBorder | PageOptions.Recyclable;
			}
		}

		public void OpenMessage(int gid, long mid)
		{
			// Avoid reloading inspector just because the user selects the same result
			if (gid == _lastGid && mid == _lastMid) return;
			_lastGid = gid;
			_lastMid = mid;
			
			if (gid != -1 && mid != -1)
			{
				// Only admins trigger the server check; for everyone else the message is never
				// treated as blocked.
				bool isMessageBlocked = false;
				if (ClientContext.Current.UserInfo.IsAdmin)
				{
					isMessageBlocked = ClientContext.Current.Intf.MessageIsAdminPreviewBlocked(gid, mid);
				}

				if(isMessageBlocked)
				{
					HideInspector(StringResources.MessagePreviewBlocked);
					return;
				}

				_inspectorBlank.Hide();
				_inspector.Show();
				try 
				{
					// A license error puts its text in the placeholder; any other error leaves the
					// placeholder without text and shows the exception.
					_inspector.Open(gid, mid, false);
				}
				catch (ServerLicenseException se)
				{
					HideInspector(se.Message);
				}
				catch (Exception ex)
				{
					HideInspector(null);
					MessageDisplay.Exception(this, ex);
				}
			}
			else
			{
				HideInspector(null);
			}
		}

		void HideInspector(string message)
		{
			_inspectorBlank.Message = message;
			_inspector.Hide();
			_inspectorBlank.Show();
		}

		public void SetStatusBarText(string text)
		{
			Host.SetStatusBarText(text);
		}

		public void RefreshFolders()
		{
			Host.RefreshFolders();
		}

		void IMainWindow.RunTemporaryExportProfile(ExportProfile profile)
		{
			Host.RunTemporaryExportProfile(profile);
		}

		void IMessageListView.OpenFolderAndSelectMail(ArchivedMessage msg)
		{
			int gid = msg.ArchiveInfo.Gid;
			long mid = msg.ArchiveInfo.Mid;
			// The host selects the message's folder first, then the explorer focuses the row that
			// matches gid and mid.
			Host.SelectFolder(msg.ArchiveInfo.Folder);
			_explorer.SetFocusedIndex(gid, mid);
		}

		void IMessageListView.NotifyMessageDeleted(int gid, long mid)
		{
			_explorer.NotifyMessageDeleted(gid, mid);
		}

		void IMessageListView.ShowRetentionDetails(MessageArchiveInfo archiveInfo)
		{
			RetentionPolicy rentInfo;
			RetentionPolicy autoInfo;
			RetentionPolicy delInfos;
			ClientContext.Current.Intf.RetentionPoliciesGetRetentionDetails(archiveInfo.Gid, archiveInfo.Mid, out rentInfo, out autoInfo, out delInfos);
			AdminTools.MessageRetentionDetailsDialog.ShowDialog(this, rentInfo, autoInfo, delInfos, archiveInfo);
		}

		public IEnumerable<IExportWizard> EnumExportWizards()
		{
			return this.Host.EnumExportWizards();
		}

		public string CurrentSelectionIdentifier
		{
			get
			{
				return this._currentSelectionIdentifier;
			}
		}

		public void MoveCurrentSelectionTo(string folder)
		{
			this._explorer.MoveCurrentSelectionTo(folder);
		}

		#endregion Methods


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.panel2);
            this.splitContainer1.Size = new System.Drawing.Size(700, 600);
            this.splitContainer1.SplitterDistance = 250;
            this.splitContainer1.SplitterWidth = 6;
            this.splitContainer1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(250, 600);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.White;
            this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(444, 600);
            this.panel2.TabIndex = 0;
            // 
            // PageFolderView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.splitContainer1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "PageFolderView";
            this.Size = new System.Drawing.Size(700, 600);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
	}
}
