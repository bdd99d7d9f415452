/*
 * Admin tools page whose whole area is an HTML viewer that shows the product's about text. The
 * constructor builds the controls and then localizes them from the assembly's resources. The HTML
 * is loaded only when the host calls Initialize, so the viewer stays empty until then.
 */
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Common.Progress;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	public class PageAbout : MSUserControl, IPage
	{
		private IPageHost _host;

		public PageAbout()
		{
			InitializeComponent();

			// This runs after InitializeComponent because the localizer and its resource prefix
			// are created there.
			localizer.Execute(GetType().Assembly);
		}

		#region IPage

		public IPageHost Host
		{
			get { return _host; }
			set { _host = value; }
		}

		public void Initialize()
		{
			webBrowser.SetDocumentHtml(ProductInfo.GetProductAboutHtml());
		}

		#endregion

		#region IHelpRedirector

		public string GetHelpTopicId()
		{
			return null;
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components;
		private FormLocalizer localizer;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.webBrowser = new RalviRio.Controls.MSHtmlViewer();
			this.localizer = new FormLocalizer(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			//
			// webBrowser
			//
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.ObjectForScripting = null;
			this.localizer.SetPropertyName(this.webBrowser, "");
			this.localizer.SetResourceName(this.webBrowser, "");
			this.webBrowser.Size = new System.Drawing.Size(650, 343);
			this.webBrowser.TabIndex = 1;
			//
			// localizer
			//
			this.localizer.ResourcePrefix = "PageAbout_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			//
			// PageAbout
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.webBrowser);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.Name = "PageAbout";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(650, 343);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private RalviRio.Controls.MSHtmlViewer webBrowser;
	}
}
