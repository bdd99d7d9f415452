/*
 * Backs one page of the profile editor dialog, showing only the setting groups that the edited
 * profile supports and writing every change straight back to that profile. The constructor reads
 * which settings the profile supports and sizes the page to match. On the first PageShowing call,
 * the settings are copied from the dialog's template profile. After that, every click or Leave
 * handler writes its control's value into the profile and calls UpdateUI, which redraws all
 * controls from the profile. The profile is the only state the page keeps; the controls are never
 * read back except in ApplyCutOffDates and the Leave handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Client.Profiles;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	/// <summary>
	/// Defines the advanced settings page for the <see cref="ProfileEditorDialog"/>.
	/// </summary>
	public class ProfileEditorDialogCommonSettings : MSUserControl, IPageValidation
	{
		/// <summary>
		/// Owning dialog that supplies Profile, ProfileTemplate and the page title. It is null when
		/// the parameterless constructor is used alone, and every method except the constructors
		/// and Dispose dereferences it.
		/// </summary>
		private ProfileEditorDialog dialog;
		/// <summary>
		/// These flags are set once in the dialog constructor from the profile's interface types
		/// and never change. They decide which panels are shown and which blocks of PageShowing and
		/// UpdateUI run.
		/// </summary>
		private bool hasFolders;
		private bool hasSentItemsFolders;
		private bool hasFilter;
		private bool hasDeleteCondition;
		private bool hasTimeout;
		private bool hasMaxThreads;
		private System.ComponentModel.IContainer components;
		private Panel pnlFolders;
		private MSLabel lblFolders;
		private MSButton btnChangeFolders;
		private Panel pnlFilter;
		private MSCheckBox chkIncludeUnread;
		private GroupLabel lblFoldersTitle;
		private GroupLabel lblFilterTitle;
		private Panel pnlDeleteCondition;
		private MSButton btnChangeDeleteCondition;
		private MSLabel lblDeleteCondition;
		private GroupLabel lblDeleteConditionTitle;
		private Panel pnlTimeout;
		private MSLabel lblTimeoutSeconds;
		private MSTextBox edtTimeout;
		private MSLabel lblTimeout;
		private GroupLabel lblTimeoutTitle;
		private PictureBox pictureBox1;
		private PictureBox pictureBox2;
		private PictureBox pictureBox3;
		private PictureBox pictureBox4;
		private MSLabel lblHelpText;
		/// <summary>
		/// Applies localized resource strings to controls, keyed by the resource names set in
		/// InitializeComponent.
		/// </summary>
		private ResourceLocalizer localizer;
		private MSCheckBox chkCutOffDate;
		private MSDateTimePicker dtpCutOffDateDate;
		private MSDateTimePicker dtpCutOffDateTime;
		private MSCheckBox chkCutOffDateUTC;
		private PictureBox pictureBox5;
		private MSRadioButton rdbCutOffDateVar;
		private MSRadioButton rdbCutOffDateFix;
		private MSComboBox cmbCutOffDateVarInterval;
		private MSTextBox edtCutOffDateVarNumber;
		private Panel pnlMaxThreads;
		private PictureBox pictureBox6;
		private MSLabel lblMaxThreadsMax;
		private MSTextBox edtMaxThreads;
		private MSLabel lblMaxThreads;
		private GroupLabel lblMaxThreadsTitle;
		private Panel pnlRetainFolder;
		private GroupLabel lblRetainFolder;
		private MSCheckBox chkRetainFolder;
		private PictureBox pictureBox7;
		private MSTextBox edtCutOffBeforeDateVarNumber;
		private MSDateTimePicker dtpCutOffBeforeDateDate;
		private MSRadioButton rdbCutOffBeforeDateVar;
		private MSRadioButton rdbCutOffBeforeDateFix;
		private MSComboBox cmbCutOffBeforeDateVarInterval;
		private PictureBox pictureBox8;
		private MSCheckBox chkCutOffBeforeDateUTC;
		private MSDateTimePicker dtpCutOffBeforeDateTime;
		private MSCheckBox chkCutOffBeforeDate;
		/// <summary>
		/// Makes the copy from the template in PageShowing happen only once, so showing the page
		/// again keeps the user's edits.
		/// </summary>
		private bool isFirstShow = true;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProfileEditorDialogCommonSettings()
		{
			InitializeComponent();
			// Resources are applied after InitializeComponent, because the localizer needs the
			// controls that method creates.
			this.localizer.Execute(this.GetType().Assembly);

			// Skips the runtime setup of the pickers, combos and label when the self-test flag is
			// set.
			if (!UiSelfTest.__UISelfTestContext)
			{
				this.dtpCutOffDateTime.MakeTimePicker();
				this.dtpCutOffBeforeDateTime.MakeTimePicker();

				cmbCutOffDateVarInterval.Items.Clear();
				cmbCutOffBeforeDateVarInterval.Items.Clear();
				// Adds one entry for each DateInterval value from 0 to 3, so a combo's
				// SelectedIndex can be cast directly back to DateInterval in ApplyCutOffDates.
				for (int i = 0; i < 4; i++)
				{
					cmbCutOffDateVarInterval.Items.Add(DateIntervalFormatter.Format((DateInterval)i, -1));
					cmbCutOffBeforeDateVarInterval.Items.Add(DateIntervalFormatter.Format((DateInterval)i, -1));
				}
				cmbCutOffDateVarInterval.SelectedIndex = 0;
				cmbCutOffBeforeDateVarInterval.SelectedIndex = 0;

				// The label shows the same upper bound that edtMaxThreads_Leave clamps to.
				lblMaxThreadsMax.Text = "(max " + Profile2.MaxThreadsMaxValue.ToString() + ")";
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dialog">The profile editor dialog.</param>
		public ProfileEditorDialogCommonSettings(ProfileEditorDialog dialog) : this()
		{
			this.dialog = dialog;

			Profile2 profile = dialog.Profile;
			// Each capability is found by checking whether the profile implements its interface.
			// The casts in later methods rely on these flags being true.
			this.hasFolders = profile is ISourceFolderFilter;
			this.hasFilter = profile is ICutOffMailFilter;
			this.hasSentItemsFolders = profile is ISentFolderDetection;
			this.hasDeleteCondition = profile is IDeleteFlaggedOptions;
			this.hasTimeout = profile is ITimeoutSettings;
			this.hasMaxThreads = profile is IThreadLimit;

			this.pnlFolders.Visible = this.hasFolders;
			this.pnlFilter.Visible = this.hasFilter;
			this.pnlDeleteCondition.Visible = this.hasDeleteCondition;
			this.pnlTimeout.Visible = this.hasTimeout;
			this.pnlMaxThreads.Visible = this.hasMaxThreads;

			// Sizes the page to the sum of the heights of its visible top-docked children. For
			// example, the help text (48) plus folders (68) plus filter (200) gives 316.
			// pnlRetainFolder is hidden at design time, so it is not counted here even if UpdateUI
			// shows it later.
			int height = 0;
			foreach (Control ctrl in this.Controls)
			{
				if (ctrl.Visible)
					height += ctrl.Height;
			}
			this.Height = height;
		}

		/// <summary>
		/// Called when the edit page of the dialog is going to be shown.
		/// </summary>
		/// <param name="testOnly">If <c>true</c> the control just has to determine if it must be visible.</param>
		public bool PageShowing(bool testOnly)
		{
			// Returns false, hiding the page, when none of these five capabilities is present.
			// hasMaxThreads is not part of this test.
			if (!this.hasFolders && 
				!this.hasFilter &&
				!this.hasDeleteCondition &&
				!this.hasTimeout &&
				!this.hasSentItemsFolders)
			{
				return false;
			}

			// In a test-only call, only visibility is reported, with no title change or copying.
			if (testOnly)
				return true;

			// The title depends on whether the dialog has an embedded editor.
			if (this.dialog.EmbeddedEditor != null)
				this.dialog.SetPageTitle(StringResources.ProfileEditorDialogSettingsAdvanced);
			else
				this.dialog.SetPageTitle(StringResources.ProfileEditorDialogSettings);

			this.lblHelpText.Text = StringResources.ProfileEditorDialogSettingsHelpText(this.dialog.Profile.GetDeleteDisplayName());

			if (this.isFirstShow)
			{
				this.isFirstShow = false;
				Profile2 profile = this.dialog.Profile;
				Profile2 template = this.dialog.ProfileTemplate;
				// Each block copies the template's values for one capability into the edited
				// profile. Lists are cleared and refilled, so the profile keeps its own list
				// objects.
				if (this.hasFolders)
				{
					ISourceFolderFilter sp = (ISourceFolderFilter)profile;
					sp.DisableAutoExcludeSourceFolders = ((ISourceFolderFilter)template).DisableAutoExcludeSourceFolders;
					sp.ExcludeSourceFolders.Clear();
					sp.ExcludeSourceFolders.AddRange(((ISourceFolderFilter)template).ExcludeSourceFolders);
					sp.IncludeSourceFolders.Clear();
					sp.IncludeSourceFolders.AddRange(((ISourceFolderFilter)template).IncludeSourceFolders);
				}
				if (this.hasSentItemsFolders)
				{
					// A template without a ProfileID does not pass on its sent-folder detection
					// flag. Detection is then switched on by setting the disable flag to false.
					if (template.ProfileID != null)
						((ISentFolderDetection)profile).DisableAutomaticDetectionOfSentFolders = ((ISentFolderDetection)template).DisableAutomaticDetectionOfSentFolders;
					else
						((ISentFolderDetection)profile).DisableAutomaticDetectionOfSentFolders = false;
					((ISentFolderDetection)profile).SentFolders.Clear();
					((ISentFolderDetection)profile).SentFolders.AddRange(((ISentFolderDetection)template).SentFolders);
				}
				if (this.hasFilter)
				{
					((ICutOffMailFilter)profile).ExcludeUnRead = ((ICutOffMailFilter)template).ExcludeUnRead;
					((ICutOffMailFilter)profile).CutOffDate = ((ICutOffMailFilter)template).CutOffDate;
					((ICutOffMailFilter)profile).CutOffDateVariable = ((ICutOffMailFilter)template).CutOffDateVariable;
					((ICutOffMailFilter)profile).CutOffBeforeDate = ((ICutOffMailFilter)template).CutOffBeforeDate;
					((ICutOffMailFilter)profile).CutOffBeforeDateVariable = ((ICutOffMailFilter)template).CutOffBeforeDateVariable;
				}
				if (this.hasDeleteCondition)
				{
					((IDeleteFlaggedOptions)profile).DeleteCondition = ((IDeleteFlaggedOptions)template).DeleteCondition;
					((IDeleteFlaggedOptions)profile).DeleteFlaggedMails = ((IDeleteFlaggedOptions)template).DeleteFlaggedMails;
				}
				if (this.hasTimeout)
				{
					((ITimeoutSettings)profile).Timeout = ((ITimeoutSettings)template).Timeout;
				}
				if (this.hasMaxThreads)
				{
					((IThreadLimit)profile).MaxThreads = ((IThreadLimit)template).MaxThreads;
				}
			}
			// Runs on every showing, not only the first, so the controls match the profile.
			UpdateUI();
			return true;
		}

		/// <summary>
		/// Called when the edit page of the dialog is going to be accepted.
		/// </summary>
		public bool PageAccepting()
		{
			// A 1x1 button placed off-screen is added and handed to ImageListFactory.Focus. If
			// focus moves to it, the field being edited raises Leave, and its handler commits the
			// pending text. Disposing the button removes it again. The method always returns true.
			using (Button b = new Button())
			{
				b.Location = new System.Drawing.Point(-100, -100);
				b.Size = new System.Drawing.Size(1, 1);
				this.Controls.Add(b);
				ImageListFactory.Focus(b);
			}
			return true;
		}

		/// <summary>
		/// Rebuilds every visible control from the profile. Each handler calls it after writing, so
		/// the page shows what the profile really stores, including clamped or defaulted values.
		/// </summary>
		private void UpdateUI()
		{
			Profile2 profile = this.dialog.Profile;

			if (this.hasFolders)
			{
				ISourceFolderFilter sp = (ISourceFolderFilter)profile;
				string includeExcludeString;
				if (profile is ISentFolderDetection)
				{
					ISentFolderDetection profileWithSentItemsFolders = (ISentFolderDetection)profile;
					// The sent-folder list and detection flag are passed only for profiles that
					// detect sent folders. The auto-excluded folders are passed as null once
					// auto-exclusion is disabled.
					includeExcludeString = ImportProfile2.FormatSourceFolderSummary(sp.IncludeSourceFolders, sp.ExcludeSourceFolders,
						profileWithSentItemsFolders.SentFolders, sp.DisableAutoExcludeSourceFolders ? null : sp.AutoExcludedSourceFolders,
						true, !profileWithSentItemsFolders.DisableAutomaticDetectionOfSentFolders);
				}
				else
				{
					includeExcludeString = ImportProfile2.FormatSourceFolderSummary(sp.IncludeSourceFolders, sp.ExcludeSourceFolders,
						null, sp.DisableAutoExcludeSourceFolders ? null : sp.AutoExcludedSourceFolders,
						false, false);
				}
				this.lblFolders.Text = includeExcludeString;
			}

			if (this.hasFilter)
			{
				ICutOffMailFilter spMSFilter = (ICutOffMailFilter)profile;

				// The box shows the inverse of ExcludeUnRead. chkIncludeUnread_Click depends on
				// this inversion.
				chkIncludeUnread.Checked = !spMSFilter.ExcludeUnRead;
				chkIncludeUnread.Enabled = spMSFilter.ExcludeUnReadSupported;

				DateTime? cutOffDate = spMSFilter.CutOffDate;
				DateInterval interval;
				int number;
				// Splits the stored variable string into an interval and a number.
				// DateInterval.None means no relative cut-off is set.
				DateIntervalFormatter.Deserialize(spMSFilter.CutOffDateVariable, out interval, out number);
				// The feature box is checked when either a fixed date or a relative interval is
				// stored. The two radios are enabled only while one of them is set.
				this.chkCutOffDate.Checked = cutOffDate != null || interval != DateInterval.None;
				this.rdbCutOffDateFix.Checked = cutOffDate != null;
				this.rdbCutOffDateFix.Enabled = cutOffDate != null || interval != DateInterval.None;
				this.dtpCutOffDateDate.Enabled = cutOffDate != null;
				this.dtpCutOffDateTime.Enabled = cutOffDate != null;
				this.chkCutOffDateUTC.Enabled = cutOffDate != null;
				if (cutOffDate != null)
				{
					this.dtpCutOffDateDate.Value = cutOffDate.Value;
					this.dtpCutOffDateTime.Value = cutOffDate.Value;
					this.chkCutOffDateUTC.Checked = cutOffDate.Value.Kind == DateTimeKind.Utc;
				}
				else
				{
					// With no fixed date, the pickers show today at 00:00 local. Turning the
					// feature on therefore stores today at midnight through ApplyCutOffDates,
					// because the fixed branch is taken when the relative radio is unchecked.
					this.dtpCutOffDateDate.Value = System.DateTime.Now.Date;
					this.dtpCutOffDateTime.Value = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
					this.chkCutOffDateUTC.Checked = false;
				}
				this.rdbCutOffDateVar.Checked = interval != DateInterval.None;
				this.rdbCutOffDateVar.Enabled = cutOffDate != null || interval != DateInterval.None;
				this.edtCutOffDateVarNumber.Enabled = interval != DateInterval.None;
				this.cmbCutOffDateVarInterval.Enabled = interval != DateInterval.None;
				if (interval != DateInterval.None)
				{
					this.edtCutOffDateVarNumber.Text = number.ToString();
					// The interval value is used as the combo index, floored at 0.
					this.cmbCutOffDateVarInterval.SelectedIndex = Math.Max((int)interval, 0);
				}
				else
				{
					// With no relative interval stored, the fields default to 1 and Month.
					this.edtCutOffDateVarNumber.Text = "1";
					this.cmbCutOffDateVarInterval.SelectedIndex = (int)DateInterval.Month;
				}

				// The "before" cut-off repeats the same mapping as above, using its own profile
				// properties and controls.
				cutOffDate = spMSFilter.CutOffBeforeDate;
				DateIntervalFormatter.Deserialize(spMSFilter.CutOffBeforeDateVariable, out interval, out number);
				this.chkCutOffBeforeDate.Checked = cutOffDate != null || interval != DateInterval.None;
				this.rdbCutOffBeforeDateFix.Checked = cutOffDate != null;
				this.rdbCutOffBeforeDateFix.Enabled = cutOffDate != null || interval != DateInterval.None;
				this.dtpCutOffBeforeDateDate.Enabled = cutOffDate != null;
				this.dtpCutOffBeforeDateTime.Enabled = cutOffDate != null;
				this.chkCutOffBeforeDateUTC.Enabled = cutOffDate != null;
				if (cutOffDate != null)
				{
					this.dtpCutOffBeforeDateDate.Value = cutOffDate.Value;
					this.dtpCutOffBeforeDateTime.Value = cutOffDate.Value;
					this.chkCutOffBeforeDateUTC.Checked = cutOffDate.Value.Kind == DateTimeKind.Utc;
				}
				else
				{
					this.dtpCutOffBeforeDateDate.Value = System.DateTime.Now.Date;
					this.dtpCutOffBeforeDateTime.Value = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
					this.chkCutOffBeforeDateUTC.Checked = false;
				}
				this.rdbCutOffBeforeDateVar.Checked = interval != DateInterval.None;
				this.rdbCutOffBeforeDateVar.Enabled = cutOffDate != null || interval != DateInterval.None;
				this.edtCutOffBeforeDateVarNumber.Enabled = interval != DateInterval.None;
				this.cmbCutOffBeforeDateVarInterval.Enabled = interval != DateInterval.None;
				if (interval != DateInterval.None)
				{
					this.edtCutOffBeforeDateVarNumber.Text = number.ToString();
					this.cmbCutOffBeforeDateVarInterval.SelectedIndex = Math.Max((int)interval, 0);
				}
				else
				{
					this.edtCutOffBeforeDateVarNumber.Text = "1";
					this.cmbCutOffBeforeDateVarInterval.SelectedIndex = (int)DateInterval.Month;
				}
			}

			if (this.hasDeleteCondition)
			{
				IDeleteFlaggedOptions spWDC = (IDeleteFlaggedOptions)profile;
				DeleteCondition condition = DeleteCondition.Deserialize(spWDC.DeleteCondition);

				string text = condition.Format(profile.GetDeleteDisplayName());
				// Text about deleting flagged mails is added only when the condition's Type is
				// non-zero and the option is on.
				if (condition.Type != 0 && spWDC.DeleteFlaggedMails)
					text += " " + spWDC.DeleteFlaggedMailsSummaryText;
				this.lblDeleteCondition.Text = text;
			}

			if (this.hasTimeout)
			{
				int timeout = ((ITimeoutSettings)profile).Timeout;
				// Zero or a negative value is shown as the default timeout.
				if (timeout > 0)
					this.edtTimeout.Text = timeout.ToString();
				else
					this.edtTimeout.Text = MailboxFactory.DefaultTimeout.ToString();
			}

			if (this.hasMaxThreads)
			{
				IThreadLimit spMaxThreads = (IThreadLimit)profile;
				this.edtMaxThreads.Text = spMaxThreads.MaxThreads.ToString();
			}

			ExportProfile spFolderStructure = profile as ExportProfile;
			// The panel is shown for export profiles other than Google Apps export. This method
			// never hides it again. Setting Checked to a new value raises CheckedChanged, which
			// runs chkRetainFolder_Click once more with the same value.
			if (spFolderStructure != null && !(profile is GoogleAppsExportProfile))
			{
				this.pnlRetainFolder.Visible = true;
				this.chkRetainFolder.Checked = spFolderStructure.RetainFolderStructure;
			}
		}

		/// <summary>
		/// The dialog works with positive flags ("exclude", "detect"), and the profile stores them
		/// negated. Only the flags are written back when the dialog returns true. UpdateUI runs in
		/// either case, so the folder summary refreshes.
		/// </summary>
		private void btnChangeFolders_Click(object sender, EventArgs e)
		{
			ISourceFolderFilter sp = (ISourceFolderFilter)this.dialog.Profile;
			ISentFolderDetection withSentItems = this.dialog.Profile as ISentFolderDetection;
			bool excludeSentItems = !sp.DisableAutoExcludeSourceFolders;
			bool detectSentItemsFolders = withSentItems != null && !withSentItems.DisableAutomaticDetectionOfSentFolders;
			List<string> detectedSentFolders = withSentItems != null ? withSentItems.SentFolders : null;
			if (FolderIncludeExcludeDialog.ShowDialog(this, this.dialog, sp.IncludeSourceFolders, sp.ExcludeSourceFolders, detectedSentFolders, ref excludeSentItems, ref detectSentItemsFolders))
			{
				sp.DisableAutoExcludeSourceFolders = !excludeSentItems;
				if (withSentItems != null)
				{
					withSentItems.DisableAutomaticDetectionOfSentFolders = !detectSentItemsFolders;
				}
			}
			UpdateUI();
		}

		/// <summary>
		/// AutoCheck is off, so Checked still holds the value from before the click, which is
		/// !ExcludeUnRead. Assigning it therefore toggles ExcludeUnRead. For example, false shows
		/// the box checked, the click sets true, and UpdateUI then unchecks the box.
		/// </summary>
		private void chkIncludeUnread_Click(object sender, EventArgs e)
		{
			((ICutOffMailFilter)this.dialog.Profile).ExcludeUnRead = this.chkIncludeUnread.Checked;
			UpdateUI();
		}

		/// <summary>
		/// Writes both cut-off settings from the controls into the profile. For each one, the fixed
		/// date and the variable string are mutually exclusive: at most one is non-null, and both
		/// are null when the feature box is unchecked.
		/// </summary>
		private void ApplyCutOffDates()
		{
			ICutOffMailFilter profile = (ICutOffMailFilter)this.dialog.Profile;
			if (this.chkCutOffDate.Checked)
			{
				if (!this.rdbCutOffDateVar.Checked)
				{
					System.DateTime date = this.dtpCutOffDateDate.Value;
					System.DateTime time = this.dtpCutOffDateTime.Value;
					DateTimeKind kind = this.chkCutOffDateUTC.Checked ? System.DateTimeKind.Utc : System.DateTimeKind.Local;
					// Takes year, month and day from the date picker and hour, minute and second
					// from the time picker, dropping milliseconds. The kind is UTC or Local
					// depending on the UTC box. For example, day D with 14:30 becomes D 14:30:00.
					System.DateTime d = new System.DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, kind);
					profile.CutOffDate = d;
					profile.CutOffDateVariable = null;
				}
				else
				{
					profile.CutOffDate = null;
					// The combo index is cast back to DateInterval. An unparsable number is stored
					// as 0.
					profile.CutOffDateVariable = DateIntervalFormatter.Serialize(
						(DateInterval)cmbCutOffDateVarInterval.SelectedIndex,
						TextNormalizer.ToInt32(this.edtCutOffDateVarNumber.Text) ?? 0);
				}
			}
			else
			{
				profile.CutOffDate = null;
				profile.CutOffDateVariable = null;
			}

			if (this.chkCutOffBeforeDate.Checked)
			{
				if (!this.rdbCutOffBeforeDateVar.Checked)
				{
					System.DateTime date = this.dtpCutOffBeforeDateDate.Value;
					System.DateTime time = this.dtpCutOffBeforeDateTime.Value;
					DateTimeKind kind = this.chkCutOffBeforeDateUTC.Checked ? System.DateTimeKind.Utc : System.DateTimeKind.Local;
					System.DateTime d = new System.DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second, kind);
					profile.CutOffBeforeDate = d;
					profile.CutOffBeforeDateVariable = null;
				}
				else
				{
					profile.CutOffBeforeDate = null;
					profile.CutOffBeforeDateVariable = DateIntervalFormatter.Serialize(
						(DateInterval)cmbCutOffBeforeDateVarInterval.SelectedIndex,
						TextNormalizer.ToInt32(this.edtCutOffBeforeDateVarNumber.Text) ?? 0);
				}
			}
			else
			{
				profile.CutOffBeforeDate = null;
				profile.CutOffBeforeDateVariable = null;
			}

			UpdateUI();
		}

		private void chkCutOffDate_Click(object sender, EventArgs e)
		{
			// Feature and UTC check boxes have AutoCheck off, so the handler toggles them itself
			// before ApplyCutOffDates reads them.
			this.chkCutOffDate.Checked = !this.chkCutOffDate.Checked;
			ApplyCutOffDates();
		}

		private void rdbCutOffDateFix_Click(object sender, EventArgs e)
		{
			// Radios have AutoCheck off, so both are set here to keep exactly one selected before
			// the dates are applied.
			this.rdbCutOffDateFix.Checked = true;
			this.rdbCutOffDateVar.Checked = false;
			ApplyCutOffDates();
		}

		private void rdbCutOffDateVar_Click(object sender, EventArgs e)
		{
			this.rdbCutOffDateFix.Checked = false;
			this.rdbCutOffDateVar.Checked = true;
			ApplyCutOffDates();
		}

		/// <summary>
		/// Pickers, number boxes and combos commit only on Leave, not on each change.
		/// </summary>
		private void dtpCutOffDateDate_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void dtpCutOffDateTime_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void chkCutOffDateUTC_Click(object sender, EventArgs e)
		{
			this.chkCutOffDateUTC.Checked = !this.chkCutOffDateUTC.Checked;
			ApplyCutOffDates();
		}

		private void edtCutOffDateVarNumber_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void cmbCutOffDateVarInterval_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void btnChangeDeleteCondition_Click(object sender, EventArgs e)
		{
			IDeleteFlaggedOptions profile = (IDeleteFlaggedOptions)this.dialog.Profile;
			string condition = profile.DeleteCondition;
			// A null flag is passed when flagged-mail deletion is unsupported. GetValueOrDefault
			// then stores false on OK.
			bool? deleteFlaggedMails = profile.DeleteFlaggedMailsSupported ? (bool?)profile.DeleteFlaggedMails : null;
			if (DeleteConditionDialog.ShowDialog(this, StringResources.DeleteConditionDialogTitle(this.dialog.Profile.GetDeleteDisplayName()), profile.DeleteFlaggedMailsCheckboxText, ref condition, ref deleteFlaggedMails))
			{
				profile.DeleteCondition = condition;
				profile.DeleteFlaggedMails = deleteFlaggedMails.GetValueOrDefault();
			}
			UpdateUI();
		}

		/// <summary>
		/// Unparsable, zero or negative text falls back to the default timeout. For example, "abc"
		/// and "-3" both store the default.
		/// </summary>
		private void edtTimeout_Leave(object sender, EventArgs e)
		{
			ITimeoutSettings profile = (ITimeoutSettings)this.dialog.Profile;
			int timeout;
			if (!int.TryParse(this.edtTimeout.Text.Trim(), out timeout))
				timeout = 0;
			if (timeout <= 0)
				timeout = MailboxFactory.DefaultTimeout;
			profile.Timeout = timeout;
			UpdateUI();
		}

		private void edtMaxThreads_Leave(object sender, EventArgs e)
		{
			IThreadLimit profile = (IThreadLimit)this.dialog.Profile;
			// Text that does not parse becomes 5, and the result is clamped to between 1 and the
			// profile maximum. For example, "0" becomes 1, and any value above the maximum becomes
			// the maximum.
			int maxThreads = TextNormalizer.ToInt32(this.edtMaxThreads.TextNormalized) ?? 5;
			maxThreads = Math.Min(Math.Max(maxThreads, 1), Profile2.MaxThreadsMaxValue);
			profile.MaxThreads = maxThreads;
			UpdateUI();
		}

		private void chkRetainFolder_Click(object sender, EventArgs e)
		{
			// This handler is wired to CheckedChanged with AutoCheck on, so Checked already holds
			// the new value.
			ExportProfile profile = (ExportProfile)this.dialog.Profile;
			profile.RetainFolderStructure = this.chkRetainFolder.Checked;
			UpdateUI();
		}

		private void chkCutOffBeforeDate_Click(object sender, EventArgs e)
		{
			this.chkCutOffBeforeDate.Checked = !this.chkCutOffBeforeDate.Checked;
			ApplyCutOffDates();
		}

		private void rdbCutOffBeforeDateFix_Click(object sender, EventArgs e)
		{
			this.rdbCutOffBeforeDateFix.Checked = true;
			this.rdbCutOffBeforeDateVar.Checked = false;
			ApplyCutOffDates();
		}

		private void rdbCutOffBeforeDateVar_Click(object sender, EventArgs e)
		{
			this.rdbCutOffBeforeDateFix.Checked = false;
			this.rdbCutOffBeforeDateVar.Checked = true;
			ApplyCutOffDates();
		}

		private void dtpCutOffBeforeDateDate_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void dtpCutOffBeforeDateTime_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void chkCutOffBeforeDateUTC_Click(object sender, EventArgs e)
		{
			this.chkCutOffBeforeDateUTC.Checked = !this.chkCutOffBeforeDateUTC.Checked;
			ApplyCutOffDates();
		}

		private void edtCutOffBeforeDateVarNumber_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		private void cmbCutOffBeforeDateVarInterval_Leave(object sender, EventArgs e)
		{
			ApplyCutOffDates();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposing components also disposes the localizer, which was created in that
			// container.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The panels are added to Controls in reverse order, because the last top-docked control
		/// added is placed highest. This gives, from the top: help text, folders, retain folder,
		/// filter, delete condition, timeout, and max threads. Most check boxes and radios set
		/// AutoCheck to false so their Click handlers control Checked.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.pnlFolders = new System.Windows.Forms.Panel();
			this.btnChangeFolders = new RalviRio.Controls.MSButton();
			this.lblFolders = new RalviRio.Controls.MSLabel();
			this.lblFoldersTitle = new RalviRio.Controls.GroupLabel();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.edtCutOffBeforeDateVarNumber = new RalviRio.Controls.MSTextBox();
			this.dtpCutOffBeforeDateDate = new RalviRio.Controls.MSDateTimePicker();
			this.rdbCutOffBeforeDateVar = new RalviRio.Controls.MSRadioButton();
			this.rdbCutOffBeforeDateFix = new RalviRio.Controls.MSRadioButton();
			this.cmbCutOffBeforeDateVarInterval = new RalviRio.Controls.MSComboBox();
			this.pictureBox8 = new System.Windows.Forms.PictureBox();
			this.chkCutOffBeforeDateUTC = new RalviRio.Controls.MSCheckBox();
			this.dtpCutOffBeforeDateTime = new RalviRio.Controls.MSDateTimePicker();
			this.chkCutOffBeforeDate = new RalviRio.Controls.MSCheckBox();
			this.edtCutOffDateVarNumber = new RalviRio.Controls.MSTextBox();
			this.dtpCutOffDateDate = new RalviRio.Controls.MSDateTimePicker();
			this.rdbCutOffDateVar = new RalviRio.Controls.MSRadioButton();
			this.rdbCutOffDateFix = new RalviRio.Controls.MSRadioButton();
			this.cmbCutOffDateVarInterval = new RalviRio.Controls.MSComboBox();
			this.pictureBox5 = new System.Windows.Forms.PictureBox();
			this.chkCutOffDateUTC = new RalviRio.Controls.MSCheckBox();
			this.dtpCutOffDateTime = new RalviRio.Controls.MSDateTimePicker();
			this.chkCutOffDate = new RalviRio.Controls.MSCheckBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.lblFilterTitle = new RalviRio.Controls.GroupLabel();
			this.chkIncludeUnread = new RalviRio.Controls.MSCheckBox();
			this.pnlDeleteCondition = new System.Windows.Forms.Panel();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.btnChangeDeleteCondition = new RalviRio.Controls.MSButton();
			this.lblDeleteCondition = new RalviRio.Controls.MSLabel();
			this.lblDeleteConditionTitle = new RalviRio.Controls.GroupLabel();
			this.pnlTimeout = new System.Windows.Forms.Panel();
			this.edtTimeout = new RalviRio.Controls.MSTextBox();
			this.pictureBox4 = new System.Windows.Forms.PictureBox();
			this.lblTimeoutSeconds = new RalviRio.Controls.MSLabel();
			this.lblTimeout = new RalviRio.Controls.MSLabel();
			this.lblTimeoutTitle = new RalviRio.Controls.GroupLabel();
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.pnlMaxThreads = new System.Windows.Forms.Panel();
			this.pictureBox6 = new System.Windows.Forms.PictureBox();
			this.lblMaxThreadsMax = new RalviRio.Controls.MSLabel();
			this.edtMaxThreads = new RalviRio.Controls.MSTextBox();
			this.lblMaxThreads = new RalviRio.Controls.MSLabel();
			this.lblMaxThreadsTitle = new RalviRio.Controls.GroupLabel();
			this.pnlRetainFolder = new System.Windows.Forms.Panel();
			this.chkRetainFolder = new RalviRio.Controls.MSCheckBox();
			this.lblRetainFolder = new RalviRio.Controls.GroupLabel();
			this.pnlFolders.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlFilter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.pnlDeleteCondition.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
			this.pnlTimeout.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlMaxThreads.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
			this.pnlRetainFolder.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlFolders
			// 
			this.pnlFolders.Controls.Add(this.btnChangeFolders);
			this.pnlFolders.Controls.Add(this.lblFolders);
			this.pnlFolders.Controls.Add(this.lblFoldersTitle);
			this.pnlFolders.Controls.Add(this.pictureBox7);
			this.pnlFolders.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFolders.Location = new System.Drawing.Point(0, 48);
			this.pnlFolders.Name = "pnlFolders";
			this.localizer.SetPropertyName(this.pnlFolders, "");
			this.localizer.SetResourceName(this.pnlFolders, "");
			this.pnlFolders.Size = new System.Drawing.Size(380, 68);
			this.pnlFolders.TabIndex = 0;
			// 
			// btnChangeFolders
			// 
			this.btnChangeFolders.Location = new System.Drawing.Point(338, 19);
			this.btnChangeFolders.Name = "btnChangeFolders";
			this.localizer.SetPropertyName(this.btnChangeFolders, "");
			this.localizer.SetResourceName(this.btnChangeFolders, "");
			this.btnChangeFolders.Size = new System.Drawing.Size(30, 23);
			this.btnChangeFolders.TabIndex = 2;
			this.btnChangeFolders.Text = "...";
			this.btnChangeFolders.UseVisualStyleBackColor = true;
			this.btnChangeFolders.Click += new System.EventHandler(this.btnChangeFolders_Click);
			// 
			// lblFolders
			// 
			this.lblFolders.Location = new System.Drawing.Point(35, 24);
			this.lblFolders.Name = "lblFolders";
			this.localizer.SetPropertyName(this.lblFolders, "");
			this.localizer.SetResourceName(this.lblFolders, "");
			this.lblFolders.Size = new System.Drawing.Size(297, 39);
			this.lblFolders.TabIndex = 1;
			this.lblFolders.Text = "[Folders]\r\n[Folders1]\r\n[Folders2]\r\n";
			this.lblFolders.UseMnemonic = false;
			// 
			// lblFoldersTitle
			// 
			this.lblFoldersTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblFoldersTitle.Location = new System.Drawing.Point(0, 0);
			this.lblFoldersTitle.Name = "lblFoldersTitle";
			this.localizer.SetPropertyName(this.lblFoldersTitle, "");
			this.localizer.SetResourceName(this.lblFoldersTitle, "FoldersTitle");
			this.lblFoldersTitle.Size = new System.Drawing.Size(380, 23);
			this.lblFoldersTitle.TabIndex = 0;
			// 
			// pictureBox7
			// 
			this.pictureBox7.Image = RalviRio.Resources.Icons.Folder16;
			this.pictureBox7.Location = new System.Drawing.Point(13, 23);
			this.pictureBox7.Name = "pictureBox7";
			this.localizer.SetPropertyName(this.pictureBox7, "");
			this.localizer.SetResourceName(this.pictureBox7, "");
			this.pictureBox7.Size = new System.Drawing.Size(16, 16);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox7.TabIndex = 12;
			this.pictureBox7.TabStop = false;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = RalviRio.Resources.Icons.Folder16;
			this.pictureBox1.Location = new System.Drawing.Point(13, 23);
			this.pictureBox1.Name = "pictureBox1";
			this.localizer.SetPropertyName(this.pictureBox1, "");
			this.localizer.SetResourceName(this.pictureBox1, "");
			this.pictureBox1.Size = new System.Drawing.Size(17, 15);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 12;
			this.pictureBox1.TabStop = false;
			// 
			// pnlFilter
			// 
			this.pnlFilter.Controls.Add(this.edtCutOffBeforeDateVarNumber);
			this.pnlFilter.Controls.Add(this.dtpCutOffBeforeDateDate);
			this.pnlFilter.Controls.Add(this.rdbCutOffBeforeDateVar);
			this.pnlFilter.Controls.Add(this.rdbCutOffBeforeDateFix);
			this.pnlFilter.Controls.Add(this.cmbCutOffBeforeDateVarInterval);
			this.pnlFilter.Controls.Add(this.pictureBox8);
			this.pnlFilter.Controls.Add(this.chkCutOffBeforeDateUTC);
			this.pnlFilter.Controls.Add(this.dtpCutOffBeforeDateTime);
			this.pnlFilter.Controls.Add(this.chkCutOffBeforeDate);
			this.pnlFilter.Controls.Add(this.edtCutOffDateVarNumber);
			this.pnlFilter.Controls.Add(this.dtpCutOffDateDate);
			this.pnlFilter.Controls.Add(this.rdbCutOffDateVar);
			this.pnlFilter.Controls.Add(this.rdbCutOffDateFix);
			this.pnlFilter.Controls.Add(this.cmbCutOffDateVarInterval);
			this.pnlFilter.Controls.Add(this.pictureBox5);
			this.pnlFilter.Controls.Add(this.chkCutOffDateUTC);
			this.pnlFilter.Controls.Add(this.dtpCutOffDateTime);
			this.pnlFilter.Controls.Add(this.chkCutOffDate);
			this.pnlFilter.Controls.Add(this.pictureBox2);
			this.pnlFilter.Controls.Add(this.lblFilterTitle);
			this.pnlFilter.Controls.Add(this.chkIncludeUnread);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFilter.Location = new System.Drawing.Point(0, 174);
			this.pnlFilter.Name = "pnlFilter";
			this.localizer.SetPropertyName(this.pnlFilter, "");
			this.localizer.SetResourceName(this.pnlFilter, "");
			this.pnlFilter.Size = new System.Drawing.Size(380, 200);
			this.pnlFilter.TabIndex = 2;
			// 
			// edtCutOffBeforeDateVarNumber
			// 
			this.edtCutOffBeforeDateVarNumber.Location = new System.Drawing.Point(152, 96);
			this.edtCutOffBeforeDateVarNumber.Name = "edtCutOffBeforeDateVarNumber";
			this.localizer.SetPropertyName(this.edtCutOffBeforeDateVarNumber, "");
			this.localizer.SetResourceName(this.edtCutOffBeforeDateVarNumber, "");
			this.edtCutOffBeforeDateVarNumber.Size = new System.Drawing.Size(36, 21);
			this.edtCutOffBeforeDateVarNumber.TabIndex = 8;
			this.edtCutOffBeforeDateVarNumber.Text = "1";
			this.edtCutOffBeforeDateVarNumber.Leave += new System.EventHandler(this.edtCutOffBeforeDateVarNumber_Leave);
			// 
			// dtpCutOffBeforeDateDate
			// 
			this.dtpCutOffBeforeDateDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpCutOffBeforeDateDate.Location = new System.Drawing.Point(152, 69);
			this.dtpCutOffBeforeDateDate.Name = "dtpCutOffBeforeDateDate";
			this.localizer.SetPropertyName(this.dtpCutOffBeforeDateDate, "");
			this.localizer.SetResourceName(this.dtpCutOffBeforeDateDate, "");
			this.dtpCutOffBeforeDateDate.Size = new System.Drawing.Size(84, 21);
			this.dtpCutOffBeforeDateDate.TabIndex = 4;
			this.dtpCutOffBeforeDateDate.Leave += new System.EventHandler(this.dtpCutOffBeforeDateDate_Leave);
			// 
			// rdbCutOffBeforeDateVar
			// 
			this.rdbCutOffBeforeDateVar.AutoCheck = false;
			this.rdbCutOffBeforeDateVar.AutoSize = true;
			this.rdbCutOffBeforeDateVar.Location = new System.Drawing.Point(68, 97);
			this.rdbCutOffBeforeDateVar.Name = "rdbCutOffBeforeDateVar";
			this.localizer.SetPropertyName(this.rdbCutOffBeforeDateVar, "");
			this.localizer.SetResourceName(this.rdbCutOffBeforeDateVar, "CutOffBeforeDateVar");
			this.rdbCutOffBeforeDateVar.Size = new System.Drawing.Size(145, 17);
			this.rdbCutOffBeforeDateVar.TabIndex = 7;
			this.rdbCutOffBeforeDateVar.UseVisualStyleBackColor = true;
			this.rdbCutOffBeforeDateVar.Click += new System.EventHandler(this.rdbCutOffBeforeDateVar_Click);
			// 
			// rdbCutOffBeforeDateFix
			// 
			this.rdbCutOffBeforeDateFix.AutoCheck = false;
			this.rdbCutOffBeforeDateFix.AutoSize = true;
			this.rdbCutOffBeforeDateFix.Location = new System.Drawing.Point(68, 71);
			this.rdbCutOffBeforeDateFix.Name = "rdbCutOffBeforeDateFix";
			this.localizer.SetPropertyName(this.rdbCutOffBeforeDateFix, "");
			this.localizer.SetResourceName(this.rdbCutOffBeforeDateFix, "CutOffBeforeDateFix");
			this.rdbCutOffBeforeDateFix.Size = new System.Drawing.Size(143, 17);
			this.rdbCutOffBeforeDateFix.TabIndex = 3;
			this.rdbCutOffBeforeDateFix.UseVisualStyleBackColor = true;
			this.rdbCutOffBeforeDateFix.Click += new System.EventHandler(this.rdbCutOffBeforeDateFix_Click);
			// 
			// cmbCutOffBeforeDateVarInterval
			// 
			this.cmbCutOffBeforeDateVarInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCutOffBeforeDateVarInterval.DropDownWidth = 65;
			this.cmbCutOffBeforeDateVarInterval.Location = new System.Drawing.Point(194, 96);
			this.cmbCutOffBeforeDateVarInterval.Name = "cmbCutOffBeforeDateVarInterval";
			this.localizer.SetPropertyName(this.cmbCutOffBeforeDateVarInterval, "");
			this.localizer.SetResourceName(this.cmbCutOffBeforeDateVarInterval, "");
			this.cmbCutOffBeforeDateVarInterval.Size = new System.Drawing.Size(65, 21);
			this.cmbCutOffBeforeDateVarInterval.TabIndex = 9;
			this.cmbCutOffBeforeDateVarInterval.Leave += new System.EventHandler(this.cmbCutOffBeforeDateVarInterval_Leave);
			// 
			// pictureBox8
			// 
			this.pictureBox8.Image = RalviRio.Resources.Icons.FilterDate16;
			this.pictureBox8.Location = new System.Drawing.Point(13, 46);
			this.pictureBox8.Name = "pictureBox8";
			this.localizer.SetPropertyName(this.pictureBox8, "");
			this.localizer.SetResourceName(this.pictureBox8, "");
			this.pictureBox8.Size = new System.Drawing.Size(16, 16);
			this.pictureBox8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox8.TabIndex = 27;
			this.pictureBox8.TabStop = false;
			// 
			// chkCutOffBeforeDateUTC
			// 
			this.chkCutOffBeforeDateUTC.AutoCheck = false;
			this.chkCutOffBeforeDateUTC.AutoSize = true;
			this.chkCutOffBeforeDateUTC.Location = new System.Drawing.Point(329, 72);
			this.chkCutOffBeforeDateUTC.Name = "chkCutOffBeforeDateUTC";
			this.localizer.SetPropertyName(this.chkCutOffBeforeDateUTC, "");
			this.localizer.SetResourceName(this.chkCutOffBeforeDateUTC, "");
			this.chkCutOffBeforeDateUTC.Size = new System.Drawing.Size(46, 17);
			this.chkCutOffBeforeDateUTC.TabIndex = 6;
			this.chkCutOffBeforeDateUTC.Text = "UTC";
			this.chkCutOffBeforeDateUTC.UseVisualStyleBackColor = true;
			this.chkCutOffBeforeDateUTC.Click += new System.EventHandler(this.chkCutOffBeforeDateUTC_Click);
			// 
			// dtpCutOffBeforeDateTime
			// 
			this.dtpCutOffBeforeDateTime.CustomFormat = "HH:mm";
			this.dtpCutOffBeforeDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpCutOffBeforeDateTime.Location = new System.Drawing.Point(242, 69);
			this.dtpCutOffBeforeDateTime.Name = "dtpCutOffBeforeDateTime";
			this.localizer.SetPropertyName(this.dtpCutOffBeforeDateTime, "");
			this.localizer.SetResourceName(this.dtpCutOffBeforeDateTime, "");
			this.dtpCutOffBeforeDateTime.ShowUpDown = true;
			this.dtpCutOffBeforeDateTime.Size = new System.Drawing.Size(81, 21);
			this.dtpCutOffBeforeDateTime.TabIndex = 5;
			this.dtpCutOffBeforeDateTime.Leave += new System.EventHandler(this.dtpCutOffBeforeDateTime_Leave);
			// 
			// chkCutOffBeforeDate
			// 
			this.chkCutOffBeforeDate.AutoCheck = false;
			this.chkCutOffBeforeDate.AutoSize = true;
			this.chkCutOffBeforeDate.Location = new System.Drawing.Point(38, 46);
			this.chkCutOffBeforeDate.Name = "chkCutOffBeforeDate";
			this.localizer.SetPropertyName(this.chkCutOffBeforeDate, "");
			this.localizer.SetResourceName(this.chkCutOffBeforeDate, "CutOffBeforeDate");
			this.chkCutOffBeforeDate.Size = new System.Drawing.Size(130, 17);
			this.chkCutOffBeforeDate.TabIndex = 2;
			this.chkCutOffBeforeDate.UseVisualStyleBackColor = true;
			this.chkCutOffBeforeDate.Click += new System.EventHandler(this.chkCutOffBeforeDate_Click);
			// 
			// edtCutOffDateVarNumber
			// 
			this.edtCutOffDateVarNumber.Location = new System.Drawing.Point(152, 170);
			this.edtCutOffDateVarNumber.Name = "edtCutOffDateVarNumber";
			this.localizer.SetPropertyName(this.edtCutOffDateVarNumber, "");
			this.localizer.SetResourceName(this.edtCutOffDateVarNumber, "");
			this.edtCutOffDateVarNumber.Size = new System.Drawing.Size(36, 21);
			this.edtCutOffDateVarNumber.TabIndex = 16;
			this.edtCutOffDateVarNumber.Text = "1";
			this.edtCutOffDateVarNumber.Leave += new System.EventHandler(this.edtCutOffDateVarNumber_Leave);
			// 
			// dtpCutOffDateDate
			// 
			this.dtpCutOffDateDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
			this.dtpCutOffDateDate.Location = new System.Drawing.Point(152, 143);
			this.dtpCutOffDateDate.Name = "dtpCutOffDateDate";
			this.localizer.SetPropertyName(this.dtpCutOffDateDate, "");
			this.localizer.SetResourceName(this.dtpCutOffDateDate, "");
			this.dtpCutOffDateDate.Size = new System.Drawing.Size(84, 21);
			this.dtpCutOffDateDate.TabIndex = 12;
			this.dtpCutOffDateDate.Leave += new System.EventHandler(this.dtpCutOffDateDate_Leave);
			// 
			// rdbCutOffDateVar
			// 
			this.rdbCutOffDateVar.AutoCheck = false;
			this.rdbCutOffDateVar.AutoSize = true;
			this.rdbCutOffDateVar.Location = new System.Drawing.Point(68, 171);
			this.rdbCutOffDateVar.Name = "rdbCutOffDateVar";
			this.localizer.SetPropertyName(this.rdbCutOffDateVar, "");
			this.localizer.SetResourceName(this.rdbCutOffDateVar, "CutOffDateVar");
			this.rdbCutOffDateVar.Size = new System.Drawing.Size(113, 17);
			this.rdbCutOffDateVar.TabIndex = 15;
			this.rdbCutOffDateVar.UseVisualStyleBackColor = true;
			this.rdbCutOffDateVar.Click += new System.EventHandler(this.rdbCutOffDateVar_Click);
			// 
			// rdbCutOffDateFix
			// 
			this.rdbCutOffDateFix.AutoCheck = false;
			this.rdbCutOffDateFix.AutoSize = true;
			this.rdbCutOffDateFix.Location = new System.Drawing.Point(68, 145);
			this.rdbCutOffDateFix.Name = "rdbCutOffDateFix";
			this.localizer.SetPropertyName(this.rdbCutOffDateFix, "");
			this.localizer.SetResourceName(this.rdbCutOffDateFix, "CutOffDateFix");
			this.rdbCutOffDateFix.Size = new System.Drawing.Size(111, 17);
			this.rdbCutOffDateFix.TabIndex = 11;
			this.rdbCutOffDateFix.UseVisualStyleBackColor = true;
			this.rdbCutOffDateFix.Click += new System.EventHandler(this.rdbCutOffDateFix_Click);
			// 
			// cmbCutOffDateVarInterval
			// 
			this.cmbCutOffDateVarInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbCutOffDateVarInterval.DropDownWidth = 65;
			this.cmbCutOffDateVarInterval.Location = new System.Drawing.Point(194, 170);
			this.cmbCutOffDateVarInterval.Name = "cmbCutOffDateVarInterval";
			this.localizer.SetPropertyName(this.cmbCutOffDateVarInterval, "");
			this.localizer.SetResourceName(this.cmbCutOffDateVarInterval, "");
			this.cmbCutOffDateVarInterval.Size = new System.Drawing.Size(65, 21);
			this.cmbCutOffDateVarInterval.TabIndex = 17;
			this.cmbCutOffDateVarInterval.Leave += new System.EventHandler(this.cmbCutOffDateVarInterval_Leave);
			// 
			// pictureBox5
			// 
			this.pictureBox5.Image = RalviRio.Resources.Icons.FilterDate16;
			this.pictureBox5.Location = new System.Drawing.Point(13, 120);
			this.pictureBox5.Name = "pictureBox5";
			this.localizer.SetPropertyName(this.pictureBox5, "");
			this.localizer.SetResourceName(this.pictureBox5, "");
			this.pictureBox5.Size = new System.Drawing.Size(16, 16);
			this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox5.TabIndex = 18;
			this.pictureBox5.TabStop = false;
			// 
			// chkCutOffDateUTC
			// 
			this.chkCutOffDateUTC.AutoCheck = false;
			this.chkCutOffDateUTC.AutoSize = true;
			this.chkCutOffDateUTC.Location = new System.Drawing.Point(329, 146);
			this.chkCutOffDateUTC.Name = "chkCutOffDateUTC";
			this.localizer.SetPropertyName(this.chkCutOffDateUTC, "");
			this.localizer.SetResourceName(this.chkCutOffDateUTC, "");
			this.chkCutOffDateUTC.Size = new System.Drawing.Size(46, 17);
			this.chkCutOffDateUTC.TabIndex = 14;
			this.chkCutOffDateUTC.Text = "UTC";
			this.chkCutOffDateUTC.UseVisualStyleBackColor = true;
			this.chkCutOffDateUTC.Click += new System.EventHandler(this.chkCutOffDateUTC_Click);
			// 
			// dtpCutOffDateTime
			// 
			this.dtpCutOffDateTime.CustomFormat = "HH:mm";
			this.dtpCutOffDateTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpCutOffDateTime.Location = new System.Drawing.Point(242, 143);
			this.dtpCutOffDateTime.Name = "dtpCutOffDateTime";
			this.localizer.SetPropertyName(this.dtpCutOffDateTime, "");
			this.localizer.SetResourceName(this.dtpCutOffDateTime, "");
			this.dtpCutOffDateTime.ShowUpDown = true;
			this.dtpCutOffDateTime.Size = new System.Drawing.Size(81, 21);
			this.dtpCutOffDateTime.TabIndex = 13;
			this.dtpCutOffDateTime.Leave += new System.EventHandler(this.dtpCutOffDateTime_Leave);
			// 
			// chkCutOffDate
			// 
			this.chkCutOffDate.AutoCheck = false;
			this.chkCutOffDate.AutoSize = true;
			this.chkCutOffDate.Location = new System.Drawing.Point(38, 120);
			this.chkCutOffDate.Name = "chkCutOffDate";
			this.localizer.SetPropertyName(this.chkCutOffDate, "");
			this.localizer.SetResourceName(this.chkCutOffDate, "CutOffDate");
			this.chkCutOffDate.Size = new System.Drawing.Size(98, 17);
			this.chkCutOffDate.TabIndex = 10;
			this.chkCutOffDate.UseVisualStyleBackColor = true;
			this.chkCutOffDate.Click += new System.EventHandler(this.chkCutOffDate_Click);
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = RalviRio.Resources.Icons.FilterRead16;
			this.pictureBox2.Location = new System.Drawing.Point(13, 23);
			this.pictureBox2.Name = "pictureBox2";
			this.localizer.SetPropertyName(this.pictureBox2, "");
			this.localizer.SetResourceName(this.pictureBox2, "");
			this.pictureBox2.Size = new System.Drawing.Size(16, 16);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox2.TabIndex = 13;
			this.pictureBox2.TabStop = false;
			// 
			// lblFilterTitle
			// 
			this.lblFilterTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblFilterTitle.Location = new System.Drawing.Point(0, 0);
			this.lblFilterTitle.Name = "lblFilterTitle";
			this.localizer.SetPropertyName(this.lblFilterTitle, "");
			this.localizer.SetResourceName(this.lblFilterTitle, "FilterTitle");
			this.lblFilterTitle.Size = new System.Drawing.Size(380, 23);
			this.lblFilterTitle.TabIndex = 0;
			// 
			// chkIncludeUnread
			// 
			this.chkIncludeUnread.AutoCheck = false;
			this.chkIncludeUnread.AutoSize = true;
			this.chkIncludeUnread.Location = new System.Drawing.Point(38, 23);
			this.chkIncludeUnread.Name = "chkIncludeUnread";
			this.localizer.SetPropertyName(this.chkIncludeUnread, "");
			this.localizer.SetResourceName(this.chkIncludeUnread, "IncludeUnread");
			this.chkIncludeUnread.Size = new System.Drawing.Size(112, 17);
			this.chkIncludeUnread.TabIndex = 1;
			this.chkIncludeUnread.UseVisualStyleBackColor = true;
			this.chkIncludeUnread.Click += new System.EventHandler(this.chkIncludeUnread_Click);
			// 
			// pnlDeleteCondition
			// 
			this.pnlDeleteCondition.Controls.Add(this.pictureBox3);
			this.pnlDeleteCondition.Controls.Add(this.btnChangeDeleteCondition);
			this.pnlDeleteCondition.Controls.Add(this.lblDeleteCondition);
			this.pnlDeleteCondition.Controls.Add(this.lblDeleteConditionTitle);
			this.pnlDeleteCondition.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlDeleteCondition.Location = new System.Drawing.Point(0, 374);
			this.pnlDeleteCondition.Name = "pnlDeleteCondition";
			this.localizer.SetPropertyName(this.pnlDeleteCondition, "");
			this.localizer.SetResourceName(this.pnlDeleteCondition, "");
			this.pnlDeleteCondition.Size = new System.Drawing.Size(380, 68);
			this.pnlDeleteCondition.TabIndex = 3;
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = RalviRio.Resources.Icons.Delete16;
			this.pictureBox3.Location = new System.Drawing.Point(13, 23);
			this.pictureBox3.Name = "pictureBox3";
			this.localizer.SetPropertyName(this.pictureBox3, "");
			this.localizer.SetResourceName(this.pictureBox3, "");
			this.pictureBox3.Size = new System.Drawing.Size(16, 16);
			this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox3.TabIndex = 14;
			this.pictureBox3.TabStop = false;
			// 
			// btnChangeDeleteCondition
			// 
			this.btnChangeDeleteCondition.Location = new System.Drawing.Point(338, 19);
			this.btnChangeDeleteCondition.Name = "btnChangeDeleteCondition";
			this.localizer.SetPropertyName(this.btnChangeDeleteCondition, "");
			this.localizer.SetResourceName(this.btnChangeDeleteCondition, "");
			this.btnChangeDeleteCondition.Size = new System.Drawing.Size(30, 23);
			this.btnChangeDeleteCondition.TabIndex = 2;
			this.btnChangeDeleteCondition.Text = "...";
			this.btnChangeDeleteCondition.UseVisualStyleBackColor = true;
			this.btnChangeDeleteCondition.Click += new System.EventHandler(this.btnChangeDeleteCondition_Click);
			// 
			// lblDeleteCondition
			// 
			this.lblDeleteCondition.Location = new System.Drawing.Point(35, 24);
			this.lblDeleteCondition.Name = "lblDeleteCondition";
			this.localizer.SetPropertyName(this.lblDeleteCondition, "");
			this.localizer.SetResourceName(this.lblDeleteCondition, "");
			this.lblDeleteCondition.Size = new System.Drawing.Size(297, 39);
			this.lblDeleteCondition.TabIndex = 1;
			this.lblDeleteCondition.Text = "[DeleteCondition]";
			this.lblDeleteCondition.UseMnemonic = false;
			// 
			// lblDeleteConditionTitle
			// 
			this.lblDeleteConditionTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblDeleteConditionTitle.Location = new System.Drawing.Point(0, 0);
			this.lblDeleteConditionTitle.Name = "lblDeleteConditionTitle";
			this.localizer.SetPropertyName(this.lblDeleteConditionTitle, "");
			this.localizer.SetResourceName(this.lblDeleteConditionTitle, "DeleteConditionTitle");
			this.lblDeleteConditionTitle.Size = new System.Drawing.Size(380, 23);
			this.lblDeleteConditionTitle.TabIndex = 0;
			// 
			// pnlTimeout
			// 
			this.pnlTimeout.Controls.Add(this.edtTimeout);
			this.pnlTimeout.Controls.Add(this.pictureBox4);
			this.pnlTimeout.Controls.Add(this.lblTimeoutSeconds);
			this.pnlTimeout.Controls.Add(this.lblTimeout);
			this.pnlTimeout.Controls.Add(this.lblTimeoutTitle);
			this.pnlTimeout.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTimeout.Location = new System.Drawing.Point(0, 442);
			this.pnlTimeout.Name = "pnlTimeout";
			this.localizer.SetPropertyName(this.pnlTimeout, "");
			this.localizer.SetResourceName(this.pnlTimeout, "");
			this.pnlTimeout.Size = new System.Drawing.Size(380, 58);
			this.pnlTimeout.TabIndex = 4;
			// 
			// edtTimeout
			// 
			this.edtTimeout.Location = new System.Drawing.Point(99, 23);
			this.edtTimeout.Name = "edtTimeout";
			this.localizer.SetPropertyName(this.edtTimeout, "");
			this.localizer.SetResourceName(this.edtTimeout, "");
			this.edtTimeout.Size = new System.Drawing.Size(50, 21);
			this.edtTimeout.TabIndex = 2;
			this.edtTimeout.Leave += new System.EventHandler(this.edtTimeout_Leave);
			// 
			// pictureBox4
			// 
			this.pictureBox4.Image = RalviRio.Resources.Icons.Connection16;
			this.pictureBox4.Location = new System.Drawing.Point(13, 23);
			this.pictureBox4.Name = "pictureBox4";
			this.localizer.SetPropertyName(this.pictureBox4, "");
			this.localizer.SetResourceName(this.pictureBox4, "");
			this.pictureBox4.Size = new System.Drawing.Size(16, 16);
			this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox4.TabIndex = 15;
			this.pictureBox4.TabStop = false;
			// 
			// lblTimeoutSeconds
			// 
			this.lblTimeoutSeconds.AutoSize = true;
			this.lblTimeoutSeconds.Location = new System.Drawing.Point(155, 26);
			this.lblTimeoutSeconds.Name = "lblTimeoutSeconds";
			this.localizer.SetPropertyName(this.lblTimeoutSeconds, "");
			this.localizer.SetResourceName(this.lblTimeoutSeconds, "TimeoutSeconds");
			this.lblTimeoutSeconds.Size = new System.Drawing.Size(101, 13);
			this.lblTimeoutSeconds.TabIndex = 3;
			this.lblTimeoutSeconds.UseMnemonic = false;
			// 
			// lblTimeout
			// 
			this.lblTimeout.AutoSize = true;
			this.lblTimeout.Location = new System.Drawing.Point(35, 26);
			this.lblTimeout.Name = "lblTimeout";
			this.localizer.SetPropertyName(this.lblTimeout, "");
			this.localizer.SetResourceName(this.lblTimeout, "Timeout");
			this.lblTimeout.Size = new System.Drawing.Size(61, 13);
			this.lblTimeout.TabIndex = 1;
			this.lblTimeout.UseMnemonic = false;
			// 
			// lblTimeoutTitle
			// 
			this.lblTimeoutTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblTimeoutTitle.Location = new System.Drawing.Point(0, 0);
			this.lblTimeoutTitle.Name = "lblTimeoutTitle";
			this.localizer.SetPropertyName(this.lblTimeoutTitle, "");
			this.localizer.SetResourceName(this.lblTimeoutTitle, "TimeoutTitle");
			this.lblTimeoutTitle.Size = new System.Drawing.Size(380, 23);
			this.lblTimeoutTitle.TabIndex = 0;
			// 
			// lblHelpText
			// 
			this.lblHelpText.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblHelpText.Location = new System.Drawing.Point(0, 0);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "");
			this.lblHelpText.Size = new System.Drawing.Size(380, 48);
			this.lblHelpText.TabIndex = 0;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PEDCommonSettings_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// pnlMaxThreads
			// 
			this.pnlMaxThreads.Controls.Add(this.pictureBox6);
			this.pnlMaxThreads.Controls.Add(this.lblMaxThreadsMax);
			this.pnlMaxThreads.Controls.Add(this.edtMaxThreads);
			this.pnlMaxThreads.Controls.Add(this.lblMaxThreads);
			this.pnlMaxThreads.Controls.Add(this.lblMaxThreadsTitle);
			this.pnlMaxThreads.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlMaxThreads.Location = new System.Drawing.Point(0, 500);
			this.pnlMaxThreads.Name = "pnlMaxThreads";
			this.localizer.SetPropertyName(this.pnlMaxThreads, "");
			this.localizer.SetResourceName(this.pnlMaxThreads, "");
			this.pnlMaxThreads.Size = new System.Drawing.Size(380, 58);
			this.pnlMaxThreads.TabIndex = 5;
			// 
			// pictureBox6
			// 
			this.pictureBox6.Image = RalviRio.Resources.Icons.CPU16;
			this.pictureBox6.Location = new System.Drawing.Point(13, 23);
			this.pictureBox6.Name = "pictureBox6";
			this.localizer.SetPropertyName(this.pictureBox6, "");
			this.localizer.SetResourceName(this.pictureBox6, "");
			this.pictureBox6.Size = new System.Drawing.Size(16, 16);
			this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox6.TabIndex = 15;
			this.pictureBox6.TabStop = false;
			// 
			// lblMaxThreadsMax
			// 
			this.lblMaxThreadsMax.AutoSize = true;
			this.lblMaxThreadsMax.Location = new System.Drawing.Point(324, 26);
			this.lblMaxThreadsMax.Name = "lblMaxThreadsMax";
			this.localizer.SetPropertyName(this.lblMaxThreadsMax, "");
			this.localizer.SetResourceName(this.lblMaxThreadsMax, "");
			this.lblMaxThreadsMax.Size = new System.Drawing.Size(35, 13);
			this.lblMaxThreadsMax.TabIndex = 3;
			this.lblMaxThreadsMax.Text = "[max]";
			this.lblMaxThreadsMax.UseMnemonic = false;
			// 
			// edtMaxThreads
			// 
			this.edtMaxThreads.Location = new System.Drawing.Point(276, 23);
			this.edtMaxThreads.Name = "edtMaxThreads";
			this.localizer.SetPropertyName(this.edtMaxThreads, "");
			this.localizer.SetResourceName(this.edtMaxThreads, "");
			this.edtMaxThreads.Size = new System.Drawing.Size(42, 21);
			this.edtMaxThreads.TabIndex = 2;
			this.edtMaxThreads.Leave += new System.EventHandler(this.edtMaxThreads_Leave);
			// 
			// lblMaxThreads
			// 
			this.lblMaxThreads.AutoSize = true;
			this.lblMaxThreads.Location = new System.Drawing.Point(35, 26);
			this.lblMaxThreads.Name = "lblMaxThreads";
			this.localizer.SetPropertyName(this.lblMaxThreads, "");
			this.localizer.SetResourceName(this.lblMaxThreads, "MaxThreads");
			this.lblMaxThreads.Size = new System.Drawing.Size(82, 13);
			this.lblMaxThreads.TabIndex = 1;
			this.lblMaxThreads.UseMnemonic = false;
			// 
			// lblMaxThreadsTitle
			// 
			this.lblMaxThreadsTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblMaxThreadsTitle.Location = new System.Drawing.Point(0, 0);
			this.lblMaxThreadsTitle.Name = "lblMaxThreadsTitle";
			this.localizer.SetPropertyName(this.lblMaxThreadsTitle, "");
			this.localizer.SetResourceName(this.lblMaxThreadsTitle, "MaxThreadsTitle");
			this.lblMaxThreadsTitle.Size = new System.Drawing.Size(380, 23);
			this.lblMaxThreadsTitle.TabIndex = 0;
			// 
			// pnlRetainFolder
			// 
			this.pnlRetainFolder.Controls.Add(this.pictureBox1);
			this.pnlRetainFolder.Controls.Add(this.chkRetainFolder);
			this.pnlRetainFolder.Controls.Add(this.lblRetainFolder);
			this.pnlRetainFolder.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlRetainFolder.Location = new System.Drawing.Point(0, 116);
			this.pnlRetainFolder.Name = "pnlRetainFolder";
			this.localizer.SetPropertyName(this.pnlRetainFolder, "pnlRetainFolder");
			this.localizer.SetResourceName(this.pnlRetainFolder, "pnlRetainFolder");
			this.pnlRetainFolder.Size = new System.Drawing.Size(380, 58);
			this.pnlRetainFolder.TabIndex = 1;
			this.pnlRetainFolder.Visible = false;
			// 
			// chkRetainFolder
			// 
			this.chkRetainFolder.AutoSize = true;
			this.chkRetainFolder.Location = new System.Drawing.Point(38, 23);
			this.chkRetainFolder.Margin = new System.Windows.Forms.Padding(6);
			this.chkRetainFolder.Name = "chkRetainFolder";
			this.localizer.SetPropertyName(this.chkRetainFolder, "");
			this.localizer.SetResourceName(this.chkRetainFolder, "RetainFolder");
			this.chkRetainFolder.Size = new System.Drawing.Size(103, 17);
			this.chkRetainFolder.TabIndex = 1;
			this.chkRetainFolder.CheckedChanged += new System.EventHandler(this.chkRetainFolder_Click);
			// 
			// lblRetainFolder
			// 
			this.lblRetainFolder.Dock = System.Windows.Forms.DockStyle.Top;
			this.lblRetainFolder.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblRetainFolder.Location = new System.Drawing.Point(0, 0);
			this.lblRetainFolder.Name = "lblRetainFolder";
			this.localizer.SetPropertyName(this.lblRetainFolder, "");
			this.localizer.SetResourceName(this.lblRetainFolder, "FoldersTitle");
			this.lblRetainFolder.Size = new System.Drawing.Size(380, 23);
			this.lblRetainFolder.TabIndex = 0;
			// 
			// ProfileEditorDialogCommonSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.pnlMaxThreads);
			this.Controls.Add(this.pnlTimeout);
			this.Controls.Add(this.pnlDeleteCondition);
			this.Controls.Add(this.pnlFilter);
			this.Controls.Add(this.pnlRetainFolder);
			this.Controls.Add(this.pnlFolders);
			this.Controls.Add(this.lblHelpText);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "ProfileEditorDialogCommonSettings";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 560);
			this.pnlFolders.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlFilter.ResumeLayout(false);
			this.pnlFilter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
			this.pnlDeleteCondition.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
			this.pnlTimeout.ResumeLayout(false);
			this.pnlTimeout.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlMaxThreads.ResumeLayout(false);
			this.pnlMaxThreads.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
			this.pnlRetainFolder.ResumeLayout(false);
			this.pnlRetainFolder.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
