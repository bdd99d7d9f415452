using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

partial class ArchiveProtectionChangePasswordControl
{
    /// <summary> 
    /// Erforderliche Designervariable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Verwendete Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose( bool disposing )
    {
        if( disposing && ( components != null ) )
        {
            components.Dispose();
        }
        base.Dispose( disposing );
    }

    #region Vom Komponenten-Designer generierter Code

    /// <summary> 
    /// Erforderliche Methode für die Designerunterstützung. 
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        edtOldPassword = new MSTextBox();
        lblOldPassword = new MSLabel();
        localizer = new ResourceLocalizer( components );
        newPasswordControl = new NewPasswordControl();
        lblDescription = new MSLabel();
        ((System.ComponentModel.ISupportInitialize)localizer).BeginInit();
        SuspendLayout();
        // 
        // edtOldPassword
        // 
        edtOldPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        edtOldPassword.Location = new Point( 149, 59 );
        localizer.SetPropertyName( edtOldPassword, "" );
        localizer.SetResourceName( edtOldPassword, "" );
        edtOldPassword.Name = "edtOldPassword";
        edtOldPassword.Size = new Size( 191, 21 );
        edtOldPassword.TabIndex = 1;
        edtOldPassword.UseSystemPasswordChar = true;
        edtOldPassword.TextChanged += edtOldPassword_TextChanged;
        // 
        // lblOldPassword
        // 
        lblOldPassword.AutoSize = true;
        lblOldPassword.Location = new Point( 0, 62 );
        localizer.SetPropertyName( lblOldPassword, "" );
        localizer.SetResourceName( lblOldPassword, "OldPassword" );
        lblOldPassword.Name = "lblOldPassword";
        lblOldPassword.Size = new Size( 85, 13 );
        lblOldPassword.TabIndex = 0;
        // 
        // localizer
        // 
        localizer.ResourcePrefix = "ChangePasswordControl_";
        localizer.ResourceSource = "RalviRio.Client.Home.UI";
        // 
        // newPasswordControl
        // 
        newPasswordControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        newPasswordControl.Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
        localizer.SetPropertyName( newPasswordControl, "" );
        localizer.SetResourceName( newPasswordControl, "" );
        newPasswordControl.Location = new Point( 0, 85 );
        newPasswordControl.Name = "newPasswordControl";
        newPasswordControl.Size = new Size( 340, 57 );
        newPasswordControl.TabIndex = 2;
        // 
        // lblDescription
        // 
        lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        lblDescription.Location = new Point( 0, 0 );
        localizer.SetPropertyName( lblDescription, "" );
        localizer.SetResourceName( lblDescription, "Description" );
        lblDescription.Name = "lblDescription";
        lblDescription.Size = new Size( 340, 56 );
        lblDescription.TabIndex = 3;
        // 
        // ArchiveProtectionChangePasswordControl
        // 
        AutoScaleDimensions = new SizeF( 96F, 96F );
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add( lblDescription );
        Controls.Add( lblOldPassword );
        Controls.Add( edtOldPassword );
        Controls.Add( newPasswordControl );
        Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
        localizer.SetPropertyName( this, "" );
        localizer.SetResourceName( this, "" );
        Name = "ArchiveProtectionChangePasswordControl";
        Size = new Size( 340, 157 );
        ((System.ComponentModel.ISupportInitialize)localizer).EndInit();
        ResumeLayout( false );
        PerformLayout();
    }

    #endregion

    private MSTextBox edtOldPassword;
    private MSLabel lblOldPassword;
    private ResourceLocalizer localizer;
    private NewPasswordControl newPasswordControl;
    private MSLabel lblDescription;
}
