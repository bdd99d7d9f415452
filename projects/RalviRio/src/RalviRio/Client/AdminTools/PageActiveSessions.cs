/*
 * Lists the server's active sessions in a grid, oldest first, reloading them when the host calls
 * Initialize and when Refresh is clicked, while the copy button hands the grid to its own
 * clipboard routine. The constructor localizes texts from resources with the PageActiveSessions_
 * prefix before the self-test check, and sets the image list only after it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

using RalviRio.Controls;


namespace RalviRio.Client.AdminTools
{
	public class PageActiveSessions : MSUserControl, IPage
	{
		#region Variables
		/// <summary>
		/// Stored for the page contract; nothing in this class reads it except the Host getter.
		/// </summary>
		private IPageHost myHost;
		private System.ComponentModel.IContainer components;
		private RalviRio.Controls.SimpleDataGrid grid;
		private RalviRio.Controls.MSButton btnRefresh;
		private RalviRio.Controls.MSButton btnCopyToClipboard;
		private FormLocalizer localizer;
		private RalviRio.Controls.MSLabel lblHelpText;
		private System.Windows.Forms.PictureBox pictureBox;
		private RalviRio.Controls.GroupLabel lblActiveSessions;
		#endregion Variables

		#region Constructor
		public PageActiveSessions()
		{
			InitializeComponent();
			// Resources are looked up in the assembly that defines this page, using the prefix and
			// source set in InitializeComponent.
			this.localizer.Execute( this.GetType().Assembly );
            if (UiSelfTest.__UISelfTestContext)
                return;
			// The list holds a single icon, so its only image index is 0.
			grid.SmallImageList = ImageListFactory.CreateSmallImageList( new Bitmap[] {
						Resources.Icons.User16
					} );
		}
		#endregion Constructor

		#region IPage Member

		public IPageHost Host
		{
			get { return myHost; }
			set { myHost = value; }
		}

		/// <summary>
		/// Runs the same reload as the Refresh button, so the first display and later refreshes
		/// fill the grid the same way.
		/// </summary>
		public void Initialize()
		{
			DoRefresh();
		}

		private void DoRefresh()
		{
			// Copying into a List allows in-place sorting; an empty result leaves the grid empty
			// after the clear below.
			List<SessionInfo> activeSessionList = new List< SessionInfo >(
                ClientContext.Current.Intf.ActiveSessionList() );

			// List.Sort is not stable, so sessions with equal creation times may appear in either
			// order.
			activeSessionList.Sort( CompareActiveSessionInfoByCreated );

			// Clearing first makes each reload replace the rows instead of adding to those from
			// the previous call.
			grid.Rows.Clear();
			// Starting at -1 and incrementing before use gives row indexes 0, 1, 2 in sorted
			// order, so three sessions fill rows 0 to 2.
			int i = -1;
			foreach ( SessionInfo info in activeSessionList )
			{
				i++;
				// The six texts follow the column order; both times are converted from UTC to
				// local time and joined as short date, a space and long time.
				grid.Rows.Add( i, 0, -1, new string[] {
						info.UserName,
						info.CreatedUtc.ToLocalTime().ToShortDateString() + " " + info.CreatedUtc.ToLocalTime().ToLongTimeString(),
						info.LastAccessTimeUtc.ToLocalTime().ToShortDateString() + " " + info.LastAccessTimeUtc.ToLocalTime().ToLongTimeString(),
						info.MachineName,
						info.IPAddress,
						info.UserAgent
					} );
			}

			// Called once, after every row has been added, and also when the session list was
			// empty.
			grid.Populate();
		}

		/// <summary>
		/// Orders ascending by UTC creation time: a session created at 08:00 sorts before one
		/// created at 09:30.
		/// </summary>
		private static int CompareActiveSessionInfoByCreated( SessionInfo info1, SessionInfo info2 )
		{
			// DateTime.CompareTo compares ticks only and ignores Kind, so the order holds only
			// while both values are UTC.
			return info1.CreatedUtc.CompareTo( info2.CreatedUtc );
		}

		private void btnCopyToClipboard_Click( object sender, System.EventArgs e )
		{
			grid.InteractiveCopyToClipboard( this );
		}

		private void btnRefresh_Click( object sender, System.EventArgs e )
		{
			DoRefresh();
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			// The localizer and the localized component were created with this container; child
			// controls are disposed through the base call.
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grid = new RalviRio.Controls.SimpleDataGrid();
			this.localizer = new FormLocalizer( this.components );
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblActiveSessions = new RalviRio.Controls.GroupLabel();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
			this.btnRefresh = new RalviRio.Controls.MSButton();
			LocalizedComponent localizedComponent = new LocalizedComponent( this.components );
			( ( System.ComponentModel.ISupportInitialize )( this.grid ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.localizer ) ).BeginInit();
			( ( System.ComponentModel.ISupportInitialize )( this.pictureBox ) ).BeginInit();
			this.SuspendLayout();
			this.localizer.SetPropertyName( localizedComponent, "" );
			this.localizer.SetResourceName( localizedComponent, "" );
			// 
			// grid
			// 
			this.grid.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.grid.ColumnTextAligns = null;
			this.grid.ColumnWidths = "";
			this.grid.Location = new System.Drawing.Point( 81, 117 );
			this.grid.Name = "grid";
			this.localizer.SetPropertyName( this.grid, "" );
			this.localizer.SetResourceName( this.grid, "Grid" );
			this.grid.Size = new System.Drawing.Size( 606, 437 );
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 0;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageActiveSessions_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblHelpText
			// 
			this.lblHelpText.Location = new System.Drawing.Point( 78, 16 );
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName( this.lblHelpText, "" );
			this.localizer.SetResourceName( this.lblHelpText, "HelpText" );
			this.lblHelpText.Size = new System.Drawing.Size( 609, 46 );
			this.lblHelpText.TabIndex = 101;
			// 
			// lblActiveSessions
			// 
			this.lblActiveSessions.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lblActiveSessions.Font = new System.Drawing.Font( "Tahoma", 10F );
			this.lblActiveSessions.ForeColor = System.Drawing.Color.FromArgb( 0, 51, 153 );
			this.lblActiveSessions.Location = new System.Drawing.Point( 77, 82 );
			this.lblActiveSessions.Name = "lblActiveSessions";
			this.localizer.SetPropertyName( this.lblActiveSessions, "" );
			this.localizer.SetResourceName( this.lblActiveSessions, "ActiveSessions" );
			this.lblActiveSessions.Size = new System.Drawing.Size( 610, 21 );
			this.lblActiveSessions.TabIndex = 102;
			// 
			// pictureBox
			// 
			this.pictureBox.Image = global::RalviRio.Resources.Icons.Connection48;
			this.pictureBox.Location = new System.Drawing.Point( 16, 10 );
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName( this.pictureBox, "" );
			this.localizer.SetResourceName( this.pictureBox, "" );
			this.pictureBox.Size = new System.Drawing.Size( 48, 48 );
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 100;
			this.pictureBox.TabStop = false;
			// 
			// btnCopyToClipboard
			// 
			this.btnCopyToClipboard.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
			this.btnCopyToClipboard.Image = global::RalviRio.Resources.Icons.Copy16;
			this.btnCopyToClipboard.Location = new System.Drawing.Point( 621, 564 );
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName( this.btnCopyToClipboard, "" );
			this.localizer.SetResourceName( this.btnCopyToClipboard, "" );
			this.btnCopyToClipboard.Size = new System.Drawing.Size( 30, 25 );
			this.btnCopyToClipboard.TabIndex = 1;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler( this.btnCopyToClipboard_Click );
			// 
			// btnRefresh
			// 
			this.btnRefresh.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = global::RalviRio.Resources.Icons.Refresh16;
			this.btnRefresh.Location = new System.Drawing.Point( 657, 564 );
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName( this.btnRefresh, "" );
			this.localizer.SetResourceName( this.btnRefresh, "" );
			this.btnRefresh.Size = new System.Drawing.Size( 30, 25 );
			this.btnRefresh.TabIndex = 2;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler( this.btnRefresh_Click );
			// 
			// PageActiveSessions
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add( this.lblActiveSessions );
			this.Controls.Add( this.pictureBox );
			this.Controls.Add( this.lblHelpText );
			this.Controls.Add( this.btnCopyToClipboard );
			this.Controls.Add( this.btnRefresh );
			this.Controls.Add( this.grid );
			this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.Name = "PageActiveSessions";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 700, 600 );
			( ( System.ComponentModel.ISupportInitialize )( this.grid ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.localizer ) ).EndInit();
			( ( System.ComponentModel.ISupportInitialize )( this.pictureBox ) ).EndInit();
			this.ResumeLayout( false );

		}
	}
}
