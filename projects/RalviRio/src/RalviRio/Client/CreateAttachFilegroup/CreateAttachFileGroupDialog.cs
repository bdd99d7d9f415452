/*
 * Runs the wizard that collects a file group's name, current flag and storage properties in
 * create, attach, edit or view mode. ShowDialog reads the store path, builds default Firebird
 * properties when create or attach get none, and passes one FileGroupProperties instance to every
 * page it builds. A page's SettingsChanged refreshes the Back and Next buttons. Next either
 * advances or, on the last page, writes the page's values and closes with OK, after which the name
 * and current flag go back through the ref parameters.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.CreateAttachFilegroup
{
	[HelpTopic("tech_storageloc")]
	public partial class CreateAttachFileGroupDialog : MSForm
	{
		#region Private Static

		/// <summary>
		/// Set on each ShowDialog call and read by GetStandardPath, so an instance made any other
		/// way sees the last call's path, or null.
		/// </summary>
		private static string masterDatabasePath;

		#endregion Private Static
		#region Private

		private string fileGroupName;
		private bool fileGroupCurrent;
		private AdminTools.CreateAttachFileGroupDialogShowKind _showKind;
		private FileGroupProperties _properties;

		private SelectFileGroupTypeControl _selectFileGroupTypeControl;
		private FirebirdPropertiesControl _firebirdPropertiesControl;
		private SqlServerPropertiesControl _sqlServerPropertiesControl;
		private PostgreSQLPropertiesControl _postgreSQLPropertiesControl;

		#endregion Private
		#region Public Static

		public static string MasterDatabasePath
		{
			get { return CreateAttachFileGroupDialog.masterDatabasePath; }
		}

		#endregion Public Static
		#region Public static methods

		public static void ShowDialog(
			IWin32Window owner,
			AdminTools.CreateAttachFileGroupDialogShowKind showKind,
			ref string name,
			ref FileGroupProperties properties,
			ref bool setCurrent
			)
		{
			masterDatabasePath = ClientContext.Current.Intf.StoreGetPath();

			// If this is create or attach mode and no properties are provided, assume Firebird and generate standard properties
			if (FlagsHelper.In(showKind, new[] { AdminTools.CreateAttachFileGroupDialogShowKind.Attach, AdminTools.CreateAttachFileGroupDialogShowKind.Create }) &&
				properties == null)
			{
				// With name "Sales" the database path is the store path combined with the safe
				// form of "Sales"; a null or empty name gives a null path here.
				properties = FileGroupProperties.CreateFirebirdInternalProperties(GetStandardDatabasePath(masterDatabasePath, name), "RalviRioFileGroup");
			}

			using (CreateAttachFileGroupDialog dialog = new CreateAttachFileGroupDialog(properties, showKind, name, setCurrent))
			{
				dialog.UpdateUI();

				// Any result but OK, including Escape through CancelButton or closing the window,
				// returns null properties and an empty name and leaves setCurrent unchanged.
				if (dialog.ShowDialog(owner) != DialogResult.OK)
				{
					properties = null;
					name = string.Empty;
					return;
				}

				// properties is not reassigned here: the caller keeps the instance the pages were
				// given and wrote into.
				setCurrent = dialog.FileGroupCurrent;
				name = dialog.FileGroupName;
			}
		}

		/// <summary>
		/// Returns the path to the database based on the "standard" pattern.
		/// </summary>
		/// <param name="name">If null, this method returns null.</param>
		public static string GetStandardDatabasePath(string masterDatabasePath, string name)
		{
			// Both null and empty names give null; otherwise the name is made file-name safe
			// before being combined under masterDatabasePath.
			if (!string.IsNullOrEmpty(name))
				return System.IO.Path.Combine(masterDatabasePath, PathHelper.CreateSafeFileName(name));
			return null;
		}

		internal string GetStandardPath()
		{
			return GetStandardDatabasePath(CreateAttachFileGroupDialog.masterDatabasePath, this.FileGroupName);
		}

		#endregion Public static methods
		#region Public

		public string FileGroupName
		{
			get { return this.fileGroupName; }
			set { this.fileGroupName = value; }
		}

		public bool FileGroupCurrent
		{
			get { return this.fileGroupCurrent; }
			set { this.fileGroupCurrent = value; }
		}

		#endregion Public
		#region Internal Construction

		private CreateAttachFileGroupDialog(FileGroupProperties properties, AdminTools.CreateAttachFileGroupDialogShowKind showKind, string name, bool setCurrent)
		{
			InitializeComponent();

			this._showKind = showKind;
			this._properties = properties;
			localizer.Execute(this.GetType().Assembly);

			this.FileGroupCurrent = setCurrent;
			this.FileGroupName = name;

			this._selectFileGroupTypeControl = new SelectFileGroupTypeControl(this, properties, showKind);
			this._firebirdPropertiesControl = new FirebirdPropertiesControl(this, properties, showKind);
			this._sqlServerPropertiesControl = new SqlServerPropertiesControl(this, properties, showKind);
			this._postgreSQLPropertiesControl = new PostgreSQLPropertiesControl(this, properties, showKind);

			_selectFileGroupTypeControl.SettingsChanged += Page_SettingsChanged;
			_firebirdPropertiesControl.SettingsChanged += Page_SettingsChanged;
			_sqlServerPropertiesControl.SettingsChanged += Page_SettingsChanged;
			_postgreSQLPropertiesControl.SettingsChanged += Page_SettingsChanged;

			switch (this._showKind)
			{
				case AdminTools.CreateAttachFileGroupDialogShowKind.Attach:
				{
					this.Text = SR.CAFGDlgAttachTitle;
					lblTitle.Text = SR.CAFGDlgAttachTitle;
					break;
				}
				case AdminTools.CreateAttachFileGroupDialogShowKind.Edit:
				{
					this.Text = SR.CAFGDlgEditTitle;
					lblTitle.Text = SR.CAFGDlgEditTitle;
					break;
				}
				case AdminTools.CreateAttachFileGroupDialogShowKind.View:
				{
					this.Text = SR.CAFGDlgViewTitle;
					lblTitle.Text = SR.CAFGDlgViewTitle;
					break;
				}
				// default shares this branch, so an unknown show kind gets the Create title.
				case AdminTools.CreateAttachFileGroupDialogShowKind.Create:
				default:
				{
					this.Text = SR.CAFGDlgCreateTitle;
					lblTitle.Text = SR.CAFGDlgCreateTitle;
					break;
				}
			}

			Size optimalSize;

			// Create shows only the Firebird page; every other mode gets the type selector
			// followed by the three back-end pages.
			if (FlagsHelper.In(showKind, new[] { AdminTools.CreateAttachFileGroupDialogShowKind.Create }))
			{
				optimalSize = this.wizard.SetPages(new Control[] { _firebirdPropertiesControl });
			}
			else
			{
				optimalSize = this.wizard.SetPages(new Control[] { _selectFileGroupTypeControl, _firebirdPropertiesControl, _sqlServerPropertiesControl, _postgreSQLPropertiesControl });
			}

			// The form only grows: if SetPages needs 500 px while the panel is 450 px, the form
			// widens by 50 px and the anchored panel stretches with it; a smaller optimal size
			// changes nothing.
			if (wizard.Width < optimalSize.Width)
				Width += (optimalSize.Width - wizard.Width);
			if (wizard.Height < optimalSize.Height)
				Height += (optimalSize.Height - wizard.Height);

			this.wizard.GoNext();
			UpdateUI();
		}

		#endregion

		#region Public Construction

		/// <summary>
		/// Builds no pages and leaves _properties null; it only lays out and localizes the form.
		/// </summary>
		public CreateAttachFileGroupDialog()
		{
			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);
		}

		#endregion

		private void Page_SettingsChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		#region OK/Cancel

		/// <summary>
		/// Nothing happens unless the current page's final checks pass; after that UpdateUI runs
		/// for every CanGoNext result, including a refusal.
		/// </summary>
		private void btnNext_Click(object sender, EventArgs e)
		{
			if (wizard.CurrentPageFinalChecksPassed())
			{
				// Taken before GoNext, so it is the page being left whose UpdateProperties runs
				// after the move; pages without this interface write nothing.
				IFileGroupPropertiesWizardPage target = wizard.CurrentPage as IFileGroupPropertiesWizardPage;

				switch (wizard.CanGoNext())
				{
					case WizardPanel.CanGoNextResult.SuccessNextStep:
						wizard.GoNext();
						if (target != null)
						{
							target.UpdateProperties();
						}
						break;
					// Properties are written before DialogResult is set, because setting it closes
					// the modal form and lets ShowDialog return.
					case WizardPanel.CanGoNextResult.SuccessLastPage:
						if (target != null)
						{
							target.UpdateProperties();
						}
						DialogResult = DialogResult.OK;
						break;
					default:
						break;
				}
				UpdateUI();
			}
		}

		#endregion

		#region Page Management

		private void btnBack_Click(object sender, EventArgs e)
		{
			wizard.GoBack();
			UpdateUI();
		}

		/// <summary>
		/// Back is hidden for a single-page wizard and otherwise enabled only when going back is
		/// possible.
		/// </summary>
		private void UpdateUI()
		{
			btnBack.Enabled = wizard.CanGoBack();
			btnBack.Visible = !wizard.IsSinglePageWizard;

			// Next follows the page's PageAccepting result and reads Finish on the last page,
			// otherwise the Next text plus " >".
			if (wizard.CurrentPage is IPageValidation wizardPage)
			{
				bool isLastPage = wizard.IsLastPage;
				btnNext.Enabled = wizardPage.PageAccepting();
				btnNext.Text = isLastPage ? SR.CAFGDlgFinishButtonText : (SR.CAFGDlgNextButtonText + " >");
			}
			else
			{
				btnNext.Enabled = false;
				btnNext.Text = SR.CAFGDlgFinishButtonText;
			}
		}

		#endregion

		#region Help

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}

		#endregion
	}
}
