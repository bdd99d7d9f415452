/*
 * An editor control for DatevEmaProfile settings: host, XML file path, e-mails per run, request
 * timeout and sent-items folders. The constructor builds the designer layout and localizes it. It
 * then replaces the designer's up/down limits and defaults with DatevEmaProfile constants.
 * ReadFromProfile fills the controls from a profile. WriteToProfile copies the controls back,
 * normalizing the text and dropping blank folder lines, and then passes range and required-field
 * checks to Validate.
 */
namespace RalviRio.Client.Profiles
{
  using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using RalviRio.Common;

  public class DatevEMAImportProfileEditor : ProfileEditorBase
  {
    #region Private members

    System.ComponentModel.IContainer components;
    private RalviRio.Controls.MSTextBox edtServername;
    private RalviRio.Controls.MSLabel lblHost;
    ControlLocalizer localizer;
    private RalviRio.Controls.MSTextBox edtXmlFile;
    private RalviRio.Controls.MSLabel lblXmlFile;
    private RalviRio.Controls.MSLabel lblEmailsPerRun;
    private NumericUpDown udEmailsPerRun;
    private RalviRio.Controls.MSTextBox memSentFolders;
    private RalviRio.Controls.MSLabel lblSentItemFolders;
    private NumericUpDown udTimeout;
    private RalviRio.Controls.MSLabel lblTimeout;
    private RalviRio.Controls.MSLabel lblseconds;
    string suggestedProfileName;

    #endregion

    #region Constructor

    public DatevEMAImportProfileEditor() : base()
    {
      // Localize designer code
      InitializeComponent();
      // Localization runs after InitializeComponent, because it works on the controls and resource
      // names that the designer code creates.
      localizer.Execute(this.GetType().Assembly);

      FileAutoComplete.AutoCompleteFiles(edtXmlFile);

      // Adjust limits of numeric up/downs
      udEmailsPerRun.Minimum = DatevEmaProfile.MinEMailsPerRun;
      // Minimum and Maximum are set before Value, because NumericUpDown throws when Value falls
      // outside the range in force. These limits override the designer's values (Maximum 1000 and
      // 300).
      udEmailsPerRun.Maximum = DatevEmaProfile.MaxEMailsPerRun;
      udEmailsPerRun.Value = DatevEmaProfile.DefaultEMailsPerRun;
      udTimeout.Minimum = DatevEmaProfile.MinTimeout;
      udTimeout.Maximum = DatevEmaProfile.MaxTimeout;
      udTimeout.Value = DatevEmaProfile.DefaultTimeout;

    }

    #endregion

    #region Methods

    /* 
    ============================================================================
    */
    public override void ReadFromProfile(ExportProfile profile)
    {
      base.ReadFromProfile(profile);
      // The cast throws InvalidCastException for any other profile type.
      DatevEmaProfile p = (DatevEmaProfile)profile;

      edtServername.Text = p.Host;
      edtXmlFile.Text = p.Path;
      // A stored value outside the constructor's limits makes NumericUpDown throw here.
      udEmailsPerRun.Value = p.EMailsPerRun;
      // Each sent-items folder is shown on its own line.
      memSentFolders.Lines = p.SentItemsFolders.ToArray();
      udTimeout.Value = (decimal)p.RequestTimeout;

      // The display name is captured when the profile is read; GetSuggestedProfileName uses it
      // later.
      suggestedProfileName = p.GetDisplayName();
    }

    /* 
    ============================================================================
    */
    public override void WriteToProfile(ExportProfile profile)
    {
      base.WriteToProfile(profile);
      DatevEmaProfile p = (DatevEmaProfile)profile;

      p.Host = NormStr(edtServername.Text);
      p.Path = NormStr(edtXmlFile.Text);
      // ToInt32 drops any fractional part.
      p.EMailsPerRun = decimal.ToInt32(udEmailsPerRun.Value);
      p.RequestTimeout = decimal.ToInt32(udTimeout.Value);

      p.SentItemsFolders.Clear();
      // Whitespace-only lines are discarded. For example, the lines "Sent", "", "  ", "Archive"
      // store only Sent and Archive.
      p.SentItemsFolders.AddRange(System.Linq.Enumerable.Where<string>(memSentFolders.Lines, (folder) => !String.IsNullOrWhiteSpace(folder)));

      // The range checks run after the copy, so the profile already holds the values being
      // checked.
      this.Validate(p.RequestTimeout >= DatevEmaProfile.MinTimeout, udTimeout);
      this.Validate(p.RequestTimeout <= DatevEmaProfile.MaxTimeout, udTimeout);
      this.Validate(p.EMailsPerRun >= DatevEmaProfile.MinEMailsPerRun, udEmailsPerRun);
      this.Validate(p.EMailsPerRun <= DatevEmaProfile.MaxEMailsPerRun, udEmailsPerRun);
      this.Validate(p.Host != null, edtServername);

      this.Validate(p.Path != null, edtXmlFile);

    }

    /*
    ============================================================================
    */
    internal override string GetSuggestedProfileName()
    {
      // Combines the stored display name with the current host text, for example "Name host". If
      // ReadFromProfile has not run, the null name concatenates as empty and the result starts
      // with a space.
      return suggestedProfileName + " " + NormStr(edtServername.Text);
    }
    #endregion

    #region Component Designer generated code

    /*
    ============================================================================
    */
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /*
    ============================================================================
    */
    void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.edtServername = new RalviRio.Controls.MSTextBox();
      this.lblHost = new RalviRio.Controls.MSLabel();
      this.localizer = new ControlLocalizer(this.components);
      this.edtXmlFile = new RalviRio.Controls.MSTextBox();
      this.lblXmlFile = new RalviRio.Controls.MSLabel();
      this.lblEmailsPerRun = new RalviRio.Controls.MSLabel();
      this.udEmailsPerRun = new System.Windows.Forms.NumericUpDown();
      this.memSentFolders = new RalviRio.Controls.MSTextBox();
      this.lblSentItemFolders = new RalviRio.Controls.MSLabel();
      this.udTimeout = new System.Windows.Forms.NumericUpDown();
      this.lblTimeout = new RalviRio.Controls.MSLabel();
      this.lblseconds = new RalviRio.Controls.MSLabel();
      ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.udEmailsPerRun)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.udTimeout)).BeginInit();
      this.SuspendLayout();
      // 
      // edtServername
      // 
      this.edtServername.Location = new System.Drawing.Point(90, 0);
      this.edtServername.Name = "edtServername";
      this.localizer.SetPropertyName(this.edtServername, "");
      this.localizer.SetResourceName(this.edtServername, "");
      this.edtServername.Size = new System.Drawing.Size(276, 21);
      this.edtServername.TabIndex = 1;
      // 
      // lblHost
      // 
      this.lblHost.AutoSize = true;
      this.lblHost.Location = new System.Drawing.Point(0, 3);
      this.lblHost.Name = "lblHost";
      this.localizer.SetPropertyName(this.lblHost, "");
      this.localizer.SetResourceName(this.lblHost, "Host");
      this.lblHost.Size = new System.Drawing.Size(45, 13);
      this.lblHost.TabIndex = 0;
      // 
      // localizer
      // 
      this.localizer.ResourcePrefix = "DatevImportProfileEditor_";
      this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
      // 
      // edtXmlFile
      // 
      this.edtXmlFile.Location = new System.Drawing.Point(90, 54);
      this.edtXmlFile.Name = "edtXmlFile";
      this.localizer.SetPropertyName(this.edtXmlFile, "");
      this.localizer.SetResourceName(this.edtXmlFile, "");
      this.edtXmlFile.Size = new System.Drawing.Size(276, 21);
      this.edtXmlFile.TabIndex = 6;
      // 
      // lblXmlFile
      // 
      this.lblXmlFile.AutoSize = true;
      this.lblXmlFile.Location = new System.Drawing.Point(0, 57);
      this.lblXmlFile.Name = "lblXmlFile";
      this.localizer.SetPropertyName(this.lblXmlFile, "");
      this.localizer.SetResourceName(this.lblXmlFile, "XmlFile");
      this.lblXmlFile.Size = new System.Drawing.Size(55, 13);
      this.lblXmlFile.TabIndex = 5;
      // 
      // lblEmailsPerRun
      // 
      this.lblEmailsPerRun.AutoSize = true;
      this.lblEmailsPerRun.Location = new System.Drawing.Point(0, 83);
      this.lblEmailsPerRun.Name = "lblEmailsPerRun";
      this.localizer.SetPropertyName(this.lblEmailsPerRun, "");
      this.localizer.SetResourceName(this.lblEmailsPerRun, "EmailsPerRun");
      this.lblEmailsPerRun.Size = new System.Drawing.Size(87, 13);
      this.lblEmailsPerRun.TabIndex = 7;
      // 
      // udEmailsPerRun
      // 
      this.udEmailsPerRun.Increment = new decimal(new int[] {
            500,
            0,
            0,
            0});
      this.udEmailsPerRun.Location = new System.Drawing.Point(90, 81);
      this.udEmailsPerRun.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.udEmailsPerRun.Name = "udEmailsPerRun";
      this.localizer.SetPropertyName(this.udEmailsPerRun, "");
      this.localizer.SetResourceName(this.udEmailsPerRun, "");
      this.udEmailsPerRun.Size = new System.Drawing.Size(68, 21);
      this.udEmailsPerRun.TabIndex = 8;
      this.udEmailsPerRun.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
      // 
      // memSentFolders
      // 
      this.memSentFolders.AcceptsReturn = true;
      this.memSentFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.memSentFolders.Location = new System.Drawing.Point(90, 133);
      this.memSentFolders.Multiline = true;
      this.memSentFolders.Name = "memSentFolders";
      this.localizer.SetPropertyName(this.memSentFolders, "");
      this.localizer.SetResourceName(this.memSentFolders, "");
      this.memSentFolders.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.memSentFolders.Size = new System.Drawing.Size(276, 86);
      this.memSentFolders.TabIndex = 10;
      // 
      // lblSentItemFolders
      // 
      this.lblSentItemFolders.AutoSize = true;
      this.lblSentItemFolders.Location = new System.Drawing.Point(0, 109);
      this.lblSentItemFolders.Name = "lblSentItemFolders";
      this.localizer.SetPropertyName(this.lblSentItemFolders, "");
      this.localizer.SetResourceName(this.lblSentItemFolders, "SentItemFolders");
      this.lblSentItemFolders.Size = new System.Drawing.Size(102, 13);
      this.lblSentItemFolders.TabIndex = 9;
      // 
      // udTimeout
      // 
      this.udTimeout.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
      this.udTimeout.Location = new System.Drawing.Point(90, 27);
      this.udTimeout.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
      this.udTimeout.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            0});
      this.udTimeout.Name = "udTimeout";
      this.localizer.SetPropertyName(this.udTimeout, "");
      this.localizer.SetResourceName(this.udTimeout, "");
      this.udTimeout.Size = new System.Drawing.Size(68, 21);
      this.udTimeout.TabIndex = 3;
      this.udTimeout.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
      // 
      // lblTimeout
      // 
      this.lblTimeout.AutoSize = true;
      this.lblTimeout.Location = new System.Drawing.Point(0, 29);
      this.lblTimeout.Name = "lblTimeout";
      this.localizer.SetPropertyName(this.lblTimeout, "");
      this.localizer.SetResourceName(this.lblTimeout, "Timeout");
      this.lblTimeout.Size = new System.Drawing.Size(61, 13);
      this.lblTimeout.TabIndex = 2;
      // 
      // lblseconds
      // 
      this.lblseconds.AutoSize = true;
      this.lblseconds.Location = new System.Drawing.Point(164, 29);
      this.lblseconds.Name = "lblseconds";
      this.localizer.SetPropertyName(this.lblseconds, "");
      this.localizer.SetResourceName(this.lblseconds, "Seconds");
      this.lblseconds.Size = new System.Drawing.Size(63, 13);
      this.lblseconds.TabIndex = 4;
      // 
      // DatevEMAImportProfileEditor
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.Controls.Add(this.lblseconds);
      this.Controls.Add(this.udTimeout);
      this.Controls.Add(this.lblTimeout);
      this.Controls.Add(this.lblSentItemFolders);
      this.Controls.Add(this.memSentFolders);
      this.Controls.Add(this.udEmailsPerRun);
      this.Controls.Add(this.lblEmailsPerRun);
      this.Controls.Add(this.edtXmlFile);
      this.Controls.Add(this.lblXmlFile);
      this.Controls.Add(this.edtServername);
      this.Controls.Add(this.lblHost);
      this.Name = "DatevEMAImportProfileEditor";
      this.localizer.SetPropertyName(this, "");
      this.localizer.SetResourceName(this, "");
      this.Size = new System.Drawing.Size(380, 240);
      ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.udEmailsPerRun)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.udTimeout)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

  }
}
