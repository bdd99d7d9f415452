/*
 * Final wizard page, where the user names the profile and chooses whether to run it now and, for
 * import profiles with server-side execution, whether it runs automatically. PageShowing sets the
 * title and help text per template type and, on first display, computes the _canRun and
 * _automaticExecutionAvailable flags from the type and the user's rights, then seeds the name and
 * RunRequested. UpdateUI mirrors the profile's RunRequested and ServerSideExecution into the
 * checkboxes and button. The click handlers edit those profile fields and then call UpdateUI, and
 * PageAccepting stores the normalized name.
 */
using RalviRio.Common.Types;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// This user control implements the last page of <see cref="ProfileEditorDialog"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ProfileEditorDialogFinish : MSUserControl, IPageValidation
    {
        /// <summary>
        /// Owning wizard: ProfileTemplate decides the page's behaviour, and Profile is the object
        /// edited here.
        /// </summary>
        private ProfileEditorDialog dialog;

        /// <summary>
        /// True when the user holds the Import right for import templates or the Export right for
        /// export templates, and false for other template types; fixed at first display.
        /// </summary>
        private bool _canRun;
        /// <summary>
        /// Offered only for import templates that have a ServerSideExecution value, and only when
        /// _canRun is true.
        /// </summary>
        private bool _automaticExecutionAvailable;

        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.MSTextBox edtProfileName;
        private RalviRio.Controls.MSLabel lblProfileName;
        private RalviRio.Controls.MSCheckBox chkRun;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSLabel lblHelpText;
        private RalviRio.Controls.MSCheckBox chkRunAutomatically;
        private RalviRio.Controls.MSButton btnConfigureAutomaticExecution;

        /// <summary>
        /// One-time initialisation, so revisiting the page does not reset the typed name or the run
        /// choice.
        /// </summary>
        private bool _isFirstShow = true;

        #region Initialization etc.
        /// <overloads>Initializes a new instance of the <see cref="ProfileEditorDialogFinish" /> class.</overloads>
        /// <summary>
        /// This method is only here to satisfy the Forms designer.
        /// </summary>
        public ProfileEditorDialogFinish()
        {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);

			// The checkbox autosizes to its localized text, so the button is placed 16 scaled
			// pixels to its right after localization.
			this.btnConfigureAutomaticExecution.Left = this.chkRunAutomatically.Right + DpiScaler.Apply(16);
		}

        /// <param name="dialog">See the <see cref="dialog" /> field.</param>
        public ProfileEditorDialogFinish(ProfileEditorDialog dialog)
            : this()
        {
            this.dialog = dialog;
        }
        #endregion

        #region IPageValidation Members
        /// <summary>
        /// This method is called when the page is shown to the user.
        /// </summary>
        /// <param name="testOnly">If true, the method may not change anything but only check if the page is to be shown.</param>
        /// <returns>True on success, false to skip this page.</returns>
        public bool PageShowing(bool testOnly)
        {
            // This page is never skipped.
            if (testOnly)
                return true;

            // Templates that are neither import nor export keep the previous title and help text.
            if (dialog.ProfileTemplate is ImportProfile2 || dialog.ProfileTemplate is ImportProfileBase)
            {
                this.dialog.SetPageTitle(StringResources.ProfileEditorDialogImpFinish);
                this.lblHelpText.Text = StringResources.ProfileEditorDialogImpFinishHelpText;
            }
            else if (dialog.ProfileTemplate is ExportProfile)
            {
                this.dialog.SetPageTitle(StringResources.ProfileEditorDialogExpFinish);
                this.lblHelpText.Text = StringResources.ProfileEditorDialogExpFinishHelpText;
            }

            if (this._isFirstShow)
            {
                if (dialog.ProfileTemplate is ImportProfile2 || dialog.ProfileTemplate is ImportProfileBase)
                    this._canRun = FlagsHelper.IsSet(ClientContext.Current.UserEffectiveRights, UserRights.Import);
				else if (dialog.ProfileTemplate is ExportProfile)
					this._canRun = FlagsHelper.IsSet(ClientContext.Current.UserEffectiveRights, UserRights.Export);
				else
					this._canRun = false;

                {
                    this._automaticExecutionAvailable = 
                        dialog.ProfileTemplate.ServerSideExecution != null 
                        && 
                        ( dialog.ProfileTemplate is ImportProfile2 || dialog.ProfileTemplate is ImportProfileBase)
                        && 
                        this._canRun;
				}

				// Runs before Profile.Name is copied into the text box.
				dialog.EnsureProfileName();

                this.edtProfileName.Text = dialog.Profile.Name;

                // Run now starts checked only when the user can run and the template has no
                // ProfileID; a template with an ID starts unchecked.
                dialog.Profile.RunRequested = this._canRun && dialog.ProfileTemplate.ProfileID == null;

                this._isFirstShow = false;
            }

            this.UpdateUI();

            return true;
        }

        /// <summary>
        /// This method is called after the user has decided to continue to the next page, but before the page is removed.
        /// It should check the given data and return false if it's not valid.
        /// If returning true, the data is saved between page changes.
        /// </summary>
        /// <returns>True to allow the page to be removed, false to keep the page in display.</returns>
        public bool PageAccepting()
        {
            // A null result from normalization keeps the page open.
            dialog.Profile.Name = TextNormalizer.Normalize(this.edtProfileName.Text);

            if (dialog.Profile.Name == null)
                return false;

            return true;
        }
        #endregion

        private void UpdateUI()
        {
            // The checkbox is rebuilt from the profile each time and hidden when the user cannot
            // run.
            this.chkRun.Checked = this._canRun && dialog.Profile.RunRequested;
            this.chkRun.Visible = this._canRun;

            // The && short-circuits, so ServerSideExecution is only read when automatic execution
            // is offered.
            this.chkRunAutomatically.Checked = this._automaticExecutionAvailable && dialog.Profile.ServerSideExecution.Automatic;
            this.chkRunAutomatically.Visible = this._automaticExecutionAvailable;
            // Configure is only usable while automatic execution is on.
            this.btnConfigureAutomaticExecution.Enabled = this._automaticExecutionAvailable && dialog.Profile.ServerSideExecution.Automatic;
            this.btnConfigureAutomaticExecution.Visible = this._automaticExecutionAvailable;
        }

        private void chkRun_Click(object sender, EventArgs e)
        {
            // Checking Run now resets an existing server-side setting to manual, so run now and
            // automatic are not both set; unchecking only clears RunRequested.
            if (this.chkRun.Checked)
            {
                dialog.Profile.RunRequested = true;
                if (dialog.Profile.ServerSideExecution != null)
                    dialog.Profile.ServerSideExecution = ServerSideExecution2.CreateManual();
			}
			else
            {
                dialog.Profile.RunRequested = false;
            }

            this.UpdateUI();
        }

        private void chkRunAutomatically_Click(object sender, EventArgs e)
        {
            // A missing setting is replaced by a manual default so pause and maintenance windows
            // can be carried over below.
            var curSettings = dialog.Profile.ServerSideExecution ?? ServerSideExecution2.CreateManual();

            // Clicking the "Run automatically" checkbox switches directly between manual or automatic execution without
            // asking the user's preferences regarding automatic execution again. Users may adjust these settings by
            // clicking the "Configure" button.

            if (this.chkRunAutomatically.Checked)
            {
                dialog.Profile.RunRequested = false;

                // Turning automatic on clears RunRequested and keeps the previous pause, or uses
                // 300 when none was set.
                dialog.Profile.ServerSideExecution = new ServerSideExecution2(true, curSettings.AutomaticPauseBetweenExecutions ?? 300, curSettings.AutomaticMaintenanceWindows);
			}
			else
			{
				// Turning it off keeps the pause and windows, so switching back on restores them.
				dialog.Profile.ServerSideExecution = new ServerSideExecution2(false, curSettings.AutomaticPauseBetweenExecutions, curSettings.AutomaticMaintenanceWindows);
			}

			this.UpdateUI();
        }

        private void btnConfigureAutomaticExecution_Click(object sender, EventArgs e)
        {
            // The configure dialog only opens while automatic; a null result leaves the settings
            // unchanged.
            if (dialog.Profile.ServerSideExecution != null && dialog.Profile.ServerSideExecution.Automatic)
            {
                var settings = AutomaticServerSideExecutionDialog.ShowDialog(this, dialog.Profile.ServerSideExecution);
                if (settings != null)
                {
                    dialog.Profile.ServerSideExecution = settings;

                    UpdateUI();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.edtProfileName = new RalviRio.Controls.MSTextBox();
            this.lblProfileName = new RalviRio.Controls.MSLabel();
            this.chkRun = new RalviRio.Controls.MSCheckBox();
            this.localizer = new ResourceLocalizer(this.components);
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.chkRunAutomatically = new RalviRio.Controls.MSCheckBox();
            this.btnConfigureAutomaticExecution = new RalviRio.Controls.MSButton();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            //
            // edtProfileName
            //
            this.edtProfileName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.edtProfileName.Location = new System.Drawing.Point(161, 56);
            this.edtProfileName.Name = "edtProfileName";
            this.localizer.SetPropertyName(this.edtProfileName, "");
            this.localizer.SetResourceName(this.edtProfileName, "");
            this.edtProfileName.Size = new System.Drawing.Size(216, 21);
            this.edtProfileName.TabIndex = 0;
            //
            // lblProfileName
            //
            this.lblProfileName.AutoSize = true;
            this.lblProfileName.Location = new System.Drawing.Point(0, 59);
            this.lblProfileName.Name = "lblProfileName";
            this.localizer.SetPropertyName(this.lblProfileName, "");
            this.localizer.SetResourceName(this.lblProfileName, "ProfileName");
            this.lblProfileName.Size = new System.Drawing.Size(80, 13);
            this.lblProfileName.TabIndex = 1;
            //
            // chkRun
            //
            this.chkRun.AutoSize = true;
            this.chkRun.Location = new System.Drawing.Point(3, 92);
            this.chkRun.Name = "chkRun";
            this.localizer.SetPropertyName(this.chkRun, "");
            this.localizer.SetResourceName(this.chkRun, "Run");
            this.chkRun.Size = new System.Drawing.Size(61, 17);
            this.chkRun.TabIndex = 1;
            this.chkRun.UseVisualStyleBackColor = true;
            this.chkRun.Click += new System.EventHandler(this.chkRun_Click);
            //
            // localizer
            //
            this.localizer.ResourcePrefix = "PEDFinish_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            //
            // lblHelpText
            //
            this.lblHelpText.Location = new System.Drawing.Point(0, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "");
            this.lblHelpText.Size = new System.Drawing.Size(380, 43);
            this.lblHelpText.TabIndex = 9;
            this.lblHelpText.Text = "[HelpText]";
            //
            // chkRunAutomatically
            //
            this.chkRunAutomatically.AutoSize = true;
            this.chkRunAutomatically.Location = new System.Drawing.Point(3, 115);
            this.chkRunAutomatically.Name = "chkRunAutomatically";
            this.localizer.SetPropertyName(this.chkRunAutomatically, "");
            this.localizer.SetResourceName(this.chkRunAutomatically, "RunAutomatically");
            this.chkRunAutomatically.Size = new System.Drawing.Size(125, 17);
            this.chkRunAutomatically.TabIndex = 2;
            this.chkRunAutomatically.UseVisualStyleBackColor = true;
            this.chkRunAutomatically.Click += new System.EventHandler(this.chkRunAutomatically_Click);
            //
            // btnConfigureAutomaticExecution
            //
            this.btnConfigureAutomaticExecution.Location = new System.Drawing.Point(219, 111);
            this.btnConfigureAutomaticExecution.Name = "btnConfigureAutomaticExecution";
            this.localizer.SetPropertyName(this.btnConfigureAutomaticExecution, "");
            this.localizer.SetResourceName(this.btnConfigureAutomaticExecution, "ConfigureAutomaticExecution");
            this.btnConfigureAutomaticExecution.Size = new System.Drawing.Size(95, 23);
            this.btnConfigureAutomaticExecution.TabIndex = 3;
            this.btnConfigureAutomaticExecution.UseVisualStyleBackColor = true;
            this.btnConfigureAutomaticExecution.Click += new System.EventHandler(this.btnConfigureAutomaticExecution_Click);
            //
            // ProfileEditorDialogFinish
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.btnConfigureAutomaticExecution);
            this.Controls.Add(this.chkRunAutomatically);
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.chkRun);
            this.Controls.Add(this.lblProfileName);
            this.Controls.Add(this.edtProfileName);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorDialogFinish";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 143);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
