/*
 * A Windows Forms admin page that lists user accounts in a sortable grid with a quick filter, and
 * lets an administrator create, edit, rename and delete accounts. DoRefresh fetches the list
 * through ClientContext.Current.Intf. It sorts the list with InternalSortUserList, using the
 * column and direction fields that grid_ColumnClick sets, and rebuilds every grid row with derived
 * privilege and authentication text. It then calls UpdateUI, which enables the buttons for the
 * current selection. Editing one user opens a per-user dialog, while editing several applies one
 * privilege set to every selected non-admin user inside a progress dialog. Create, rename and
 * delete refresh the grid afterwards and ask the host to refresh its folders.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;

#endregion

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Host must be assigned before create, rename or delete run, because those handlers call
	/// Host.RefreshFolders.
	/// </summary>
	[HelpTopic("umgm_users")]
	public class PageUsers : RalviRio.Controls.MSUserControl, IPage {
		/// <summary>
		/// Grid column index read by InternalSortUserList (0 to 4); any other value compares by
		/// user name only. It starts at 0, which sorts by user name ascending.
		/// </summary>
		private int _currentSortColumn;

		/// <summary>
		/// When true, the whole comparison result is negated, including the user-name tiebreak.
		/// </summary>
		private bool _currentSortDesc;

		private IPageHost host;

		private System.ComponentModel.IContainer components;

		private RalviRio.Controls.SimpleDataGrid grid;

		private RalviRio.Controls.MSButton btnDelete;

		private RalviRio.Controls.MSButton btnEdit;

		private RalviRio.Controls.MSButton btnCreateNew;

		private RalviRio.Controls.MSButton btnRefresh;

		private FormLocalizer localizer;

		private RalviRio.Controls.MSLabel lblUserCount;

		private RalviRio.Controls.MSButton btnCopyToClipboard;

		private RalviRio.Controls.MSTextBox edtQuickFilter;

		private RalviRio.Controls.MSLabel lblHelpText;

		private System.Windows.Forms.PictureBox pictureBox;

		private RalviRio.Controls.GroupLabel lblUsers;

		private RalviRio.Controls.MSLabel lblQuickSearch;

		private RalviRio.Controls.MSButton btnRename;

		public PageUsers() {
			InitializeComponent();
			localizer.Execute(this.GetType().Assembly);
			// The small user icon is only loaded outside the UI self-test context, so the grid has
			// no image list during self-tests.
			if (!UiSelfTest.__UISelfTestContext) {
				grid.SmallImageList = ImageListFactory.CreateSmallImageList(new Bitmap[] { RalviRio.Resources.Icons.User16 });
			}
		}

		public IPageHost Host {
			get {
				return host;
			}
			set {
				host = value;
			}
		}

		/// <summary>
		/// Entry point used by the page host; it loads the list from the server.
		/// </summary>
		public void Initialize() {
			DoRefresh();
		}

		private void DoRefresh() {
			UserInfoList userList = ClientContext.Current.Intf.UserList(false, true);
			userList.Sort(new Comparison<RalviRio.Common.Types.UserInfo>(InternalSortUserList));
			grid.Rows.Clear();
			// A refresh also clears any quick-filter text the user typed, so the new rows are
			// shown unfiltered.
			grid.QuickSearch = null;
			edtQuickFilter.Text = null;
			foreach (RalviRio.Common.Types.UserInfo userInfo in userList) {
				string system;
				// Admins get one label instead of a breakdown of their rights.
				if (userInfo.IsAdmin) {
					system = StringResources.UsersToolPrivAdministrator;
				} else {
					List<string> privilegeNames = new List<string>();
					if ((userInfo.Rights & UserRights.Login) == UserRights.Login) {
						privilegeNames.Add(StringResources.UsersToolPrivLogin);
					}
					if ((userInfo.Rights & UserRights.ChangePassword) == UserRights.ChangePassword) {
						privilegeNames.Add(StringResources.UsersToolPrivChangePassword);
					}
					// Import and ModifyImportProfiles form a pair: with both set the plain label
					// is shown, and with only one set the label gets a trailing asterisk. The
					// export pair below follows the same rule.
					if ((userInfo.Rights & (UserRights.Import | UserRights.ModifyImportProfiles)) != 0) {
						if ((userInfo.Rights & (UserRights.Import | UserRights.ModifyImportProfiles)) == (UserRights.Import | UserRights.ModifyImportProfiles)) {
							privilegeNames.Add(StringResources.UsersToolPrivArchive);
						} else {
							privilegeNames.Add(StringResources.UsersToolPrivArchive + "*");
						}
					}
					if ((userInfo.Rights & (UserRights.Export | UserRights.ModifyExportProfiles)) != 0) {
						if ((userInfo.Rights & (UserRights.Export | UserRights.ModifyExportProfiles)) == (UserRights.Export | UserRights.ModifyExportProfiles)) {
							privilegeNames.Add(StringResources.UsersToolPrivExport);
						} else {
							privilegeNames.Add(StringResources.UsersToolPrivExport + "*");
						}
					}
					if ((userInfo.Rights & UserRights.Delete) == UserRights.Delete) {
						privilegeNames.Add(StringResources.UsersToolPrivDelete);
					}
					if (privilegeNames.Count == 0) {
						privilegeNames.Add(StringResources.UsersToolPrivNone);
					}
					system = TextNormalizer.SafeJoin(privilegeNames.ToArray(), ',', true);
				}
				// Any mode other than DirectoryServices is shown as integrated, and any MFA state
				// other than Disabled counts as MFA on, giving four possible texts.
				string authentication = ((userInfo.Auth == AuthenticationMode.DirectoryServices) ? ((userInfo.MFAStatus == ActivationState.Disabled) ? StringResources.UsersToolAuthDirectoryServices : StringResources.UsersToolAuthDirectoryServicesWithMFA) : ((userInfo.MFAStatus == ActivationState.Disabled) ? StringResources.UsersToolAuthIntegrated : StringResources.UsersToolAuthIntegratedWithMFA));
				// The row key is the user name, which UpdateUI, DoEdit and the button handlers
				// cast back to string. The five cells follow the column order that
				// InternalSortUserList indexes.
				grid.Rows.Add(userInfo.UserName, 0, -1, new string[] { userInfo.UserName, userInfo.FullName, FormatEmailAddresses(userInfo), system, authentication });
			}
			grid.Populate();
			// The count label is only filled when there are two or more rows; otherwise it is
			// cleared.
			if (grid.Rows.Count >= 2) {
				lblUserCount.Text = StringResources.UsersToolCount(grid.Rows.Count);
			} else {
				lblUserCount.Text = null;
			}
			UpdateUI();
		}

		private bool IsCloudSpecialUser(string userName) {
			return MessageIdNormalizer.IsCloudSpecialUser(ClientContext.Current.ProductType, userName);
		}

		/// <summary>
		/// Reads the "SMTP" mapping and returns null when it is missing or empty, the single
		/// address as is, or several addresses joined with commas.
		/// </summary>
		private static string FormatEmailAddresses(RalviRio.Common.Types.UserInfo userInfo) {
			string[] addresses;
			if (userInfo.Mappings.TryGetValue("SMTP", out addresses) && !(addresses == null || addresses.Length == 0)) {
				if (addresses.Length != 1) {
					return TextNormalizer.SafeJoin(addresses, ',', true);
				}
				return addresses[0];
			} else {
				return null;
			}
		}

		/// <summary>
		/// Column 3 puts admins first: true.CompareTo(false) is 1, negated to -1. Ties there fall
		/// back to the numeric Rights value. Column 4 orders by the Auth enum value, then puts
		/// MFA-disabled before enabled. Any remaining tie outside column 0 falls back to the user
		/// name.
		/// </summary>
		private int InternalSortUserList(RalviRio.Common.Types.UserInfo info1, RalviRio.Common.Types.UserInfo info2) {
			int result;
			switch (_currentSortColumn) {
			case 0:
				result = string.Compare(info1.UserName, info2.UserName, StringComparison.CurrentCultureIgnoreCase);
				break;
			case 1:
				result = string.Compare(info1.FullName, info2.FullName, StringComparison.CurrentCultureIgnoreCase);
				break;
			case 2:
				result = string.Compare(FormatEmailAddresses(info1), FormatEmailAddresses(info2), StringComparison.CurrentCultureIgnoreCase);
				break;
			case 3:
				result = -info1.IsAdmin.CompareTo(info2.IsAdmin);
				if (result == 0) {
					result = info1.Rights.CompareTo(info2.Rights);
				}
				break;
			case 4:
				result = ((int)info1.Auth).CompareTo((int)info2.Auth);
				if (result == 0) {
					result = ((info1.MFAStatus == ActivationState.Disabled) ? 0 : 1).CompareTo((info2.MFAStatus == ActivationState.Disabled) ? 0 : 1);
				}
				break;
			default:
				result = 0;
				break;
			}
			if (result == 0 && _currentSortColumn != 0) {
				result = string.Compare(info1.UserName, info2.UserName, StringComparison.CurrentCultureIgnoreCase);
			}
			if (_currentSortDesc) {
				result = -result;
			}
			return result;
		}

		/// <summary>
		/// Your own account may be edited but not renamed or deleted; names are matched ignoring
		/// case. A selected cloud special user disables all three buttons, and rename needs exactly
		/// one selection.
		/// </summary>
		private void UpdateUI() {
			object[] selectedKeys = grid.SelectedKeys;
			bool ownUserSelected = false;
			bool cloudSpecialUserSelected = false;
			foreach (string userName in selectedKeys) {
				if (string.Compare(userName, ClientContext.Current.UserName, StringComparison.InvariantCultureIgnoreCase) == 0) {
					ownUserSelected = true;
				}
				if (IsCloudSpecialUser(userName)) {
					cloudSpecialUserSelected = true;
				}
			}
			btnEdit.Enabled = selectedKeys.Length != 0 && !cloudSpecialUserSelected;
			btnRename.Enabled = selectedKeys.Length == 1 && !ownUserSelected && !cloudSpecialUserSelected;
			btnDelete.Enabled = selectedKeys.Length != 0 && !ownUserSelected && !cloudSpecialUserSelected;
		}

		/// <summary>
		/// The method returns silently if any cloud special user is selected. With exactly one
		/// selection the grid only refreshes when the dialog returns true.
		/// </summary>
		private void DoEdit() {
			object[] selected = grid.SelectedKeys;
			foreach (string userName in selected) {
				if (IsCloudSpecialUser(userName)) {
					return;
				}
			}
			if (selected.Length == 1) {
				string userName = (string)selected[0];
				if (UserInfoDialog.ShowDialog(this, userName)) {
					DoRefresh();
					return;
				}
			} else {
				GlobalPropertyStore globalProperties = ClientContext.Current.GlobalProperties;
				// Defaults come from global properties, and each null read falls back to the value
				// after ??.
				UserRights newRights = (UserRights)(globalProperties.ReadInt32("public.ldap.defaultPriv.rights") ?? (int)UserRights.Login);
				LoginPrivilege newLoginPrivileges = (LoginPrivilege)(globalProperties.ReadInt32("public.ldap.defaultPriv.login") ?? (int)LoginPrivilege.All);
				bool initializeMfa = globalProperties.ReadBoolean("public.ldap.defaultPriv.mfa") ?? false;
				FolderAccess newOwnFolderAccess = (FolderAccess)(globalProperties.ReadInt32("public.ldap.defaultPriv.ownFolderAccess") ?? (int)FolderAccess.Read);
				FolderAccessList newFolderAccessList = FolderAccessList.Deserialize(globalProperties.ReadString("public.ldap.defaultPriv.folderAccessList"));
				if (UserPrivilegesDialog.ShowDialog(this, false, ref newRights, ref newLoginPrivileges, ref newOwnFolderAccess, ref newFolderAccessList, ref initializeMfa)) {
					// Admins are skipped inside the loop and reported in one warning afterwards.
					bool unupdatedAdmins = false;
					ProgressDialog.Show(this, delegate(ProgressContext dialog) {
						dialog.ShowCancelButton();
						foreach (string userName in selected) {
							// Cancelling takes effect between users, so users already processed
							// keep their changes.
							dialog.SafeToCancel();
							RalviRio.Common.Types.UserInfo userInfo = ClientContext.Current.Intf.UserGetInfo(userName, false, false);
							if (userInfo.IsAdmin) {
								unupdatedAdmins = true;
							} else {
								// The distinguished name, full name, admin flag and auth mode are
								// kept; only the rights and login privileges are replaced.
								ClientContext.Current.Intf.UserUpdate(userName, userInfo.DistinguishedName, userInfo.FullName, userInfo.IsAdmin, newRights, newLoginPrivileges, userInfo.Auth);
								// MFA is only initialized or disabled when the user's current
								// state differs from the requested one.
								if (userInfo.MFAStatus == ActivationState.Disabled && initializeMfa) {
									ClientContext.Current.Intf.UserInitializeMFA(userInfo.UserName);
								}
								if (userInfo.MFAStatus != ActivationState.Disabled && !initializeMfa) {
									ClientContext.Current.Intf.UserDisableMFA(userInfo.UserName);
								}
								// Folder access is replaced, not merged: it is cleared, the list
								// is applied, and the user's own encoded folder is set last.
								ClientContext.Current.Intf.UserClearFolderAccess(userName);
								foreach (KeyValuePair<string, FolderAccess> keyValuePair in newFolderAccessList) {
									ClientContext.Current.Intf.UserSetFolderAccess(userName, keyValuePair.Key, keyValuePair.Value);
								}
								ClientContext.Current.Intf.UserSetFolderAccess(userName, FolderPathHelper.EncodePart(userName), newOwnFolderAccess);
							}
						}
					});
					DoRefresh();
					if (unupdatedAdmins) {
						MessageReporter.Warning(this, StringResources.UsersToolSelectionContainedUnchangedAdmins);
					}
				}
			}
		}

		/// <summary>
		/// A null result from the input box means cancel. The typed text becomes the full name as
		/// entered, while the login name is lowercased.
		/// </summary>
		private void btnCreateNew_Click(object sender, EventArgs e) {
			string userName = InputBox.Show(this, StringResources.UsersToolAddUserLoginName, false);
			if (userName == null) {
				return;
			}
			string fullName = userName;
			userName = userName.ToLowerInvariant();
			ClientContext.Current.Intf.UserAdd(userName, PasswordGenerator.Generate(userName), null, fullName, false, UserRights.Login | UserRights.ChangePassword | UserRights.Import | UserRights.ModifyImportProfiles, LoginPrivilege.All, AuthenticationMode.Integrated);
			ClientContext.Current.Intf.UserSetFolderAccess(userName, userName, FolderAccess.Read | FolderAccess.Write);
			DoRefresh();
			// Selecting the new row lets DoEdit, which reads the grid selection, open the
			// single-user dialog for it.
			grid.SelectedKey = userName;
			Host.RefreshFolders();
			DoEdit();
		}

		private void btnRename_Click(object sender, EventArgs e) {
			object[] selectedKeys = grid.SelectedKeys;
			if (selectedKeys.Length != 1) {
				return;
			}
			string oldUserName = (string)selectedKeys[0];
			string newUserName = InputBox.Show(this, StringResources.UsersToolRenameUserLoginName, false);
			if (newUserName == null) {
				return;
			}
			// The new name is lowercased like created names, and the row is reselected under that
			// name after the refresh.
			newUserName = newUserName.ToLowerInvariant();
			ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate {
				ClientContext.Current.Intf.UserRename(oldUserName, newUserName);
			});
			DoRefresh();
			grid.SelectedKey = newUserName;
			Host.RefreshFolders();
			MessageReporter.Warning(this, StringResources.UsersToolRenameUserSucceeded(oldUserName));
		}

		/// <summary>
		/// The check for your own account throws before any confirmation is shown. The confirmation
		/// text depends on whether one or several users are selected.
		/// </summary>
		private void btnDelete_Click(object sender, EventArgs e) {
			object[] selected = grid.SelectedKeys;
			if (selected.Length == 0) {
				return;
			}
			foreach (object key in selected) {
				string userName = (string)key;
				if (string.Compare(userName, ClientContext.Current.UserName, StringComparison.InvariantCultureIgnoreCase) == 0) {
					throw new ServerAccessDeniedException("Access denied.");
				}
			}
			if (selected.Length != 1) {
				if (!MessageReporter.Confirm(this, StringResources.UsersToolConfirmDeleteMultiple(selected.Length))) {
					return;
				}
			} else if (!MessageReporter.Confirm(this, StringResources.UsersToolConfirmDelete((string)selected[0]))) {
				return;
			}
			try {
				ProgressDialog.Show(this, ProgressFlags.Threadsafe, delegate(ProgressContext dialog) {
					dialog.ShowCancelButton();
					foreach (string userName in selected) {
						// A cancel stops between deletions. The ServerCancelledException is
						// ignored and the refresh below still shows which users remain.
						dialog.SafeToCancel();
						ClientContext.Current.Intf.UserDelete(userName);
					}
				});
			} catch (ServerCancelledException) {
			} catch (Exception ex) {
				MessageReporter.Exception(this, ex);
			}
			DoRefresh();
			Host.RefreshFolders();
		}

		private void grid_ItemActivate(object sender, EventArgs e) {
			DoEdit();
		}

		private void grid_SelectedKeyChanged(object sender, EventArgs e) {
			UpdateUI();
		}

		private void btnRefresh_Click(object sender, EventArgs e) {
			DoRefresh();
		}

		private void btnEdit_Click(object sender, EventArgs e) {
			DoEdit();
		}

		private void btnCopyToClipboard_Click(object sender, EventArgs e) {
			grid.InteractiveCopyToClipboard(this);
		}

		/// <summary>
		/// Filtering is left to the grid; the text is passed on as the user types.
		/// </summary>
		private void edtQuickFilter_TextChanged(object sender, EventArgs e) {
			grid.QuickSearch = edtQuickFilter.Text;
		}

		/// <summary>
		/// Enter is marked handled so it is not processed further, and focus moves to the grid.
		/// </summary>
		private void edtQuickFilter_KeyPress(object sender, KeyPressEventArgs e) {
			if (e.KeyChar == '\r') {
				e.Handled = true;
				ImageListFactory.Focus(grid.ControlToFocus);
			}
		}

		/// <summary>
		/// Clicking the active column flips the direction, and a new column starts ascending. Every
		/// click re-fetches the list from the server.
		/// </summary>
		private void grid_ColumnClick(object sender, ColumnClickEventArgs e) {
			if (_currentSortColumn == e.Column) {
				_currentSortDesc = !_currentSortDesc;
			} else {
				_currentSortColumn = e.Column;
				_currentSortDesc = false;
			}
			DoRefresh();
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The localizer resolves texts under the "PageUsers_" prefix, and the
		/// five ColumnWidths entries match the five cells added per row.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.btnDelete = new RalviRio.Controls.MSButton();
			this.btnEdit = new RalviRio.Controls.MSButton();
			this.btnCreateNew = new RalviRio.Controls.MSButton();
			this.lblUserCount = new RalviRio.Controls.MSLabel();
			this.edtQuickFilter = new RalviRio.Controls.MSTextBox();
			this.grid = new RalviRio.Controls.SimpleDataGrid();
			this.localizer = new FormLocalizer(this.components);
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblUsers = new RalviRio.Controls.GroupLabel();
			this.lblQuickSearch = new RalviRio.Controls.MSLabel();
			this.btnRename = new RalviRio.Controls.MSButton();
			this.btnRefresh = new RalviRio.Controls.MSButton();
			this.btnCopyToClipboard = new RalviRio.Controls.MSButton();
			this.pictureBox = new System.Windows.Forms.PictureBox();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
			base.SuspendLayout();
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			this.btnDelete.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnDelete.BackColor = System.Drawing.SystemColors.Control;
			this.btnDelete.Location = new System.Drawing.Point(381, 565);
			this.btnDelete.Name = "btnDelete";
			this.localizer.SetPropertyName(this.btnDelete, "");
			this.localizer.SetResourceName(this.btnDelete, "Delete");
			this.btnDelete.Size = new System.Drawing.Size(88, 23);
			this.btnDelete.TabIndex = 5;
			this.btnDelete.UseVisualStyleBackColor = true;
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			this.btnEdit.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnEdit.BackColor = System.Drawing.SystemColors.Control;
			this.btnEdit.Location = new System.Drawing.Point(193, 565);
			this.btnEdit.Name = "btnEdit";
			this.localizer.SetPropertyName(this.btnEdit, "");
			this.localizer.SetResourceName(this.btnEdit, "Edit");
			this.btnEdit.Size = new System.Drawing.Size(88, 23);
			this.btnEdit.TabIndex = 3;
			this.btnEdit.UseVisualStyleBackColor = true;
			this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
			this.btnCreateNew.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnCreateNew.BackColor = System.Drawing.SystemColors.Control;
			this.btnCreateNew.Location = new System.Drawing.Point(81, 565);
			this.btnCreateNew.Name = "btnCreateNew";
			this.localizer.SetPropertyName(this.btnCreateNew, "");
			this.localizer.SetResourceName(this.btnCreateNew, "CreateNew");
			this.btnCreateNew.Size = new System.Drawing.Size(106, 23);
			this.btnCreateNew.TabIndex = 2;
			this.btnCreateNew.UseVisualStyleBackColor = true;
			this.btnCreateNew.Click += new System.EventHandler(this.btnCreateNew_Click);
			this.lblUserCount.AutoSize = true;
			this.lblUserCount.Location = new System.Drawing.Point(78, 120);
			this.lblUserCount.Name = "lblUserCount";
			this.localizer.SetPropertyName(this.lblUserCount, "");
			this.localizer.SetResourceName(this.lblUserCount, "");
			this.lblUserCount.Size = new System.Drawing.Size(66, 13);
			this.lblUserCount.TabIndex = 4;
			this.lblUserCount.Text = "[UserCount]";
			this.edtQuickFilter.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.edtQuickFilter.Location = new System.Drawing.Point(587, 117);
			this.edtQuickFilter.Name = "edtQuickFilter";
			this.localizer.SetPropertyName(this.edtQuickFilter, "");
			this.localizer.SetResourceName(this.edtQuickFilter, "");
			this.edtQuickFilter.Size = new System.Drawing.Size(100, 21);
			this.edtQuickFilter.TabIndex = 0;
			this.edtQuickFilter.TextChanged += new System.EventHandler(this.edtQuickFilter_TextChanged);
			this.edtQuickFilter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtQuickFilter_KeyPress);
			this.grid.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.grid.ColumnsClickable = true;
			this.grid.ColumnTextAligns = null;
			this.grid.ColumnWidths = "150;150;185;125;185";
			this.grid.Location = new System.Drawing.Point(81, 152);
			this.grid.MultiSelect = true;
			this.grid.Name = "grid";
			this.localizer.SetPropertyName(this.grid, "");
			this.localizer.SetResourceName(this.grid, "Grid");
			this.grid.Size = new System.Drawing.Size(606, 402);
			this.grid.SmallImageList = null;
			this.grid.StateImageList = null;
			this.grid.TabIndex = 1;
			this.grid.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.grid_ColumnClick);
			this.grid.ItemActivate += new System.EventHandler(this.grid_ItemActivate);
			this.grid.SelectedKeyChanged += new System.EventHandler(this.grid_SelectedKeyChanged);
			this.localizer.ResourcePrefix = "PageUsers_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			this.lblHelpText.Location = new System.Drawing.Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(609, 46);
			this.lblHelpText.TabIndex = 101;
			this.lblUsers.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lblUsers.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblUsers.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblUsers.Location = new System.Drawing.Point(77, 82);
			this.lblUsers.Name = "lblUsers";
			this.localizer.SetPropertyName(this.lblUsers, "");
			this.localizer.SetResourceName(this.lblUsers, "Users");
			this.lblUsers.Size = new System.Drawing.Size(610, 21);
			this.lblUsers.TabIndex = 106;
			this.lblQuickSearch.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.lblQuickSearch.BackColor = System.Drawing.Color.Transparent;
			this.lblQuickSearch.Location = new System.Drawing.Point(409, 116);
			this.lblQuickSearch.Name = "lblQuickSearch";
			this.localizer.SetPropertyName(this.lblQuickSearch, "");
			this.localizer.SetResourceName(this.lblQuickSearch, "QuickSearch");
			this.lblQuickSearch.Size = new System.Drawing.Size(172, 21);
			this.lblQuickSearch.TabIndex = 107;
			this.lblQuickSearch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.btnRename.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.btnRename.BackColor = System.Drawing.SystemColors.Control;
			this.btnRename.Location = new System.Drawing.Point(287, 565);
			this.btnRename.Name = "btnRename";
			this.localizer.SetPropertyName(this.btnRename, "");
			this.localizer.SetResourceName(this.btnRename, "Rename");
			this.btnRename.Size = new System.Drawing.Size(88, 23);
			this.btnRename.TabIndex = 4;
			this.btnRename.UseVisualStyleBackColor = true;
			this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
			this.btnRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnRefresh.BackColor = System.Drawing.SystemColors.Control;
			this.btnRefresh.Image = RalviRio.Resources.Icons.Refresh16;
			this.btnRefresh.Location = new System.Drawing.Point(657, 564);
			this.btnRefresh.Name = "btnRefresh";
			this.localizer.SetPropertyName(this.btnRefresh, "");
			this.localizer.SetResourceName(this.btnRefresh, "");
			this.btnRefresh.Size = new System.Drawing.Size(30, 25);
			this.btnRefresh.TabIndex = 7;
			this.btnRefresh.UseVisualStyleBackColor = true;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			this.btnCopyToClipboard.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCopyToClipboard.BackColor = System.Drawing.SystemColors.Control;
			this.btnCopyToClipboard.Image = RalviRio.Resources.Icons.Copy16;
			this.btnCopyToClipboard.Location = new System.Drawing.Point(621, 564);
			this.btnCopyToClipboard.Name = "btnCopyToClipboard";
			this.localizer.SetPropertyName(this.btnCopyToClipboard, "");
			this.localizer.SetResourceName(this.btnCopyToClipboard, "");
			this.btnCopyToClipboard.Size = new System.Drawing.Size(30, 25);
			this.btnCopyToClipboard.TabIndex = 6;
			this.btnCopyToClipboard.UseVisualStyleBackColor = true;
			this.btnCopyToClipboard.Click += new System.EventHandler(this.btnCopyToClipboard_Click);
			this.pictureBox.Image = RalviRio.Resources.Icons.User48;
			this.pictureBox.Location = new System.Drawing.Point(16, 10);
			this.pictureBox.Name = "pictureBox";
			this.localizer.SetPropertyName(this.pictureBox, "");
			this.localizer.SetResourceName(this.pictureBox, "");
			this.pictureBox.Size = new System.Drawing.Size(48, 48);
			this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox.TabIndex = 100;
			this.pictureBox.TabStop = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			base.BackColor = System.Drawing.Color.White;
			base.Controls.Add(this.btnRename);
			base.Controls.Add(this.lblQuickSearch);
			base.Controls.Add(this.lblUsers);
			base.Controls.Add(this.btnRefresh);
			base.Controls.Add(this.btnCopyToClipboard);
			base.Controls.Add(this.pictureBox);
			base.Controls.Add(this.lblHelpText);
			base.Controls.Add(this.edtQuickFilter);
			base.Controls.Add(this.lblUserCount);
			base.Controls.Add(this.btnDelete);
			base.Controls.Add(this.grid);
			base.Controls.Add(this.btnEdit);
			base.Controls.Add(this.btnCreateNew);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			base.Name = "PageUsers";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			base.Size = new System.Drawing.Size(700, 600);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
