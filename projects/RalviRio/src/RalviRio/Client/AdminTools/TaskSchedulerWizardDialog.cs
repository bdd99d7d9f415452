/*
 * Builds a Windows scheduled task that runs an import or export profile through the command-line
 * launcher, and can copy the same command line to the clipboard. ShowToolDialog picks the shell
 * command from the profile type and hides the MFA warning and password panels that do not apply.
 * It then shows the dialog in a loop until a task is saved or the user cancels. Each OK press
 * validates the password, builds the launcher arguments (host, thumbprint, credential-store
 * entry), picks an unused task name and attaches the trigger chosen by the radio buttons.
 * ScheduleLocalImportExport skips the dialog and schedules the application itself, letting the
 * user set the schedule in the system property sheet.
 */
using System;
using System.IO;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("arch_schedule")]
	public class TaskSchedulerWizardDialog : MSForm
	{
		private System.ComponentModel.IContainer components;

		private global::System.Windows.Forms.PictureBox picture;
		private global::RalviRio.Controls.MSLabel lblTitle;
		private global::RalviRio.Controls.GroupLabel lblTask;
		private FormLocalizer localizer;
		private global::RalviRio.Controls.MSLabel lblTaskAction;
		private global::RalviRio.Controls.MSLabel lblTaskName;
		private global::RalviRio.Controls.MSTextBox edtTaskName;
		private global::RalviRio.Controls.MSTextBox edtTaskAction;
		private global::RalviRio.Controls.GroupLabel lblTrigger;
		private global::RalviRio.Controls.MSRadioButton rdbTriggerDaily;
		private global::RalviRio.Controls.MSDateTimePicker dtpTriggerDaily;
		private global::RalviRio.Controls.MSRadioButton rdbTriggerOther;
		private global::RalviRio.Controls.MSButton btnOK;
		private global::RalviRio.Controls.MSButton btnCancel;
		private global::RalviRio.Controls.MSButton btnCopyCmd;
		private global::RalviRio.Controls.MSButton btnHelp;
		private global::RalviRio.Controls.MSTextBox edtTriggerMinutes;
		private global::RalviRio.Controls.MSRadioButton rdbTriggerMinutes;
		private global::RalviRio.Controls.MSLabel lblTriggerMinutesUnit;
		private global::RalviRio.Controls.MessageBoxControl msgInteractiveOnly;
		/// <summary>
		/// Management shell command that ShowToolDialog sets before showing the dialog; the
		/// copy-command button reads it, and the OK loop passes it to the launcher.
		/// </summary>
		private string cmd;
		private global::System.Windows.Forms.Panel pnlPassword;
		private global::RalviRio.Controls.MSLabel lbTaskPassword;
		private global::RalviRio.Controls.MSTextBox edtPassword;
		private Panel pnlMFAWarning;
		/// <summary>
		/// True when MFA is not Disabled; ValidatePassword then accepts only an app password, and
		/// the MFA warning panel stays visible.
		/// </summary>
		private bool mustUseAppPassword;
		private MessageBoxControl msgMFAactiveUseAppPasswordWarning;

		/// <summary>
		/// InitializeComponent must run first, because dtpTriggerDaily and localizer are only
		/// created there.
		/// </summary>
		public TaskSchedulerWizardDialog()
		{
			this.InitializeComponent();
			this.dtpTriggerDaily.MakeTimePicker();
			this.localizer.Execute(this.GetType().Assembly);

			// ReSharper disable once UnusedVariable
			var selfTestContext = UiSelfTest.__UISelfTestContext;
		}

		/// <summary>
		/// Returns true only after a task has been saved. Returns false for a profile that is
		/// neither import nor export, or when the user cancels. A null profile throws before any UI
		/// appears.
		/// </summary>
		public static bool ShowToolDialog(IWin32Window owner, Profile2 profile, ActivationState mfaStatus)
		{
			if (profile == null)
				throw new ArgumentNullException(nameof(profile));

			// For example, a profile named "Nightly" with ID 7 gives "Nightly (ID 7)", which fills
			// both the task name and the read-only action box.
			string message = profile.Name + " (ID " + profile.ProfileID.Value + ")";
			string managementShellCommand;

			if ((profile is ImportProfile2) || (profile is ImportProfileBase))
			{
				managementShellCommand = "import-execute --id=" + profile.ProfileID.Value + " --user=\"" +
					profile.Owner + "\" --verbose";
			}
			else if (profile is ExportProfile)
			{
				managementShellCommand = "export-execute --id=" + profile.ProfileID.Value + " --user=\"" +
					profile.Owner + "\" --verbose";
			}
			else
			{
				return false;
			}

			using (var dialog = new TaskSchedulerWizardDialog())
			{
				dialog.edtTaskName.Text = message;
				dialog.edtTaskAction.Text = message;

				dialog.rdbTriggerDaily.Checked = true;
				// Only the hour and minute are read later, so the date is arbitrary; the default
				// trigger time is 02:00.
				dialog.dtpTriggerDaily.Value = new DateTime(2000, 1, 1, 2, 0, 0);
				dialog.dtpTriggerDaily.Enabled = true;

				dialog.rdbTriggerMinutes.Checked = false;
				dialog.edtTriggerMinutes.Text = "60";
				dialog.edtTriggerMinutes.Enabled = false;

				dialog.rdbTriggerOther.Checked = false;

				bool usesStandardAuthentication = ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.Standard;

				// adjust control visibility based on passed params
				dialog.mustUseAppPassword = mfaStatus != ActivationState.Disabled;
				// Each hidden panel's height is subtracted so no blank band remains; at design
				// size, hiding both panels removes 49 + 30 = 79 pixels.
				int formHeight = dialog.Height;
				if (!dialog.mustUseAppPassword)
				{
					formHeight -= dialog.pnlMFAWarning.Height;
					dialog.pnlMFAWarning.Visible = false;
				}
				if (!usesStandardAuthentication)
				{
					formHeight -= dialog.pnlPassword.Height;
					dialog.pnlPassword.Visible = false;
				}
				dialog.Height = formHeight;

				dialog.cmd = managementShellCommand;
				// A modal form is hidden, not disposed, when it closes, so every continue or
				// caught error reopens it with the user's entries intact.
				while (dialog.ShowDialog(owner) == DialogResult.OK)
				{
					// The task runs under the Windows account, while the password is validated
					// against the session's user name.
					string userName = System.Windows.Forms.SystemInformation.UserDomainName + @"\" + System.Windows.Forms.SystemInformation.UserName;

					try
					{
						// validate password
						if (!ValidatePassword(
							ClientContext.Current.UserName,
							dialog.edtPassword.Text,
							dialog.mustUseAppPassword))
						{
							throw new UserErrorException(StringResources.TaskSchedulerWrongPassword);
						}

						// The scheduled task uses the silent launcher, while the clipboard command
						// uses the normal one.
						var cmdline = GetRalviRioCmdPath(true);

						// The password is passed only under standard authentication, so only then
						// is it put in the credential store and referenced in the arguments.
						string launcherArguments = usesStandardAuthentication
							? BuildClientLauncherArguments(dialog, dialog.cmd, dialog.edtPassword.Text)
							: BuildClientLauncherArguments(dialog, dialog.cmd);

						if (launcherArguments == null)
							continue;

						Logger.Info("Tasks: Connecting to Scheduled Tasks...");

						using (var tasks = new TaskService())
						{
							// If the name is taken, the first free suffix from " (2)" upward is
							// appended. For example, if "Nightly (ID 7)" and "Nightly (ID 7) (2)"
							// exist, the task becomes "Nightly (ID 7) (3)".
							var taskName = PathHelper.CreateSafeFileName(dialog.edtTaskName.Text.Trim());
							if (TaskExists(tasks, taskName))
							{
								var i = 2;
								while (TaskExists(tasks, taskName + " (" + i + ")")) i++;

								taskName = taskName + " (" + i + ")";
							}

							Logger.Info("Tasks: Creating task '$'...", taskName);

							using (var task = tasks.CreateTask(taskName))
							{
								if (task == null)
									continue;

								task.ApplicationName = cmdline;
								task.Parameters = launcherArguments;

								if (dialog.rdbTriggerDaily.Checked)
								{
									Logger.Info("Tasks: Adding daily trigger...");

									TaskTrigger triggerDaily = new TimeTrigger((short)dialog.dtpTriggerDaily.Value.Hour,
										(short)dialog.dtpTriggerDaily.Value.Minute);

									task.Triggers.Add(triggerDaily);
								}
								else if (dialog.rdbTriggerMinutes.Checked)
								{
									int intervalMinutes;
									// Text that is not an integer falls back to the same 60
									// minutes that the Leave handler uses.
									if (!int.TryParse(dialog.edtTriggerMinutes.Text, out intervalMinutes))
										intervalMinutes = 60;

									TaskTrigger triggerDaily = new TimeTrigger(0, 0);
									// 24 * 60 - 1 = 1439 minutes, which keeps the repeating window
									// one minute short of a full day from 00:00.
									triggerDaily.DurationMinutes = (24 * 60) - 1;
									triggerDaily.IntervalMinutes = intervalMinutes;

									task.Triggers.Add(triggerDaily);
								}
								else if (dialog.rdbTriggerOther.Checked)
								{
									Logger.Info("Tasks: Displaying property sheet...");

									// If the property sheet is cancelled, the task is deleted and
									// the dialog is shown again.
									if (!task.DisplayPropertySheet(owner, ScheduledTask.TaskPropertyPage.Schedule))
									{
										tasks.DeleteTask(taskName);
										continue;
									}
								}

								Logger.Info("Tasks: Setting account information (user name = $)...",
									userName);

								// No Windows password is given for the account; the task is
								// limited to running while that user is logged on.
								task.Flags |= TaskFlags.RunOnlyIfLoggedOn;
								task.SetAccountInformation(userName, null);

								Logger.Info("Tasks: Saving task...");

								task.Save();
							}
						}

						return true;
					}
					catch (Exception ex)
					{
						// Any failure, including a wrong password, is reported, and the loop
						// reopens the dialog.
						MessageReporter.Exception(owner, ex);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// OK needs a non-blank task name, plus a non-blank password unless Windows authentication
		/// is used. The copy button follows the OK button's state.
		/// </summary>
		private void UpdateUI()
		{
			this.btnOK.Enabled = ((ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.Windows) ||
				(TextNormalizer.Normalize(this.edtPassword.Text) != null)) &&
				(TextNormalizer.Normalize(this.edtTaskName.Text) != null);

			this.btnCopyCmd.Enabled = this.btnOK.Enabled;
		}

		private static bool TaskExists(TaskService tasks, string name)
		{
			Logger.Info("Tasks: Checking if task '$' exists...", name);

			if (tasks.TaskExists(name))
			{
				Logger.Info("Tasks: Task exists.");
				return true;
			}
			else
			{
				Logger.Info("Tasks: Task does not exist.");
				return false;
			}
		}

		/// <summary>
		/// The radio buttons have AutoCheck off, so each click handler sets all three checked
		/// states itself and enables only the matching input.
		/// </summary>
		private void rdbTriggerDaily_Click(object sender, EventArgs e)
		{
			this.rdbTriggerDaily.Checked = true;
			this.dtpTriggerDaily.Enabled = true;

			this.rdbTriggerMinutes.Checked = false;
			this.edtTriggerMinutes.Enabled = false;

			this.rdbTriggerOther.Checked = false;
		}

		private void rdbTriggerMinutes_Click(object sender, EventArgs e)
		{
			this.rdbTriggerDaily.Checked = false;
			this.dtpTriggerDaily.Enabled = false;

			this.rdbTriggerMinutes.Checked = true;
			this.edtTriggerMinutes.Enabled = true;

			this.rdbTriggerOther.Checked = false;
		}

		private void rdbTriggerOther_Click(object sender, EventArgs e)
		{
			this.rdbTriggerDaily.Checked = false;
			this.dtpTriggerDaily.Enabled = false;

			this.rdbTriggerMinutes.Checked = false;
			this.edtTriggerMinutes.Enabled = false;

			this.rdbTriggerOther.Checked = true;
		}

		/// <summary>
		/// Runs the same password check as the OK path, but reports a failure while keeping the
		/// dialog open.
		/// </summary>
		private void btnCopyCmd_Click(object sender, EventArgs e)
		{
			// validate password
			if (!ValidatePassword(
				ClientContext.Current.UserName,
				this.edtPassword.Text,
				mustUseAppPassword))
			{
				MessageReporter.Error(this, StringResources.TaskSchedulerWrongPassword);
				return;
			}

			if (ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.Standard)
			{
				InteractiveCopyCommandLine(this, this.cmd, this.edtPassword.Text);
			}
			else
			{
				InteractiveCopyCommandLine(this, this.cmd, null);
			}
		}

		/// <summary>
		/// Prepends the quoted path of the non-silent launcher to the arguments, then copies the
		/// result to the clipboard. With a null password, no credential-store entry is written.
		/// </summary>
		public static void InteractiveCopyCommandLine(IWin32Window owner, string managementShellCommand, string password)
		{
			var launcherArguments = BuildClientLauncherArguments(owner, managementShellCommand, password);
			if (launcherArguments == null)
				return;

			string commandLine = "\"" + GetRalviRioCmdPath(false) + "\" " + launcherArguments;

			Clipboard.SetText(commandLine);

			MessageReporter.Information(owner, StringResources.CopyCmdSucceeded);
		}

		/// <summary>
		/// Uses the launcher's directory when its path is set and the file exists; otherwise it
		/// uses the application directory.
		/// </summary>
		private static string GetRalviRioCmdPath(bool silent)
		{
			string directory;
			if (ClientApplication.LauncherExecutablePath != null &&
				File.Exists(ClientApplication.LauncherExecutablePath))
			{
				directory = Path.GetDirectoryName(ClientApplication.LauncherExecutablePath);
			}
			else
			{
				directory = MSEnv.AppDir;
			}

			if(silent)
				return Path.Combine(directory, "RalviRioCmdSilent.exe");

			return Path.Combine(directory, "RalviRioCmd.exe");
		}

		/// <summary>
		/// Stores the password under CmdLineKey + "_" + user@host and returns the user@host part.
		/// The launcher receives that part as its credential-store identifier.
		/// </summary>
		private static string SaveToCredentialStore(ServerConnection msrpc, string password)
		{
			var credentials = new CredentialStore(CredentialStore.LicenseEdition.Enterprise);
			var storeName = string.Concat(msrpc.UserName, "@", msrpc.ConnectedTo);
			var key = string.Concat(CredentialStore.CmdLineKey, "_", storeName);
			credentials[key, true] = password;
			return storeName;
		}

		/// <summary>
		/// Argument order is: host, optional thumbprint, optional credential-store id, then "-c"
		/// and the command. A local session gets "--cmd" instead of the connection arguments, and
		/// any other context gets only "-c" and the command.
		/// </summary>
		private static string BuildClientLauncherArguments(
			IWin32Window owner, string command, string password = null)
		{
			System.Text.StringBuilder launcherArguments = new System.Text.StringBuilder();

			if (ClientContext.Current is ServerConnection)
			{
				var remote = ClientContext.Current;
				launcherArguments.AppendFormat(@"--h=""{0}"" ", remote.OriginalHostAndPort);

				// The thumbprint is passed only when the user explicitly accepted a certificate,
				// not when it was implicitly accepted.
				if (!CertificateHelper2.ThumbprintImplicitlyAccepted && CertificateHelper2.AcceptedThumbprint != null)
				{
					launcherArguments.AppendFormat(@"--pkv3=""{0}"" ", CertificateHelper2.AcceptedThumbprint);
				}

				// if the password is known it should be added to the credential store
				if (password != null)
				{
					var storeName = SaveToCredentialStore(remote, password);
					launcherArguments.Append("--" + CommandArguments.WindowsCredentialStoreIdentifier + @"=""" + storeName + @""" ");
				}
			}
			else if (ClientContext.Current is LocalSession)
			{
				launcherArguments.Append("--cmd ");
			}
			launcherArguments.Append("-c ");
			launcherArguments.Append(command);

			return launcherArguments.ToString();
		}

		private void edtTaskName_TextChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		private void TaskSchedulerWizardDialog_Shown(object sender, EventArgs e)
		{
			this.UpdateUI();
			ImageListFactory.Focus(this.rdbTriggerDaily);
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpRequester.ProcessHelpRequest(this);
		}

		/// <summary>
		/// Only ImportProfile2 maps to --import, and every other profile type gets --export. The
		/// 13:00 trigger is only the starting value in the property sheet; cancelling the sheet
		/// deletes the task and returns false.
		/// </summary>
		public static bool ScheduleLocalImportExport(IWin32Window owner, Profile2 profile)
		{
			string message = profile.Name + " (ID " + profile.ProfileID.Value + ")";
			var userName = SystemInformation.UserDomainName + @"\" + SystemInformation.UserName;

			using (var tasks = new TaskService())
			{
				var taskName = PathHelper.CreateSafeFileName(message);
				if (TaskExists(tasks, taskName))
				{
					var i = 2;
					while (TaskExists(tasks, taskName + " (" + i + ")")) i++;

					taskName = taskName + " (" + i + ")";
				}

				using (var task = tasks.CreateTask(taskName))
				{
					task.ApplicationName = MSEnv.AppFileName;
					task.Parameters =
						(profile is ImportProfile2 ? "--import" : "--export") +
						" --id=" + profile.ProfileID + " --always-show-report=0";

					task.Triggers.Add(new TimeTrigger(13, 0));

					if (!task.DisplayPropertySheet(owner, ScheduledTask.TaskPropertyPage.Schedule))
					{
						tasks.DeleteTask(taskName);
						return false;
					}

					task.Flags |= TaskFlags.RunOnlyIfLoggedOn;
					task.SetAccountInformation(userName, null);
					task.Save();
				}

				return true;
			}
		}

		/// <summary>
		/// Trims the text and rewrites it as a plain integer. For example, " 15 " becomes "15" and
		/// "abc" becomes "60"; zero and negative numbers parse and are kept.
		/// </summary>
		private void edtTriggerMinutes_Leave(object sender, EventArgs e)
		{
			int triggerMinutes;
			if (!int.TryParse(this.edtTriggerMinutes.Text.Trim(), out triggerMinutes))
				triggerMinutes = 60;

			this.edtTriggerMinutes.Text = triggerMinutes.ToString();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// Moving focus to the button raises Leave on the focused edit box, so the interval
			// text is normalized even when OK is triggered by the Enter key.
			this.btnOK.Focus();
			this.DialogResult = DialogResult.OK;
		}

		private void edtPassword_TextChanged(object sender, EventArgs e)
		{
			this.UpdateUI();
		}

		/// <summary>
		/// Windows authentication always passes. With MFA on, only an app password is accepted;
		/// otherwise account credentials are tried first, then an app password.
		/// </summary>
		private static bool ValidatePassword(string userName, string password, bool mustUseAppPassword)
		{
			if (ClientContext.Current.UsedAuthentication == Authentication.AuthenticationMethod.Windows)
			{
				return true;
			}

			// if MFA is active, validate app-password
			if (mustUseAppPassword)
				return ClientContext.Current.Intf.SessionValidateAppPassword(userName, password);

			// otherwise validate credentials first, then app-password
			var result = ClientContext.Current.Intf.SessionValidateCredentials(userName, password);
			if (!result)
			{
				result = ClientContext.Current.Intf.SessionValidateAppPassword(userName, password);
			}

			return result;
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// OK has no DialogResult of its own; its click handler sets it. Cancel carries
		/// DialogResult.Cancel, which ends the loop in ShowToolDialog. Both Click and TextChanged
		/// on the password box call UpdateUI.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.lblTask = new RalviRio.Controls.GroupLabel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.localizer = new FormLocalizer(this.components);
			this.lblTaskAction = new RalviRio.Controls.MSLabel();
			this.lblTaskName = new RalviRio.Controls.MSLabel();
			this.edtTaskName = new RalviRio.Controls.MSTextBox();
			this.edtTaskAction = new RalviRio.Controls.MSTextBox();
			this.lblTrigger = new RalviRio.Controls.GroupLabel();
			this.rdbTriggerDaily = new RalviRio.Controls.MSRadioButton();
			this.dtpTriggerDaily = new RalviRio.Controls.MSDateTimePicker();
			this.rdbTriggerOther = new RalviRio.Controls.MSRadioButton();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.btnCopyCmd = new RalviRio.Controls.MSButton();
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.edtTriggerMinutes = new RalviRio.Controls.MSTextBox();
			this.rdbTriggerMinutes = new RalviRio.Controls.MSRadioButton();
			this.lblTriggerMinutesUnit = new RalviRio.Controls.MSLabel();
			this.msgInteractiveOnly = new RalviRio.Controls.MessageBoxControl();
			this.pnlPassword = new System.Windows.Forms.Panel();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.lbTaskPassword = new RalviRio.Controls.MSLabel();
			this.pnlMFAWarning = new System.Windows.Forms.Panel();
			this.msgMFAactiveUseAppPasswordWarning = new RalviRio.Controls.MessageBoxControl();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlPassword.SuspendLayout();
			this.pnlMFAWarning.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(81, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "Title");
			this.lblTitle.Size = new System.Drawing.Size(79, 22);
			this.lblTitle.TabIndex = 14;
			// 
			// lblTask
			// 
			this.lblTask.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lblTask.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblTask.Location = new System.Drawing.Point(82, 56);
			this.lblTask.Name = "lblTask";
			this.localizer.SetPropertyName(this.lblTask, "");
			this.localizer.SetResourceName(this.lblTask, "Task");
			this.lblTask.Size = new System.Drawing.Size(357, 20);
			this.lblTask.TabIndex = 18;
			// 
			// picture
			// 
			this.picture.Image = global::RalviRio.Resources.Icons.Clock48;
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "TaskSchedulerWizardDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// lblTaskAction
			// 
			this.lblTaskAction.AutoSize = true;
			this.lblTaskAction.Location = new System.Drawing.Point(82, 114);
			this.lblTaskAction.Name = "lblTaskAction";
			this.localizer.SetPropertyName(this.lblTaskAction, "");
			this.localizer.SetResourceName(this.lblTaskAction, "TaskAction");
			this.lblTaskAction.Size = new System.Drawing.Size(75, 13);
			this.lblTaskAction.TabIndex = 19;
			// 
			// lblTaskName
			// 
			this.lblTaskName.AutoSize = true;
			this.lblTaskName.Location = new System.Drawing.Point(82, 86);
			this.lblTaskName.Name = "lblTaskName";
			this.localizer.SetPropertyName(this.lblTaskName, "");
			this.localizer.SetResourceName(this.lblTaskName, "TaskName");
			this.lblTaskName.Size = new System.Drawing.Size(72, 13);
			this.lblTaskName.TabIndex = 20;
			// 
			// edtTaskName
			// 
			this.edtTaskName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.edtTaskName.Location = new System.Drawing.Point(163, 83);
			this.edtTaskName.Name = "edtTaskName";
			this.localizer.SetPropertyName(this.edtTaskName, "");
			this.localizer.SetResourceName(this.edtTaskName, "");
			this.edtTaskName.Size = new System.Drawing.Size(276, 21);
			this.edtTaskName.TabIndex = 0;
			this.edtTaskName.TextChanged += new System.EventHandler(this.edtTaskName_TextChanged);
			// 
			// edtTaskAction
			// 
			this.edtTaskAction.Location = new System.Drawing.Point(163, 110);
			this.edtTaskAction.Name = "edtTaskAction";
			this.localizer.SetPropertyName(this.edtTaskAction, "");
			this.edtTaskAction.ReadOnly = true;
			this.localizer.SetResourceName(this.edtTaskAction, "");
			this.edtTaskAction.Size = new System.Drawing.Size(276, 21);
			this.edtTaskAction.TabIndex = 1;
			// 
			// lblTrigger
			// 
			this.lblTrigger.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblTrigger.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblTrigger.Location = new System.Drawing.Point(82, 210);
			this.lblTrigger.Name = "lblTrigger";
			this.localizer.SetPropertyName(this.lblTrigger, "");
			this.localizer.SetResourceName(this.lblTrigger, "Trigger");
			this.lblTrigger.Size = new System.Drawing.Size(357, 20);
			this.lblTrigger.TabIndex = 23;
			// 
			// rdbTriggerDaily
			// 
			this.rdbTriggerDaily.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.rdbTriggerDaily.AutoCheck = false;
			this.rdbTriggerDaily.AutoSize = true;
			this.rdbTriggerDaily.Checked = true;
			this.rdbTriggerDaily.Location = new System.Drawing.Point(85, 237);
			this.rdbTriggerDaily.Name = "rdbTriggerDaily";
			this.localizer.SetPropertyName(this.rdbTriggerDaily, "");
			this.localizer.SetResourceName(this.rdbTriggerDaily, "TriggerDaily");
			this.rdbTriggerDaily.Size = new System.Drawing.Size(98, 17);
			this.rdbTriggerDaily.TabIndex = 2;
			this.rdbTriggerDaily.Click += new System.EventHandler(this.rdbTriggerDaily_Click);
			// 
			// dtpTriggerDaily
			// 
			this.dtpTriggerDaily.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.dtpTriggerDaily.CustomFormat = "HH:mm";
			this.dtpTriggerDaily.Enabled = false;
			this.dtpTriggerDaily.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpTriggerDaily.Location = new System.Drawing.Point(185, 234);
			this.dtpTriggerDaily.Name = "dtpTriggerDaily";
			this.localizer.SetPropertyName(this.dtpTriggerDaily, "");
			this.localizer.SetResourceName(this.dtpTriggerDaily, "");
			this.dtpTriggerDaily.ShowUpDown = true;
			this.dtpTriggerDaily.Size = new System.Drawing.Size(81, 21);
			this.dtpTriggerDaily.TabIndex = 3;
			// 
			// rdbTriggerOther
			// 
			this.rdbTriggerOther.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.rdbTriggerOther.AutoCheck = false;
			this.rdbTriggerOther.AutoSize = true;
			this.rdbTriggerOther.Location = new System.Drawing.Point(85, 289);
			this.rdbTriggerOther.Name = "rdbTriggerOther";
			this.localizer.SetPropertyName(this.rdbTriggerOther, "");
			this.localizer.SetResourceName(this.rdbTriggerOther, "TriggerOther");
			this.rdbTriggerOther.Size = new System.Drawing.Size(103, 17);
			this.rdbTriggerOther.TabIndex = 6;
			this.rdbTriggerOther.Click += new System.EventHandler(this.rdbTriggerOther_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.Location = new System.Drawing.Point(187, 401);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 12;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(273, 401);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 13;
			// 
			// btnCopyCmd
			// 
			this.btnCopyCmd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCopyCmd.Location = new System.Drawing.Point(13, 401);
			this.btnCopyCmd.Name = "btnCopyCmd";
			this.localizer.SetPropertyName(this.btnCopyCmd, "");
			this.localizer.SetResourceName(this.btnCopyCmd, "CopyCmd");
			this.btnCopyCmd.Size = new System.Drawing.Size(116, 23);
			this.btnCopyCmd.TabIndex = 11;
			this.btnCopyCmd.Click += new System.EventHandler(this.btnCopyCmd_Click);
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(359, 401);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 14;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// edtTriggerMinutes
			// 
			this.edtTriggerMinutes.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.edtTriggerMinutes.Enabled = false;
			this.edtTriggerMinutes.Location = new System.Drawing.Point(185, 261);
			this.edtTriggerMinutes.Name = "edtTriggerMinutes";
			this.localizer.SetPropertyName(this.edtTriggerMinutes, "");
			this.localizer.SetResourceName(this.edtTriggerMinutes, "");
			this.edtTriggerMinutes.Size = new System.Drawing.Size(54, 21);
			this.edtTriggerMinutes.TabIndex = 5;
			this.edtTriggerMinutes.Text = "60";
			this.edtTriggerMinutes.Leave += new System.EventHandler(this.edtTriggerMinutes_Leave);
			// 
			// rdbTriggerMinutes
			// 
			this.rdbTriggerMinutes.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.rdbTriggerMinutes.AutoCheck = false;
			this.rdbTriggerMinutes.AutoSize = true;
			this.rdbTriggerMinutes.Location = new System.Drawing.Point(85, 263);
			this.rdbTriggerMinutes.Name = "rdbTriggerMinutes";
			this.localizer.SetPropertyName(this.rdbTriggerMinutes, "");
			this.localizer.SetResourceName(this.rdbTriggerMinutes, "TriggerMinutes");
			this.rdbTriggerMinutes.Size = new System.Drawing.Size(112, 17);
			this.rdbTriggerMinutes.TabIndex = 4;
			this.rdbTriggerMinutes.Click += new System.EventHandler(this.rdbTriggerMinutes_Click);
			// 
			// lblTriggerMinutesUnit
			// 
			this.lblTriggerMinutesUnit.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.lblTriggerMinutesUnit.AutoSize = true;
			this.lblTriggerMinutesUnit.Location = new System.Drawing.Point(245, 264);
			this.lblTriggerMinutesUnit.Name = "lblTriggerMinutesUnit";
			this.localizer.SetPropertyName(this.lblTriggerMinutesUnit, "");
			this.localizer.SetResourceName(this.lblTriggerMinutesUnit, "TriggerMinutesUnit");
			this.lblTriggerMinutesUnit.Size = new System.Drawing.Size(113, 13);
			this.lblTriggerMinutesUnit.TabIndex = 34;
			// 
			// msgInteractiveOnly
			// 
			this.msgInteractiveOnly.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.msgInteractiveOnly.Icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
			this.msgInteractiveOnly.Location = new System.Drawing.Point(85, 321);
			this.msgInteractiveOnly.Name = "msgInteractiveOnly";
			this.localizer.SetPropertyName(this.msgInteractiveOnly, "");
			this.localizer.SetResourceName(this.msgInteractiveOnly, "InteractiveOnly");
			this.msgInteractiveOnly.Size = new System.Drawing.Size(354, 60);
			this.msgInteractiveOnly.TabIndex = 35;
			// 
			// pnlPassword
			// 
			this.pnlPassword.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pnlPassword.Controls.Add(this.edtPassword);
			this.pnlPassword.Controls.Add(this.lbTaskPassword);
			this.pnlPassword.Location = new System.Drawing.Point(0, 182);
			this.pnlPassword.Margin = new System.Windows.Forms.Padding(2);
			this.pnlPassword.Name = "pnlPassword";
			this.localizer.SetPropertyName(this.pnlPassword, "");
			this.localizer.SetResourceName(this.pnlPassword, "");
			this.pnlPassword.Size = new System.Drawing.Size(453, 30);
			this.pnlPassword.TabIndex = 2;
			// 
			// edtPassword
			// 
			this.edtPassword.Location = new System.Drawing.Point(163, 4);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(276, 21);
			this.edtPassword.TabIndex = 0;
			this.edtPassword.UseSystemPasswordChar = true;
			this.edtPassword.Click += new System.EventHandler(this.edtPassword_TextChanged);
			this.edtPassword.TextChanged += new System.EventHandler(this.edtPassword_TextChanged);
			// 
			// lbTaskPassword
			// 
			this.lbTaskPassword.AutoSize = true;
			this.lbTaskPassword.Location = new System.Drawing.Point(82, 7);
			this.lbTaskPassword.Name = "lbTaskPassword";
			this.localizer.SetPropertyName(this.lbTaskPassword, "");
			this.localizer.SetResourceName(this.lbTaskPassword, "TaskPassword");
			this.lbTaskPassword.Size = new System.Drawing.Size(91, 13);
			this.lbTaskPassword.TabIndex = 39;
			// 
			// pnlMFAWarning
			// 
			this.pnlMFAWarning.Controls.Add(this.msgMFAactiveUseAppPasswordWarning);
			this.pnlMFAWarning.Location = new System.Drawing.Point(0, 133);
			this.pnlMFAWarning.Margin = new System.Windows.Forms.Padding(2);
			this.pnlMFAWarning.Name = "pnlMFAWarning";
			this.localizer.SetPropertyName(this.pnlMFAWarning, "");
			this.localizer.SetResourceName(this.pnlMFAWarning, "");
			this.pnlMFAWarning.Size = new System.Drawing.Size(453, 49);
			this.pnlMFAWarning.TabIndex = 36;
			// 
			// msgMFAactiveUseAppPasswordWarning
			// 
			this.msgMFAactiveUseAppPasswordWarning.Icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
			this.msgMFAactiveUseAppPasswordWarning.Location = new System.Drawing.Point(163, 4);
			this.msgMFAactiveUseAppPasswordWarning.Name = "msgMFAactiveUseAppPasswordWarning";
			this.localizer.SetPropertyName(this.msgMFAactiveUseAppPasswordWarning, "");
			this.localizer.SetResourceName(this.msgMFAactiveUseAppPasswordWarning, "MFAactiveUseAppPasswordWarning");
			this.msgMFAactiveUseAppPasswordWarning.Size = new System.Drawing.Size(276, 43);
			this.msgMFAactiveUseAppPasswordWarning.TabIndex = 42;
			// 
			// TaskSchedulerWizardDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(452, 437);
			this.Controls.Add(this.pnlMFAWarning);
			this.Controls.Add(this.pnlPassword);
			this.Controls.Add(this.msgInteractiveOnly);
			this.Controls.Add(this.lblTriggerMinutesUnit);
			this.Controls.Add(this.rdbTriggerMinutes);
			this.Controls.Add(this.edtTriggerMinutes);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnCopyCmd);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.rdbTriggerOther);
			this.Controls.Add(this.dtpTriggerDaily);
			this.Controls.Add(this.rdbTriggerDaily);
			this.Controls.Add(this.lblTrigger);
			this.Controls.Add(this.edtTaskAction);
			this.Controls.Add(this.edtTaskName);
			this.Controls.Add(this.lblTaskName);
			this.Controls.Add(this.lblTaskAction);
			this.Controls.Add(this.lblTask);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TaskSchedulerWizardDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "DialogTitle");
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Shown += new System.EventHandler(this.TaskSchedulerWizardDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlPassword.ResumeLayout(false);
			this.pnlPassword.PerformLayout();
			this.pnlMFAWarning.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
