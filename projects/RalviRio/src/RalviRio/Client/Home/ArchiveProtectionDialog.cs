/*
 * Modal wizard that hosts the archive-protection pages in a WizardPanel and drives them through
 * IArchiveProtectionWizard. The mode chosen by the static entry points decides the pages: a new
 * password gets a set-password page followed by a recovery-key page, while a change gets the
 * single change-password page. Pages write OldPassword, NewPassword and PasswordRemoved onto the
 * dialog and call SetTitle and PropertiesChanged back. Next asks the current page to process
 * itself before moving on or finishing, and UpdateUI recomputes the buttons after each step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

/// <summary>
/// Dialog to set, change or remove the password for protected archives
/// </summary>
[HelpTopic( "tech_passwordprotection" )]
public class ArchiveProtectionDialog : MSForm, IArchiveProtectionWizard
{
    public enum ArchiveProtectionWizardMode
    {
        NewPassword,
        ChangePassword
    }

    public ArchiveProtectionWizardMode Mode
    {
        get { return mode; }
    }

    public string? OldPassword { get; set; }

    public string? NewPassword { get; set; }

    public bool PasswordRemoved { get; set; }

    public static bool SetPassword( IWin32Window? owner )
    {

        using var wizard = new ArchiveProtectionDialog( ArchiveProtectionWizardMode.NewPassword );

        wizard.UpdateUI();
        return wizard.ShowDialog( owner ) == DialogResult.OK;
    }

    /// <summary>
    /// Returns true only when the wizard finished with NewPassword left null, which the change page
    /// does only when protection was removed; a plain change or a cancel yields false.
    /// </summary>
    public static bool ChangePassword( IWin32Window? owner )
    {
        using var wizard = new ArchiveProtectionDialog( ArchiveProtectionWizardMode.ChangePassword );

        wizard.UpdateUI();
        if( wizard.ShowDialog( owner ) == DialogResult.OK )
        {
            return ( (IArchiveProtectionWizard)wizard ).NewPassword == null;
        }

        return false;
    }

    /// <summary>
    /// Only builds and localizes the controls; no pages are added and mode keeps its default,
    /// NewPassword.
    /// </summary>
    public ArchiveProtectionDialog()
    {
        InitializeComponent();

        localizer.Execute( GetType().Assembly );
    }

    private ArchiveProtectionDialog( ArchiveProtectionWizardMode mode )
    {
        InitializeComponent();

        localizer.Execute( GetType().Assembly );

        // Under the UI self-test the dialog stays bare: no pages, no size change, and mode left at
        // its default.
        if( UiSelfTest.__UISelfTestContext )
        {
            return;
        }

        this.mode = mode;

        Size preferredSize;
        switch( this.mode )
        {
            case ArchiveProtectionWizardMode.NewPassword:
                preferredSize = InitializeForNewPassword();
                break;
            case ArchiveProtectionWizardMode.ChangePassword:
                preferredSize = InitializeForChangePassword();
                break;
            default:
                throw new InvalidOperationException( "Unknown wizard mode" );
        }

        PasswordRemoved = false;

        // The form grows by whatever the pages need beyond the panel's current size; for example,
        // a panel 337 wide with pages wanting 360 widens the form by 23, and the fully anchored
        // panel stretches with it. It never shrinks.
        if( wizard.Width < preferredSize.Width )
        {
            Width += preferredSize.Width - wizard.Width;
        }

        if( wizard.Height < preferredSize.Height )
        {
            Height += preferredSize.Height - wizard.Height;
        }

        // The panel is advanced once, and the page it then shows gets OnPageShow so the title
        // label is filled before the first UpdateUI.
        wizard.GoNext();

        ( wizard.CurrentPage as IArchiveProtectionWizardPage )?.OnPageShow();

        UpdateUI();
    }

    private Size InitializeForNewPassword()
    {
        Text = StringResources.WizardTitleNewPassword;

        return wizard.SetPages(
            new ArchiveProtectionSetPasswordControl( this ),
            new ArchiveProtectionRecoveryKeyControl( this ) );
    }

    private Size InitializeForChangePassword()
    {
        Text = StringResources.WizardTitleChangePassword;

        return wizard.SetPages( new ArchiveProtectionChangePasswordControl( this ) );
    }

    private void btnNext_Click( object sender, EventArgs e )
    {
        try
        {
            // Nothing happens unless the current page is a wizard page and its ProcessPage accepts
            // the input; an exception thrown there leaves the page in place.
            if( wizard.CurrentPage is IArchiveProtectionWizardPage currentPage
                && currentPage.ProcessPage() )
            {
                if( wizard.IsLastPage )
                {
                    string title = "";
                    switch( Mode )
                    {
                        case ArchiveProtectionWizardMode.NewPassword:
                            title = StringResources.FinishMessageNewPassword;
                            break;
                        case ArchiveProtectionWizardMode.ChangePassword:
                            title = PasswordRemoved ? StringResources.FinishMessageRemovePassword : StringResources.FinishMessageChangePassword;
                            break;
                    }
                    MessageDisplay.Information( this, title );
                    // Setting DialogResult closes the modal dialog, so ShowDialog in SetPassword
                    // or ChangePassword returns OK.
                    DialogResult = DialogResult.OK;
                }
                else
                {
                    wizard.GoNext();

                    if( wizard.CurrentPage != null )
                    {
                        ImageListFactory.Focus( wizard.CurrentPage );
                    }

                    if( wizard.CurrentPage is IArchiveProtectionWizardPage nextPage )
                    {
                        nextPage.OnPageShow();
                    }
                }
            }
        }
        finally
        {
            // Runs even when ProcessPage throws, so the buttons reflect the page state before the
            // exception propagates.
            UpdateUI();
        }
    }

    private void btnBack_Click( object sender, EventArgs e )
    {
        wizard.GoBack();

        ( wizard.CurrentPage as IArchiveProtectionWizardPage )?.OnPageShow();

        UpdateUI();
    }

    private void btnHelp_Click( object sender, EventArgs e )
    {
        HelpService.ProcessHelpRequest( this );
    }

    private void UpdateUI()
    {
        var currentPage = wizard.CurrentPage as IArchiveProtectionWizardPage;
        // With no wizard page shown, Next stays enabled; otherwise the page's CanGoNext decides.
        btnNext.Enabled = currentPage == null || currentPage.CanGoNext;
        btnNext.Text = wizard.IsLastPage ? StringResources.FinishButtonText : StringResources.NextButtonText;

        btnBack.Enabled = wizard.IsBackVisible;
    }

    public void SetTitle( string title )
    {
        lblTitle.Text = title;
    }

    public void PropertiesChanged()
    {
        UpdateUI();
    }

    protected override void Dispose( bool disposing )
    {
        if( disposing && components != null )
        {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        btnBack = new MSButton();
        picture = new PictureBox();
        lblTitle = new MSLabel();
        localizer = new ResourceLocalizer( components );
        btnHelp = new MSButton();
        btnCancel = new MSButton();
        wizard = new WizardPanel();
        btnNext = new MSButton();
        ((System.ComponentModel.ISupportInitialize)picture).BeginInit();
        ((System.ComponentModel.ISupportInitialize)localizer).BeginInit();
        SuspendLayout();
        // 
        // btnBack
        // 
        btnBack.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnBack.Location = new Point( 170, 202 );
        localizer.SetPropertyName( btnBack, "" );
        localizer.SetResourceName( btnBack, "Back" );
        btnBack.Name = "btnBack";
        btnBack.Size = new Size( 80, 23 );
        btnBack.TabIndex = 4;
        btnBack.Click += btnBack_Click;
        // 
        // picture
        // 
        picture.Image = RalviRio.Resources.Icons.Lock48;
        picture.Location = new Point( 13, 13 );
        localizer.SetPropertyName( picture, "" );
        localizer.SetResourceName( picture, "" );
        picture.Name = "picture";
        picture.Size = new Size( 48, 48 );
        picture.SizeMode = PictureBoxSizeMode.Zoom;
        picture.TabIndex = 13;
        picture.TabStop = false;
        // 
        // lblTitle
        // 
        lblTitle.AutoSize = true;
        lblTitle.Font = new Font( "Tahoma", 13F, FontStyle.Bold );
        lblTitle.Location = new Point( 81, 18 );
        localizer.SetPropertyName( lblTitle, "" );
        localizer.SetResourceName( lblTitle, "" );
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size( 65, 22 );
        lblTitle.TabIndex = 14;
        lblTitle.Text = "[Title]";
        // 
        // localizer
        // 
        localizer.ResourcePrefix = "ArchiveProtectionDialog_";
        localizer.ResourceSource = "RalviRio.Client.Home.UI";
        // 
        // btnHelp
        // 
        btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnHelp.Location = new Point( 342, 202 );
        localizer.SetPropertyName( btnHelp, "" );
        localizer.SetResourceName( btnHelp, "Help" );
        btnHelp.Name = "btnHelp";
        btnHelp.Size = new Size( 80, 23 );
        btnHelp.TabIndex = 2;
        btnHelp.Click += btnHelp_Click;
        // 
        // btnCancel
        // 
        btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point( 85, 202 );
        localizer.SetPropertyName( btnCancel, "" );
        localizer.SetResourceName( btnCancel, "Cancel" );
        btnCancel.Name = "btnCancel";
        btnCancel.Size = new Size( 80, 23 );
        btnCancel.TabIndex = 3;
        // 
        // wizard
        // 
        wizard.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        wizard.Location = new Point( 85, 62 );
        localizer.SetPropertyName( wizard, "" );
        localizer.SetResourceName( wizard, "" );
        wizard.Name = "wizard";
        wizard.Size = new Size( 337, 126 );
        wizard.TabIndex = 0;
        // 
        // btnNext
        // 
        btnNext.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        btnNext.Location = new Point( 256, 202 );
        localizer.SetPropertyName( btnNext, "" );
        localizer.SetResourceName( btnNext, "Next" );
        btnNext.Name = "btnNext";
        btnNext.Size = new Size( 80, 23 );
        btnNext.TabIndex = 1;
        btnNext.Click += btnNext_Click;
        // 
        // ArchiveProtectionDialog
        // 
        AcceptButton = btnNext;
        AutoScaleDimensions = new SizeF( 96F, 96F );
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Control;
        CancelButton = btnCancel;
        ClientSize = new Size( 437, 238 );
        Controls.Add( btnNext );
        Controls.Add( wizard );
        Controls.Add( btnCancel );
        Controls.Add( btnHelp );
        Controls.Add( lblTitle );
        Controls.Add( picture );
        Controls.Add( btnBack );
        FormBorderStyle = FormBorderStyle.FixedDialog;
        KeyPreview = true;
        localizer.SetPropertyName( this, "" );
        localizer.SetResourceName( this, "" );
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ArchiveProtectionDialog";
        Padding = new Padding( 10 );
        ShowIcon = false;
        ShowInTaskbar = false;
        SizeGripStyle = SizeGripStyle.Hide;
        StartPosition = FormStartPosition.CenterParent;
        Text = "[DialogTitle]";
        ((System.ComponentModel.ISupportInitialize)picture).EndInit();
        ((System.ComponentModel.ISupportInitialize)localizer).EndInit();
        ResumeLayout( false );
        PerformLayout();
    }

    /// <summary>
    /// Set once by the private constructor; Mode and the finish message read it.
    /// </summary>
    private ArchiveProtectionWizardMode mode;
    private System.ComponentModel.IContainer components;
    private MSButton btnBack;
    private PictureBox picture;
    private MSLabel lblTitle;
    private ResourceLocalizer localizer;
    private MSButton btnHelp;
    private MSButton btnCancel;
    private WizardPanel wizard;
    private MSButton btnNext;
}
