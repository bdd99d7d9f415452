/*
 * First wizard page, where the user picks internal file-system, SQL Server or PostgreSQL storage;
 * each radio change writes the choice into the shared properties' Type and notifies the dialog.
 */
using System;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
	public partial class SelectFileGroupTypeControl : CreateAttachFileGroupBaseControl
	{
		#region Private

		private string _masterDatabasePath;

		#endregion

		#region Internal Construction

		public SelectFileGroupTypeControl(CreateAttachFileGroupDialog dialog, FileGroupProperties properties, AdminTools.CreateAttachFileGroupDialogShowKind showKind)
			: base(dialog, properties, showKind)
		{
			InitializeComponent();
			localizer.Execute(this.GetType().Assembly);

			this._masterDatabasePath = ClientContext.Current.Intf.StoreGetPath();
		}

		#endregion

		#region Public Construction

		public SelectFileGroupTypeControl()
		{
			InitializeComponent();
			localizer.Execute(this.GetType().Assembly);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Applicable only to Create and Attach; when really shown, not just tested, it clears the
		/// paths, database name and the dialog's FileGroupName first.
		/// </summary>
		public override bool PageShowing(bool testOnly)
		{
			bool isApplicable = _showKind == AdminTools.CreateAttachFileGroupDialogShowKind.Create
				|| _showKind == AdminTools.CreateAttachFileGroupDialogShowKind.Attach;

			if (isApplicable && !testOnly)
			{
				// reset standard settings
				_properties.DatabasePath = null;
				_properties.IndexPath = null;
				_properties.ContentPath = null;
				_properties.DatabaseName = null;
				_parentDialog.FileGroupName = null;

				UpdateUI(true);
			}

			return isApplicable;
		}

		/// <summary>
		/// Always accepts, so Next stays enabled here.
		/// </summary>
		public override bool PageAccepting()
		{
			return true;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The warning shows whenever SQL Server or PostgreSQL is chosen.
		/// </summary>
		protected void UpdateUI(bool sync)
		{
			this.msgAdvancedArchiveStoreWarning.Visible = !this.rdbInternalArchiveStore.Checked;
		}

		#endregion

		/// <summary>
		/// Any state besides the first two radios, including none checked, maps to PostgreSQL.
		/// </summary>
		public override void UpdateProperties()
		{
			if (rdbInternalArchiveStore.Checked)
				_properties.Type = "FileSystemInternal";
			else if (rdbSqlServerStorage.Checked)
				_properties.Type = "SQLServer";
			else
				_properties.Type = "PostgreSQL";
		}

		#region Events

		/// <summary>
		/// Fires for both the radio being unchecked and the one being checked, so Type is written
		/// twice per switch, ending with the new choice.
		/// </summary>
		private void rdb_CheckedChanged(object sender, EventArgs e)
		{
			UpdateProperties();
			RaiseSettingsChanged();
			UpdateUI(false);
		}
		#endregion
	}
}
