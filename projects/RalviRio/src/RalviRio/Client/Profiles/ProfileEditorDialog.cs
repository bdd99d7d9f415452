/*
 * Runs a modal wizard that edits a fresh copy of a profile template. ShowDialog builds an empty
 * profile of the template's type and looks up an embedded settings editor in
 * ProfileEditorManager.Table. It then assembles pages by profile kind and product type, grows the
 * form to fit the largest page, and returns the edited profile, or null on cancel. Pages reach the
 * shared profile, template and editor through the internal properties. The embedded editor calls
 * back through IProfileEditorHost to validate the current page, list source folders or run a
 * connection test.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Common;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public partial class ProfileEditorDialog : MSForm, IHelpTopicProvider, IProfileEditorHost
	{
		IPageHost _pageHost;
		Profile2 _profile;
		Profile2 _profileTemplate;
		ProfileEditorBase _embeddedEditor;

		public ProfileEditorDialog()
		{
			InitializeComponent();
			localizer.Execute(this.GetType().Assembly);

			// In the UI self-test context the product name lookup is skipped and the designer
			// title stays.
			if (UiSelfTest.__UISelfTestContext)
				return;

			this.Text = ProductInfo.GetFullAppName(false);
		}


		public static Profile2 ShowDialog(IWin32Window owner, IPageHost pageHost, Profile2 profileTemplate)
		{
			using (ProfileEditorDialog form = new ProfileEditorDialog())
			{
				form._pageHost = pageHost;
				// A new instance of the template's concrete type is made with the template's
				// ProfileHost. ID, owner, name and execution mode are copied, but Properties are
				// cleared, so settings come back only through the wizard pages.
				Profile2 profile = (Profile2)Activator.CreateInstance(profileTemplate.GetType(), new object[] { profileTemplate.ProfileHost });
				profile.ProfileID = profileTemplate.ProfileID;
				profile.Owner = profileTemplate.Owner;
				profile.Name = profileTemplate.Name;
				profile.Properties.Clear();
				profile.ServerSideExecution = profileTemplate.ServerSideExecution;
				form._profile = profile;
				form._profileTemplate = profileTemplate;

				// A profile type without a registered editor gets no Settings page.
				ProfileEditorManager.Table.TryGetValue(profile.GetType(), out Type editorType);
				if (editorType != null)
				{
					form._embeddedEditor = (ProfileEditorBase)Activator.CreateInstance(editorType);
					form._embeddedEditor.InitializeProfileForEdit(profile, profileTemplate);
				}

				form.picture.Image = IconLoader.Load(profileTemplate.GetImageKey(), 48);
				if (profile is ImportProfile2 || profile is ImportProfileBase)
					form.lblTitle.Text = StringResources.ImportTitle(profile.GetDisplayName());
				else if (profile is ExportProfile)
					form.lblTitle.Text = StringResources.ExportTitle(profile.GetDisplayName());
				else
					form.lblTitle.Text = profile.GetDisplayName();

				System.Collections.Generic.List<Control> pages = new System.Collections.Generic.List<Control>();
				if (profile is ImportProfile2 || profile is ImportProfileBase)
				{
					if (form._embeddedEditor != null)
						pages.Add(new ProfileEditorDialogSettings(form));

					pages.Add(new ProfileEditorDialogCommonSettings(form));

					if (ProductInfo.ProductType != ProductType.Home)
					{
						// In non-Home products a single-target import gets a target page;
						// otherwise an IUserListFilter profile gets a batch-users page.
						if ((profile is ImportProfile2) && ((ImportProfile2)profile).ProfileHasSingleTargetArchive)
							pages.Add(new ProfileEditorDialogImpTarget(form));
						else if (profile is IUserListFilter)
							pages.Add(new ProfileEditorDialogImpBatchUsers(form));
					}
				}
				else if (profile is ExportProfile)
				{
					pages.Add(new ProfileEditorDialogExpScope(form));

					if (form._embeddedEditor != null)
						pages.Add(new ProfileEditorDialogSettings(form));

					pages.Add(new ProfileEditorDialogCommonSettings(form));
				}
				else
				{
					// Profiles that are neither import nor export are rejected before any page is
					// shown.
					throw new NotImplementedException();
				}

				if (ProductInfo.ProductType != ProductType.Home)
				{
					// The Finish page is added only for a template with no ID that is not
					// temporary.
					if (!profileTemplate.ProfileID.HasValue && !profileTemplate.__IsTemporary)
						pages.Add(new ProfileEditorDialogFinish(form));
				}

				// If the widest page is 420 and the wizard panel is 380, the form grows by 40.
				// Heights grow the same way.
				Size mergedMinimumSize = Size.Empty;
				foreach (Control control in pages)
				{
					control.BackColor = form.BackColor;
					if (control.Width > mergedMinimumSize.Width)
						mergedMinimumSize.Width = control.Width;
					if (control.Height > mergedMinimumSize.Height)
						mergedMinimumSize.Height = control.Height;
				}


				if (mergedMinimumSize.Width > form.wizard.Width)
					form.Width += mergedMinimumSize.Width - form.wizard.Width;
				if (mergedMinimumSize.Height > form.wizard.Height)
					form.Height += mergedMinimumSize.Height - form.wizard.Height;

				// From here the form cannot shrink below its grown size, and only its height can
				// increase.
				form.MinimumSize = form.Size;
				form.MaximumSize = new Size(form.Width, Int32.MaxValue);

				form.wizard.SetPages(pages.ToArray());
				// If the wizard reports finished right after this first step, the dialog is never
				// shown and the profile is returned directly.
				form.wizard.GoNext();
				form.UpdateUI();
				if (!form.wizard.IsFinished && form.ShowDialog(owner) != DialogResult.OK)
					return null;

				form.EnsureProfileName();
				return profile;
			}
		}

		internal IPageHost PageHost
		{
			get { return _pageHost; }
		}

		internal Profile2 Profile
		{
			get { return _profile; }
		}

		internal Profile2 ProfileTemplate
		{
			get { return _profileTemplate; }
		}

		internal ProfileEditorBase EmbeddedEditor
		{
			get { return _embeddedEditor; }
		}


		internal void SetPageTitle(string title)
		{
			lblPageTitle.Text = title;
		}

		/// <summary>
		/// A topic from the embedded editor takes precedence. Otherwise the topic follows the
		/// profile kind, and other kinds return null.
		/// </summary>
		string IHelpTopicProvider.GetHelpTopicId()
		{
			if (_embeddedEditor != null)
			{
				string topic = HelpService.GetControlHelpTopicId(_embeddedEditor);
				if (topic != null)
					return topic;
			}

			if (_profile is ImportProfile2 || _profile is ImportProfileBase)
				return "arch_introduction";
			else if (_profile is ExportProfile)
				return "accs_export";
			else
				return null;
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}

		private void UpdateUI()
		{
			btnBack.Enabled = wizard.IsBackVisible;
			if (wizard.IsLastPage)
				btnNext.Text = StringResources.WizardFinish;
			else
				btnNext.Text = StringResources.WizardNext;
		}

		private void btnBack_Click(object sender, EventArgs e)
		{
			wizard.GoBack();
			UpdateUI();
		}

		private void btnNext_Click(object sender, EventArgs e)
		{
			// The current page's final checks must pass before the wizard advances. The dialog
			// closes with OK only once the wizard reports finished.
			if (wizard.CurrentPageFinalChecksPassed() && wizard.GoNext())
			{
				UpdateUI();
				if (wizard.IsFinished)
					this.DialogResult = DialogResult.OK;
			}
		}

		internal void EnsureProfileName()
		{
			// Fills the name only when it is missing. The template name is used first. Failing
			// that, it tries the editor's suggestion, then the display name, then "Profile".
			// Import suffixes are added only on that fallback path: "bob via IMAP" with target
			// folder "Sales" becomes "bob via IMAP Sales".
			if (_profile != null && _profile.Name == null)
			{
				if ((_profileTemplate != null) && (_profileTemplate.Name != null))
				{
					_profile.Name = _profileTemplate.Name;
				}
				else
				{
					if (_embeddedEditor != null)
						_profile.Name = _embeddedEditor.GetSuggestedProfileName();

					if (_profile.Name == null)
						_profile.Name = _profile.GetDisplayName();

					if (_profile.Name == null)
						_profile.Name = "Profile";

					if (_profile is ImportProfile2)
					{
						string targetUserFolder = ((ImportProfile2)_profile).TargetUserFolder;
						if (targetUserFolder != null)
							_profile.Name += " " + targetUserFolder;

						bool archiveMailboxEnabled =
							_profile is Microsoft365ImportProfileBase && ((Microsoft365ImportProfileBase)_profile).ArchiveMailbox
							||
							_profile is ExchangeProfile && ((ExchangeProfile)_profile).ArchiveMailbox;
						if (archiveMailboxEnabled)
							_profile.Name += " " + StringResources.ProfileNameArchiveMailbox;
					}
				}

			}
		}

		bool IProfileEditorHost.InvokePageAccepting()
		{
			if (wizard.CurrentPage is IPageValidation)
				return ((IPageValidation)wizard.CurrentPage).PageAccepting();

			return true;
		}

		FolderNode IProfileEditorHost.GetSourceFolders()
		{
			ImportProfile2 p = _profile as ImportProfile2;
			if (p == null)
				throw new Exception("The specified profile is not an non-batch archiving profile.");

			// The sent-folder settings are copied before clearing. Detection is re-enabled only
			// for this listing, and the finally block restores both even when the listing throws.
			bool oldDisableAutomaticDetectionOfSentFolders = p.DisableAutomaticDetectionOfSentFolders;
			string[] oldSentFolders = p.SentFolders.ToArray();
			try
			{
				p.SentFolders.Clear();
				p.DisableAutomaticDetectionOfSentFolders = false;

				p.CheckExecutionTypeConsistency();
				// Server-side profiles are listed through the client interface from their
				// ProfileInfo; others list locally.
				if (p.RunOnServerSide)
				{
					ProfileInfo profileInfo = p.ToProfileInfo();
					return ClientContext.Current.Intf.ProfileGetFolders(profileInfo.Owner, profileInfo.Type, profileInfo.Connector, profileInfo.Properties, DebugLog.Enabled);
				}
				else
				{
					return p.GetSourceFolders(false);
				}
			}
			finally
			{
				p.DisableAutomaticDetectionOfSentFolders = oldDisableAutomaticDetectionOfSentFolders;
				p.SentFolders.AddRange(oldSentFolders);
			}
		}

		/// <summary>
		/// Errors are shown to the user rather than thrown; InteractiveTestWithResult does the same
		/// but also reports success as a bool.
		/// </summary>
		void IProfileEditorHost.InteractiveTest()
		{
			try
			{
				InternalInteractiveTest();
			}
			catch (Exception exception)
			{
				MessageDisplay.Exception(this, exception);
			}
		}

		bool IProfileEditorHost.InteractiveTestWithResult()
		{
			try
			{
				InternalInteractiveTest();
				return true;
			}
			catch (Exception exception)
			{
				MessageDisplay.Exception(this, exception);
				return false;
			}
		}

		private void InternalInteractiveTest()
		{
			// The success box comes after this call, so it appears only when the progress call
			// returns without throwing. Server-side profiles are tested remotely, and local ones
			// only if they implement ITestable.
			ProgressDialog.Show(this, StringResources.Testing, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable, (ProgressContext context) =>
				{
					_profile.CheckExecutionTypeConsistency();
					if (_profile.RunOnServerSide)
					{
						ProfileInfo profileInfo = _profile.ToProfileInfo();
						ClientContext.Current.Intf.ProfileTest(profileInfo.Owner, profileInfo.Type, profileInfo.Connector, profileInfo.Properties, DebugLog.Enabled);
					}
					else if (_profile is ITestable)
					{
						((ITestable)_profile).Test();
					}
					else
						throw new Exception("Testing this profile is not supported.");
				});

			MessageBox.Show(StringResources.TestSucceeded, "RalviRio", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		Profile2 IProfileEditorHost.Profile
		{
			get { return _profile; }
		}
	}
}
