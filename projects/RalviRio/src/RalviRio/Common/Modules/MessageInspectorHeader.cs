/*
 * Builds a read-only header for an archived message: the subject and sender in larger fonts at the
 * top, then label/value rows for the archive date, sent date, To, Cc, Bcc and folder. Initialize
 * disposes the previous controls and creates hidden, borderless, multiline text boxes, plus a link
 * label for the folder. AddRow records each label and value in two parallel lists, and Initialize
 * then calls LayoutControls. LayoutControls stacks everything vertically and sizes the label
 * column to the widest label. It caps each text value at four lines, with a vertical scrollbar
 * beyond that, and sets this control's height to the total. Clicking the folder link raises
 * LinkFolderPathClicked, and resizing reruns the layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common.Mail;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Common.Modules;

internal sealed class MessageInspectorHeader : Control
{
	private MSTextBox _txtSubject;

	private MSTextBox _txtFrom;

	/// <summary>
	/// Row labels; entry i pairs with _valueControls[i]. Both lists are appended together only in
	/// AddRow, which LayoutControls relies on when it indexes them.
	/// </summary>
	private List<MSTextBox> _fieldTextBoxes = new List<MSTextBox>();

	private List<Control> _valueControls = new List<Control>();

	/// <summary>
	/// This font and _fromFont are created on the first Initialize and reused by later calls;
	/// Dispose frees them, but Uninitialize does not.
	/// </summary>
	private Font _subjectFont;

	private Font _fromFont;

	private const int VerticalMargin = 3;

	private const int FieldValueMargin = 12;

	private const int MaxLinesPerHeaderField = 4;

	/// <summary>
	/// Text with both an ascender and a descender, measured to get the height of one line.
	/// </summary>
	private const string LineHeightMeasureText = "Ip";

	public event EventHandler<EventArgs> LinkFolderPathClicked;

	public MessageInspectorHeader()
	{
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			Uninitialize();
			_subjectFont?.Dispose();
			_subjectFont = null;
			_fromFont?.Dispose();
			_fromFont = null;
		}
		base.Dispose(disposing);
	}

	public void Uninitialize()
	{
		DisposeHelper.DisposeAndNull(ref _txtSubject);
		DisposeHelper.DisposeAndNull(ref _txtFrom);
		foreach (MSTextBox fieldTextBox in _fieldTextBoxes)
		{
			fieldTextBox.Dispose();
		}
		_fieldTextBoxes.Clear();
		foreach (Control valueControl in _valueControls)
		{
			valueControl.Dispose();
		}
		_valueControls.Clear();
	}

	public void Initialize(ArchivedMessage msg)
	{
		Uninitialize();
		_txtSubject = CreateTextBox(msg.Mail.Subject);
		_txtSubject.Font = _subjectFont ??= new Font("Tahoma", 11f, FontStyle.Bold, GraphicsUnit.Point);
		_txtFrom = CreateTextBox(FormatMailAddressArray(msg.Mail.From));
		_txtFrom.Font = _fromFont ??= new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Point);
		// Both dates are shown in local time, in the current culture's default format.
		AddRow(ResourceStrings.MsgFieldArchived, CreateTextBox(msg.ArchiveInfo.ArcDateUtc.ToLocalTime().ToString()));
		AddRow(ResourceStrings.MsgFieldSent, CreateTextBox(msg.ArchiveInfo.DateUtc.ToLocalTime().ToString()));
		string addresses = FormatMailAddressArray(msg.Mail.To);
		// The To, Cc and Bcc rows are added only when at least one address formats to non-blank
		// text.
		if (!string.IsNullOrWhiteSpace(addresses))
		{
			AddRow(ResourceStrings.MsgFieldTo, CreateTextBox(addresses));
		}
		addresses = FormatMailAddressArray(msg.Mail.Cc);
		if (!string.IsNullOrWhiteSpace(addresses))
		{
			AddRow(ResourceStrings.MsgFieldCc, CreateTextBox(addresses));
		}
		addresses = FormatMailAddressArray(msg.Mail.Bcc);
		if (!string.IsNullOrWhiteSpace(addresses))
		{
			AddRow(ResourceStrings.MsgFieldBcc, CreateTextBox(addresses));
		}
		string folder = msg.ArchiveInfo.Folder;
		if (!string.IsNullOrWhiteSpace(folder))
		{
			// For the Home product type the stored folder is passed through
			// FolderNameFormatter.ToDisplayFolder; other product types show it as stored.
			if (ProductInfo.ProductType == ProductType.Home)
			{
				folder = FolderNameFormatter.ToDisplayFolder(folder, false);
			}
			AddRow(ResourceStrings.MsgFieldFolder, CreateLinkLabel(folder, FolderLinkClicked));
		}
		LayoutControls();
	}

	public void LayoutControls()
	{
		int top = 0;
		int width = base.Width;
		if (_txtSubject != null)
		{
			_txtSubject.Left = 0;
			_txtSubject.Top = top;
			_txtSubject.Width = width;
			_txtSubject.Height = ComputeTextBoxHeight(_txtSubject);
			_txtSubject.Visible = true;
			top = _txtSubject.Bottom + DpiScaler.Apply(VerticalMargin);
		}
		if (_txtFrom != null)
		{
			_txtFrom.Left = 0;
			_txtFrom.Top = top;
			_txtFrom.Width = width;
			_txtFrom.Height = ComputeTextBoxHeight(_txtFrom);
			_txtFrom.Visible = true;
			// The doubled margin sets the field rows apart from the sender line.
			top = _txtFrom.Bottom + DpiScaler.Apply(VerticalMargin) * 2;
		}
		int labelWidth = 0;
		foreach (MSTextBox fieldTextBox in _fieldTextBoxes)
		{
			using Graphics dc = fieldTextBox.CreateGraphics();
			// Measured with no proposed width, so each label contributes its natural single-line
			// width.
			labelWidth = Math.Max(labelWidth, TextRenderer.MeasureText(dc: dc, text: fieldTextBox.Text, font: fieldTextBox.Font, proposedSize: default(Size), flags: TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding).Width);
		}
		// Adds a gap of 12 units, scaled through DpiScaler, after the widest label.
		labelWidth += DpiScaler.Apply(12);
		for (int i = 0; i < _fieldTextBoxes.Count; i++)
		{
			MSTextBox fieldTextBox = _fieldTextBoxes[i];
			Control control = _valueControls[i];
			fieldTextBox.Left = 0;
			fieldTextBox.Top = top;
			fieldTextBox.Width = labelWidth;
			fieldTextBox.Height = ComputeTextBoxHeight(fieldTextBox);
			fieldTextBox.Visible = true;
			int maxHeight = 0;
			int textHeight = 0;
			// A LinkLabel is a Label, so the folder link gets the 1-unit offset and text boxes get
			// the 4-unit one.
			if (control is Label)
			{
				control.Left = labelWidth + DpiScaler.Apply(1 + FieldValueMargin);
			}
			else
			{
				control.Left = labelWidth + DpiScaler.Apply(4 + FieldValueMargin);
			}
			control.Top = top;
			control.Width = width - control.Left;
			// Only text boxes have their height computed; the link label keeps its own height and
			// trims long text with AutoEllipsis. Example: line height 14 gives a cap of 56. A text
			// 100 tall is cut to 56 and gets a scrollbar; a text 42 tall keeps 42 with none.
			if (control is TextBox textBox)
			{
				maxHeight = MaxLinesPerHeaderField * ComputeTextBoxLineHeight(textBox);
				textHeight = ComputeTextBoxHeight(textBox);
				control.Height = Math.Min(textHeight, maxHeight);
				textBox.ScrollBars = ((textHeight > maxHeight) ? ScrollBars.Vertical : ScrollBars.None);
			}
			control.Visible = true;
			// Each row advances by the taller of its label and value.
			top += Math.Max(fieldTextBox.Height, control.Height) + DpiScaler.Apply(VerticalMargin);
		}
		if (!base.DesignMode)
		{
			base.Height = top;
		}
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		LayoutControls();
	}

	/// <summary>
	/// The text wraps at the box's current width, so Width must be set before this is called, as
	/// LayoutControls does. Null text is measured as empty.
	/// </summary>
	private int ComputeTextBoxHeightForText(TextBox textBox, string text)
	{
		if (textBox == null)
		{
			throw new ArgumentNullException("textBox");
		}
		if (text == null)
		{
			text = string.Empty;
		}
		using Graphics dc = textBox.CreateGraphics();
		Size result = TextRenderer.MeasureText(dc: dc, text: text, font: textBox.Font, proposedSize: new Size(textBox.Width, 0), flags: TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak | TextFormatFlags.NoPadding);
		return result.Height;
	}

	private int ComputeTextBoxHeight(TextBox textBox)
	{
		if (textBox == null)
		{
			throw new ArgumentNullException("textBox");
		}
		return ComputeTextBoxHeightForText(textBox, textBox.Text ?? string.Empty);
	}

	private int ComputeTextBoxLineHeight(TextBox textBox)
	{
		return ComputeTextBoxHeightForText(textBox, LineHeightMeasureText);
	}

	private MSTextBox CreateTextBox(string text)
	{
		MSTextBox mSTextBox = new MSTextBox();
		mSTextBox.BackColor = Color.White;
		mSTextBox.BorderStyle = BorderStyle.None;
		mSTextBox.Multiline = true;
		mSTextBox.ReadOnly = true;
		mSTextBox.Text = text;
		mSTextBox.Select(0, 0);
		mSTextBox.RemoveMultilineMargins();
		mSTextBox.Visible = false;
		Controls.Add(mSTextBox);
		return mSTextBox;
	}

	private void FolderLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		// Forwards the link label as the sender with empty event args; details of the clicked link
		// are not passed on.
		LinkFolderPathClicked?.Invoke(sender, EventArgs.Empty);
	}

	private LinkLabel CreateLinkLabel(string text, LinkLabelLinkClickedEventHandler handler)
	{
		LinkLabel linkLabel = new LinkLabel
		{
			Text = text
		};
		linkLabel.Visible = false;
		linkLabel.BackColor = Color.White;
		linkLabel.AutoEllipsis = true;
		linkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
		linkLabel.LinkColor = Color.Black;
		linkLabel.LinkClicked += handler;
		Controls.Add(linkLabel);
		return linkLabel;
	}

	/// <summary>
	/// Both parts null gives null, which callers skip. One part gives that part alone, and both
	/// give "Name &lt;address&gt;".
	/// </summary>
	private static string FormatMailAddress(IMailAddress address)
	{
		if (address.DisplayName == null && address.EmailAddress == null)
		{
			return null;
		}
		if (address.DisplayName != null && address.EmailAddress == null)
		{
			return address.DisplayName;
		}
		if (address.DisplayName == null && address.EmailAddress != null)
		{
			return address.EmailAddress;
		}
		return address.DisplayName + " <" + address.EmailAddress + ">";
	}

	/// <summary>
	/// Joins entries with "; " and skips null ones. A null or empty array gives null, and an array
	/// where no entry formats gives an empty string; Initialize treats both as blank.
	/// </summary>
	private static string FormatMailAddressArray(IMailAddress[] addresses)
	{
		if (addresses == null || addresses.Length == 0)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder();
		foreach (IMailAddress address in addresses)
		{
			string text = FormatMailAddress(address);
			if (text != null)
			{
				if (stringBuilder.Length != 0)
				{
					stringBuilder.Append("; ");
				}
				stringBuilder.Append(text);
			}
		}
		return stringBuilder.ToString();
	}

	private void AddRow(string field, Control valueControl)
	{
		MSTextBox item = CreateTextBox(field);
		// The fixed grey text sets field names apart from their values.
		item.ForeColor = Color.FromArgb(108, 109, 111);
		_fieldTextBoxes.Add(item);
		_valueControls.Add(valueControl);
	}
}
