/*
 * Shows and edits the general compliance settings: blocking admin preview, the global retention
 * policies, the global legal hold, the password policy, and creating an auditor account.
 * Initialize hides and moves sections based on user role and product type, then calls DoRefresh.
 * DoRefresh reads the global properties and sets each state label, button caption and button Tag.
 * Each toggle button's Tag holds the value its next click will store, so clicks depend on
 * DoRefresh having run first. Click handlers ask for confirmation where needed, write the setting
 * through ClientContext.Current, and call DoRefresh again so labels and Tags match the stored
 * state.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;
using AuditEventType = RalviRio.Common.Types.AuditEventType;


namespace RalviRio.Client.AdminTools
{
    [HelpTopic("comp_general")]
    public class PageComplianceGeneral : MSUserControl, IPage
    {
        /// <summary>
        /// Set by the hosting container through Host. The admin preview and auditor actions call
        /// its RefreshFolders, so it must be assigned before those buttons are used.
        /// </summary>
        private IPageHost host = null;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBox1;
        private MSLabel lblHelpText;
        private MSLabel lblAdminPreviewBlockedState;
        private MSButton btnSetAdminPreviewBlocked;
        private MSButton btnCreateAuditor;
        private MSLabel lblCreateAuditor;
        private GroupLabel lblCreateAuditorTitle;
        private MSButton btnChangeGlobalRetentionPolicies;
        private MSLabel lblGlobalRetentionPoliciesState;
        private GroupLabel lblAdminPreviewBlockedTitle;
        private GroupLabel lblGlobalRetentionPoliciesTitle;
        /// <summary>
        /// Applies resources with the prefix PageComplianceGeneral_ to controls that have a
        /// resource name. Controls with an empty resource name get their text from DoRefresh
        /// instead.
        /// </summary>
        private FormLocalizer localizer;
        private GroupLabel lblGlobalLegalHoldTitle;
        private MSLabel lblGlobalLegalHoldState;
        private MSButton btnSetGlobalLegalHoldEnabled;
        private MSLabel lblGlobalRetentionPoliciesStatistics;
        private GroupLabel lblPasswordPolicyTitle;
        private MSButton btnPasswordPolicy;
        private MSLabel lblPasswordPolicy;

        public PageComplianceGeneral()
        {
            InitializeComponent();
            // Runs after InitializeComponent so that every control it localizes already exists.
            this.localizer.Execute(this.GetType().Assembly);

            _ = UiSelfTest.__UISelfTestContext;
        }

        public IPageHost Host
        {
            get
            {
                return this.host;
            }
            set
            {
                this.host = value;
            }
        }

        /// <summary>
        /// The host calls this before the page is used. Layout changes come first, then DoRefresh
        /// fills in texts and Tags.
        /// </summary>
        public void Initialize()
        {
            if (ClientContext.Current.UserInfo.IsCloudArchiveAdmin)
            {
                this.SuspendLayout();
                // With the positions set in InitializeComponent, delta is 302 - 82 = 220. The
                // legal hold title moves from 302 to 82 and the auditor title from 412 to 192,
                // filling the space left by the two hidden sections above them.
                var delta = this.lblGlobalLegalHoldTitle.Top - this.lblAdminPreviewBlockedTitle.Top;

                // Hide controls that do not apply to cloud archive admins
                this.lblAdminPreviewBlockedTitle.Visible = false;
                this.lblAdminPreviewBlockedState.Visible = false;
                this.btnSetAdminPreviewBlocked.Visible = false;
                this.lblGlobalRetentionPoliciesState.Visible = false;
                this.lblGlobalRetentionPoliciesStatistics.Visible = false;
                this.lblGlobalRetentionPoliciesTitle.Visible = false;
                this.btnChangeGlobalRetentionPolicies.Visible = false;

                // Only the auditor and legal hold controls move. The password policy section keeps
                // its designed position.
                foreach (var control in new Control[]
                    {
                        // Move up the remaining controls
                        this.lblCreateAuditorTitle,
                        this.lblCreateAuditor,
                        this.btnCreateAuditor,
                        this.lblGlobalLegalHoldTitle,
                        this.lblGlobalLegalHoldState,
                        this.btnSetGlobalLegalHoldEnabled,
                    })
                {
                    control.Top -= delta;
                }

                this.ResumeLayout();
            }

            // The password policy section is shown only for the server product type, whatever the
            // user role.
            if (ProductInfo.ProductType != ProductType.Server)
            {
                // Hide irrelevant sections
                this.lblPasswordPolicyTitle.Visible = false;
                this.lblPasswordPolicy.Visible = false;
                this.btnPasswordPolicy.Visible = false;
            }

            this.DoRefresh();
        }

        private void DoRefresh()
        {
            // Missing properties fall back to defaults: admin preview unblocked, legal hold off,
            // and password policy on.
            bool adminPreviewBlocked = ClientContext.Current.StoreGetGlobalPropertyBool("compliance.adminPreviewBlocked") ?? false;
            bool globalLegalHold = ClientContext.Current.StoreGetGlobalPropertyBool("compliance.globalLegalHoldEnabled") ?? false;
            bool passwordPolicyEnabled = ClientContext.Current.StoreGetGlobalPropertyBool("compliance.passwordPolicyEnabled") ?? true;

            // Cloud archive admins see neither the admin preview section nor the retention
            // section. Their texts and the retention policy fetch are skipped, and the admin
            // preview button's Tag stays unset.
            if (!ClientContext.Current.UserInfo.IsCloudArchiveAdmin)
            {
                if (adminPreviewBlocked)
                {
                    this.lblAdminPreviewBlockedState.Text = SRCompliance.AdminPreviewBlocked;
                    this.btnSetAdminPreviewBlocked.Text = SRCompliance.AdminPreviewUnblock;
                    // The Tag stores the value the next click writes, which is the inverse of the
                    // current state.
                    this.btnSetAdminPreviewBlocked.Tag = false;
                }
                else
                {
                    this.lblAdminPreviewBlockedState.Text = SRCompliance.AdminPreviewNotBlocked;
                    this.btnSetAdminPreviewBlocked.Text = SRCompliance.AdminPreviewBlock;
                    this.btnSetAdminPreviewBlocked.Tag = true;
                }

                // While global legal hold is on, the retention text says the policies will not be
                // processed.
                this.lblGlobalRetentionPoliciesState.Text = globalLegalHold
                                                                ? SRCompliance.GlobalRetentionPoliciesWillNotBeProcessed
                                                                : SRCompliance.GlobalRetentionPoliciesDescription;
                this.lblGlobalRetentionPoliciesStatistics.Text =
                    BuildRetentionPoliciesStatisticsText(
                        ClientContext.Current.Intf.RetentionPoliciesGet()
                    );
            }

            if (globalLegalHold)
            {
                this.lblGlobalLegalHoldState.Text = SRCompliance.GlobalLegalHoldEnabled;
                this.btnSetGlobalLegalHoldEnabled.Text = SRCompliance.GlobalLegalHoldDisable;
                this.btnSetGlobalLegalHoldEnabled.Tag = false;
            }
            else
            {
                this.lblGlobalLegalHoldState.Text = SRCompliance.GlobalLegalHoldDisabled;
                this.btnSetGlobalLegalHoldEnabled.Text = SRCompliance.GlobalLegalHoldEnable;
                this.btnSetGlobalLegalHoldEnabled.Tag = true;
            }
            // Unlike the other two toggles, this Tag is set directly from the negation. It is true
            // when the policy is off, so a click enables it.
            this.btnPasswordPolicy.Tag = !passwordPolicyEnabled;
            if (passwordPolicyEnabled)
            {
                this.lblPasswordPolicy.Text = SRCompliance.PasswordPolicyEnabled;
                this.btnPasswordPolicy.Text = SRCompliance.PasswordPolicyDisable;
            }
            else
            {
                this.lblPasswordPolicy.Text = SRCompliance.PasswordPolicyDisabled;
                this.btnPasswordPolicy.Text = SRCompliance.PasswordPolicyEnable;
            }
        }

        /// <summary>
        /// Returns the no-policies text for a null or empty collection. Otherwise it formats the
        /// total count, the enabled count, and the count that is both enabled and deleting. For 5
        /// policies, 3 of them enabled and 1 of those deleting, the arguments are 5, 3 and 1.
        /// </summary>
        private static string BuildRetentionPoliciesStatisticsText(RetentionPolicyCollection retentionPolicies)
        {
            if ((retentionPolicies == null) || (retentionPolicies.Count == 0))
            {
                return SRCompliance.GlobalRetentionPoliciesStatisticsNoPolicies;
            }

            return SRCompliance.GlobalRetentionPoliciesStatistics(
                retentionPolicies.Count,
                retentionPolicies.Count(x => x.Enabled),
                retentionPolicies.Count(x => x.Enabled && x.Delete));
        }

        private void btnSetAdminPreviewBlocked_Click(object sender, EventArgs e)
        {
            // Users not signed in by external authentication confirm with their password.
            // Externally authenticated users get a reason dialog instead. Either dialog hands back
            // the reason that is passed along with the change.
            var userNeedsToEnterPassword = ClientContext.Current.UsedAuthentication != Authentication.AuthenticationMethod.ExternalAuth;

            var value = (bool)this.btnSetAdminPreviewBlocked.Tag;

            // Picks one of four prompts from two flags: password or reason dialog, and block or
            // unblock.
            var confirmationQuestion = userNeedsToEnterPassword
                                           ? value
                                                 ? SRCompliance.ConfirmBlockAdminAccessWithPassword
                                                 : SRCompliance.ConfirmUnblockAdminAccessWithPassword
                                           : value
                                               ? SRCompliance.ConfirmBlockAdminAccess
                                               : SRCompliance.ConfirmUnblockAdminAccess;

            string reason;

            var dialogResult = userNeedsToEnterPassword
                                   ? RequirePasswordAsConfirmationDialog.ShowDialog(this, confirmationQuestion, out reason)
                                   : EnterReasonDialog.ShowDialog(this, confirmationQuestion, Icons.Lock48, AuditEventType.ComplianceChangeSettings, out reason);

            // Nothing is written when the dialog is cancelled.
            if (dialogResult)
            {
                this.DoSetAdminPreviewBlocked(value, reason);
                // The host's folders are refreshed after this change. The password policy handler
                // does not do this.
                this.Host.RefreshFolders();
            }
        }



        private void btnCreateAuditor_Click(object sender, EventArgs e)
        {
            this.DoCreateAuditor();
        }

        private void btnChangeGlobalRetentionTime_Click(object sender, EventArgs e)
        {
            this.OpenRetentionPoliciesDialog();
        }

        private void btnSetGlobalLegalHoldEnabled_Click(object sender, EventArgs e)
        {
            // No confirmation dialog here; the Tag value is written straight away.
            var value = (bool)this.btnSetGlobalLegalHoldEnabled.Tag;
            this.DoSetGlobalLegalHoldEnabled(value);
        }

        private void btnPasswordPolicy_Click(object sender, EventArgs e)
        {
            var userNeedsToEnterPassword = ClientContext.Current.UsedAuthentication != Authentication.AuthenticationMethod.ExternalAuth;

            var value = (bool)this.btnPasswordPolicy.Tag;

            // Same two-flag choice of prompt as the admin preview handler, with enable or disable
            // as the second flag.
            var confirmationQuestion = userNeedsToEnterPassword
                                                           ? value
                                                                 ? SRCompliance.ConfirmPasswordPolicyEnableWithPassword
                                                                 : SRCompliance.ConfirmPasswordPolicyDisableWithPassword
                                                           : value
                                                               ? SRCompliance.ConfirmPasswordPolicyEnable
                                                               : SRCompliance.ConfirmPasswordPolicyDisable;

            string reason;

            var dialogResult = userNeedsToEnterPassword
                                   ? RequirePasswordAsConfirmationDialog.ShowDialog(this, confirmationQuestion, out reason)
                                   : EnterReasonDialog.ShowDialog(this, confirmationQuestion, Icons.Lock48, AuditEventType.ComplianceChangeSettings, out reason);

            if (dialogResult)
            {
                this.DoSetPasswordPolicyEnabled(value, reason);
            }
        }

        private void DoSetAdminPreviewBlocked(bool value, string reason)
        {
            // The confirmation reason is passed along with the new value. DoRefresh then flips the
            // label, caption and Tag.
            ClientContext.Current.StoreSetGlobalProperty("compliance.adminPreviewBlocked", value, reason);
            this.DoRefresh();
        }

        private void OpenRetentionPoliciesDialog()
        {
            var existingPolicies = ClientContext.Current.Intf.RetentionPoliciesGet();
            // A null result means the dialog was cancelled, and nothing is saved.
            var dialog = RetentionPoliciesDialog.ShowDialog(this, existingPolicies);
            if (dialog == null)
            {
                return;
            }

            // The whole collection returned by the dialog is sent in one call. DoRefresh then
            // rebuilds the statistics text.
            ClientContext.Current.Intf.RetentionPoliciesSet(dialog);
            this.DoRefresh();
        }

        private void DoSetGlobalLegalHoldEnabled(bool value)
        {
            // No reason is passed for legal hold changes.
            ClientContext.Current.StoreSetGlobalProperty("compliance.globalLegalHoldEnabled", value, null);
            this.DoRefresh();
        }

        private void DoCreateAuditor()
        {
            // The name is "auditor-" plus the local time to the second in yyyyMMdd-HHmmss format.
            // Two creations within the same second produce the same name.
            var userName = $"auditor-{DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture)}";

            string password = null;

            // The callback checks each proposed password against the password policy for this user
            // name. Returning null accepts the password and stores it in password; returning the
            // exception message shows it as the error. A false result ends the method before any
            // account is created.
            if (!PasswordDialog.ChangeUserPassword(
                    this,
                    SRCompliance.AuditorCreateTitle,
                    SRCompliance.AuditorCreateUserName,
                    userName,
                    newPassword =>
                        {
                            try
                            {
                                ClientContext.Current.Intf.PasswordPolicyCheck(newPassword, userName);
                                password = newPassword;
                                return null;
                            }
                            catch (Exception ex)
                            {
                                return ex.Message;
                            }
                        },
                    PasswordDialog.HelpTopicIDAuditor))
            {
                return;
            }

            // All server calls run inside the progress dialog, in this order: create the non-admin
            // user, grant read on the folder named after it, grant read on each folder returned
            // for the root, then add the job.
            ProgressDialog.Show(
                this,
                ProgressFlags.Threadsafe,
                _ =>
                    {
                        ClientContext.Current.Intf.UserAdd(
                            userName: userName,
                            password: password,
                            userDomain: null,
                            fullName: userName,
                            admin: false,
                            status: UserRights.Login,
                            capabilities: LoginPrivilege.All,
                            authenticationType: AuthenticationMode.Integrated);

                        ClientContext.Current.Intf.UserSetFolderAccess(
                            userName: userName,
                            folderName: userName,
                            access: FolderAccess.Read);

                        var folderResult = ClientContext.Current.Intf.FolderGetChildFolders(
                            parentFolderName: null,
                            recurse: 1,
                            skipFoldersWithoutAccess: false);

                        if (folderResult.HasChildFolders)
                        {
                            foreach (var folder in folderResult.ChildFolders)
                            {
                                ClientContext.Current.Intf.UserSetFolderAccess(
                                    userName: userName,
                                    folderName: folder.Name,
                                    access: FolderAccess.Read);
                            }
                        }

                        // A daily job at 08:00 in the local time zone, owned by the current user.
                        // Its action sets read privileges for this user on all folders, so the
                        // grant is repeated every day.
                        var setFolderPrivilegesJob = new ScheduledJob
                        {
                            Name = StringResources.JobTitleUpdateReadOnlyAccessToAllArchivesForUser(userName),
                            Action = $"SetUserPrivilegesOnAllFolders --userName={userName} --privileges=read",
                            Owner = ClientContext.Current.UserName,
                            JobSchedule = new JobSchedule
                            {
                                Enabled = true,
                                Kind = ScheduleKind.Daily,
                                TimeZoneID = TimeZoneInfo.Local.Id,
                                Time = TimeSpan.FromHours(8)
                            }
                        };

                        ClientContext.Current.Intf.JobAddOrUpdate(setFolderPrivilegesJob);
                    });

            // After the progress dialog closes, the host refreshes its folders and the success
            // message names the created user.
            this.Host.RefreshFolders();

            MessageReporter.Show(this, SRCompliance.CreateAuditorSuccess(userName), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void DoSetPasswordPolicyEnabled(bool value, string reason)
        {
            // Stores the new value with the confirmation reason. DoRefresh then updates the label,
            // caption and Tag.
            ClientContext.Current.StoreSetGlobalProperty("compliance.passwordPolicyEnabled", value, reason);
            this.DoRefresh();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components also disposes the localizer and the localized component
            // registered with it.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and positions the controls. The Y values set here are what Initialize shifts for
        /// cloud archive admins, and the labels and buttons with bracketed text get their real text
        /// from DoRefresh.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblHelpText = new RalviRio.Controls.MSLabel();
            this.lblAdminPreviewBlockedState = new RalviRio.Controls.MSLabel();
            this.btnSetAdminPreviewBlocked = new RalviRio.Controls.MSButton();
            this.btnCreateAuditor = new RalviRio.Controls.MSButton();
            this.lblCreateAuditor = new RalviRio.Controls.MSLabel();
            this.lblCreateAuditorTitle = new RalviRio.Controls.GroupLabel();
            this.btnChangeGlobalRetentionPolicies = new RalviRio.Controls.MSButton();
            this.lblGlobalRetentionPoliciesState = new RalviRio.Controls.MSLabel();
            this.lblAdminPreviewBlockedTitle = new RalviRio.Controls.GroupLabel();
            this.lblGlobalRetentionPoliciesTitle = new RalviRio.Controls.GroupLabel();
            this.localizer = new FormLocalizer(this.components);
            this.lblGlobalLegalHoldTitle = new RalviRio.Controls.GroupLabel();
            this.lblGlobalLegalHoldState = new RalviRio.Controls.MSLabel();
            this.btnSetGlobalLegalHoldEnabled = new RalviRio.Controls.MSButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblGlobalRetentionPoliciesStatistics = new RalviRio.Controls.MSLabel();
            this.lblPasswordPolicyTitle = new RalviRio.Controls.GroupLabel();
            this.btnPasswordPolicy = new RalviRio.Controls.MSButton();
            this.lblPasswordPolicy = new RalviRio.Controls.MSLabel();
            LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // localizedComponent
            // 
            this.localizer.SetPropertyName(localizedComponent, "");
            this.localizer.SetResourceName(localizedComponent, "");
            // 
            // lblHelpText
            // 
            this.lblHelpText.Location = new System.Drawing.Point(78, 16);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "HelpText");
            this.lblHelpText.Size = new System.Drawing.Size(609, 46);
            this.lblHelpText.TabIndex = 0;
            // 
            // lblAdminPreviewBlockedState
            // 
            this.lblAdminPreviewBlockedState.Location = new System.Drawing.Point(105, 120);
            this.lblAdminPreviewBlockedState.Name = "lblAdminPreviewBlockedState";
            this.localizer.SetPropertyName(this.lblAdminPreviewBlockedState, "");
            this.localizer.SetResourceName(this.lblAdminPreviewBlockedState, "");
            this.lblAdminPreviewBlockedState.Size = new System.Drawing.Size(317, 48);
            this.lblAdminPreviewBlockedState.TabIndex = 2;
            this.lblAdminPreviewBlockedState.Text = "[AdminPreviewBlockedState]";
            // 
            // btnSetAdminPreviewBlocked
            // 
            this.btnSetAdminPreviewBlocked.BackColor = System.Drawing.SystemColors.Control;
            this.btnSetAdminPreviewBlocked.Location = new System.Drawing.Point(430, 115);
            this.btnSetAdminPreviewBlocked.Name = "btnSetAdminPreviewBlocked";
            this.localizer.SetPropertyName(this.btnSetAdminPreviewBlocked, "");
            this.localizer.SetResourceName(this.btnSetAdminPreviewBlocked, "");
            this.btnSetAdminPreviewBlocked.Size = new System.Drawing.Size(140, 23);
            this.btnSetAdminPreviewBlocked.TabIndex = 3;
            this.btnSetAdminPreviewBlocked.Text = "[SetAdminPreviewBlocked]";
            this.btnSetAdminPreviewBlocked.UseVisualStyleBackColor = true;
            this.btnSetAdminPreviewBlocked.Click += new System.EventHandler(this.btnSetAdminPreviewBlocked_Click);
            // 
            // btnCreateAuditor
            // 
            this.btnCreateAuditor.BackColor = System.Drawing.SystemColors.Control;
            this.btnCreateAuditor.Location = new System.Drawing.Point(430, 445);
            this.btnCreateAuditor.Name = "btnCreateAuditor";
            this.localizer.SetPropertyName(this.btnCreateAuditor, "");
            this.localizer.SetResourceName(this.btnCreateAuditor, "CreateAuditorButton");
            this.btnCreateAuditor.Size = new System.Drawing.Size(140, 23);
            this.btnCreateAuditor.TabIndex = 13;
            this.btnCreateAuditor.UseVisualStyleBackColor = true;
            this.btnCreateAuditor.Click += new System.EventHandler(this.btnCreateAuditor_Click);
            // 
            // lblCreateAuditor
            // 
            this.lblCreateAuditor.Location = new System.Drawing.Point(105, 450);
            this.lblCreateAuditor.Name = "lblCreateAuditor";
            this.localizer.SetPropertyName(this.lblCreateAuditor, "");
            this.localizer.SetResourceName(this.lblCreateAuditor, "CreateAuditor");
            this.lblCreateAuditor.Size = new System.Drawing.Size(317, 48);
            this.lblCreateAuditor.TabIndex = 12;
            // 
            // lblCreateAuditorTitle
            // 
            this.lblCreateAuditorTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblCreateAuditorTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblCreateAuditorTitle.Location = new System.Drawing.Point(77, 412);
            this.lblCreateAuditorTitle.Name = "lblCreateAuditorTitle";
            this.localizer.SetPropertyName(this.lblCreateAuditorTitle, "");
            this.localizer.SetResourceName(this.lblCreateAuditorTitle, "CreateAuditorTitle");
            this.lblCreateAuditorTitle.Size = new System.Drawing.Size(610, 21);
            this.lblCreateAuditorTitle.TabIndex = 11;
            // 
            // btnChangeGlobalRetentionPolicies
            // 
            this.btnChangeGlobalRetentionPolicies.BackColor = System.Drawing.SystemColors.Control;
            this.btnChangeGlobalRetentionPolicies.Location = new System.Drawing.Point(430, 225);
            this.btnChangeGlobalRetentionPolicies.Name = "btnChangeGlobalRetentionPolicies";
            this.localizer.SetPropertyName(this.btnChangeGlobalRetentionPolicies, "");
            this.localizer.SetResourceName(this.btnChangeGlobalRetentionPolicies, "ChangeGlobalRetentionPolicies");
            this.btnChangeGlobalRetentionPolicies.Size = new System.Drawing.Size(140, 23);
            this.btnChangeGlobalRetentionPolicies.TabIndex = 6;
            this.btnChangeGlobalRetentionPolicies.UseVisualStyleBackColor = true;
            this.btnChangeGlobalRetentionPolicies.Click += new System.EventHandler(this.btnChangeGlobalRetentionTime_Click);
            // 
            // lblGlobalRetentionPoliciesState
            // 
            this.lblGlobalRetentionPoliciesState.Location = new System.Drawing.Point(105, 230);
            this.lblGlobalRetentionPoliciesState.Name = "lblGlobalRetentionPoliciesState";
            this.localizer.SetPropertyName(this.lblGlobalRetentionPoliciesState, "");
            this.localizer.SetResourceName(this.lblGlobalRetentionPoliciesState, "");
            this.lblGlobalRetentionPoliciesState.Size = new System.Drawing.Size(317, 40);
            this.lblGlobalRetentionPoliciesState.TabIndex = 5;
            this.lblGlobalRetentionPoliciesState.Text = "[GlobalRetentionPoliciesState]";
            // 
            // lblAdminPreviewBlockedTitle
            // 
            this.lblAdminPreviewBlockedTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblAdminPreviewBlockedTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblAdminPreviewBlockedTitle.Location = new System.Drawing.Point(77, 82);
            this.lblAdminPreviewBlockedTitle.Name = "lblAdminPreviewBlockedTitle";
            this.localizer.SetPropertyName(this.lblAdminPreviewBlockedTitle, "");
            this.localizer.SetResourceName(this.lblAdminPreviewBlockedTitle, "AdminPreviewBlockedTitle");
            this.lblAdminPreviewBlockedTitle.Size = new System.Drawing.Size(610, 21);
            this.lblAdminPreviewBlockedTitle.TabIndex = 1;
            // 
            // lblGlobalRetentionPoliciesTitle
            // 
            this.lblGlobalRetentionPoliciesTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblGlobalRetentionPoliciesTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblGlobalRetentionPoliciesTitle.Location = new System.Drawing.Point(77, 192);
            this.lblGlobalRetentionPoliciesTitle.Name = "lblGlobalRetentionPoliciesTitle";
            this.localizer.SetPropertyName(this.lblGlobalRetentionPoliciesTitle, "");
            this.localizer.SetResourceName(this.lblGlobalRetentionPoliciesTitle, "GlobalRetentionPoliciesTitle");
            this.lblGlobalRetentionPoliciesTitle.Size = new System.Drawing.Size(610, 21);
            this.lblGlobalRetentionPoliciesTitle.TabIndex = 4;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "PageComplianceGeneral_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // lblGlobalLegalHoldTitle
            // 
            this.lblGlobalLegalHoldTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblGlobalLegalHoldTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblGlobalLegalHoldTitle.Location = new System.Drawing.Point(77, 302);
            this.lblGlobalLegalHoldTitle.Name = "lblGlobalLegalHoldTitle";
            this.localizer.SetPropertyName(this.lblGlobalLegalHoldTitle, "");
            this.localizer.SetResourceName(this.lblGlobalLegalHoldTitle, "GlobalLegalHoldTitle");
            this.lblGlobalLegalHoldTitle.Size = new System.Drawing.Size(610, 21);
            this.lblGlobalLegalHoldTitle.TabIndex = 8;
            // 
            // lblGlobalLegalHoldState
            // 
            this.lblGlobalLegalHoldState.Location = new System.Drawing.Point(105, 340);
            this.lblGlobalLegalHoldState.Name = "lblGlobalLegalHoldState";
            this.localizer.SetPropertyName(this.lblGlobalLegalHoldState, "");
            this.localizer.SetResourceName(this.lblGlobalLegalHoldState, "");
            this.lblGlobalLegalHoldState.Size = new System.Drawing.Size(317, 48);
            this.lblGlobalLegalHoldState.TabIndex = 9;
            this.lblGlobalLegalHoldState.Text = "[LegalHoldState]";
            // 
            // btnSetGlobalLegalHoldEnabled
            // 
            this.btnSetGlobalLegalHoldEnabled.BackColor = System.Drawing.SystemColors.Control;
            this.btnSetGlobalLegalHoldEnabled.Location = new System.Drawing.Point(430, 335);
            this.btnSetGlobalLegalHoldEnabled.Name = "btnSetGlobalLegalHoldEnabled";
            this.localizer.SetPropertyName(this.btnSetGlobalLegalHoldEnabled, "");
            this.localizer.SetResourceName(this.btnSetGlobalLegalHoldEnabled, "");
            this.btnSetGlobalLegalHoldEnabled.Size = new System.Drawing.Size(140, 23);
            this.btnSetGlobalLegalHoldEnabled.TabIndex = 10;
            this.btnSetGlobalLegalHoldEnabled.Text = "[SetGlobalLegalHold]";
            this.btnSetGlobalLegalHoldEnabled.UseVisualStyleBackColor = true;
            this.btnSetGlobalLegalHoldEnabled.Click += new System.EventHandler(this.btnSetGlobalLegalHoldEnabled_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = RalviRio.Resources.Icons.CodesOfLaw48;
            this.pictureBox1.Location = new System.Drawing.Point(16, 10);
            this.pictureBox1.Name = "pictureBox1";
            this.localizer.SetPropertyName(this.pictureBox1, "");
            this.localizer.SetResourceName(this.pictureBox1, "");
            this.pictureBox1.Size = new System.Drawing.Size(48, 48);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 36;
            this.pictureBox1.TabStop = false;
            // 
            // lblGlobalRetentionPoliciesStatistics
            // 
            this.lblGlobalRetentionPoliciesStatistics.Location = new System.Drawing.Point(105, 273);
            this.lblGlobalRetentionPoliciesStatistics.Name = "lblGlobalRetentionPoliciesStatistics";
            this.localizer.SetPropertyName(this.lblGlobalRetentionPoliciesStatistics, "");
            this.localizer.SetResourceName(this.lblGlobalRetentionPoliciesStatistics, "");
            this.lblGlobalRetentionPoliciesStatistics.Size = new System.Drawing.Size(317, 17);
            this.lblGlobalRetentionPoliciesStatistics.TabIndex = 7;
            this.lblGlobalRetentionPoliciesStatistics.Text = "[GlobalRetentionPoliciesStatistics]";
            // 
            // lblPasswordPolicyTitle
            // 
            this.lblPasswordPolicyTitle.Font = new System.Drawing.Font("Tahoma", 10F);
            this.lblPasswordPolicyTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
            this.lblPasswordPolicyTitle.Location = new System.Drawing.Point(77, 522);
            this.lblPasswordPolicyTitle.Name = "lblPasswordPolicyTitle";
            this.localizer.SetPropertyName(this.lblPasswordPolicyTitle, "");
            this.localizer.SetResourceName(this.lblPasswordPolicyTitle, "PasswordPolicy");
            this.lblPasswordPolicyTitle.Size = new System.Drawing.Size(610, 21);
            this.lblPasswordPolicyTitle.TabIndex = 14;
            // 
            // btnPasswordPolicy
            // 
            this.btnPasswordPolicy.BackColor = System.Drawing.SystemColors.Control;
            this.btnPasswordPolicy.Location = new System.Drawing.Point(430, 555);
            this.btnPasswordPolicy.Name = "btnPasswordPolicy";
            this.localizer.SetPropertyName(this.btnPasswordPolicy, "");
            this.localizer.SetResourceName(this.btnPasswordPolicy, "");
            this.btnPasswordPolicy.Size = new System.Drawing.Size(140, 23);
            this.btnPasswordPolicy.TabIndex = 16;
            this.btnPasswordPolicy.Text = "[TogglePasswordPolicy]";
            this.btnPasswordPolicy.UseVisualStyleBackColor = true;
            this.btnPasswordPolicy.Click += new System.EventHandler(this.btnPasswordPolicy_Click);
            // 
            // lblPasswordPolicy
            // 
            this.lblPasswordPolicy.Location = new System.Drawing.Point(105, 560);
            this.lblPasswordPolicy.Name = "lblPasswordPolicy";
            this.localizer.SetPropertyName(this.lblPasswordPolicy, "");
            this.localizer.SetResourceName(this.lblPasswordPolicy, "");
            this.lblPasswordPolicy.Size = new System.Drawing.Size(317, 48);
            this.lblPasswordPolicy.TabIndex = 15;
            this.lblPasswordPolicy.Text = "[set by code]";
            // 
            // PageComplianceGeneral
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.lblPasswordPolicyTitle);
            this.Controls.Add(this.btnPasswordPolicy);
            this.Controls.Add(this.lblPasswordPolicy);
            this.Controls.Add(this.lblGlobalRetentionPoliciesStatistics);
            this.Controls.Add(this.lblAdminPreviewBlockedTitle);
            this.Controls.Add(this.lblGlobalRetentionPoliciesTitle);
            this.Controls.Add(this.lblGlobalLegalHoldTitle);
            this.Controls.Add(this.lblCreateAuditorTitle);
            this.Controls.Add(this.lblGlobalLegalHoldState);
            this.Controls.Add(this.btnSetGlobalLegalHoldEnabled);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblHelpText);
            this.Controls.Add(this.lblAdminPreviewBlockedState);
            this.Controls.Add(this.lblGlobalRetentionPoliciesState);
            this.Controls.Add(this.btnSetAdminPreviewBlocked);
            this.Controls.Add(this.btnChangeGlobalRetentionPolicies);
            this.Controls.Add(this.btnCreateAuditor);
            this.Controls.Add(this.lblCreateAuditor);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "PageComplianceGeneral";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.Size = new System.Drawing.Size(700, 614);
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
