/*
 * Settings page for automatic update checks and telemetry sending. Initialize loads both check
 * boxes from ClientContext.Current.Intf. Each box's CheckedChanged handler writes its new state
 * straight back through the same interface, with no separate save step. One link shows the current
 * telemetry JSON in a text viewer, and the other opens a web page about the server update check.
 */
using System;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Controls;
using RalviRio.Core;


namespace RalviRio.Client.AdminTools
{
	/// <summary>
	///  <c>PageProductUpdates</c> allows to define preferences for product updates
	/// </summary>
	[HelpTopic("tech_productupdates")]
	
	public class PageProductUpdates : MSUserControl, IPage
	{
		private IPageHost host;
		private System.ComponentModel.IContainer components = null;
		private FormLocalizer localizer;
		private MSCheckBox chkAutomaticUpdateCheck;
		private MSLabel lblAutomaticUpdateCheckHelp;
		private MSCheckBox chkSendTelemetry;
		private MSLabel lblSendTelemetryHelp;
		private MSLinkLabel lklSendTelemetrySample;
		private PictureBox picDataTransmission;
		private GroupLabel lblProductUpdates;
		private MSLabel lblHelpText;
		private GroupLabel lblSendTelemetry;

		/// <summary>
		/// constructor
		/// </summary>
		public PageProductUpdates()
		{
			InitializeComponent();
			
			localizer.Execute(GetType().Assembly);
		}
		
		/// <summary>
		///  The page host.
		/// </summary>
		public IPageHost Host
		{
		  get
		  {
		    return host;
		  }
		
		  set
		  {
		    host = value;
		  }
		}
		
		/// <summary>
		///   Called when the host wants to initialize the page with data from the repository.
		/// </summary>
		public void Initialize()
		{
			DoRefresh();
		}
		
		/// <summary>
		/// Refresh the status information
		/// </summary>
		private void DoRefresh()
		{
			// Setting Checked here fires CheckedChanged whenever the value changes, so loading
			// also sends the loaded value back to the interface.
			chkSendTelemetry.Checked = ClientContext.Current.Intf.TelemetryGetEnabled();
			// A null result from UpdateCheckGetEnabled leaves the box unchecked.
			chkAutomaticUpdateCheck.Checked = ClientContext.Current.Intf.UpdateCheckGetEnabled().GetValueOrDefault();
		}

		private void lklSendTelemetrySample_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The JSON is generated again on each click, so it reflects the current telemetry
			// data.
			TextViewerDialog.ShowDialog(this, ClientContext.Current.Intf.TelemetryGenerateCurrentJSON(), 2f);
		}

		private void chkAutomaticUpdateCheck_CheckedChanged(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.UpdateCheckSetEnabled(chkAutomaticUpdateCheck.Checked);
		}

		private void chkSendTelemetry_CheckedChanged(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.TelemetrySetEnabled(chkSendTelemetry.Checked);
		}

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
			this.components = new System.ComponentModel.Container();
			this.localizer = new FormLocalizer(this.components);
			this.chkAutomaticUpdateCheck = new RalviRio.Controls.MSCheckBox();
			this.lblAutomaticUpdateCheckHelp = new RalviRio.Controls.MSLabel();
			this.chkSendTelemetry = new RalviRio.Controls.MSCheckBox();
			this.lblSendTelemetryHelp = new RalviRio.Controls.MSLabel();
			this.lklSendTelemetrySample = new RalviRio.Controls.MSLinkLabel();
			this.lblProductUpdates = new RalviRio.Controls.GroupLabel();
			this.picDataTransmission = new System.Windows.Forms.PictureBox();
			this.lblHelpText = new RalviRio.Controls.MSLabel();
			this.lblSendTelemetry = new RalviRio.Controls.GroupLabel();
			this.lklCheckForUpdatesServer = new RalviRio.Controls.MSLinkLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picDataTransmission)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageProductUpdates_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// chkAutomaticUpdateCheck
			// 
			this.chkAutomaticUpdateCheck.AutoSize = true;
			this.chkAutomaticUpdateCheck.Location = new System.Drawing.Point(109, 120);
			this.chkAutomaticUpdateCheck.Name = "chkAutomaticUpdateCheck";
			this.localizer.SetPropertyName(this.chkAutomaticUpdateCheck, "");
			this.localizer.SetResourceName(this.chkAutomaticUpdateCheck, "AutomaticUpdateCheckServer");
			this.chkAutomaticUpdateCheck.Size = new System.Drawing.Size(186, 17);
			this.chkAutomaticUpdateCheck.TabIndex = 2;
			this.chkAutomaticUpdateCheck.Tag = "";
			this.chkAutomaticUpdateCheck.UseVisualStyleBackColor = true;
			this.chkAutomaticUpdateCheck.CheckedChanged += new System.EventHandler(this.chkAutomaticUpdateCheck_CheckedChanged);
			// 
			// lblAutomaticUpdateCheckHelp
			// 
			this.lblAutomaticUpdateCheckHelp.Location = new System.Drawing.Point(125, 140);
			this.lblAutomaticUpdateCheckHelp.Name = "lblAutomaticUpdateCheckHelp";
			this.localizer.SetPropertyName(this.lblAutomaticUpdateCheckHelp, "");
			this.localizer.SetResourceName(this.lblAutomaticUpdateCheckHelp, "AutomaticUpdateCheckServerHelp");
			this.lblAutomaticUpdateCheckHelp.Size = new System.Drawing.Size(503, 45);
			this.lblAutomaticUpdateCheckHelp.TabIndex = 4;
			// 
			// chkSendTelemetry
			// 
			this.chkSendTelemetry.AutoSize = true;
			this.chkSendTelemetry.Location = new System.Drawing.Point(109, 222);
			this.chkSendTelemetry.Name = "chkSendTelemetry";
			this.localizer.SetPropertyName(this.chkSendTelemetry, "");
			this.localizer.SetResourceName(this.chkSendTelemetry, "SendTelemetry");
			this.chkSendTelemetry.Size = new System.Drawing.Size(114, 17);
			this.chkSendTelemetry.TabIndex = 10;
			this.chkSendTelemetry.Tag = "";
			this.chkSendTelemetry.UseVisualStyleBackColor = true;
			this.chkSendTelemetry.CheckedChanged += new System.EventHandler(this.chkSendTelemetry_CheckedChanged);
			// 
			// lblSendTelemetryHelp
			// 
			this.lblSendTelemetryHelp.Location = new System.Drawing.Point(125, 242);
			this.lblSendTelemetryHelp.Name = "lblSendTelemetryHelp";
			this.localizer.SetPropertyName(this.lblSendTelemetryHelp, "");
			this.localizer.SetResourceName(this.lblSendTelemetryHelp, "SendTelemetryHelp");
			this.lblSendTelemetryHelp.Size = new System.Drawing.Size(503, 71);
			this.lblSendTelemetryHelp.TabIndex = 12;
			// 
			// lklSendTelemetrySample
			// 
			this.lklSendTelemetrySample.Location = new System.Drawing.Point(431, 223);
			this.lklSendTelemetrySample.Name = "lklSendTelemetrySample";
			this.localizer.SetPropertyName(this.lklSendTelemetrySample, "");
			this.localizer.SetResourceName(this.lklSendTelemetrySample, "SendTelemetrySample");
			this.lklSendTelemetrySample.Size = new System.Drawing.Size(256, 16);
			this.lklSendTelemetrySample.TabIndex = 11;
			this.lklSendTelemetrySample.TabStop = true;
			this.lklSendTelemetrySample.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lklSendTelemetrySample.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklSendTelemetrySample_LinkClicked);
			// 
			// lblProductUpdates
			// 
			this.lblProductUpdates.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblProductUpdates.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblProductUpdates.Location = new System.Drawing.Point(77, 82);
			this.lblProductUpdates.Name = "lblProductUpdates";
			this.localizer.SetPropertyName(this.lblProductUpdates, "");
			this.localizer.SetResourceName(this.lblProductUpdates, "ProductUpdates");
			this.lblProductUpdates.Size = new System.Drawing.Size(610, 21);
			this.lblProductUpdates.TabIndex = 1;
			// 
			// picDataTransmission
			// 
			this.picDataTransmission.Image = ((System.Drawing.Image)(RalviRio.Resources.Icons.ServerClientExchange48));
			this.picDataTransmission.Location = new System.Drawing.Point(16, 10);
			this.picDataTransmission.Name = "picDataTransmission";
			this.localizer.SetPropertyName(this.picDataTransmission, "");
			this.localizer.SetResourceName(this.picDataTransmission, "");
			this.picDataTransmission.Size = new System.Drawing.Size(48, 48);
			this.picDataTransmission.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picDataTransmission.TabIndex = 121;
			this.picDataTransmission.TabStop = false;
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
			// lblSendTelemetry
			// 
			this.lblSendTelemetry.Font = new System.Drawing.Font("Tahoma", 10F);
			this.lblSendTelemetry.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(51)))), ((int)(((byte)(153)))));
			this.lblSendTelemetry.Location = new System.Drawing.Point(77, 184);
			this.lblSendTelemetry.Name = "lblSendTelemetry";
			this.localizer.SetPropertyName(this.lblSendTelemetry, "");
			this.localizer.SetResourceName(this.lblSendTelemetry, "SendTelemetryTitle");
			this.lblSendTelemetry.Size = new System.Drawing.Size(610, 21);
			this.lblSendTelemetry.TabIndex = 9;
			// 
			// lklCheckForUpdatesServer
			// 
			this.lklCheckForUpdatesServer.Location = new System.Drawing.Point(427, 121);
			this.lklCheckForUpdatesServer.Name = "lklCheckForUpdatesServer";
			this.localizer.SetPropertyName(this.lklCheckForUpdatesServer, "");
			this.localizer.SetResourceName(this.lklCheckForUpdatesServer, "CheckForUpdatesServer");
			this.lklCheckForUpdatesServer.Size = new System.Drawing.Size(256, 16);
			this.lklCheckForUpdatesServer.TabIndex = 3;
			this.lklCheckForUpdatesServer.TabStop = true;
			this.lklCheckForUpdatesServer.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lklCheckForUpdatesServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lklCheckForUpdatesServer_LinkClicked);
			// 
			// PageProductUpdates
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lklCheckForUpdatesServer);
			this.Controls.Add(this.lblSendTelemetry);
			this.Controls.Add(this.lblHelpText);
			this.Controls.Add(this.chkAutomaticUpdateCheck);
			this.Controls.Add(this.lblAutomaticUpdateCheckHelp);
			this.Controls.Add(this.chkSendTelemetry);
			this.Controls.Add(this.lblSendTelemetryHelp);
			this.Controls.Add(this.lklSendTelemetrySample);
			this.Controls.Add(this.picDataTransmission);
			this.Controls.Add(this.lblProductUpdates);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "PageProductUpdates";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(700, 500);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picDataTransmission)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private MSLinkLabel lklCheckForUpdatesServer;
		private void lklCheckForUpdatesServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Builds a link carrying the "updatecheck" target and the running application version,
			// then adds the server product name before opening it in the browser.
			var builder = HomePageLinkBuilder.CreateHomePageGo("updatecheck", MSEnv.AppVersion);
			BrowserLauncher.OpenInWebBrowser(builder.Product("RalviRio Server").ToUrlString(), false);
		}
	}
}
