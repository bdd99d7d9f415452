/*
 * Lets the user choose between synchronizing all directory groups and a checked subset. ShowDialog
 * fills a two-column check-box grid from the supplied groups, pre-checks the keys already in
 * selectedGroups and picks the radio button from whether that list is empty. UpdateUI keeps the
 * grid usable only in subset mode. It also enables OK only when sync-all is chosen or at least one
 * group is checked. On OK the caller's list is replaced with the result, and an empty list stands
 * for sync all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Represents the dialog for selecting AD groups.
	/// </summary>
	public class GroupBrowserDialog : MSForm
	{
		/// <summary>
		/// Creates a new instance of the <see cref="GroupBrowserDialog"/> class.
		/// </summary>
		public GroupBrowserDialog()
		{
			InitializeComponent();
			localizer.Execute( this.GetType().Assembly );

			grid.SmallImageList = ImageListFactory.CreateSmallImageList( new Bitmap[] { Icons.User16 } );
		}

		/// <summary>
		/// Shows the group browser dialog.
		/// </summary>
		/// <param name="owner">The owner of the dialog.</param>
		/// <param name="groups">A <see cref="IEnumerable{DirectoryGroup}"/> of groups to select from.</param>
		/// <param name="selectedGroups">A <see cref="List{String}"/> where the selected groups are added to.</param>
		/// <returns><c>true</c> if the dialog was ended by pressing "OK". Otherwise, <c>false</c>.</returns>
		public static Boolean ShowDialog( IWin32Window owner, IEnumerable<DirectoryGroup> groups, List<String> selectedGroups )
		{
			// Both arguments are required. selectedGroups is read for the initial state and
			// overwritten on OK.
			if( groups == null )
			{
				throw new ArgumentNullException( "groups" );
			}

			if( selectedGroups == null )
			{
				throw new ArgumentNullException( "selectedGroups" );
			}

			using( GroupBrowserDialog dialog = new GroupBrowserDialog() )
			{
				dialog.grid.Rows.Clear();

				foreach( DirectoryGroup group in groups )
				{
					String name = group.Name;
					// With a user count, the description is built from the resource string and
					// normalized. Otherwise the raw description is shown.
					String desc = group.UserCount != null ? TextNormalizer.Normalize( StringResources.DirectoryGroupDescWithUserCount( group.Description, group.UserCount.Value ) ) : group.Description;

					// The group name is the row key that SetCheckedKeys and GetCheckedKeys work
					// with, and the two strings fill the grid's two columns.
					dialog.grid.Rows.Add( group.Name, 0, -1, new String[] { name, desc } );
				}

				dialog.grid.Populate();
				// Runs after Populate, once the rows exist.
				dialog.grid.SetCheckedKeys( selectedGroups );
				// Exactly one of these two assignments turns its button on from the unchecked
				// default. CheckedChanged therefore fires and UpdateUI sets the grid and OK state
				// before display. For example, two preselected groups give group mode with the
				// grid enabled.
				dialog.rdbSyncAll.Checked = selectedGroups.Count == 0;
				dialog.rdbSyncGroups.Checked = selectedGroups.Count != 0;

				if( dialog.ShowDialog( owner ) == DialogResult.OK )
				{
					// Cleared in every OK case, so choosing sync all returns the list empty.
					selectedGroups.Clear();

					if( dialog.rdbSyncGroups.Checked )
					{
						selectedGroups.AddRange( dialog.grid.GetCheckedKeys<String>() );
					}

					return true;
				}
				else
				{
					return false;
				}
			}
		}

		private void btnHelp_Click( Object? sender, EventArgs e )
		{
			HelpRequester.ProcessHelpRequest( this );
		}

		private void rdbSyncAll_CheckedChanged( Object? sender, EventArgs e )
		{
			UpdateUI();
		}

		private void rdbSyncGroups_CheckedChanged( Object? sender, EventArgs e )
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			grid.Enabled = rdbSyncGroups.Checked;
			// In group mode with no group checked, OK is disabled, so an empty result can only
			// mean sync all.
			btnOK.Enabled = rdbSyncAll.Checked || grid.GetCheckedKeys().Count > 0;
		}

		private void grid_CheckedKeysChanged( Object? sender, EventArgs e )
		{
			UpdateUI();
		}

		private void GroupBrowserDialog_Shown( Object? sender, EventArgs e )
		{
			// Subscribed only once the form is shown, so the checks made by SetCheckedKeys during
			// setup do not reach UpdateUI through this handler.
			grid.CheckedKeysChanged += new EventHandler( grid_CheckedKeysChanged );
		}

		#region Vom Windows Form-Designer generierter Code

		private System.ComponentModel.IContainer? components;
		private MSButton btnOK;
		private MSButton btnCancel;
		private FormLocalizer localizer;
		private MSButton btnHelp;
		private SimpleDataGrid grid;
		private MSRadioButton rdbSyncAll;
		private MSRadioButton rdbSyncGroups;

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose( Boolean disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf nicht
		/// mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new MSButton();
			this.btnCancel = new MSButton();
			this.localizer = new FormLocalizer( this.components );
			this.btnHelp = new MSButton();
			this.grid = new SimpleDataGrid();
			this.rdbSyncAll = new MSRadioButton();
			this.rdbSyncGroups = new MSRadioButton();
			( (System.ComponentModel.ISupportInitialize)( this.localizer ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.grid ) ).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point( 251, 300 );
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName( this.btnOK, "" );
			this.localizer.SetResourceName( this.btnOK, "OK" );
			this.btnOK.Size = new System.Drawing.Size( 75, 23 );
			this.btnOK.TabIndex = 3;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 332, 300 );
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName( this.btnCancel, "" );
			this.localizer.SetResourceName( this.btnCancel, "Cancel" );
			this.btnCancel.Size = new System.Drawing.Size( 75, 23 );
			this.btnCancel.TabIndex = 4;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "GroupBrowserDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnHelp.Location = new System.Drawing.Point( 413, 300 );
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName( this.btnHelp, "" );
			this.localizer.SetResourceName( this.btnHelp, "Help" );
			this.btnHelp.Size = new System.Drawing.Size( 75, 23 );
			this.btnHelp.TabIndex = 5;
			this.btnHelp.Click += new System.EventHandler( this.btnHelp_Click );
			// 
			// grid
			// 
			this.grid.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.grid.ColumnTextAligns = null;
			this.grid.ColumnWidths = "180;240";
			this.grid.Location = new System.Drawing.Point( 32, 75 );
			this.grid.Name = "grid";
			this.localizer.SetPropertyName( this.grid, "" );
			this.localizer.SetResourceName( this.grid, "Grid" );
			this.grid.ShowCheckBoxes = true;
			this.grid.Size = new System.Drawing.Size( 456, 213 );
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 2;
			// 
			// rdbSyncAll
			// 
			this.rdbSyncAll.AutoSize = true;
			this.rdbSyncAll.Location = new System.Drawing.Point( 13, 19 );
			this.rdbSyncAll.Name = "rdbSyncAll";
			this.localizer.SetPropertyName( this.rdbSyncAll, "" );
			this.localizer.SetResourceName( this.rdbSyncAll, "SyncAll" );
			this.rdbSyncAll.Size = new System.Drawing.Size( 75, 17 );
			this.rdbSyncAll.TabIndex = 0;
			this.rdbSyncAll.TabStop = true;
			this.rdbSyncAll.UseVisualStyleBackColor = true;
			this.rdbSyncAll.CheckedChanged += new System.EventHandler( this.rdbSyncAll_CheckedChanged );
			// 
			// rdbSyncGroups
			// 
			this.rdbSyncGroups.AutoSize = true;
			this.rdbSyncGroups.Location = new System.Drawing.Point( 13, 46 );
			this.rdbSyncGroups.Name = "rdbSyncGroups";
			this.localizer.SetPropertyName( this.rdbSyncGroups, "" );
			this.localizer.SetResourceName( this.rdbSyncGroups, "SyncGroups" );
			this.rdbSyncGroups.Size = new System.Drawing.Size( 98, 17 );
			this.rdbSyncGroups.TabIndex = 1;
			this.rdbSyncGroups.TabStop = true;
			this.rdbSyncGroups.UseVisualStyleBackColor = true;
			this.rdbSyncGroups.CheckedChanged += new System.EventHandler( this.rdbSyncGroups_CheckedChanged );
			// 
			// GroupBrowserDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 501, 336 );
			this.Controls.Add( this.rdbSyncGroups );
			this.Controls.Add( this.rdbSyncAll );
			this.Controls.Add( this.grid );
			this.Controls.Add( this.btnHelp );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnOK );
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GroupBrowserDialog";
			this.Padding = new System.Windows.Forms.Padding( 10 );
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "Title" );
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Shown += new System.EventHandler( this.GroupBrowserDialog_Shown );
			( (System.ComponentModel.ISupportInitialize)( this.localizer ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.grid ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		#endregion
	}
}
