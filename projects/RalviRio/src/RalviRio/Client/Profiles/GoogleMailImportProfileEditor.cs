/*
 * A Windows Forms editor page for a mail import profile, holding an email address and a password.
 * ReadFromProfile copies both values from a GoogleMailProfile into the text boxes and then
 * suggests a profile name. Typing in the address box suggests the name again. WriteToProfile
 * normalizes the inputs, stores them, and then flags the address box unless the address is
 * non-null and passes EmailValidator, and flags the password box if the password is null.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using RalviRio.Controls;

#pragma warning disable 1591

namespace RalviRio.Client.Profiles
{
    public class GoogleMailImportProfileEditor : ProfileEditorBase
    {
        private System.ComponentModel.IContainer components = null;
        private MSTextBox edtPassword;
        private MSLabel lblPassword;
        private MSButton btnTest;
        private ControlLocalizer localizer;
        private MSTextBox edtEmailAddress;
        private MSLabel lblEmailAddress;
        private MessageBoxControl msgGoogleMailInfo;

        public GoogleMailImportProfileEditor()
        {
            this.InitializeComponent();

            // This runs after InitializeComponent because that is where the localizer and each
            // control's resource name are set up; resources are looked up in this editor's own
            // assembly.
            this.localizer.Execute(this.GetType().Assembly);
        }

        public override void ReadFromProfile(ExportProfile profile)
        {
            base.ReadFromProfile(profile);

            // The cast through object compiles for any ExportProfile, but a profile that is not a
            // GoogleMailProfile throws InvalidCastException here.
            GoogleMailProfile iamp = (GoogleMailProfile)(object)profile;
            this.edtEmailAddress.Text = iamp.EmailAddress;
            this.edtPassword.Text = iamp.Password;

            this.DoSuggestProfileName();
        }

        public override void WriteToProfile(ExportProfile profile)
        {
            base.WriteToProfile(profile);

            GoogleMailProfile iamp = (GoogleMailProfile)(object)profile;
            iamp.EmailAddress = NormStr(this.edtEmailAddress.Text);
            iamp.Password = NormPasswordStr(this.edtPassword.Text);

            // Both values are already written to the profile before either Validate call runs.
            this.Validate(iamp.EmailAddress != null && EmailValidator.IsEmailAddress(iamp.EmailAddress), new Control[] { this.edtEmailAddress });
            this.Validate(iamp.Password != null, new Control[] { this.edtPassword });
        }

        private void DoSuggestProfileName()
        {
            // If NormStr yields null, the name comes from ProfileDisplayNameProvider; otherwise
            // the normalized address itself becomes the suggested name.
            string emailAddress = NormStr(this.edtEmailAddress.Text);
            if (emailAddress == null)
            {
                this.SuggestProfileName(new ProfileDisplayNameProvider().GetDisplayName());
                return;
            }

            this.SuggestProfileName(emailAddress);
        }

        private void edtEmailAddress_TextChanged(object sender, EventArgs e)
        {
            this.DoSuggestProfileName();
        }

        private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.DoSuggestProfileName();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The interactive test runs only when the host accepts the page.
            if (this.ProfileEditorHost.InvokePageAccepting())
            {
                this.ProfileEditorHost.InteractiveTest();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Vom Windows Form Designer generierter Code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.edtPassword = new MSTextBox();
            this.lblPassword = new MSLabel();
            this.btnTest = new MSButton();
            this.localizer = new ControlLocalizer(this.components);
            this.edtEmailAddress = new MSTextBox();
            this.lblEmailAddress = new MSLabel();
            this.msgGoogleMailInfo = new MessageBoxControl();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // edtPassword
            // 
            this.edtPassword.Location = new System.Drawing.Point(85, 27);
            this.edtPassword.Name = "edtPassword";
            this.edtPassword.UseSystemPasswordChar = true;
            this.localizer.SetPropertyName(this.edtPassword, "");
            this.localizer.SetResourceName(this.edtPassword, "");
            this.edtPassword.Size = new System.Drawing.Size(206, 21);
            this.edtPassword.TabIndex = 5;
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(0, 30);
            this.lblPassword.Name = "lblPassword";
            this.localizer.SetPropertyName(this.lblPassword, "");
            this.localizer.SetResourceName(this.lblPassword, "cm:Password");
            this.lblPassword.Size = new System.Drawing.Size(69, 13);
            this.lblPassword.TabIndex = 35;
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(300, 25);
            this.btnTest.Name = "btnTest";
            this.localizer.SetPropertyName(this.btnTest, "");
            this.localizer.SetResourceName(this.btnTest, "cm:Test");
            this.btnTest.Size = new System.Drawing.Size(80, 23);
            this.btnTest.TabIndex = 6;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "GoogleMailImportProfileEditor_";
            this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
            // 
            // edtEmailAddress
            // 
            this.edtEmailAddress.Location = new System.Drawing.Point(85, 0);
            this.edtEmailAddress.Name = "edtEmailAddress";
            this.localizer.SetPropertyName(this.edtEmailAddress, "");
            this.localizer.SetResourceName(this.edtEmailAddress, "");
            this.edtEmailAddress.Size = new System.Drawing.Size(206, 21);
            this.edtEmailAddress.TabIndex = 0;
            this.edtEmailAddress.TextChanged += new System.EventHandler(this.edtEmailAddress_TextChanged);
            // 
            // lblEmailAddress
            // 
            this.lblEmailAddress.AutoSize = true;
            this.lblEmailAddress.Location = new System.Drawing.Point(0, 3);
            this.lblEmailAddress.Name = "lblEmailAddress";
            this.localizer.SetPropertyName(this.lblEmailAddress, "");
            this.localizer.SetResourceName(this.lblEmailAddress, "cm:EmailAddress");
            this.lblEmailAddress.Size = new System.Drawing.Size(86, 13);
            this.lblEmailAddress.TabIndex = 42;
            // 
            // msgGoogleMailInfo
            // 
            this.msgGoogleMailInfo.Location = new System.Drawing.Point(0, 58);
            this.msgGoogleMailInfo.Name = "msgGoogleMailInfo";
            this.localizer.SetPropertyName(this.msgGoogleMailInfo, "");
            this.localizer.SetResourceName(this.msgGoogleMailInfo, "GoogleMailInfo");
            this.msgGoogleMailInfo.Size = new System.Drawing.Size(380, 62);
            this.msgGoogleMailInfo.TabIndex = 43;
            // 
            // GoogleMailImportProfileEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this.edtEmailAddress);
            this.Controls.Add(this.msgGoogleMailInfo);
            this.Controls.Add(this.lblEmailAddress);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.edtPassword);
            this.Name = "GoogleMailImportProfileEditor";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(380, 130);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
