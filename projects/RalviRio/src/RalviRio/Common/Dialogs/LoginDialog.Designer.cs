namespace RalviRio.Common.Dialogs
{
	partial class LoginDialog
	{
		private System.ComponentModel.IContainer components;
		private ResourceLocalizer localizer;
		private System.Windows.Forms.PictureBox picLoginDialogHeader;
		private RalviRio.Controls.MSPanel pnlButtons;
		private System.Windows.Forms.Panel pnlLinks;
		private RalviRio.Controls.MSLinkLabel lblHelp;
		private System.Windows.Forms.Label lblSpacer;
		private RalviRio.Controls.MSLinkLabel lblAbout;
		private RalviRio.Controls.MSComboBox cmbLanguage;
		private System.Windows.Forms.TabControl tbcPages;
		private System.Windows.Forms.TabPage tbpUsername;
		private System.Windows.Forms.Panel pnlUsername;
		private RalviRio.Controls.BrandableIcon icoUsername2;
		private RalviRio.Controls.Line lineUsername2;
		private RalviRio.Controls.MSTextBox edtUsername;
		private System.Windows.Forms.TabPage tbpPassword;
		private System.Windows.Forms.Panel pnlPassword;
		private RalviRio.Controls.BrandableIcon icoUsername;
		private RalviRio.Controls.BrandableIcon icoPassword;
		private System.Windows.Forms.Panel pnlChangeUsername;
		private RalviRio.Controls.MSLinkLabel lblChangeUsername;
		private RalviRio.Controls.DisableableButton btnSignIn;
		private RalviRio.Controls.MSLabel lblUsername;
		private RalviRio.Controls.MSCheckBox chkRememberPassword;
		private RalviRio.Controls.Line linePassword;
		private RalviRio.Controls.MSTextBox edtPassword;
		private System.Windows.Forms.TabPage tbpNewPassword;
		private System.Windows.Forms.Panel pnlNewPassword;
		private RalviRio.Controls.MSLabel msLabel1;
		private RalviRio.Controls.Line lineNewPassword;
		private RalviRio.Controls.MSTextBox edtNewPassword;
		private RalviRio.Controls.BrandableIcon icoNewPassword;
		private RalviRio.Controls.BrandableIcon icoRepeatPassword;
		private System.Windows.Forms.Panel pnlBackToLogin;
		private RalviRio.Controls.MSLinkLabel lblBackToLogin;
		private RalviRio.Controls.BrandableButton btnOkNewPassword;
		private RalviRio.Controls.Line lineRepeatPassword;
		private RalviRio.Controls.MSTextBox edtRepeatPassword;
		private System.Windows.Forms.TabPage tbpMfaCode;
		private System.Windows.Forms.Panel pnlMfaCode;
		private System.Windows.Forms.Panel pnlBackToLoginMfaCode;
		private RalviRio.Controls.MSLinkLabel lblBackToUsernameMfaCode;
		private RalviRio.Controls.MSCheckBox msCheckBoxTrustDeviceMfaCode;
		private RalviRio.Controls.MSLabel msLabelMfaCode;
		private RalviRio.Controls.BrandableIcon icoMfaCode;
		private RalviRio.Controls.BrandableButton btnOkMfaCode;
		private RalviRio.Controls.Line lineMfaCode;
		private RalviRio.Controls.MSTextBox edtMfaCode;
		private System.Windows.Forms.TabPage tbpFinalizeMfa;
		private System.Windows.Forms.Panel pnlFinalizeMfa;
		private RalviRio.Controls.MSPictureBox pbQRCode;
		private RalviRio.Controls.MSLabel lblMfaSecret;
		private RalviRio.Controls.MSLabel lblInitializeText;
		private System.Windows.Forms.Panel pnlBackToLoginFinalizeMfa;
		private RalviRio.Controls.MSLinkLabel lblBackToUsernameFinalizeMfa;
		private RalviRio.Controls.MSCheckBox msCheckBoxTrustDeviceFinalizeMfa;
		private RalviRio.Controls.MSLabel lblConfirmText;
		private RalviRio.Controls.BrandableIcon icoFinalizeMfa;
		private RalviRio.Controls.BrandableButton btnOkFinalizeMfa;
		private RalviRio.Controls.Line lineFinalizeMfa;
		private RalviRio.Controls.MSTextBox edtFinalizeMfa;
		private RalviRio.Controls.MSPanel pnlMainContent;
		private RalviRio.Controls.BrandableIcon icoUsernameMfaCode;
		private RalviRio.Controls.MSLabel lblUsernameMfaCode;
		private RalviRio.Controls.BrandableIcon icoUsernameFinalizeMfa;
		private RalviRio.Controls.MSLabel lblUsernameFinalizeMfa;
		private RalviRio.Controls.BrandableButton btnNext;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnNext = new RalviRio.Controls.BrandableButton();
			this.localizer = new ResourceLocalizer(this.components);
			this.picLoginDialogHeader = new System.Windows.Forms.PictureBox();
			this.pnlButtons = new RalviRio.Controls.MSPanel();
			this.pnlLinks = new System.Windows.Forms.Panel();
			this.lblHelp = new RalviRio.Controls.MSLinkLabel();
			this.lblSpacer = new System.Windows.Forms.Label();
			this.lblAbout = new RalviRio.Controls.MSLinkLabel();
			this.cmbLanguage = new RalviRio.Controls.MSComboBox();
			this.tbcPages = new System.Windows.Forms.TabControl();
			this.tbpUsername = new System.Windows.Forms.TabPage();
			this.pnlUsername = new System.Windows.Forms.Panel();
			this.icoUsername2 = new RalviRio.Controls.BrandableIcon();
			this.lineUsername2 = new RalviRio.Controls.Line();
			this.edtUsername = new RalviRio.Controls.MSTextBox();
			this.tbpPassword = new System.Windows.Forms.TabPage();
			this.pnlPassword = new System.Windows.Forms.Panel();
			this.icoUsername = new RalviRio.Controls.BrandableIcon();
			this.icoPassword = new RalviRio.Controls.BrandableIcon();
			this.pnlChangeUsername = new System.Windows.Forms.Panel();
			this.lblChangeUsername = new RalviRio.Controls.MSLinkLabel();
			this.btnSignIn = new RalviRio.Controls.DisableableButton();
			this.lblUsername = new RalviRio.Controls.MSLabel();
			this.chkRememberPassword = new RalviRio.Controls.MSCheckBox();
			this.linePassword = new RalviRio.Controls.Line();
			this.edtPassword = new RalviRio.Controls.MSTextBox();
			this.tbpNewPassword = new System.Windows.Forms.TabPage();
			this.pnlNewPassword = new System.Windows.Forms.Panel();
			this.msLabel1 = new RalviRio.Controls.MSLabel();
			this.lineNewPassword = new RalviRio.Controls.Line();
			this.edtNewPassword = new RalviRio.Controls.MSTextBox();
			this.icoNewPassword = new RalviRio.Controls.BrandableIcon();
			this.icoRepeatPassword = new RalviRio.Controls.BrandableIcon();
			this.pnlBackToLogin = new System.Windows.Forms.Panel();
			this.lblBackToLogin = new RalviRio.Controls.MSLinkLabel();
			this.btnOkNewPassword = new RalviRio.Controls.BrandableButton();
			this.lineRepeatPassword = new RalviRio.Controls.Line();
			this.edtRepeatPassword = new RalviRio.Controls.MSTextBox();
			this.tbpMfaCode = new System.Windows.Forms.TabPage();
			this.pnlMfaCode = new System.Windows.Forms.Panel();
			this.btnOkMfaCode = new RalviRio.Controls.BrandableButton();
			this.icoUsernameMfaCode = new RalviRio.Controls.BrandableIcon();
			this.lblUsernameMfaCode = new RalviRio.Controls.MSLabel();
			this.pnlBackToLoginMfaCode = new System.Windows.Forms.Panel();
			this.lblBackToUsernameMfaCode = new RalviRio.Controls.MSLinkLabel();
			this.msCheckBoxTrustDeviceMfaCode = new RalviRio.Controls.MSCheckBox();
			this.msLabelMfaCode = new RalviRio.Controls.MSLabel();
			this.icoMfaCode = new RalviRio.Controls.BrandableIcon();
			this.lineMfaCode = new RalviRio.Controls.Line();
			this.edtMfaCode = new RalviRio.Controls.MSTextBox();
			this.tbpFinalizeMfa = new System.Windows.Forms.TabPage();
			this.pnlFinalizeMfa = new System.Windows.Forms.Panel();
			this.btnOkFinalizeMfa = new RalviRio.Controls.BrandableButton();
			this.icoUsernameFinalizeMfa = new RalviRio.Controls.BrandableIcon();
			this.lblUsernameFinalizeMfa = new RalviRio.Controls.MSLabel();
			this.pbQRCode = new RalviRio.Controls.MSPictureBox();
			this.lblMfaSecret = new RalviRio.Controls.MSLabel();
			this.lblInitializeText = new RalviRio.Controls.MSLabel();
			this.pnlBackToLoginFinalizeMfa = new System.Windows.Forms.Panel();
			this.lblBackToUsernameFinalizeMfa = new RalviRio.Controls.MSLinkLabel();
			this.msCheckBoxTrustDeviceFinalizeMfa = new RalviRio.Controls.MSCheckBox();
			this.lblConfirmText = new RalviRio.Controls.MSLabel();
			this.icoFinalizeMfa = new RalviRio.Controls.BrandableIcon();
			this.lineFinalizeMfa = new RalviRio.Controls.Line();
			this.edtFinalizeMfa = new RalviRio.Controls.MSTextBox();
			this.pnlMainContent = new RalviRio.Controls.MSPanel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picLoginDialogHeader)).BeginInit();
			this.pnlButtons.SuspendLayout();
			this.pnlLinks.SuspendLayout();
			this.tbcPages.SuspendLayout();
			this.tbpUsername.SuspendLayout();
			this.pnlUsername.SuspendLayout();
			this.tbpPassword.SuspendLayout();
			this.pnlPassword.SuspendLayout();
			this.pnlChangeUsername.SuspendLayout();
			this.tbpNewPassword.SuspendLayout();
			this.pnlNewPassword.SuspendLayout();
			this.pnlBackToLogin.SuspendLayout();
			this.tbpMfaCode.SuspendLayout();
			this.pnlMfaCode.SuspendLayout();
			this.pnlBackToLoginMfaCode.SuspendLayout();
			this.tbpFinalizeMfa.SuspendLayout();
			this.pnlFinalizeMfa.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbQRCode)).BeginInit();
			this.pnlBackToLoginFinalizeMfa.SuspendLayout();
			this.pnlMainContent.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnNext
			// 
			this.btnNext.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnNext.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnNext.FlatAppearance.BorderSize = 0;
			this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnNext.Location = new System.Drawing.Point(291, 75);
			this.btnNext.Margin = new System.Windows.Forms.Padding(2);
			this.btnNext.Name = "btnNext";
			this.localizer.SetPropertyName(this.btnNext, "");
			this.localizer.SetResourceName(this.btnNext, "Next");
			this.btnNext.Size = new System.Drawing.Size(85, 33);
			this.btnNext.TabIndex = 1;
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "LoginDialog_";
			this.localizer.ResourceSource = "RalviRio.Common.UI";
			// 
			// picLoginDialogHeader
			// 
			this.picLoginDialogHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.picLoginDialogHeader.Image = RalviRio.Resources.Images.LoginDialogHeader;
			this.picLoginDialogHeader.Location = new System.Drawing.Point(0, 0);
			this.picLoginDialogHeader.Name = "picLoginDialogHeader";
			this.localizer.SetPropertyName(this.picLoginDialogHeader, "");
			this.localizer.SetResourceName(this.picLoginDialogHeader, "");
			this.picLoginDialogHeader.Size = new System.Drawing.Size(408, 81);
			this.picLoginDialogHeader.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picLoginDialogHeader.TabIndex = 10;
			this.picLoginDialogHeader.TabStop = false;
			// 
			// pnlButtons
			// 
			this.pnlButtons.BackColor = System.Drawing.SystemColors.Window;
			this.pnlButtons.Controls.Add(this.pnlLinks);
			this.pnlButtons.Controls.Add(this.cmbLanguage);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 604);
			this.pnlButtons.Margin = new System.Windows.Forms.Padding(2);
			this.pnlButtons.Name = "pnlButtons";
			this.localizer.SetPropertyName(this.pnlButtons, "");
			this.localizer.SetResourceName(this.pnlButtons, "");
			this.pnlButtons.SeparatorColor = null;
			this.pnlButtons.Size = new System.Drawing.Size(408, 42);
			this.pnlButtons.TabIndex = 16;
			// 
			// pnlLinks
			// 
			this.pnlLinks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.pnlLinks.Controls.Add(this.lblHelp);
			this.pnlLinks.Controls.Add(this.lblSpacer);
			this.pnlLinks.Controls.Add(this.lblAbout);
			this.pnlLinks.Location = new System.Drawing.Point(120, 15);
			this.pnlLinks.Name = "pnlLinks";
			this.localizer.SetPropertyName(this.pnlLinks, "");
			this.localizer.SetResourceName(this.pnlLinks, "");
			this.pnlLinks.Size = new System.Drawing.Size(275, 18);
			this.pnlLinks.TabIndex = 18;
			// 
			// lblHelp
			// 
			this.lblHelp.ActiveLinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblHelp.AutoSize = true;
			this.lblHelp.DisabledLinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblHelp.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblHelp.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lblHelp.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblHelp.LinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblHelp.Location = new System.Drawing.Point(168, 0);
			this.lblHelp.Name = "lblHelp";
			this.localizer.SetPropertyName(this.lblHelp, "");
			this.localizer.SetResourceName(this.lblHelp, "Help");
			this.lblHelp.Size = new System.Drawing.Size(44, 13);
			this.lblHelp.TabIndex = 0;
			this.lblHelp.TabStop = true;
			this.lblHelp.Click += new System.EventHandler(this.lblHelp_Click);
			// 
			// lblSpacer
			// 
			this.lblSpacer.AutoSize = true;
			this.lblSpacer.BackColor = System.Drawing.Color.Transparent;
			this.lblSpacer.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblSpacer.ForeColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblSpacer.Location = new System.Drawing.Point(212, 0);
			this.lblSpacer.Name = "lblSpacer";
			this.localizer.SetPropertyName(this.lblSpacer, "");
			this.localizer.SetResourceName(this.lblSpacer, "");
			this.lblSpacer.Size = new System.Drawing.Size(11, 13);
			this.lblSpacer.TabIndex = 1;
			this.lblSpacer.Text = "|";
			this.lblSpacer.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lblAbout
			// 
			this.lblAbout.ActiveLinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblAbout.AutoSize = true;
			this.lblAbout.DisabledLinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblAbout.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblAbout.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblAbout.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblAbout.LinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblAbout.Location = new System.Drawing.Point(223, 0);
			this.lblAbout.Name = "lblAbout";
			this.localizer.SetPropertyName(this.lblAbout, "");
			this.localizer.SetResourceName(this.lblAbout, "About");
			this.lblAbout.Size = new System.Drawing.Size(52, 13);
			this.lblAbout.TabIndex = 2;
			this.lblAbout.TabStop = true;
			this.lblAbout.VisitedLinkColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.lblAbout.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblAbout_LinkClicked);
			// 
			// cmbLanguage
			// 
			this.cmbLanguage.ApplyWebStyle = true;
			this.cmbLanguage.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbLanguage.ForeColor = System.Drawing.Color.FromArgb(114, 114, 114);
			this.cmbLanguage.FormattingEnabled = true;
			this.cmbLanguage.Location = new System.Drawing.Point(18, 11);
			this.cmbLanguage.Name = "cmbLanguage";
			this.localizer.SetPropertyName(this.cmbLanguage, "");
			this.localizer.SetResourceName(this.cmbLanguage, "");
			this.cmbLanguage.Size = new System.Drawing.Size(100, 22);
			this.cmbLanguage.TabIndex = 0;
			this.cmbLanguage.SelectionChangeCommitted += new System.EventHandler(this.cmbLanguage_SelectionChangeCommitted);
			// 
			// tbcPages
			// 
			this.tbcPages.Controls.Add(this.tbpUsername);
			this.tbcPages.Controls.Add(this.tbpPassword);
			this.tbcPages.Controls.Add(this.tbpNewPassword);
			this.tbcPages.Controls.Add(this.tbpMfaCode);
			this.tbcPages.Controls.Add(this.tbpFinalizeMfa);
			this.tbcPages.Location = new System.Drawing.Point(0, 0);
			this.tbcPages.Name = "tbcPages";
			this.localizer.SetPropertyName(this.tbcPages, "");
			this.localizer.SetResourceName(this.tbcPages, "");
			this.tbcPages.SelectedIndex = 0;
			this.tbcPages.Size = new System.Drawing.Size(408, 515);
			this.tbcPages.TabIndex = 33;
			this.tbcPages.Visible = false;
			// 
			// tbpUsername
			// 
			this.tbpUsername.Controls.Add(this.pnlUsername);
			this.tbpUsername.Location = new System.Drawing.Point(4, 22);
			this.tbpUsername.Name = "tbpUsername";
			this.tbpUsername.Padding = new System.Windows.Forms.Padding(3);
			this.localizer.SetPropertyName(this.tbpUsername, "");
			this.localizer.SetResourceName(this.tbpUsername, "");
			this.tbpUsername.Size = new System.Drawing.Size(400, 489);
			this.tbpUsername.TabIndex = 0;
			this.tbpUsername.Text = "[Username]";
			this.tbpUsername.UseVisualStyleBackColor = true;
			// 
			// pnlUsername
			// 
			this.pnlUsername.Controls.Add(this.icoUsername2);
			this.pnlUsername.Controls.Add(this.btnNext);
			this.pnlUsername.Controls.Add(this.lineUsername2);
			this.pnlUsername.Controls.Add(this.edtUsername);
			this.pnlUsername.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlUsername.Location = new System.Drawing.Point(3, 3);
			this.pnlUsername.Margin = new System.Windows.Forms.Padding(2);
			this.pnlUsername.Name = "pnlUsername";
			this.localizer.SetPropertyName(this.pnlUsername, "");
			this.localizer.SetResourceName(this.pnlUsername, "");
			this.pnlUsername.Size = new System.Drawing.Size(394, 134);
			this.pnlUsername.TabIndex = 19;
			// 
			// icoUsername2
			// 
			this.icoUsername2.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoUsername2.Location = new System.Drawing.Point(17, 26);
			this.icoUsername2.Margin = new System.Windows.Forms.Padding(0);
			this.icoUsername2.Name = "icoUsername2";
			this.localizer.SetPropertyName(this.icoUsername2, "");
			this.localizer.SetResourceName(this.icoUsername2, "");
			this.icoUsername2.Shape = RalviRio.Resources.Icons.UserNew16Shape;
			this.icoUsername2.Size = new System.Drawing.Size(16, 16);
			this.icoUsername2.TabIndex = 18;
			this.icoUsername2.TabStop = false;
			// 
			// lineUsername2
			// 
			this.lineUsername2.Location = new System.Drawing.Point(40, 47);
			this.lineUsername2.Margin = new System.Windows.Forms.Padding(2);
			this.lineUsername2.Name = "lineUsername2";
			this.lineUsername2.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.lineUsername2.PenTexture = null;
			this.localizer.SetPropertyName(this.lineUsername2, "");
			this.localizer.SetResourceName(this.lineUsername2, "");
			this.lineUsername2.Size = new System.Drawing.Size(352, 4);
			this.lineUsername2.TabIndex = 17;
			this.lineUsername2.TabStop = false;
			// 
			// edtUsername
			// 
			this.edtUsername.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtUsername.CueBanner = "[Username]";
			this.edtUsername.CueBannerShowWhenFocused = true;
			this.edtUsername.Location = new System.Drawing.Point(41, 28);
			this.edtUsername.Name = "edtUsername";
			this.localizer.SetPropertyName(this.edtUsername, "");
			this.localizer.SetResourceName(this.edtUsername, "");
			this.edtUsername.Size = new System.Drawing.Size(351, 14);
			this.edtUsername.TabIndex = 0;
			this.edtUsername.TextChanged += new System.EventHandler(this.edtUsername_TextChanged);
			// 
			// tbpPassword
			// 
			this.tbpPassword.Controls.Add(this.pnlPassword);
			this.tbpPassword.Location = new System.Drawing.Point(4, 22);
			this.tbpPassword.Name = "tbpPassword";
			this.tbpPassword.Padding = new System.Windows.Forms.Padding(3);
			this.localizer.SetPropertyName(this.tbpPassword, "");
			this.localizer.SetResourceName(this.tbpPassword, "");
			this.tbpPassword.Size = new System.Drawing.Size(400, 489);
			this.tbpPassword.TabIndex = 1;
			this.tbpPassword.Text = "[Password]";
			this.tbpPassword.UseVisualStyleBackColor = true;
			// 
			// pnlPassword
			// 
			this.pnlPassword.Controls.Add(this.icoUsername);
			this.pnlPassword.Controls.Add(this.icoPassword);
			this.pnlPassword.Controls.Add(this.pnlChangeUsername);
			this.pnlPassword.Controls.Add(this.btnSignIn);
			this.pnlPassword.Controls.Add(this.lblUsername);
			this.pnlPassword.Controls.Add(this.chkRememberPassword);
			this.pnlPassword.Controls.Add(this.linePassword);
			this.pnlPassword.Controls.Add(this.edtPassword);
			this.pnlPassword.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlPassword.Location = new System.Drawing.Point(3, 3);
			this.pnlPassword.Margin = new System.Windows.Forms.Padding(2);
			this.pnlPassword.Name = "pnlPassword";
			this.localizer.SetPropertyName(this.pnlPassword, "");
			this.localizer.SetResourceName(this.pnlPassword, "");
			this.pnlPassword.Size = new System.Drawing.Size(394, 164);
			this.pnlPassword.TabIndex = 16;
			// 
			// icoUsername
			// 
			this.icoUsername.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoUsername.Location = new System.Drawing.Point(17, 26);
			this.icoUsername.Margin = new System.Windows.Forms.Padding(0);
			this.icoUsername.Name = "icoUsername";
			this.localizer.SetPropertyName(this.icoUsername, "");
			this.localizer.SetResourceName(this.icoUsername, "");
			this.icoUsername.Shape = RalviRio.Resources.Icons.UserNew16Shape;
			this.icoUsername.Size = new System.Drawing.Size(16, 16);
			this.icoUsername.TabIndex = 31;
			this.icoUsername.TabStop = false;
			// 
			// icoPassword
			// 
			this.icoPassword.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoPassword.Location = new System.Drawing.Point(17, 56);
			this.icoPassword.Margin = new System.Windows.Forms.Padding(0);
			this.icoPassword.Name = "icoPassword";
			this.localizer.SetPropertyName(this.icoPassword, "");
			this.localizer.SetResourceName(this.icoPassword, "");
			this.icoPassword.Shape = RalviRio.Resources.Icons.Password16Shape;
			this.icoPassword.Size = new System.Drawing.Size(16, 16);
			this.icoPassword.TabIndex = 30;
			this.icoPassword.TabStop = false;
			// 
			// pnlChangeUsername
			// 
			this.pnlChangeUsername.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlChangeUsername.Controls.Add(this.lblChangeUsername);
			this.pnlChangeUsername.Location = new System.Drawing.Point(20, 114);
			this.pnlChangeUsername.Name = "pnlChangeUsername";
			this.localizer.SetPropertyName(this.pnlChangeUsername, "");
			this.localizer.SetResourceName(this.pnlChangeUsername, "");
			this.pnlChangeUsername.Size = new System.Drawing.Size(258, 19);
			this.pnlChangeUsername.TabIndex = 28;
			// 
			// lblChangeUsername
			// 
			this.lblChangeUsername.AutoSize = true;
			this.lblChangeUsername.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblChangeUsername.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblChangeUsername.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblChangeUsername.LinkColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.lblChangeUsername.Location = new System.Drawing.Point(213, 0);
			this.lblChangeUsername.Name = "lblChangeUsername";
			this.localizer.SetPropertyName(this.lblChangeUsername, "");
			this.localizer.SetResourceName(this.lblChangeUsername, "Back");
			this.lblChangeUsername.Size = new System.Drawing.Size(45, 13);
			this.lblChangeUsername.TabIndex = 0;
			this.lblChangeUsername.TabStop = true;
			this.lblChangeUsername.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lblChangeUsername.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblChangeUsername_LinkClicked);
			// 
			// btnSignIn
			// 
			this.btnSignIn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnSignIn.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnSignIn.FlatAppearance.BorderSize = 0;
			this.btnSignIn.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnSignIn.Location = new System.Drawing.Point(291, 105);
			this.btnSignIn.Margin = new System.Windows.Forms.Padding(2);
			this.btnSignIn.Name = "btnSignIn";
			this.localizer.SetPropertyName(this.btnSignIn, "");
			this.localizer.SetResourceName(this.btnSignIn, "SignIn");
			this.btnSignIn.Size = new System.Drawing.Size(85, 33);
			this.btnSignIn.TabIndex = 2;
			this.btnSignIn.UseVisualStyleBackColor = true;
			this.btnSignIn.Click += new System.EventHandler(this.btnSignIn_Click);
			// 
			// lblUsername
			// 
			this.lblUsername.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblUsername.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblUsername.Location = new System.Drawing.Point(38, 28);
			this.lblUsername.Name = "lblUsername";
			this.localizer.SetPropertyName(this.lblUsername, "");
			this.localizer.SetResourceName(this.lblUsername, "");
			this.lblUsername.Size = new System.Drawing.Size(355, 14);
			this.lblUsername.TabIndex = 26;
			this.lblUsername.Text = "[Username]";
			// 
			// chkRememberPassword
			// 
			this.chkRememberPassword.AutoSize = true;
			this.chkRememberPassword.Enabled = false;
			this.chkRememberPassword.Location = new System.Drawing.Point(40, 90);
			this.chkRememberPassword.Name = "chkRememberPassword";
			this.localizer.SetPropertyName(this.chkRememberPassword, "");
			this.localizer.SetResourceName(this.chkRememberPassword, "RememberPassword");
			this.chkRememberPassword.Size = new System.Drawing.Size(139, 17);
			this.chkRememberPassword.TabIndex = 1;
			// 
			// linePassword
			// 
			this.linePassword.Location = new System.Drawing.Point(40, 77);
			this.linePassword.Margin = new System.Windows.Forms.Padding(2);
			this.linePassword.Name = "linePassword";
			this.linePassword.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.linePassword.PenTexture = null;
			this.localizer.SetPropertyName(this.linePassword, "");
			this.localizer.SetResourceName(this.linePassword, "");
			this.linePassword.Size = new System.Drawing.Size(352, 4);
			this.linePassword.TabIndex = 22;
			this.linePassword.TabStop = false;
			// 
			// edtPassword
			// 
			this.edtPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtPassword.CueBanner = "[Password]";
			this.edtPassword.CueBannerShowWhenFocused = true;
			this.edtPassword.Location = new System.Drawing.Point(41, 58);
			this.edtPassword.Name = "edtPassword";
			this.localizer.SetPropertyName(this.edtPassword, "");
			this.localizer.SetResourceName(this.edtPassword, "");
			this.edtPassword.Size = new System.Drawing.Size(351, 14);
			this.edtPassword.TabIndex = 0;
			this.edtPassword.UseSystemPasswordChar = true;
			this.edtPassword.TextChanged += new System.EventHandler(this.edtPassword_TextChanged);
			// 
			// tbpNewPassword
			// 
			this.tbpNewPassword.Controls.Add(this.pnlNewPassword);
			this.tbpNewPassword.Location = new System.Drawing.Point(4, 22);
			this.tbpNewPassword.Name = "tbpNewPassword";
			this.tbpNewPassword.Padding = new System.Windows.Forms.Padding(3);
			this.localizer.SetPropertyName(this.tbpNewPassword, "");
			this.localizer.SetResourceName(this.tbpNewPassword, "");
			this.tbpNewPassword.Size = new System.Drawing.Size(400, 489);
			this.tbpNewPassword.TabIndex = 2;
			this.tbpNewPassword.Text = "[NewPassword]";
			this.tbpNewPassword.UseVisualStyleBackColor = true;
			// 
			// pnlNewPassword
			// 
			this.pnlNewPassword.Controls.Add(this.msLabel1);
			this.pnlNewPassword.Controls.Add(this.lineNewPassword);
			this.pnlNewPassword.Controls.Add(this.edtNewPassword);
			this.pnlNewPassword.Controls.Add(this.icoNewPassword);
			this.pnlNewPassword.Controls.Add(this.icoRepeatPassword);
			this.pnlNewPassword.Controls.Add(this.pnlBackToLogin);
			this.pnlNewPassword.Controls.Add(this.btnOkNewPassword);
			this.pnlNewPassword.Controls.Add(this.lineRepeatPassword);
			this.pnlNewPassword.Controls.Add(this.edtRepeatPassword);
			this.pnlNewPassword.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlNewPassword.Location = new System.Drawing.Point(3, 3);
			this.pnlNewPassword.Margin = new System.Windows.Forms.Padding(2);
			this.pnlNewPassword.Name = "pnlNewPassword";
			this.localizer.SetPropertyName(this.pnlNewPassword, "");
			this.localizer.SetResourceName(this.pnlNewPassword, "");
			this.pnlNewPassword.Size = new System.Drawing.Size(394, 198);
			this.pnlNewPassword.TabIndex = 32;
			// 
			// msLabel1
			// 
			this.msLabel1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.msLabel1.ForeColor = System.Drawing.Color.Black;
			this.msLabel1.Location = new System.Drawing.Point(15, 4);
			this.msLabel1.Name = "msLabel1";
			this.localizer.SetPropertyName(this.msLabel1, "");
			this.localizer.SetResourceName(this.msLabel1, "DescriptionNewPassword");
			this.msLabel1.Size = new System.Drawing.Size(375, 46);
			this.msLabel1.TabIndex = 31;
			this.msLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lineNewPassword
			// 
			this.lineNewPassword.Location = new System.Drawing.Point(40, 77);
			this.lineNewPassword.Margin = new System.Windows.Forms.Padding(2);
			this.lineNewPassword.Name = "lineNewPassword";
			this.lineNewPassword.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.lineNewPassword.PenTexture = null;
			this.localizer.SetPropertyName(this.lineNewPassword, "");
			this.localizer.SetResourceName(this.lineNewPassword, "");
			this.lineNewPassword.Size = new System.Drawing.Size(352, 4);
			this.lineNewPassword.TabIndex = 33;
			this.lineNewPassword.TabStop = false;
			// 
			// edtNewPassword
			// 
			this.edtNewPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtNewPassword.CueBanner = "[New Password]";
			this.edtNewPassword.CueBannerShowWhenFocused = true;
			this.edtNewPassword.Location = new System.Drawing.Point(41, 58);
			this.edtNewPassword.Name = "edtNewPassword";
			this.localizer.SetPropertyName(this.edtNewPassword, "");
			this.localizer.SetResourceName(this.edtNewPassword, "");
			this.edtNewPassword.Size = new System.Drawing.Size(351, 14);
			this.edtNewPassword.TabIndex = 0;
			this.edtNewPassword.UseSystemPasswordChar = true;
			this.edtNewPassword.TextChanged += new System.EventHandler(this.edtNewAndRepeatedPassword_TextChanged);
			// 
			// icoNewPassword
			// 
			this.icoNewPassword.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoNewPassword.Location = new System.Drawing.Point(17, 56);
			this.icoNewPassword.Margin = new System.Windows.Forms.Padding(0);
			this.icoNewPassword.Name = "icoNewPassword";
			this.localizer.SetPropertyName(this.icoNewPassword, "");
			this.localizer.SetResourceName(this.icoNewPassword, "");
			this.icoNewPassword.Shape = RalviRio.Resources.Icons.Password16Shape;
			this.icoNewPassword.Size = new System.Drawing.Size(16, 16);
			this.icoNewPassword.TabIndex = 31;
			this.icoNewPassword.TabStop = false;
			// 
			// icoRepeatPassword
			// 
			this.icoRepeatPassword.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoRepeatPassword.Location = new System.Drawing.Point(17, 90);
			this.icoRepeatPassword.Margin = new System.Windows.Forms.Padding(0);
			this.icoRepeatPassword.Name = "icoRepeatPassword";
			this.localizer.SetPropertyName(this.icoRepeatPassword, "");
			this.localizer.SetResourceName(this.icoRepeatPassword, "");
			this.icoRepeatPassword.Shape = RalviRio.Resources.Icons.Password16Shape;
			this.icoRepeatPassword.Size = new System.Drawing.Size(16, 16);
			this.icoRepeatPassword.TabIndex = 30;
			this.icoRepeatPassword.TabStop = false;
			// 
			// pnlBackToLogin
			// 
			this.pnlBackToLogin.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlBackToLogin.Controls.Add(this.lblBackToLogin);
			this.pnlBackToLogin.Location = new System.Drawing.Point(20, 148);
			this.pnlBackToLogin.Name = "pnlBackToLogin";
			this.localizer.SetPropertyName(this.pnlBackToLogin, "");
			this.localizer.SetResourceName(this.pnlBackToLogin, "");
			this.pnlBackToLogin.Size = new System.Drawing.Size(258, 19);
			this.pnlBackToLogin.TabIndex = 2;
			// 
			// lblBackToLogin
			// 
			this.lblBackToLogin.AutoSize = true;
			this.lblBackToLogin.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblBackToLogin.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblBackToLogin.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblBackToLogin.LinkColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.lblBackToLogin.Location = new System.Drawing.Point(176, 0);
			this.lblBackToLogin.Name = "lblBackToLogin";
			this.localizer.SetPropertyName(this.lblBackToLogin, "");
			this.localizer.SetResourceName(this.lblBackToLogin, "BackToLogin");
			this.lblBackToLogin.Size = new System.Drawing.Size(82, 13);
			this.lblBackToLogin.TabIndex = 0;
			this.lblBackToLogin.TabStop = true;
			this.lblBackToLogin.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lblBackToLogin.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblBackToLogin_LinkClicked);
			// 
			// btnOkNewPassword
			// 
			this.btnOkNewPassword.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.btnOkNewPassword.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOkNewPassword.FlatAppearance.BorderSize = 0;
			this.btnOkNewPassword.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOkNewPassword.Location = new System.Drawing.Point(291, 139);
			this.btnOkNewPassword.Margin = new System.Windows.Forms.Padding(2);
			this.btnOkNewPassword.Name = "btnOkNewPassword";
			this.localizer.SetPropertyName(this.btnOkNewPassword, "");
			this.localizer.SetResourceName(this.btnOkNewPassword, "OKNewPassword");
			this.btnOkNewPassword.Size = new System.Drawing.Size(85, 33);
			this.btnOkNewPassword.TabIndex = 3;
			this.btnOkNewPassword.UseVisualStyleBackColor = true;
			this.btnOkNewPassword.Click += new System.EventHandler(this.btnOkNewPassword_Click);
			// 
			// lineRepeatPassword
			// 
			this.lineRepeatPassword.Location = new System.Drawing.Point(40, 111);
			this.lineRepeatPassword.Margin = new System.Windows.Forms.Padding(2);
			this.lineRepeatPassword.Name = "lineRepeatPassword";
			this.lineRepeatPassword.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.lineRepeatPassword.PenTexture = null;
			this.localizer.SetPropertyName(this.lineRepeatPassword, "");
			this.localizer.SetResourceName(this.lineRepeatPassword, "");
			this.lineRepeatPassword.Size = new System.Drawing.Size(352, 4);
			this.lineRepeatPassword.TabIndex = 22;
			this.lineRepeatPassword.TabStop = false;
			// 
			// edtRepeatPassword
			// 
			this.edtRepeatPassword.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtRepeatPassword.CueBanner = "[Repeat Password]";
			this.edtRepeatPassword.CueBannerShowWhenFocused = true;
			this.edtRepeatPassword.Location = new System.Drawing.Point(41, 92);
			this.edtRepeatPassword.Name = "edtRepeatPassword";
			this.localizer.SetPropertyName(this.edtRepeatPassword, "");
			this.localizer.SetResourceName(this.edtRepeatPassword, "");
			this.edtRepeatPassword.Size = new System.Drawing.Size(351, 14);
			this.edtRepeatPassword.TabIndex = 1;
			this.edtRepeatPassword.UseSystemPasswordChar = true;
			this.edtRepeatPassword.TextChanged += new System.EventHandler(this.edtNewAndRepeatedPassword_TextChanged);
			// 
			// tbpMfaCode
			// 
			this.tbpMfaCode.Controls.Add(this.pnlMfaCode);
			this.tbpMfaCode.Location = new System.Drawing.Point(4, 22);
			this.tbpMfaCode.Name = "tbpMfaCode";
			this.tbpMfaCode.Padding = new System.Windows.Forms.Padding(3);
			this.localizer.SetPropertyName(this.tbpMfaCode, "");
			this.localizer.SetResourceName(this.tbpMfaCode, "");
			this.tbpMfaCode.Size = new System.Drawing.Size(400, 489);
			this.tbpMfaCode.TabIndex = 3;
			this.tbpMfaCode.Text = "[MfaCode]";
			this.tbpMfaCode.UseVisualStyleBackColor = true;
			// 
			// pnlMfaCode
			// 
			this.pnlMfaCode.Controls.Add(this.btnOkMfaCode);
			this.pnlMfaCode.Controls.Add(this.icoUsernameMfaCode);
			this.pnlMfaCode.Controls.Add(this.lblUsernameMfaCode);
			this.pnlMfaCode.Controls.Add(this.pnlBackToLoginMfaCode);
			this.pnlMfaCode.Controls.Add(this.msCheckBoxTrustDeviceMfaCode);
			this.pnlMfaCode.Controls.Add(this.msLabelMfaCode);
			this.pnlMfaCode.Controls.Add(this.icoMfaCode);
			this.pnlMfaCode.Controls.Add(this.lineMfaCode);
			this.pnlMfaCode.Controls.Add(this.edtMfaCode);
			this.pnlMfaCode.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlMfaCode.Location = new System.Drawing.Point(3, 3);
			this.pnlMfaCode.Margin = new System.Windows.Forms.Padding(2);
			this.pnlMfaCode.Name = "pnlMfaCode";
			this.localizer.SetPropertyName(this.pnlMfaCode, "");
			this.localizer.SetResourceName(this.pnlMfaCode, "");
			this.pnlMfaCode.Size = new System.Drawing.Size(394, 194);
			this.pnlMfaCode.TabIndex = 20;
			// 
			// btnOkMfaCode
			// 
			this.btnOkMfaCode.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOkMfaCode.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOkMfaCode.FlatAppearance.BorderSize = 0;
			this.btnOkMfaCode.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOkMfaCode.Location = new System.Drawing.Point(291, 135);
			this.btnOkMfaCode.Margin = new System.Windows.Forms.Padding(2);
			this.btnOkMfaCode.Name = "btnOkMfaCode";
			this.localizer.SetPropertyName(this.btnOkMfaCode, "");
			this.localizer.SetResourceName(this.btnOkMfaCode, "OKMfa");
			this.btnOkMfaCode.Size = new System.Drawing.Size(85, 33);
			this.btnOkMfaCode.TabIndex = 2;
			this.btnOkMfaCode.UseVisualStyleBackColor = true;
			this.btnOkMfaCode.Click += new System.EventHandler(this.btnOkTotp_Click);
			// 
			// icoUsernameMfaCode
			// 
			this.icoUsernameMfaCode.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoUsernameMfaCode.Location = new System.Drawing.Point(17, 56);
			this.icoUsernameMfaCode.Margin = new System.Windows.Forms.Padding(0);
			this.icoUsernameMfaCode.Name = "icoUsernameMfaCode";
			this.localizer.SetPropertyName(this.icoUsernameMfaCode, "");
			this.localizer.SetResourceName(this.icoUsernameMfaCode, "");
			this.icoUsernameMfaCode.Shape = RalviRio.Resources.Icons.UserNew16Shape;
			this.icoUsernameMfaCode.Size = new System.Drawing.Size(16, 16);
			this.icoUsernameMfaCode.TabIndex = 36;
			this.icoUsernameMfaCode.TabStop = false;
			// 
			// lblUsernameMfaCode
			// 
			this.lblUsernameMfaCode.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblUsernameMfaCode.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblUsernameMfaCode.Location = new System.Drawing.Point(37, 58);
			this.lblUsernameMfaCode.Name = "lblUsernameMfaCode";
			this.localizer.SetPropertyName(this.lblUsernameMfaCode, "");
			this.localizer.SetResourceName(this.lblUsernameMfaCode, "");
			this.lblUsernameMfaCode.Size = new System.Drawing.Size(355, 14);
			this.lblUsernameMfaCode.TabIndex = 35;
			this.lblUsernameMfaCode.Text = "[Username]";
			// 
			// pnlBackToLoginMfaCode
			// 
			this.pnlBackToLoginMfaCode.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlBackToLoginMfaCode.Controls.Add(this.lblBackToUsernameMfaCode);
			this.pnlBackToLoginMfaCode.Location = new System.Drawing.Point(20, 144);
			this.pnlBackToLoginMfaCode.Name = "pnlBackToLoginMfaCode";
			this.localizer.SetPropertyName(this.pnlBackToLoginMfaCode, "");
			this.localizer.SetResourceName(this.pnlBackToLoginMfaCode, "");
			this.pnlBackToLoginMfaCode.Size = new System.Drawing.Size(258, 19);
			this.pnlBackToLoginMfaCode.TabIndex = 34;
			// 
			// lblBackToUsernameMfaCode
			// 
			this.lblBackToUsernameMfaCode.AutoSize = true;
			this.lblBackToUsernameMfaCode.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblBackToUsernameMfaCode.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblBackToUsernameMfaCode.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblBackToUsernameMfaCode.LinkColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.lblBackToUsernameMfaCode.Location = new System.Drawing.Point(213, 0);
			this.lblBackToUsernameMfaCode.Name = "lblBackToUsernameMfaCode";
			this.localizer.SetPropertyName(this.lblBackToUsernameMfaCode, "");
			this.localizer.SetResourceName(this.lblBackToUsernameMfaCode, "Back");
			this.lblBackToUsernameMfaCode.Size = new System.Drawing.Size(45, 13);
			this.lblBackToUsernameMfaCode.TabIndex = 3;
			this.lblBackToUsernameMfaCode.TabStop = true;
			this.lblBackToUsernameMfaCode.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lblBackToUsernameMfaCode.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblBackToUsernameTotp_LinkClicked);
			// 
			// msCheckBoxTrustDeviceMfaCode
			// 
			this.msCheckBoxTrustDeviceMfaCode.AutoSize = true;
			this.msCheckBoxTrustDeviceMfaCode.Location = new System.Drawing.Point(40, 120);
			this.msCheckBoxTrustDeviceMfaCode.Name = "msCheckBoxTrustDeviceMfaCode";
			this.localizer.SetPropertyName(this.msCheckBoxTrustDeviceMfaCode, "");
			this.localizer.SetResourceName(this.msCheckBoxTrustDeviceMfaCode, "TrustDevice");
			this.msCheckBoxTrustDeviceMfaCode.Size = new System.Drawing.Size(99, 17);
			this.msCheckBoxTrustDeviceMfaCode.TabIndex = 1;
			// 
			// msLabelMfaCode
			// 
			this.msLabelMfaCode.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.msLabelMfaCode.ForeColor = System.Drawing.Color.Black;
			this.msLabelMfaCode.Location = new System.Drawing.Point(15, 4);
			this.msLabelMfaCode.Name = "msLabelMfaCode";
			this.localizer.SetPropertyName(this.msLabelMfaCode, "");
			this.localizer.SetResourceName(this.msLabelMfaCode, "DescriptionMfaCode");
			this.msLabelMfaCode.Size = new System.Drawing.Size(375, 46);
			this.msLabelMfaCode.TabIndex = 32;
			this.msLabelMfaCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// icoMfaCode
			// 
			this.icoMfaCode.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoMfaCode.Location = new System.Drawing.Point(17, 86);
			this.icoMfaCode.Margin = new System.Windows.Forms.Padding(0);
			this.icoMfaCode.Name = "icoMfaCode";
			this.localizer.SetPropertyName(this.icoMfaCode, "");
			this.localizer.SetResourceName(this.icoMfaCode, "");
			this.icoMfaCode.Shape = RalviRio.Resources.Icons.MfaCode16;
			this.icoMfaCode.Size = new System.Drawing.Size(16, 16);
			this.icoMfaCode.TabIndex = 18;
			this.icoMfaCode.TabStop = false;
			// 
			// lineMfaCode
			// 
			this.lineMfaCode.Location = new System.Drawing.Point(40, 107);
			this.lineMfaCode.Margin = new System.Windows.Forms.Padding(2);
			this.lineMfaCode.Name = "lineMfaCode";
			this.lineMfaCode.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.lineMfaCode.PenTexture = null;
			this.localizer.SetPropertyName(this.lineMfaCode, "");
			this.localizer.SetResourceName(this.lineMfaCode, "");
			this.lineMfaCode.Size = new System.Drawing.Size(352, 4);
			this.lineMfaCode.TabIndex = 17;
			this.lineMfaCode.TabStop = false;
			// 
			// edtMfaCode
			// 
			this.edtMfaCode.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtMfaCode.CueBanner = "[MFA Code]";
			this.edtMfaCode.CueBannerShowWhenFocused = true;
			this.edtMfaCode.Location = new System.Drawing.Point(41, 88);
			this.edtMfaCode.Name = "edtMfaCode";
			this.localizer.SetPropertyName(this.edtMfaCode, "");
			this.localizer.SetResourceName(this.edtMfaCode, "");
			this.edtMfaCode.Size = new System.Drawing.Size(351, 14);
			this.edtMfaCode.TabIndex = 0;
			this.edtMfaCode.TextChanged += new System.EventHandler(this.edtTotp_TextChanged);
			// 
			// tbpFinalizeMfa
			// 
			this.tbpFinalizeMfa.Controls.Add(this.pnlFinalizeMfa);
			this.tbpFinalizeMfa.Location = new System.Drawing.Point(4, 22);
			this.tbpFinalizeMfa.Name = "tbpFinalizeMfa";
			this.tbpFinalizeMfa.Padding = new System.Windows.Forms.Padding(3);
			this.localizer.SetPropertyName(this.tbpFinalizeMfa, "");
			this.localizer.SetResourceName(this.tbpFinalizeMfa, "");
			this.tbpFinalizeMfa.Size = new System.Drawing.Size(400, 489);
			this.tbpFinalizeMfa.TabIndex = 4;
			this.tbpFinalizeMfa.Text = "[FinalizeMfa]";
			this.tbpFinalizeMfa.UseVisualStyleBackColor = true;
			// 
			// pnlFinalizeMfa
			// 
			this.pnlFinalizeMfa.Controls.Add(this.btnOkFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.icoUsernameFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.lblUsernameFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.pbQRCode);
			this.pnlFinalizeMfa.Controls.Add(this.lblMfaSecret);
			this.pnlFinalizeMfa.Controls.Add(this.lblInitializeText);
			this.pnlFinalizeMfa.Controls.Add(this.pnlBackToLoginFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.msCheckBoxTrustDeviceFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.lblConfirmText);
			this.pnlFinalizeMfa.Controls.Add(this.icoFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.lineFinalizeMfa);
			this.pnlFinalizeMfa.Controls.Add(this.edtFinalizeMfa);
			this.pnlFinalizeMfa.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFinalizeMfa.Location = new System.Drawing.Point(3, 3);
			this.pnlFinalizeMfa.Margin = new System.Windows.Forms.Padding(2);
			this.pnlFinalizeMfa.Name = "pnlFinalizeMfa";
			this.localizer.SetPropertyName(this.pnlFinalizeMfa, "");
			this.localizer.SetResourceName(this.pnlFinalizeMfa, "");
			this.pnlFinalizeMfa.Size = new System.Drawing.Size(394, 478);
			this.pnlFinalizeMfa.TabIndex = 33;
			// 
			// btnOkFinalizeMfa
			// 
			this.btnOkFinalizeMfa.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOkFinalizeMfa.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnOkFinalizeMfa.FlatAppearance.BorderSize = 0;
			this.btnOkFinalizeMfa.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnOkFinalizeMfa.Location = new System.Drawing.Point(291, 419);
			this.btnOkFinalizeMfa.Margin = new System.Windows.Forms.Padding(2);
			this.btnOkFinalizeMfa.Name = "btnOkFinalizeMfa";
			this.localizer.SetPropertyName(this.btnOkFinalizeMfa, "");
			this.localizer.SetResourceName(this.btnOkFinalizeMfa, "OKMfa");
			this.btnOkFinalizeMfa.Size = new System.Drawing.Size(85, 33);
			this.btnOkFinalizeMfa.TabIndex = 2;
			this.btnOkFinalizeMfa.UseVisualStyleBackColor = true;
			this.btnOkFinalizeMfa.Click += new System.EventHandler(this.btnOkFinalizeMfa_Click);
			// 
			// icoUsernameFinalizeMfa
			// 
			this.icoUsernameFinalizeMfa.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoUsernameFinalizeMfa.Location = new System.Drawing.Point(17, 340);
			this.icoUsernameFinalizeMfa.Margin = new System.Windows.Forms.Padding(0);
			this.icoUsernameFinalizeMfa.Name = "icoUsernameFinalizeMfa";
			this.localizer.SetPropertyName(this.icoUsernameFinalizeMfa, "");
			this.localizer.SetResourceName(this.icoUsernameFinalizeMfa, "");
			this.icoUsernameFinalizeMfa.Shape = RalviRio.Resources.Icons.UserNew16Shape;
			this.icoUsernameFinalizeMfa.Size = new System.Drawing.Size(16, 16);
			this.icoUsernameFinalizeMfa.TabIndex = 41;
			this.icoUsernameFinalizeMfa.TabStop = false;
			// 
			// lblUsernameFinalizeMfa
			// 
			this.lblUsernameFinalizeMfa.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblUsernameFinalizeMfa.ForeColor = System.Drawing.SystemColors.GrayText;
			this.lblUsernameFinalizeMfa.Location = new System.Drawing.Point(38, 342);
			this.lblUsernameFinalizeMfa.Name = "lblUsernameFinalizeMfa";
			this.localizer.SetPropertyName(this.lblUsernameFinalizeMfa, "");
			this.localizer.SetResourceName(this.lblUsernameFinalizeMfa, "");
			this.lblUsernameFinalizeMfa.Size = new System.Drawing.Size(355, 14);
			this.lblUsernameFinalizeMfa.TabIndex = 40;
			this.lblUsernameFinalizeMfa.Text = "[Username]";
			// 
			// pbQRCode
			// 
			this.pbQRCode.Location = new System.Drawing.Point(89, 52);
			this.pbQRCode.Name = "pbQRCode";
			this.localizer.SetPropertyName(this.pbQRCode, "");
			this.localizer.SetResourceName(this.pbQRCode, "");
			this.pbQRCode.Size = new System.Drawing.Size(224, 224);
			this.pbQRCode.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbQRCode.TabIndex = 39;
			this.pbQRCode.TabStop = false;
			// 
			// lblMfaSecret
			// 
			this.lblMfaSecret.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblMfaSecret.ForeColor = System.Drawing.Color.Black;
			this.lblMfaSecret.Location = new System.Drawing.Point(150, 278);
			this.lblMfaSecret.Name = "lblMfaSecret";
			this.localizer.SetPropertyName(this.lblMfaSecret, "");
			this.localizer.SetResourceName(this.lblMfaSecret, "");
			this.lblMfaSecret.Size = new System.Drawing.Size(120, 17);
			this.lblMfaSecret.TabIndex = 38;
			this.lblMfaSecret.Text = "[MfaSecret]";
			this.lblMfaSecret.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInitializeText
			// 
			this.lblInitializeText.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblInitializeText.ForeColor = System.Drawing.Color.Black;
			this.lblInitializeText.Location = new System.Drawing.Point(15, 4);
			this.lblInitializeText.Name = "lblInitializeText";
			this.localizer.SetPropertyName(this.lblInitializeText, "");
			this.localizer.SetResourceName(this.lblInitializeText, "InitializeHeader");
			this.lblInitializeText.Size = new System.Drawing.Size(375, 46);
			this.lblInitializeText.TabIndex = 36;
			this.lblInitializeText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlBackToLoginFinalizeMfa
			// 
			this.pnlBackToLoginFinalizeMfa.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlBackToLoginFinalizeMfa.Controls.Add(this.lblBackToUsernameFinalizeMfa);
			this.pnlBackToLoginFinalizeMfa.Location = new System.Drawing.Point(20, 428);
			this.pnlBackToLoginFinalizeMfa.Name = "pnlBackToLoginFinalizeMfa";
			this.localizer.SetPropertyName(this.pnlBackToLoginFinalizeMfa, "");
			this.localizer.SetResourceName(this.pnlBackToLoginFinalizeMfa, "");
			this.pnlBackToLoginFinalizeMfa.Size = new System.Drawing.Size(258, 19);
			this.pnlBackToLoginFinalizeMfa.TabIndex = 34;
			// 
			// lblBackToUsernameFinalizeMfa
			// 
			this.lblBackToUsernameFinalizeMfa.AutoSize = true;
			this.lblBackToUsernameFinalizeMfa.Cursor = System.Windows.Forms.Cursors.Default;
			this.lblBackToUsernameFinalizeMfa.Dock = System.Windows.Forms.DockStyle.Right;
			this.lblBackToUsernameFinalizeMfa.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lblBackToUsernameFinalizeMfa.LinkColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.lblBackToUsernameFinalizeMfa.Location = new System.Drawing.Point(213, 0);
			this.lblBackToUsernameFinalizeMfa.Name = "lblBackToUsernameFinalizeMfa";
			this.localizer.SetPropertyName(this.lblBackToUsernameFinalizeMfa, "");
			this.localizer.SetResourceName(this.lblBackToUsernameFinalizeMfa, "Back");
			this.lblBackToUsernameFinalizeMfa.Size = new System.Drawing.Size(45, 13);
			this.lblBackToUsernameFinalizeMfa.TabIndex = 3;
			this.lblBackToUsernameFinalizeMfa.TabStop = true;
			this.lblBackToUsernameFinalizeMfa.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.lblBackToUsernameFinalizeMfa.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblBackToUsernameFinalize_LinkClicked);
			// 
			// msCheckBoxTrustDeviceFinalizeMfa
			// 
			this.msCheckBoxTrustDeviceFinalizeMfa.AutoSize = true;
			this.msCheckBoxTrustDeviceFinalizeMfa.Location = new System.Drawing.Point(40, 404);
			this.msCheckBoxTrustDeviceFinalizeMfa.Name = "msCheckBoxTrustDeviceFinalizeMfa";
			this.localizer.SetPropertyName(this.msCheckBoxTrustDeviceFinalizeMfa, "");
			this.localizer.SetResourceName(this.msCheckBoxTrustDeviceFinalizeMfa, "TrustDevice");
			this.msCheckBoxTrustDeviceFinalizeMfa.Size = new System.Drawing.Size(99, 17);
			this.msCheckBoxTrustDeviceFinalizeMfa.TabIndex = 1;
			// 
			// lblConfirmText
			// 
			this.lblConfirmText.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.lblConfirmText.ForeColor = System.Drawing.Color.Black;
			this.lblConfirmText.Location = new System.Drawing.Point(15, 292);
			this.lblConfirmText.Name = "lblConfirmText";
			this.localizer.SetPropertyName(this.lblConfirmText, "");
			this.localizer.SetResourceName(this.lblConfirmText, "ConfirmText");
			this.lblConfirmText.Size = new System.Drawing.Size(375, 46);
			this.lblConfirmText.TabIndex = 32;
			this.lblConfirmText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// icoFinalizeMfa
			// 
			this.icoFinalizeMfa.HighlightColor = System.Drawing.Color.FromArgb(46, 61, 152);
			this.icoFinalizeMfa.Location = new System.Drawing.Point(17, 370);
			this.icoFinalizeMfa.Margin = new System.Windows.Forms.Padding(0);
			this.icoFinalizeMfa.Name = "icoFinalizeMfa";
			this.localizer.SetPropertyName(this.icoFinalizeMfa, "");
			this.localizer.SetResourceName(this.icoFinalizeMfa, "");
			this.icoFinalizeMfa.Shape = RalviRio.Resources.Icons.MfaCode16;
			this.icoFinalizeMfa.Size = new System.Drawing.Size(16, 16);
			this.icoFinalizeMfa.TabIndex = 18;
			this.icoFinalizeMfa.TabStop = false;
			// 
			// lineFinalizeMfa
			// 
			this.lineFinalizeMfa.Location = new System.Drawing.Point(40, 391);
			this.lineFinalizeMfa.Margin = new System.Windows.Forms.Padding(2);
			this.lineFinalizeMfa.Name = "lineFinalizeMfa";
			this.lineFinalizeMfa.PenColor = System.Drawing.Color.FromArgb(229, 229, 229);
			this.lineFinalizeMfa.PenTexture = null;
			this.localizer.SetPropertyName(this.lineFinalizeMfa, "");
			this.localizer.SetResourceName(this.lineFinalizeMfa, "");
			this.lineFinalizeMfa.Size = new System.Drawing.Size(352, 4);
			this.lineFinalizeMfa.TabIndex = 17;
			this.lineFinalizeMfa.TabStop = false;
			// 
			// edtFinalizeMfa
			// 
			this.edtFinalizeMfa.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.edtFinalizeMfa.CueBanner = "[MFA Code]";
			this.edtFinalizeMfa.CueBannerShowWhenFocused = true;
			this.edtFinalizeMfa.Location = new System.Drawing.Point(41, 372);
			this.edtFinalizeMfa.Name = "edtFinalizeMfa";
			this.localizer.SetPropertyName(this.edtFinalizeMfa, "");
			this.localizer.SetResourceName(this.edtFinalizeMfa, "");
			this.edtFinalizeMfa.Size = new System.Drawing.Size(351, 14);
			this.edtFinalizeMfa.TabIndex = 0;
			this.edtFinalizeMfa.TextChanged += new System.EventHandler(this.edtMfaFinalize_TextChanged);
			// 
			// pnlMainContent
			// 
			this.pnlMainContent.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.pnlMainContent.Controls.Add(this.tbcPages);
			this.pnlMainContent.Location = new System.Drawing.Point(1, 81);
			this.pnlMainContent.Name = "pnlMainContent";
			this.localizer.SetPropertyName(this.pnlMainContent, "");
			this.localizer.SetResourceName(this.pnlMainContent, "");
			this.pnlMainContent.SeparatorColor = null;
			this.pnlMainContent.Size = new System.Drawing.Size(406, 518);
			this.pnlMainContent.TabIndex = 34;
			// 
			// LoginDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(408, 646);
			this.Controls.Add(this.pnlMainContent);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.picLoginDialogHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "[Title]";
			this.Shown += new System.EventHandler(this.LoginDialog_Shown);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picLoginDialogHeader)).EndInit();
			this.pnlButtons.ResumeLayout(false);
			this.pnlLinks.ResumeLayout(false);
			this.pnlLinks.PerformLayout();
			this.tbcPages.ResumeLayout(false);
			this.tbpUsername.ResumeLayout(false);
			this.pnlUsername.ResumeLayout(false);
			this.pnlUsername.PerformLayout();
			this.tbpPassword.ResumeLayout(false);
			this.pnlPassword.ResumeLayout(false);
			this.pnlPassword.PerformLayout();
			this.pnlChangeUsername.ResumeLayout(false);
			this.pnlChangeUsername.PerformLayout();
			this.tbpNewPassword.ResumeLayout(false);
			this.pnlNewPassword.ResumeLayout(false);
			this.pnlNewPassword.PerformLayout();
			this.pnlBackToLogin.ResumeLayout(false);
			this.pnlBackToLogin.PerformLayout();
			this.tbpMfaCode.ResumeLayout(false);
			this.pnlMfaCode.ResumeLayout(false);
			this.pnlMfaCode.PerformLayout();
			this.pnlBackToLoginMfaCode.ResumeLayout(false);
			this.pnlBackToLoginMfaCode.PerformLayout();
			this.tbpFinalizeMfa.ResumeLayout(false);
			this.pnlFinalizeMfa.ResumeLayout(false);
			this.pnlFinalizeMfa.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbQRCode)).EndInit();
			this.pnlBackToLoginFinalizeMfa.ResumeLayout(false);
			this.pnlBackToLoginFinalizeMfa.PerformLayout();
			this.pnlMainContent.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
