using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Client.AdminTools;
using RalviRio.Controls;

namespace RalviRio.Client.CreateAttachFilegroup
{
	/// <summary>
	/// The top of the file group (archive store) pages: the store's name and whether it is the current store, the one
	/// new messages go to. InputLeftPadding and InputRightPadding place the input fields in line with the fields of the
	/// page below. Only viewed, the fields can't be changed.
	/// </summary>
	public class FileGroupNameAndCurrentControl : MSUserControl
	{
		private readonly MSLabel _lblName;
		private readonly MSTextBox _edtName;
		private readonly MSCheckBox _chkCurrent;
		private int _inputLeftPadding = 116;
		private int _inputRightPadding = 14;

		public event EventHandler FileGroupNameChanged;

		public FileGroupNameAndCurrentControl()
		{
			_lblName = new MSLabel { Text = StringResources.FileGroupNameLabel, AutoSize = true };
			_edtName = new MSTextBox();
			_chkCurrent = new MSCheckBox { Text = StringResources.FileGroupCurrentLabel, AutoSize = true };
			_edtName.TextChanged += (s, e) => FileGroupNameChanged?.Invoke(this, EventArgs.Empty);
			Controls.Add(_lblName);
			Controls.Add(_edtName);
			Controls.Add(_chkCurrent);
			LayoutFields();
		}

		public int InputLeftPadding
		{
			get { return _inputLeftPadding; }
			set { _inputLeftPadding = value; LayoutFields(); }
		}

		public int InputRightPadding
		{
			get { return _inputRightPadding; }
			set { _inputRightPadding = value; LayoutFields(); }
		}

		public string FileGroupName
		{
			get { return TextNormalizer.Normalize(_edtName.Text); }
		}

		public bool FileGroupCurrent
		{
			get { return _chkCurrent.Checked; }
		}

		public void Init(string fileGroupName, bool fileGroupCurrent, CreateAttachFileGroupDialogShowKind showKind)
		{
			_edtName.Text = fileGroupName ?? string.Empty;
			_chkCurrent.Checked = fileGroupCurrent;
			_edtName.ReadOnly = showKind == CreateAttachFileGroupDialogShowKind.View;
			_chkCurrent.Enabled = showKind != CreateAttachFileGroupDialogShowKind.View;
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutFields();
		}

		private void LayoutFields()
		{
			if (_edtName == null)
			{
				return;
			}
			int top = DpiScaler.Apply(12);
			int left = DpiScaler.Apply(_inputLeftPadding);
			_lblName.Location = new Point(DpiScaler.Apply(12), top + 3);
			_edtName.Location = new Point(left, top);
			_edtName.Width = Math.Max(DpiScaler.Apply(50), ClientSize.Width - left - DpiScaler.Apply(_inputRightPadding));
			_chkCurrent.Location = new Point(left, _edtName.Bottom + DpiScaler.Apply(8));
		}
	}
}
