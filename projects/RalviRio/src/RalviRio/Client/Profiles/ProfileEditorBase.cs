using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class ProfileEditorBase : MSUserControl
	{
		private IPageHost _pageHost;
		private IProfileEditorHost _profileEditorHost;
		private bool _isValid;
		private string _suggestedProfileName;
		private System.ComponentModel.IContainer components = null;

		public ProfileEditorBase()
		{
#if DEBUG
			if (this.DesignMode) return;
#endif

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public IPageHost PageHost
		{
			get
			{
				return _pageHost;
			}
			set
			{
				_pageHost = value;
			}
		}

		public IProfileEditorHost ProfileEditorHost
		{
			get
			{
				return _profileEditorHost;
			}
			set
			{
				_profileEditorHost = value;
			}
		}

		public virtual void ReadFromProfile(Profile2 profile)
		{
		}

		public bool IsValid
		{
			get
			{
				return _isValid;
			}
		}

		protected void Validate(bool condition, params Control[] controls)
		{
			_isValid &= condition;
			ImageListFactory.Validate(condition, controls);
		}

		protected void Validate(bool condition, Color validColor, params Control[] controls)
		{
			_isValid &= condition;
			ImageListFactory.Validate(condition, validColor, controls);
		}

		protected void SetInvalid()
		{
			_isValid = false;
		}

		public virtual void WriteToProfile(Profile2 profile)
		{
			_isValid = true;
		}

		protected string NormStr(string str)
		{
			return TextNormalizer.Normalize(str);
		}

		/// <summary>
		/// Does not normalize the password; only returns null if the password is empty or consists of whitespace.
		/// </summary>
		/// <param name="str">The password to normalize</param>
		/// <returns>Null if the password should be null otherwise the unchanged input</returns>
		protected string NormPasswordStr(string str)
		{
			return string.IsNullOrWhiteSpace(str) ? null : str;
		}

		internal virtual string GetSuggestedProfileName()
		{
			return _suggestedProfileName;
		}

		protected void SuggestProfileName(string profileName)
		{
			_suggestedProfileName = profileName;
		}

		public virtual string OverrideSettingsPageTitle
		{
			get
			{
				return null;
			}
		}

		public virtual string OverrideHelpText
		{
			get
			{
				return null;
			}
		}

		public virtual void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
		{
		}

		/// <summary>
		/// Initial dialog configuration for a textbox edtCatchallTargetFolder representing a catch-all target folder
		/// </summary>
		/// <param name="edtCatchallTargetFolder">Textbox representing a catch-all target folder</param>
		/// <param name="defaultCatchallRelativeTargetFolder">Path to the last directory part of the default catch-all target folder (according to the selected profile)</param>
		protected static void ConfigureCatchAllTargetFolder(IWin32Window owner, MSTextBox edtCatchallTargetFolder, string defaultCatchallRelativeTargetFolder)
		{
			if (edtCatchallTargetFolder == null) throw new ArgumentNullException(nameof(edtCatchallTargetFolder));

			ArchiveFolderBrowserDialog.Options dialogOptions = ArchiveFolderBrowserDialog.Options.None;
			if (ClientContext.Current.UserInfo.IsCloudArchiveAdmin || (ClientContext.Current.StoreGetGlobalPropertyBool("compliance.adminPreviewBlocked") ?? true))
			{
				dialogOptions |= ArchiveFolderBrowserDialog.Options.LimitArchivesToFirstLevel;
			}
			else
			{
				dialogOptions |= ArchiveFolderBrowserDialog.Options.AllowCreate;
			}

			string existingValue = edtCatchallTargetFolder.TextNormalized;
			if (existingValue == null)
			{
				existingValue = ArchiveNames.CatchAllArchiveName + '/' + defaultCatchallRelativeTargetFolder;
			}

			var startLocations = new System.Collections.Generic.List<string>() { ArchiveNames.CatchAllArchiveName, existingValue };

			if (ArchiveFolderBrowserDialog.ShowDialog(owner, existingValue, dialogOptions, false, out string result, startLocations) && result != null)
			{
				if (FolderPathHelper.ToPath(result).Length == 1)
				{
					// if just the catch-all archive was selected, append the default folder
					result = result + '/' + defaultCatchallRelativeTargetFolder;
				}
				edtCatchallTargetFolder.Text = result;
			}
		}

		public bool ShowInvalidPathInputReaction(MSTextBox textBox)
		{
			// must be absolute path
			if (!ImageListFactory.Validate(PathHelper2.IsValidPathInput(textBox.Text, false), textBox))
			{
				MessageDisplay.Error(this, StringResources.NoValidAbsolutePath(textBox.Text));
				return false;
			}
			return true;
		}

		public bool ShowInvalidFilePathInputReaction(MSTextBox textBox, string extensionToBeChecked)
		{
			if (!ShowInvalidPathInputReaction(textBox))
			{
				return false;
			}

			// must end with extensionToBeChecked
			if (!ImageListFactory.Validate(textBox.Text.EndsWith("." + extensionToBeChecked, StringComparison.OrdinalIgnoreCase), textBox))
			{
				MessageDisplay.Error(this, StringResources.FilePathHasToEndWith("." + extensionToBeChecked));
				return false;
			}

			return true;
		}

		public static void CheckValidInputChar(KeyPressEventArgs e)
		{
			if (char.IsControl(e.KeyChar))
				return;

			if (!PathHelper2.IsValidFolderChar(e.KeyChar))
				e.Handled = true;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
            // 
            // ProfileEditorBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "ProfileEditorBase";
            this.Size = new System.Drawing.Size(380, 300);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
