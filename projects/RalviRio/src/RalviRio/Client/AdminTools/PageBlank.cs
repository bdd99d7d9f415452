/*
 * Shows a white placeholder page with a zoomed, centered picture: the designer's gray logo,
 * replaced by the license branding watermark when one exists. It meets the page contract with an
 * empty Initialize and no help topic.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace RalviRio.Client.AdminTools
{
	public class PageBlank : RalviRio.Controls.MSUserControl, IPage
	{
		/// <summary>
		/// Kept only for the page contract; this page never uses its host.
		/// </summary>
		private IPageHost myHost;
       private System.ComponentModel.IContainer components;
       private System.Windows.Forms.PictureBox logo;

		public PageBlank()
		{
           InitializeComponent();

           // Under the UI self-test, branding is skipped and the designer logo stays.
           if ( UiSelfTest.__UISelfTestContext )
               return;

           // Without a watermark, the gray logo set in InitializeComponent stays in place.
           if ( ProductInfo.ClientBranding.WatermarkImage != null )
           {
               logo.Image = ProductInfo.ClientBranding.WatermarkImage;
           }
		}

		#region IPage Member

		public IPageHost Host
		{
			get { return myHost; }
			set { myHost = value; }
		}

		/// <summary>
		/// Left empty because the page has nothing to load when shown.
		/// </summary>
		public void Initialize()
		{

		}

		public string GetHelpTopicId()
		{
			return null;
		}

		#endregion

        /// <summary>
        /// InitializeComponent never assigns components, so it stays null here and the logo is
        /// disposed as a child control by the base call.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// With Anchor None the logo keeps its centered place as the page resizes; the location
        /// 175, 96 centers the 300 by 150 box in 650 by 343.
        /// </summary>
        private void InitializeComponent()
        {
            this.logo = new System.Windows.Forms.PictureBox();
            ( ( System.ComponentModel.ISupportInitialize )( this.logo ) ).BeginInit();
            this.SuspendLayout();
            // 
            // logo
            // 
            this.logo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.logo.Image = global::RalviRio.Resources.Images.LogoGray;
            this.logo.Location = new System.Drawing.Point( 175, 96 );
            this.logo.Name = "logo";
            this.logo.Size = new System.Drawing.Size( 300, 150 );
            this.logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logo.TabIndex = 1;
            this.logo.TabStop = false;
            // 
            // PageBlank
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add( this.logo );
            this.Font = new System.Drawing.Font( "Tahoma", 8.25F );
            this.Name = "PageBlank";
            this.Size = new System.Drawing.Size( 650, 343 );
            ( ( System.ComponentModel.ISupportInitialize )( this.logo ) ).EndInit();
            this.ResumeLayout( false );

        }
    }
}
