/*
 * Shows the stored credentials fetched through ClientContext.Current.Intf in a sortable grid,
 * optionally limited to one credential type, and lets the user create, edit, delete and finally
 * pick one. The static ShowDialog sets the filter, loads the list and the preselected id before
 * the form is shown, and the grid is first filled on Shown. RefreshGrid rebuilds the rows from
 * CredentialList in the current sort order and reselects SelectedCredentialId. After every create,
 * edit or delete, the list is reloaded from the service and the grid is rebuilt. Only the Apply
 * button yields an id to the caller; closing any other way returns null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.CredentialManager
{
    public partial class CredentialManagerDialog : MSForm
    {
        /// <summary>
        /// Zero-based grid column to sort by: 1 sorts by type, and 0 or any other value sorts by
        /// description.
        /// </summary>
        private int currentSortColumn;

        /// <summary>
        /// Set by a repeated click on the same column; a click on another column resets it to
        /// ascending.
        /// </summary>
        private bool currentSortDesc;

        /// <summary>
        /// None means no filtering; the value also decides which editor opens when a new credential
        /// is created.
        /// </summary>
        private RalviRio.Common.Types.CredentialType filteredCredentialType;

        private List<Credential> credentialList;

        /// <summary>
        /// Keeps the selection across grid rebuilds, because RefreshGrid clears all rows and
        /// reselects from this value.
        /// </summary>
        private long? selectedCredentialId;

        /// <summary>
        /// FilteredCredentialType must be set before GetFilteredCredentialList runs, because the
        /// filter reads it. The id is returned only on OK, so Close gives null even after edits.
        /// </summary>
        public static long? ShowDialog(IWin32Window owner, long? credentialIdToPreselect, RalviRio.Common.Types.CredentialType filteredCredentialType = RalviRio.Common.Types.CredentialType.None)
        {
            using (var dialog = new CredentialManagerDialog())
            {
                dialog.FilteredCredentialType = filteredCredentialType;
                dialog.CredentialList = dialog.GetFilteredCredentialList();
                dialog.SelectedCredentialId = credentialIdToPreselect;

                var result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    return dialog.SelectedCredentialId;
                }
            }

            return null;
        }

        public CredentialManagerDialog()
        {
            InitializeComponent();

            // Runs after InitializeComponent because it fills in the texts registered there for
            // each control.
            localizer.Execute(GetType().Assembly);
        }

        private RalviRio.Common.Types.CredentialType FilteredCredentialType
        {
            get => filteredCredentialType;
            set => filteredCredentialType = value;
        }

        public List<Credential> CredentialList
        {
            get => credentialList;
            private set => credentialList = value;
        }

        public long? SelectedCredentialId
        {
            get => selectedCredentialId;
            set => selectedCredentialId = value;
        }

        private void RefreshGrid()
        {
            // Saves the current row selection before the rows are cleared, so it can be restored
            // after the rebuild.
            if (grid.SelectedKey != null)
            {
                SelectedCredentialId = (long)grid.SelectedKey;
            }

            grid.Rows.Clear();

            var credentials = default(IEnumerable<Credential>);
            switch (currentSortColumn)
            {
                case 0:
                default:
                    credentials = CredentialList.OrderBy(x => x.Description);
                    break;

                case 1:
                    credentials = CredentialList.OrderBy(x => x.Type);
                    break;
            }

            if (currentSortDesc)
            {
                // Reversing the ascending order gives descending; credentials with equal keys also
                // swap their relative order.
                credentials = credentials.Reverse();
            }

            foreach (var credential in credentials)
            {
                // The credential id is the row key that SelectedKey later returns as a long; the
                // two strings fill the description and type columns.
                grid.Rows.Add(credential.CredentialId, -1, -1, new[] { credential.Description, CredentialTypeToDisplayString(credential.Type) });
            }

            grid.Populate();

            if (SelectedCredentialId != null)
            {
                grid.SelectedKey = SelectedCredentialId.Value;
            }
        }

        /// <summary>
        /// None and any type not listed here are shown as unknown.
        /// </summary>
        private string CredentialTypeToDisplayString(RalviRio.Common.Types.CredentialType type)
        {
            switch (type)
            {
                case RalviRio.Common.Types.CredentialType.Office365_Modern:
                    return StringResources.CredentialTypeOffice365Modern;

                case RalviRio.Common.Types.CredentialType.SignedEnvelope:
                    return StringResources.CredentialTypeSignedEnvelope;

                case RalviRio.Common.Types.CredentialType.None:
                default:
                    return StringResources.CredentialTypeUnknown;
            }
        }

        /// <summary>
        /// A null id means create, and the type then comes from the filter, so with no filter
        /// (None) no editor opens. For edit, the id must be in CredentialList, or First throws.
        /// </summary>
        private void EditCredential(long? credentialId)
        {
            var resultCredential = default(Credential);
            var selectedCredential = default(Credential);
            var typeForNewCredential = RalviRio.Common.Types.CredentialType.None;

            if (credentialId != null)
            {
                selectedCredential = CredentialList.First(x => x.CredentialId == credentialId.Value);
                typeForNewCredential = selectedCredential.Type;
            }
            else
            {
                typeForNewCredential = FilteredCredentialType;
            }

            switch (typeForNewCredential)
            {
                case RalviRio.Common.Types.CredentialType.Office365_Modern:
                    resultCredential = Office365ModernCredentialsDialog.ShowDialog(this, selectedCredential);
                    break;

                case RalviRio.Common.Types.CredentialType.SignedEnvelope:
                    resultCredential = SignedEnvelopeCredentialsDialog.ShowDialog(this, selectedCredential);
                    break;

                case RalviRio.Common.Types.CredentialType.None:
                    break;
            }

            if (resultCredential != null)
            {
                CredentialList = GetFilteredCredentialList();
                SelectedCredentialId = resultCredential.CredentialId;
                // Clearing the grid selection first stops RefreshGrid from overwriting the
                // returned id with the old row's id.
                grid.SelectedKey = null;
                RefreshGrid();
            }
        }

        /// <summary>
        /// With filter None, returns the service's list as is; otherwise returns a new list holding
        /// only credentials of the filtered type.
        /// </summary>
        private List<Credential> GetFilteredCredentialList()
        {
            var allCredentials = ClientContext.Current.Intf.CredentialsGet();

            if (FilteredCredentialType == RalviRio.Common.Types.CredentialType.None)
            {
                return allCredentials;
            }

            return allCredentials.Where(c => c.Type == FilteredCredentialType).ToList();
        }

        private void CredentialManagerDialog_Shown(object sender, EventArgs e)
        {
            RefreshGrid();
        }

        /// <summary>
        /// Example: sorted by column 0 ascending, clicking column 1 gives column 1 ascending, and
        /// clicking it again gives descending.
        /// </summary>
        private void grid_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (currentSortColumn == e.Column)
            {
                currentSortDesc = !currentSortDesc;
            }
            else
            {
                currentSortColumn = e.Column;
                currentSortDesc = false;
            }
            RefreshGrid();
        }

        private void btnCreate_Click(object sender, EventArgs e)
        {
            EditCredential(null);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form, and the static ShowDialog then returns
            // null.
            DialogResult = DialogResult.Cancel;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (grid.SelectedKey != null)
            {
                var credentialId = (long)grid.SelectedKey;
                var credential = CredentialList.FirstOrDefault(x => x.CredentialId == credentialId);
                if (credential != null)
                {
                    if (MessageDisplay.Confirm(this, StringResources.CredentialsDelete(credential.Description)))
                    {
                        ClientContext.Current.Intf.CredentialDelete(credentialId);
                        CredentialList = GetFilteredCredentialList();
                        // Both are cleared because the deleted row is gone; otherwise RefreshGrid
                        // would try to reselect it.
                        SelectedCredentialId = null;
                        grid.SelectedKey = null;
                        RefreshGrid();
                    }
                }
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if (grid.SelectedKey != null)
            {
                EditCredential((long)grid.SelectedKey);
            }
        }

        /// <summary>
        /// Wired to both ItemActivate and SelectedKeyChanged, so Edit and Delete are enabled only
        /// while a row is selected.
        /// </summary>
        private void grid_ItemActivate(object sender, EventArgs e)
        {
            btnDelete.Enabled = grid.SelectedKey != null;
            btnEdit.Enabled = grid.SelectedKey != null;
        }

        private void btn_ApplyClick(object sender, EventArgs e)
        {
            // With no row selected, the preselected id or the last saved id is still returned.
            if (grid.SelectedKey != null)
            {
                SelectedCredentialId = (long)grid.SelectedKey;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
