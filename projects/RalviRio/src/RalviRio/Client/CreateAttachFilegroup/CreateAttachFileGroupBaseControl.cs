/*
 * Base page for the create/attach file group wizard. The three-argument constructor stores the
 * parent dialog, the shared FileGroupProperties and the show kind, and subclasses read them to
 * fill and save their fields. The virtual UpdateProperties, PageShowing and PageAccepting hooks do
 * nothing here or return false, so a page must override them. RaiseSettingsChanged and
 * ValidateFolder are helpers that subclasses use for change notification and folder checks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
	public class CreateAttachFileGroupBaseControl : MSUserControl, IFileGroupPropertiesWizardPage, IPageValidation
	{
		public event EventHandler<EventArgs> SettingsChanged;

		protected CreateAttachFileGroupDialogShowKind _showKind;
		protected FileGroupProperties _properties;
		protected CreateAttachFileGroupDialog _parentDialog;

		private IContainer components;

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new SizeF(96f, 96f);
			AutoScaleMode = AutoScaleMode.Dpi;
			Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			Name = "CreateAttachFileGroupBaseControl";
			Size = new Size(566, 402);
			ResumeLayout(false);
		}

		/// <summary>
		/// Leaves the dialog, properties and show kind unset, so overrides that read those fields
		/// need the three-argument constructor.
		/// </summary>
		public CreateAttachFileGroupBaseControl()
		{
			InitializeComponent();
		}

		public CreateAttachFileGroupBaseControl(CreateAttachFileGroupDialog parentDialog, FileGroupProperties properties, CreateAttachFileGroupDialogShowKind showKind)
		{
			InitializeComponent();
			_showKind = showKind;
			_properties = properties;
			_parentDialog = parentDialog;
		}

		public virtual void UpdateProperties()
		{
		}

		/// <summary>
		/// The base returns false whatever testOnly is.
		/// </summary>
		public virtual bool PageShowing(bool testOnly)
		{
			return false;
		}

		public virtual bool PageAccepting()
		{
			return false;
		}

		public void RaiseSettingsChanged()
		{
			SettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Returns an error message, or null when the folder is valid. The path check comes first,
		/// and acceptMSRelative picks the wording: with it false, invalid text yields
		/// NoValidAbsolutePath. The emptiness query runs only when the path passes and
		/// mustBeEmptyOrNotExisting is true.
		/// </summary>
		public static string ValidateFolder(MSTextBox input, bool acceptMSRelative, bool mustBeEmptyOrNotExisting)
		{
			if (!ImageListFactory.Validate(PathHelper2.IsValidPathInput(input.Text, acceptMSRelative), new Control[] { input }))
			{
				if (!acceptMSRelative)
				{
					return StringResources.NoValidAbsolutePath(input.Text);
				}
				return StringResources.NoValidPath(input.Text);
			}
			if (mustBeEmptyOrNotExisting && !ImageListFactory.Validate(ClientContext.Current.Intf.FileSystemDirectoryIsEmpty(input.Text, true), new Control[] { input }))
			{
				return StringResources.FolderNotEmpty(input.Text);
			}
			return null;
		}

		/// <summary>
		/// Requires an empty or missing folder only when the page is shown for Create; other show
		/// kinds check just the path.
		/// </summary>
		public string ValidateFolder(MSTextBox input, bool acceptMSRelative)
		{
			return ValidateFolder(input, acceptMSRelative, _showKind == CreateAttachFileGroupDialogShowKind.Create);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
