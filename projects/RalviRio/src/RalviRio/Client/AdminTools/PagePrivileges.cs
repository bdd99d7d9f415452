/*
 * Builds an admin page that lists archive folders with each non-admin user's access to them.
 * DoRefresh is the only loader. It collects one Privilege per user-folder grant from the user
 * list, adds a no-access row for each top-level folder not yet seen, sorts the rows by folder and
 * then user, and refills the grid. Initialize and the refresh button both call it, so the grid is
 * rebuilt from scratch each time rather than updated. The copy button passes the grid's current
 * rows to the grid's own clipboard export.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("umgm_privileges")]
	public class PagePrivileges: MSUserControl, IPage
	{
		#region IPage

		private IPageHost m_host;

		public IPageHost Host
		{
			get { return m_host; }
			set { m_host = value; }
		}

		/// <summary>
		/// Called by the page host; fills the grid the first time the page is shown.
		/// </summary>
		public void Initialize()
		{
			DoRefresh();
		}

		#endregion

		/// <summary>
		/// One grid row; UserName is null for a folder that no user has rights to, and Access is
		/// then FolderAccess.None.
		/// </summary>
		private class Privilege
		{
			public string FolderName;
			public string UserName;
			public FolderAccess Access;
		}

		public PagePrivileges()
		{
			InitializeComponent();
			m_localizer.Execute( GetType().Assembly );
			// Under the UI self-test the image list is never set, so grid rows have no folder
			// icon.
			if( UiSelfTest.__UISelfTestContext ) return;

			// The list holds one bitmap, so image index 0 in DoRefresh is the folder icon.
			grid.SmallImageList = ImageListFactory.CreateSmallImageList( new Bitmap[] { RalviRio.Resources.Icons.FolderClosed16 } );
		}

		private void btnRefresh_Click( object sender, EventArgs e )
		{
			DoRefresh();
		}

		private void DoRefresh()
		{
			var privileges = new List<Privilege>();
			var userOrFolderNames = new HashSet<string>();
			string currentFolder;
			int imageIndex;

			foreach( UserInfo userInfo in ClientContext.Current.Intf.UserList( true, false ) )
			{
				// Admins produce no rows; only their names are added to the set.
				if( userInfo.IsAdmin )
				{
					userOrFolderNames.Add( userInfo.UserName );
				}
				else
				{
					foreach( string folderName in userInfo.FolderAccessList.Keys )
					{
						privileges.Add( new Privilege { UserName = userInfo.UserName, FolderName = folderName, Access = userInfo.FolderAccessList[folderName] } );
						userOrFolderNames.Add( folderName );
					}
				}
			}

			// Add those folders that have no users with specific access rights.
			FolderTreeNode foldersRoot = ClientContext.Current.Intf.FolderGetChildFolders(
				null, // root folder
				1, // one level deep
				false
			);
			// Only the first level under the root is read, so subfolders never get no-access rows.
			if( foldersRoot.HasChildFolders )
			{
				foreach( FolderTreeNode folder in foldersRoot.ChildFolders )
				{
					if( !userOrFolderNames.Contains( folder.Name ) )
					{
						privileges.Add( new Privilege { UserName = null, FolderName = folder.Name, Access = FolderAccess.None } );
					}
				}
			}

			privileges.Sort(
				( Privilege a, Privilege b ) =>
				{
					int i;
					// String.Compare puts a null user name before any name, so a folder's
					// no-access row sorts first.
					i = String.Compare( a.FolderName, b.FolderName, StringComparison.CurrentCultureIgnoreCase );
					if( i == 0 )
					{
						i = String.Compare( a.UserName, b.UserName, StringComparison.CurrentCultureIgnoreCase );
					}
					return i;
				}
			);

			grid.Rows.Clear();
			currentFolder = null;
			// Starts at -1 so the first row gets sort index 0.
			imageIndex = -1;
			// Example: rows (A, alice), (A, bob), (B, null) get sort indexes 0, 1, 2 and folder
			// cells "A", "", "B"; only rows that show a folder name get the icon.
			foreach( Privilege privilege in privileges )
			{
				imageIndex++;
				string folderName;
				folderName = "";
				if( privilege.FolderName != currentFolder )
				{
					folderName = privilege.FolderName;
					currentFolder = privilege.FolderName;
				}
				grid.Rows.Add(
					imageIndex, // sort index
					folderName != "" ? 0 : -1, // image index
					-1, // state image index
					new string[] {
						folderName, // folder name (or empty string if folder already listed on a previous row)
						privilege.UserName, // user name
						FolderAccessFormatter.Format( privilege.Access ) // access mode
					}
				);
			}

			grid.Populate();
		}

		private void btnCopyToClipboard_Click( object sender, EventArgs e )
		{
			grid.InteractiveCopyToClipboard( this );
		}

		#region Component Designer

		private System.ComponentModel.IContainer components;

		private RalviRio.Controls.SimpleDataGrid grid;
		private RalviRio.Controls.MSButton btnRefresh;
		private RalviRio.FormLocalizer m_localizer;
		private RalviRio.Controls.MSButton btnCopyToClipboard;
		private RalviRio.Controls.MSLabel lblHelpText;
		private PictureBox pictureBox;
		private GroupLabel lblArchivesPrivileges;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns both localizers, so they are disposed together with the page.
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}


		#endregion Component Designer

		/// <summary>
		/// The grid's three column widths, 150;150;300, match the three strings each row adds in
		/// DoRefresh.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grid = new RalviRio.Controls.SimpleDataGrid();
			this.m_localizer = new RalviRio.FormLocalizer( this.components );
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblArchivesPrivileges = new RalviRio.Controls.GroupLabel();
			this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.btnRefresh = new RalviRio.Controls.MSButton();
			LocalizedComponent msDefaultLocalizer98 = new LocalizedComponent( this.components );
			((System.ComponentModel.ISupportInitialize)( this.grid )).BeginInit();
			((System.ComponentModel.ISupportInitialize)( this.m_localizer )).BeginInit();
			((System.ComponentModel.ISupportInitialize)( this.pictureBox )).BeginInit();
			this.SuspendLayout();
			// 
			// msDefaultLocalizer98
			// 
			this.m_localizer.SetPropertyName( msDefaultLocalizer98, "" );
			this.m_localizer.SetResourceName( msDefaultLocalizer98, "" );
			// 
			// grid
			// 
			this.grid.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.grid.ColumnTextAligns = null;
			this.grid.ColumnWidths = "150;150;300";
			this.grid.Location = new System.Drawing.Point( 81, 117 );
			this.grid.Name = "grid";
			this.m_localizer.SetPropertyName( this.grid, "" );
			this.m_localizer.SetResourceName( this.grid, "Grid" );
			this.grid.Size = new System.Drawing.Size( 606, 437 );
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 0;
			// 
			// m_localizer
			// 
			this.m_localizer.ResourcePrefix = "PagePrivileges_";
			this.m_localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblHelpText
			// 
			this.lblHelpText.Location = new System.Drawing.Point( 78, 16 );
			this.lblHelpText.Name = "lblHelpText";
			this.m_localizer.SetPropertyName( this.lblHelpText, "" );
			this.m_localizer.SetResourceName( this.lblHelpText, "HelpText" );
			this.lblHelpText.Size = new System.Drawing.Size( 609, 46 );
			this.lblHelpText.TabIndex = 101;
			// 
			// lblArchivesPrivileges
			// 
			this.lblArchivesPrivileges.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.lblArchivesPrivileges.Font = new System.Drawing.Font( "Tahoma", 10F );
			this.lblArchivesPrivileges.ForeColor = System.Drawing.Color.FromArgb( ( (int)( (byte)( 0 ) ) ), ( (int)( (byte)( 51 ) ) ), ( (int)( (byte)( 153 ) ) ) );
			this.lblArchivesPrivileges.Location = new System.Drawing.Point( 77, 82 );
			this.lblArchivesPrivileges.Name = "lblArchivesPrivileges";
			this.m_localizer.SetPropertyName( this.lblArchivesPrivileges, "" );
			this.m_localizer.SetResourceName( this.lblArchivesPrivileges, "ArchivesPrivileges" );
			this.lblArchivesPrivileges.Size = new System.Drawing.Size( 610, 21 );
			this.lblArchivesPrivileges.TabIndex = 102;
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
			this.btnCopyToClipboard.Image = RalviRio.Resources.Icons.Copy16;
			this.btnCopyToClipboard.Location = new System.Drawing.Point( 621, 564 );
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.m_localizer.SetPropertyName( this.btnCopyToClipboard, "" );
			this.m_localizer.SetResourceName( this.btnCopyToClipboard, "" );
			this.btnCopyToClipboard.Size = new System.Drawing.Size( 30, 25 );
			this.btnCopyToClipboard.TabIndex = 1;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler( this.btnCopyToClipboard_Click );
			// 
			// pictureBox
			// 
			this.pictureBox.Image = RalviRio.Resources.Icons.Key48;
			this.pictureBox.Location = new System.Drawing.Point( 16, 10 );
			this.pictureBox.Name = "pictureBox";
			this.m_localizer.SetPropertyName( this.pictureBox, "" );
			this.m_localizer.SetResourceName( this.pictureBox, "" );
			this.pictureBox.Size = new System.Drawing.Size( 48, 48 );
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 100;
			this.pictureBox.TabStop = false;
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = RalviRio.Resources.Icons.Refresh16;
			this.btnRefresh.Location = new System.Drawing.Point( 657, 564 );
			this.btnRefresh.Name = "btnRefresh";
			this.m_localizer.SetPropertyName( this.btnRefresh, "" );
			this.m_localizer.SetResourceName( this.btnRefresh, "" );
			this.btnRefresh.Size = new System.Drawing.Size( 30, 25 );
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler( this.btnRefresh_Click );
			// 
			// PagePrivileges
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.lblArchivesPrivileges );
			this.Controls.Add( this.lblHelpText );
			this.Controls.Add( this.btnCopyToClipboard );
			this.Controls.Add( this.pictureBox );
			this.Controls.Add( this.grid );
			this.Controls.Add( this.btnRefresh );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.Name = "PagePrivileges";
			this.m_localizer.SetPropertyName( this, "" );
			this.m_localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 700, 600 );
			((System.ComponentModel.ISupportInitialize)( this.grid )).EndInit();
			((System.ComponentModel.ISupportInitialize)( this.m_localizer )).EndInit();
			((System.ComponentModel.ISupportInitialize)( this.pictureBox )).EndInit();
			this.ResumeLayout( false );
		}
	}
}
