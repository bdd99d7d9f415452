/*
 * Shows one checkbox option for a set of file extensions, with a description label and an install
 * link. UpdateUI asks the server which of these extensions lack a filter. It then enables or
 * disables the checkbox and label, and shows the link only while filters are missing. It runs on
 * Load and on every Resize, so each resize queries the server again. UpdateSelected ticks the box
 * from a set of chosen extensions, and any change of the tick, by the user or by code, raises
 * SelectedChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools.IndexOptions
{
	/// <summary>
	/// Represents a filter for the indexing options dialog.
	/// </summary>
	public class FilterSelector : MSUserControl
	{

		/// <summary>
		/// Every UpdateUI call overwrites this, so a value set from outside lasts only until the
		/// next load, resize or explicit update.
		/// </summary>
		private bool _filterAvailable;

		/// <summary>
		/// Determines whether the indexing option dialog shall display it as being selectable.
		/// </summary>
		public bool FilterAvailable
		{
			get { return _filterAvailable; }
			set { _filterAvailable = value; }
		}

		/// <summary>
		/// Caption of the link that triggers installation of the module.
		/// </summary>
		public string FilterInstallCaption
		{
			get { return lnkInstall.Text; }
			set { lnkInstall.Text = value; }
		}


		private string _filterInstallUrl;

		/// <summary>
		/// URL where products for the module can be obtained from.
		/// </summary>
		public string FilterInstallUrl
		{
			get { return _filterInstallUrl; }
			set { _filterInstallUrl = value; }
		}

		/// <summary>
		/// File extensions (without leading dots) this filter applies to.
		/// </summary>
		public string[] FileTypes	
		{
			get;
			set;
		}

		/// <summary>
		/// Determines whether the filter has been selected by the user.
		/// </summary>
		public bool Selected
		{
			get { return chkSelected.Checked; }
		}

		private string _filterDescription;

		/// <summary>
		/// Description for the filter.
		/// </summary>
		public string FilterDescription
		{
			get { return _filterDescription; }
			set { _filterDescription = value; }
		}

		/// <summary>
		/// Caption for the filter.
		/// </summary>
		public string FilterCaption
		{
			get { return chkSelected.Text; }
			set { chkSelected.Text = value; }
		}


		private EventHandler _selectedChanged;
		/// <summary>
		/// Occurs when the <see cref="Selected"/> property has changed its value.
		/// </summary>
		public event EventHandler SelectedChanged { add { _selectedChanged += value; } remove { _selectedChanged -= value; } }
		/// <summary>
		/// Raises the <see cref="SelectedChanged"/> event.
		/// </summary>
		protected virtual void OnSelectedChanged(EventArgs e)
		{
			if (_selectedChanged != null)
			{
				_selectedChanged(this, e);
			}
		}

		/// <summary>
		/// Instantiates a new instance of <see cref="FilterSelector"/>.
		/// </summary>	
		public FilterSelector()
		{
			InitializeComponent();

			// When UiSelfTest.__UISelfTestContext is true, Load and Resize are not wired, so
			// UpdateUI runs only if called directly and no server query happens on its own.
			if (UiSelfTest.__UISelfTestContext) return;

			Resize += OnResize;
			Load += OnLoad;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void OnResize(object sender, EventArgs e)
		{
			UpdateUI();
		}

		/// <summary>
		/// Updates the selection according to what is currently selected.
		/// </summary>
		public void UpdateSelected(HashSet<string> selectedFileTypes)
		{
			// Ticks the box only when every extension is in the set, so FileTypes {"pdf","doc"}
			// with set {"pdf"} gives false. Null FileTypes gives false, and an empty array gives
			// true without reading the set.
			chkSelected.Checked = FileTypes != null && FileTypes.All(f => selectedFileTypes.Contains(f));
		}

		/// <summary>
		/// Updates the user interface.
		/// </summary>
		public void UpdateUI()
		{
			if (FileTypes != null && FileTypes.Length > 0)
			{
				// Extensions are sent with a leading dot, so "pdf" becomes ".pdf". A single
				// missing filter marks the whole option unavailable.
				string[] missingFilters = ClientContext.Current.Intf.ServerGetMissingFilters(FileTypes.Select(f => "." + f).ToArray());
				FilterAvailable = missingFilters.Length == 0;
			}
			else
			{
				FilterAvailable = false;
			}

			if (!FilterAvailable)
			{
				// Unticking here raises SelectedChanged if the box was ticked.
				chkSelected.Checked = false;
			}

			// Keeps the link just right of the auto-sized checkbox, so it moves with the caption's
			// length.
			lnkInstall.Location = new Point(chkSelected.Right, lnkInstall.Location.Y);
			if (FilterDescription != null && FileTypes != null)
			{
				// FilterDescription is a format string, so "Indexes {0}" with {"pdf","doc"} gives
				// "Indexes pdf doc".
				lblDescription.Text = string.Format(FilterDescription, string.Join(" ", FileTypes));
			}

			// The link shows only when the filter is unavailable and a URL is set.
			lnkInstall.Visible = (!FilterAvailable && FilterInstallUrl != null);

			chkSelected.Enabled = FilterAvailable;
			lblDescription.Enabled = FilterAvailable;
		}

		private void lnkInstall_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			BrowserLauncher.OpenInWebBrowser(FilterInstallUrl, false);
		}

		private void chkSelected_CheckedChanged(object sender, EventArgs e)
		{
			OnSelectedChanged(e);
		}

		#region Windows Forms Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblDescription = new RalviRio.Controls.MSLabel();
			this.chkSelected = new RalviRio.Controls.MSCheckBox();
			this.lnkInstall = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// lblDescription
			// 
			this.lblDescription.AutoSize = true;
			this.lblDescription.Location = new System.Drawing.Point(19, 23);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(51, 13);
			this.lblDescription.TabIndex = 8;
			this.lblDescription.Text = "msLabel1";
			// 
			// chkSelected
			// 
			this.chkSelected.AutoSize = true;
			this.chkSelected.Location = new System.Drawing.Point(3, 3);
			this.chkSelected.Name = "chkSelected";
			this.chkSelected.Size = new System.Drawing.Size(92, 17);
			this.chkSelected.TabIndex = 7;
			this.chkSelected.Text = "msCheckBox1";
			this.chkSelected.UseVisualStyleBackColor = true;
			this.chkSelected.CheckedChanged += new System.EventHandler(this.chkSelected_CheckedChanged);
			// 
			// lnkInstall
			// 
			this.lnkInstall.AutoSize = true;
			this.lnkInstall.Cursor = System.Windows.Forms.Cursors.Default;
			this.lnkInstall.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.lnkInstall.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
			this.lnkInstall.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
			this.lnkInstall.Location = new System.Drawing.Point(188, 3);
			this.lnkInstall.Name = "lnkInstall";
			this.lnkInstall.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.lnkInstall.Size = new System.Drawing.Size(56, 13);
			this.lnkInstall.TabIndex = 9;
			this.lnkInstall.TabStop = true;
			this.lnkInstall.Text = "msLabel2";
			this.lnkInstall.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkInstall_LinkClicked);
			// 
			// FilterSelector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.lnkInstall);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.chkSelected);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "FilterSelector";
			this.Size = new System.Drawing.Size(248, 44);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region Designer Variables
		private System.ComponentModel.IContainer components;
		private MSLabel lblDescription;
		private MSCheckBox chkSelected;
		private LinkLabel lnkInstall;
		#endregion
	}
}
