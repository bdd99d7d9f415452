/*
 * Shows text read-only in a monospaced box, with a Commands drop-down to copy it or save it to a
 * file. The static ShowDialog stores the text both in a field and in the box, scales the form by a
 * size factor, localizes it and shows it modally. The menu handlers read the field.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.Dialogs;

internal sealed class TextViewerDialog : MSForm
{
	/// <summary>
	/// Copy and Save As use this field, so they always take the whole text and not a selection.
	/// </summary>
	private string text;

	private IContainer components;

	private Panel panel1;

	private ResourceLocalizer localizer;

	private Panel panel2;

	private MSButton btnCommands;

	private MSButton btnOK;

	private ContextMenuStrip contextMenu;

	private ToolStripMenuItem miCopy;

	private ToolStripMenuItem miSaveAs;

	private SaveFileDialog saveFileDialog;

	private ToolStripMenuItem miPrint;

	private RichTextBox richTextBox;

	public TextViewerDialog()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Shows the form at its designer size.
	/// </summary>
	public static void ShowDialog(IWin32Window owner, string text)
	{
		ShowDialog(owner, text, 1f);
	}

	/// <summary>
	/// The factor scales the designer size of 368 by 233. Localization runs after resizing and
	/// before showing, and the using block disposes the form once the modal call returns.
	/// </summary>
	public static void ShowDialog(IWin32Window owner, string text, float factor)
	{
		using TextViewerDialog textViewerDialog = new TextViewerDialog();
		textViewerDialog.text = text;
		textViewerDialog.richTextBox.Text = text;
		// Convert.ToInt32 rounds to the nearest integer: a width of 368 with factor 1.5 becomes
		// 552.
		textViewerDialog.Width = Convert.ToInt32(textViewerDialog.Width * factor);
		textViewerDialog.Height = Convert.ToInt32(textViewerDialog.Height * factor);
		textViewerDialog.localizer.Execute(typeof(TextViewerDialog).Assembly);
		textViewerDialog.ShowDialog(owner);
	}

	private void miCopy_Click(object sender, EventArgs e)
	{
		// Null or empty text leaves the clipboard as it was, because Clipboard.SetText throws on
		// an empty string.
		if (!string.IsNullOrEmpty(this.text))
		{
			Clipboard.SetText(this.text);
		}
	}

	private void miSaveAs_Click(object sender, EventArgs e)
	{
		// Cancelling the file dialog writes nothing. The filter and default extension give a .txt
		// name when the user types none.
		if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
		{
			// Encoding.UTF8 writes a byte order mark first, and an existing file of that name is
			// overwritten.
			File.WriteAllText(saveFileDialog.FileName, this.text, Encoding.UTF8);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// OK is both AcceptButton and CancelButton, so Enter and Escape both close with OK. The
	/// unanchored button panel keeps its place centred in the bottom-docked strip when the width
	/// changes.
	/// </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.panel1 = new System.Windows.Forms.Panel();
		this.panel2 = new System.Windows.Forms.Panel();
		this.btnCommands = new RalviRio.Controls.MSButton();
		this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
		this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
		this.miSaveAs = new System.Windows.Forms.ToolStripMenuItem();
		this.miPrint = new System.Windows.Forms.ToolStripMenuItem();
		this.btnOK = new RalviRio.Controls.MSButton();
		this.localizer = new ResourceLocalizer(this.components);
		this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
		this.richTextBox = new System.Windows.Forms.RichTextBox();
		LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
		this.panel1.SuspendLayout();
		this.panel2.SuspendLayout();
		this.contextMenu.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)this.localizer).BeginInit();
		base.SuspendLayout();
		this.localizer.SetPropertyName(localizedComponent, "");
		this.localizer.SetResourceName(localizedComponent, "");
		this.panel1.Controls.Add(this.panel2);
		this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
		this.panel1.Location = new System.Drawing.Point(0, 154);
		this.panel1.Name = "panel1";
		this.localizer.SetPropertyName(this.panel1, "");
		this.localizer.SetResourceName(this.panel1, "");
		this.panel1.Size = new System.Drawing.Size(352, 40);
		this.panel1.TabIndex = 2;
		this.panel2.Anchor = System.Windows.Forms.AnchorStyles.None;
		this.panel2.Controls.Add(this.btnCommands);
		this.panel2.Controls.Add(this.btnOK);
		this.panel2.Location = new System.Drawing.Point(84, 3);
		this.panel2.Name = "panel2";
		this.localizer.SetPropertyName(this.panel2, "");
		this.localizer.SetResourceName(this.panel2, "");
		this.panel2.Size = new System.Drawing.Size(184, 34);
		this.panel2.TabIndex = 5;
		this.btnCommands.BackColor = System.Drawing.SystemColors.Control;
		this.btnCommands.DropDown = this.contextMenu;
		this.btnCommands.Image = RalviRio.Resources.Icons.ArrowDown11x4;
		this.btnCommands.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
		this.btnCommands.Location = new System.Drawing.Point(95, 6);
		this.btnCommands.Name = "btnCommands";
		this.localizer.SetPropertyName(this.btnCommands, "");
		this.localizer.SetResourceName(this.btnCommands, "Commands");
		this.btnCommands.Size = new System.Drawing.Size(86, 23);
		this.btnCommands.TabIndex = 1;
		this.btnCommands.UseVisualStyleBackColor = true;
		this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[3] { this.miCopy, this.miSaveAs, this.miPrint });
		this.contextMenu.Name = "mailAccountContextMenu";
		this.localizer.SetPropertyName(this.contextMenu, "");
		this.localizer.SetResourceName(this.contextMenu, "");
		this.contextMenu.Size = new System.Drawing.Size(128, 70);
		this.miCopy.Name = "miCopy";
		this.localizer.SetPropertyName(this.miCopy, "");
		this.localizer.SetResourceName(this.miCopy, "Copy");
		this.miCopy.Size = new System.Drawing.Size(127, 22);
		this.miCopy.Click += new System.EventHandler(miCopy_Click);
		this.miSaveAs.Name = "miSaveAs";
		this.localizer.SetPropertyName(this.miSaveAs, "");
		this.localizer.SetResourceName(this.miSaveAs, "SaveAs");
		this.miSaveAs.Size = new System.Drawing.Size(127, 22);
		this.miSaveAs.Click += new System.EventHandler(miSaveAs_Click);
		this.miPrint.Name = "miPrint";
		this.localizer.SetPropertyName(this.miPrint, "");
		this.localizer.SetResourceName(this.miPrint, "Print");
		this.miPrint.Size = new System.Drawing.Size(127, 22);
		this.miPrint.Visible = false;
		this.btnOK.BackColor = System.Drawing.SystemColors.Control;
		this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.btnOK.Location = new System.Drawing.Point(3, 6);
		this.btnOK.Name = "btnOK";
		this.localizer.SetPropertyName(this.btnOK, "");
		this.localizer.SetResourceName(this.btnOK, "OK");
		this.btnOK.Size = new System.Drawing.Size(86, 23);
		this.btnOK.TabIndex = 0;
		this.btnOK.UseVisualStyleBackColor = true;
		this.localizer.ResourcePrefix = "TextViewerDialog_";
		this.localizer.ResourceSource = "RalviRio.Common.UI";
		this.saveFileDialog.DefaultExt = "txt";
		this.saveFileDialog.Filter = "Text Files|*.txt";
		this.localizer.SetPropertyName(this.saveFileDialog, "");
		this.localizer.SetResourceName(this.saveFileDialog, "");
		this.richTextBox.BackColor = System.Drawing.Color.White;
		this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
		this.richTextBox.DetectUrls = false;
		this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
		this.richTextBox.Font = new System.Drawing.Font("Courier New", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
		this.richTextBox.ForeColor = System.Drawing.Color.Black;
		this.richTextBox.Location = new System.Drawing.Point(0, 0);
		this.richTextBox.Name = "richTextBox";
		this.localizer.SetPropertyName(this.richTextBox, "");
		this.richTextBox.ReadOnly = true;
		this.localizer.SetResourceName(this.richTextBox, "");
		this.richTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.ForcedVertical;
		this.richTextBox.ShowSelectionMargin = true;
		this.richTextBox.Size = new System.Drawing.Size(352, 154);
		this.richTextBox.TabIndex = 0;
		this.richTextBox.Text = "";
		base.AcceptButton = this.btnOK;
		base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		base.BackColor = System.Drawing.Color.White;
		base.CancelButton = this.btnOK;
		base.ClientSize = new System.Drawing.Size(352, 194);
		base.Controls.Add(this.richTextBox);
		base.Controls.Add(this.panel1);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "TextViewerDialog";
		this.localizer.SetPropertyName(this, "");
		this.localizer.SetResourceName(this, "Title");
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.panel1.ResumeLayout(false);
		this.panel2.ResumeLayout(false);
		this.contextMenu.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)this.localizer).EndInit();
		base.ResumeLayout(false);
	}
}
