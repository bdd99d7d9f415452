using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
    /// <summary>
    /// This user control is responsible for displaying the profile parameters of <see cref="ProfileEditorDialog"/> as the
    /// meat of a single profile edit page containing all import or export profile options.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ProfileEditorDialogSettings : MSUserControl, IPageValidation, IFinalCheck
    {
        private ProfileEditorDialog dialog;

        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.MSLabel lblHelpText;

        private bool isFirstShow = true;

        /// <overloads>Initializes a new instance of the <see cref="ProfileEditorDialogSettings" /> class.</overloads>
        /// <summary>
        /// This method is only here to satisfy the Forms designer.
        /// </summary>
        public ProfileEditorDialogSettings()
        {
            this.InitializeComponent();
        }

        /// <param name="dialog">See the <see cref="dialog" /> field.</param>
        public ProfileEditorDialogSettings(ProfileEditorDialog dialog)
            : this()
        {
            this.dialog = dialog;
            this.Controls.Add(dialog.EmbeddedEditor);
            dialog.EmbeddedEditor.Location = new System.Drawing.Point(0, this.lblHelpText.Height);
            dialog.EmbeddedEditor.ProfileEditorHost = dialog;
            dialog.EmbeddedEditor.PageHost = dialog.PageHost;

            int origHeaderHeight = this.lblHelpText.Height;
            if (this.Height < dialog.EmbeddedEditor.Height + origHeaderHeight)
                this.Height = dialog.EmbeddedEditor.Height + origHeaderHeight;
        }

        #region IPageValidation Members
        /// <summary>
        /// This method is called when the page is shown to the user.
        /// </summary>
        /// <param name="testOnly">If true, the method may not change anything but only check if the page is to be shown.</param>
        /// <returns>True on success, false to skip this page.</returns>
        public bool PageShowing(bool testOnly)
        {
            if (testOnly)
                return true;

            this.dialog.SetPageTitle(dialog.EmbeddedEditor.OverrideSettingsPageTitle ?? StringResources.ProfileEditorDialogSettings);
            this.lblHelpText.Text = dialog.EmbeddedEditor.OverrideHelpText ?? StringResources.ProfileEditorDialogSettingsHelpText(dialog.Profile.GetDisplayName());

            if (isFirstShow)
            {
                isFirstShow = false;

                dialog.EmbeddedEditor.BackColor = dialog.BackColor;
                dialog.EmbeddedEditor.ReadFromProfile(dialog.ProfileTemplate);
            }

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
            dialog.EmbeddedEditor.WriteToProfile(dialog.Profile);
            if (!dialog.EmbeddedEditor.IsValid)
            {
                MessageBox.Show(this, StringResources.ValidationFailed, StringResources.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function allows for situations where it is not possible to verify the settings without operating on a different copy
        /// of the profile or the profile itself.  When the user clicks either the Finish or twice clicks the Next button the dialog is
        /// asked for a final check of all pages.
        /// </summary>
        /// <returns>
        /// True to allow the dialog to close, false to keep the dialog open for more edits.
        /// </returns>
        public bool DoFinalCheck()
        {
            return (!(this.dialog.EmbeddedEditor is IFinalCheck)) ||
                ((IFinalCheck)this.dialog.EmbeddedEditor).DoFinalCheck();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.SuspendLayout();
            //
            // lblHelpText
            //
            this.lblHelpText.Location = new System.Drawing.Point(0, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.lblHelpText.Size = new System.Drawing.Size(380, 48);
            this.lblHelpText.TabIndex = 3;
            //
            // ProfileEditorDialogSettings
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.lblHelpText);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorDialogSettings";
            this.Size = new System.Drawing.Size(380, 137);
            this.ResumeLayout(false);
        }
    }
}
