/*
 * Shows the server's license state and lets an admin install or update a license.
 * RefreshCurrentLicense asks the server for the license text, picks one of four states and shows
 * either the Install or the Update link, which share one position. Installing first offers a
 * license block found in the clipboard, then repeats a dialog until the server accepts a license
 * or the user cancels. Each import refreshes the page and invalidates the client's license cache.
 * _initializing keeps the checkbox handler from writing to the server while the refresh sets the
 * checkbox.
 */
using System;
using System.Data;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Drawing;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using System.Security;

using RalviRio.Common;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("welc_licensing")]
	public class PageLicenseManager : MSUserControl, IPage
	{
		/// <summary>
		/// True only during RefreshCurrentLicense, so setting the checkbox from code does not call
		/// LicenseUpdateCheckSetEnabled.
		/// </summary>
		private bool _initializing;
		private IPageHost _host;
		/// <summary>
		/// Passed to the shop link; null becomes an empty string there.
		/// </summary>
		private string _currentProductKey;

		private System.ComponentModel.IContainer components;
		private FormLocalizer localizer;
		private RalviRio.Controls.GroupLabel lblLicenseData;
		private RalviRio.Controls.MSLabel lblState;
		private RalviRio.Controls.GroupLabel lblLicenseState;
		private RalviRio.Controls.MSTextBox memo;
		private System.Windows.Forms.PictureBox pictureBox1;
		private RalviRio.Controls.MSLabel lblHelpText;
		private RalviRio.Controls.MSLabel lblShopDesc;
		private RalviRio.Controls.GroupLabel lblShop;
		private RalviRio.Controls.MSLinkLabel lklInstall;
		private RalviRio.Controls.MSLinkLabel lklUpdate;
		private RalviRio.Controls.MSLinkLabel lklShop;
		private RalviRio.Controls.MSCheckBox chkAutomaticLicenseUpdate;
		private RalviRio.Controls.MSLabel lblAutomaticLicenseUpdateDesc;

		#region -=[ IPage Members ]=--------------------------------------------

		public IPageHost Host
		{
			get { return _host; }
			set { _host = value; }
		}

		public void Initialize()
		{
			RefreshCurrentLicense();
		}

		#endregion

		public PageLicenseManager()
		{
			InitializeComponent();

			this.localizer.Execute(this.GetType().Assembly);

			// Places Update on Install's row; RefreshCurrentLicense always shows exactly one of
			// the two.
			lklUpdate.Top = lklInstall.Top;

			if ( UiSelfTest.__UISelfTestContext )
				return;
		}

		private void RefreshCurrentLicense()
		{
			_initializing = true;

			try
			{
				bool isValid;
				string licenseInfo = TextNormalizer.Normalize(ClientContext.Current.Intf.LicenseGetInfo(out isValid));

				LicenseInfo license = new LicenseInfo(); license.FromString(licenseInfo);
				_currentProductKey = license.ProductKey;

				// Null text means not found (Install); an invalid license means expired (Update);
				// a valid limited trial shows Install; any other valid license is full and shows
				// Update.
				if ( licenseInfo == null )
				{
					lblState.Text = SRLicMgr.StateNotFound;
					lklInstall.Visible = true;
					lklUpdate.Visible = false;
				}
				else if ( !isValid )
				{
					lblState.Text = SRLicMgr.StateExpired;
					lklInstall.Visible = false;
					lklUpdate.Visible = true;
				}
				else
				{
					if ( license.EffectiveIsLimitedTrial )
					{
						lblState.Text = SRLicMgr.StateTrial;
						lklInstall.Visible = true;
						lklUpdate.Visible = false;
					}
					else
					{
						lblState.Text = SRLicMgr.StateFull;
						lklInstall.Visible = false;
						lklUpdate.Visible = true;
					}
				}

				memo.Text = licenseInfo;

				chkAutomaticLicenseUpdate.Checked = ClientContext.Current.Intf.LicenseUpdateCheckGetEnabled();
			}
			finally
			{
				// Runs even if a server call throws, so the checkbox handler is not left blocked.
				_initializing = false;
			}
		}

		private void btnImportLicense_Click(object sender, EventArgs e)
		{
			DoInstallLicense();
		}

		private void btnUpdate_Click(object sender, EventArgs e)
		{
			DoInstallLicense();
		}

		private void DoInstallLicense()
		{
			// check clipboard first
			if ( Clipboard.ContainsText() )
			{
				byte[] b = MessageIdNormalizer.FromBase64Block("RALVIRIO LICENSE", Clipboard.GetText());
				// Only a non-null decode result leads to the confirmation prompt.
				if ( b != null )
				{
					if ( MessageReporter.Confirm(this, SRLicMgr.FoundClipboardLicense) )
					{
						try
						{
							string licenseInfo = Encoding.UTF8.GetString(b);
							bool ok; InternalImportLicense(licenseInfo, out ok);
							// An accepted clipboard license ends here; a rejected or failing one
							// falls through to the dialog.
							if ( ok )
								return;
						}
						catch ( Exception ex )
						{
							MessageReporter.Exception(this, ex);
						}
					}
				}
			}

			bool valid = false;
			// Repeats after a rejected license or an exception; a null result from the dialog ends
			// the loop.
			do
			{
				string licenseInfo = InstallLicenseDialog.ShowDialog_(this);
				if ( licenseInfo == null )
					break;

				try
				{
					InternalImportLicense(licenseInfo, out valid);
				}
				catch ( Exception ex )
				{
					MessageReporter.Exception(this, ex);
				}
			}
			while ( !valid );
		}

		private void InternalImportLicense(string info, out bool valid)
		{
			ClientContext.Current.Intf.LicenseSetInfo(info, out valid);

			RefreshCurrentLicense();
			// The page is refreshed from the server before the cached license data is invalidated.
			ClientContext.Current.InvalidateLicenseCache();
		}

		private void btnShop_Click(object sender, EventArgs e)
		{
			BrowserLauncher.OpenInWebBrowser(HomePageLinkBuilder.CreateHomePageGo("licmgr-shop", null).ProductKey(_currentProductKey ?? string.Empty).ToUrlString(), false);
		}

		private void chkAutomaticLicenseUpdate_CheckedChanged(object sender, EventArgs e)
		{
			// Ignores changes made by RefreshCurrentLicense itself.
			if (_initializing)
				return;

			ClientContext.Current.Intf.LicenseUpdateCheckSetEnabled(chkAutomaticLicenseUpdate.Checked);
		}

		protected override void Dispose(bool disposing)
		{
			if ( disposing && components != null )
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.lblLicenseData = new RalviRio.Controls.GroupLabel();
			this.lblState = new RalviRio.Controls.MSLabel();
			this.lblLicenseState = new RalviRio.Controls.GroupLabel();
			this.memo = new RalviRio.Controls.MSTextBox();
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblShopDesc = new RalviRio.Controls.MSLabel();
			this.lblShop = new RalviRio.Controls.GroupLabel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lklInstall = new RalviRio.Controls.MSLinkLabel();
			this.lklUpdate = new RalviRio.Controls.MSLinkLabel();
			this.lklShop = new RalviRio.Controls.MSLinkLabel();
			this.chkAutomaticLicenseUpdate = new RalviRio.Controls.MSCheckBox();
			this.lblAutomaticLicenseUpdateDesc = new RalviRio.Controls.MSLabel();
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
			// localizer
			//
			this.localizer.ResourcePrefix = "PageLicenseManager_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			//
			// lblLicenseData
			//
			this.lblLicenseData.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblLicenseData.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblLicenseData.Location = new System.Drawing.Point(77, 215);
			this.lblLicenseData.Name = "lblLicenseData";
			this.localizer.SetPropertyName(this.lblLicenseData, "");
			this.localizer.SetResourceName(this.lblLicenseData, "LicenseData");
			this.lblLicenseData.Size = new System.Drawing.Size(610, 21);
			this.lblLicenseData.TabIndex = 44;
			//
			// lblState
			//
			this.lblState.AutoSize = true;
			this.lblState.Location = new System.Drawing.Point(104, 121);
			this.lblState.Name = "lblState";
			this.localizer.SetPropertyName(this.lblState, "");
			this.localizer.SetResourceName(this.lblState, "");
			this.lblState.Size = new System.Drawing.Size(41, 13);
			this.lblState.TabIndex = 49;
			this.lblState.Text = "[State]";
			//
			// lblLicenseState
			//
			this.lblLicenseState.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblLicenseState.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblLicenseState.Location = new System.Drawing.Point(77, 82);
			this.lblLicenseState.Name = "lblLicenseState";
			this.localizer.SetPropertyName(this.lblLicenseState, "");
			this.localizer.SetResourceName(this.lblLicenseState, "LicenseState");
			this.lblLicenseState.Size = new System.Drawing.Size(610, 21);
			this.lblLicenseState.TabIndex = 45;
			//
			// memo
			//
			this.memo.BackColor = System.Drawing.Color.White;
			this.memo.CueBanner = null;
			this.memo.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.memo.Location = new System.Drawing.Point(105, 254);
			this.memo.Multiline = true;
			this.memo.Name = "memo";
			this.localizer.SetPropertyName(this.memo, "");
			this.memo.ReadOnly = true;
			this.localizer.SetResourceName(this.memo, "");
			this.memo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.memo.Size = new System.Drawing.Size(582, 194);
			this.memo.TabIndex = 1;
			//
			// lblHelpText
			//
			this.lblHelpText.Location = new System.Drawing.Point(78, 16);
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName(this.lblHelpText, "");
			this.localizer.SetResourceName(this.lblHelpText, "HelpText");
			this.lblHelpText.Size = new System.Drawing.Size(609, 46);
			this.lblHelpText.TabIndex = 100;
			//
			// lblShopDesc
			//
			this.lblShopDesc.Location = new System.Drawing.Point(103, 517);
			this.lblShopDesc.Name = "lblShopDesc";
			this.localizer.SetPropertyName(this.lblShopDesc, "");
			this.localizer.SetResourceName(this.lblShopDesc, "ShopDesc");
			this.lblShopDesc.Size = new System.Drawing.Size(394, 39);
			this.lblShopDesc.TabIndex = 102;
			//
			// lblShop
			//
			this.lblShop.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblShop.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
			this.lblShop.Location = new System.Drawing.Point(77, 478);
			this.lblShop.Name = "lblShop";
			this.localizer.SetPropertyName(this.lblShop, "");
			this.localizer.SetResourceName(this.lblShop, "Shop");
			this.lblShop.Size = new System.Drawing.Size(610, 21);
			this.lblShop.TabIndex = 103;
			//
			// pictureBox1
			//
			this.pictureBox1.Image = RalviRio.Resources.Icons.Certificate48;
			this.pictureBox1.Location = new System.Drawing.Point(16, 10);
			this.pictureBox1.Name = "pictureBox1";
			this.localizer.SetPropertyName(this.pictureBox1, "");
			this.localizer.SetResourceName(this.pictureBox1, "");
			this.pictureBox1.Size = new System.Drawing.Size(48, 48);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.pictureBox1.TabIndex = 42;
			this.pictureBox1.TabStop = false;
			//
			// lklInstall
			//
			this.lklInstall.Location = new System.Drawing.Point(475, 121);
			this.lklInstall.Name = "lklInstall";
			this.localizer.SetPropertyName(this.lklInstall, "");
			this.localizer.SetResourceName(this.lklInstall, "Install");
			this.lklInstall.Size = new System.Drawing.Size(212, 13);
			this.lklInstall.TabIndex = 104;
			this.lklInstall.TabStop = true;
			this.lklInstall.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lklInstall.Click += new System.EventHandler(this.btnImportLicense_Click);
			//
			// lklUpdate
			//
			this.lklUpdate.Location = new System.Drawing.Point(475, 139);
			this.lklUpdate.Name = "lklUpdate";
			this.localizer.SetPropertyName(this.lklUpdate, "");
			this.localizer.SetResourceName(this.lklUpdate, "Update");
			this.lklUpdate.Size = new System.Drawing.Size(212, 13);
			this.lklUpdate.TabIndex = 105;
			this.lklUpdate.TabStop = true;
			this.lklUpdate.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lklUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
			//
			// lklShop
			//
			this.lklShop.Location = new System.Drawing.Point(527, 517);
			this.lklShop.Name = "lklShop";
			this.localizer.SetPropertyName(this.lklShop, "");
			this.localizer.SetResourceName(this.lklShop, "ShopButton");
			this.lklShop.Size = new System.Drawing.Size(160, 13);
			this.lklShop.TabIndex = 106;
			this.lklShop.TabStop = true;
			this.lklShop.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lklShop.Click += new System.EventHandler(this.btnShop_Click);
			//
			// chkAutomaticLicenseUpdate
			//
			this.chkAutomaticLicenseUpdate.AutoSize = true;
			this.chkAutomaticLicenseUpdate.Location = new System.Drawing.Point(105, 154);
			this.chkAutomaticLicenseUpdate.Name = "chkAutomaticLicenseUpdate";
			this.localizer.SetPropertyName(this.chkAutomaticLicenseUpdate, "");
			this.localizer.SetResourceName(this.chkAutomaticLicenseUpdate, "AutomaticLicenseUpdate");
			this.chkAutomaticLicenseUpdate.Size = new System.Drawing.Size(160, 17);
			this.chkAutomaticLicenseUpdate.TabIndex = 107;
			this.chkAutomaticLicenseUpdate.UseVisualStyleBackColor = true;
			this.chkAutomaticLicenseUpdate.CheckedChanged += new System.EventHandler(this.chkAutomaticLicenseUpdate_CheckedChanged);
			//
			// lblAutomaticLicenseUpdateDesc
			//
			this.lblAutomaticLicenseUpdateDesc.Location = new System.Drawing.Point(121, 174);
			this.lblAutomaticLicenseUpdateDesc.Name = "lblAutomaticLicenseUpdateDesc";
			this.localizer.SetPropertyName(this.lblAutomaticLicenseUpdateDesc, "");
			this.localizer.SetResourceName(this.lblAutomaticLicenseUpdateDesc, "AutomaticLicenseUpdateDesc");
			this.lblAutomaticLicenseUpdateDesc.Size = new System.Drawing.Size(566, 38);
			this.lblAutomaticLicenseUpdateDesc.TabIndex = 108;
			//
			// PageLicenseManager
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblAutomaticLicenseUpdateDesc);
			this.Controls.Add(this.chkAutomaticLicenseUpdate);
			this.Controls.Add(this.lklShop);
			this.Controls.Add(this.lklUpdate);
			this.Controls.Add(this.lklInstall);
			this.Controls.Add(this.lblShopDesc);
			this.Controls.Add(this.lblShop);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lblLicenseData);
			this.Controls.Add(this.lblState);
			this.Controls.Add(this.memo);
			this.Controls.Add(this.lblLicenseState);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageLicenseManager";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(822, 559);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
