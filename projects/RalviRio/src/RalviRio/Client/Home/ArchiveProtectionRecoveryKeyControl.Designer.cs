using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Home;

partial class ArchiveProtectionRecoveryKeyControl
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
        localizer = new ResourceLocalizer( components );
        btnSaveRecoveryKey = new MSButton();
        btnPrintRecoveryKey = new MSButton();
        lblMessage = new MSLabel();
        pbxSaveRecoveryKey = new PictureBox();
        pbxPrintRecoveryKey = new PictureBox();
        ((System.ComponentModel.ISupportInitialize)localizer).BeginInit();
        ((System.ComponentModel.ISupportInitialize)pbxSaveRecoveryKey).BeginInit();
        ((System.ComponentModel.ISupportInitialize)pbxPrintRecoveryKey).BeginInit();
        SuspendLayout();
        // 
        // localizer
        // 
        localizer.ResourcePrefix = "RecoveryKeyControl_";
        localizer.ResourceSource = "RalviRio.Client.Home.UI";
        // 
        // btnSaveRecoveryKey
        // 
        btnSaveRecoveryKey.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnSaveRecoveryKey.Location = new Point( 66, 101 );
        localizer.SetPropertyName( btnSaveRecoveryKey, "" );
        localizer.SetResourceName( btnSaveRecoveryKey, "SaveRecoveryKey" );
        btnSaveRecoveryKey.Name = "btnSaveRecoveryKey";
        btnSaveRecoveryKey.Size = new Size( 210, 23 );
        btnSaveRecoveryKey.TabIndex = 1;
        btnSaveRecoveryKey.UseVisualStyleBackColor = true;
        btnSaveRecoveryKey.Click += btnSaveRecoveryKey_Click;
        // 
        // btnPrintRecoveryKey
        // 
        btnPrintRecoveryKey.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        btnPrintRecoveryKey.Location = new Point( 66, 130 );
        localizer.SetPropertyName( btnPrintRecoveryKey, "" );
        localizer.SetResourceName( btnPrintRecoveryKey, "PrintRecoveryKey" );
        btnPrintRecoveryKey.Name = "btnPrintRecoveryKey";
        btnPrintRecoveryKey.Size = new Size( 210, 23 );
        btnPrintRecoveryKey.TabIndex = 2;
        btnPrintRecoveryKey.UseVisualStyleBackColor = true;
        btnPrintRecoveryKey.Click += btnPrintRecoveryKey_Click;
        // 
        // lblMessage
        // 
        lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        lblMessage.Location = new Point( 0, 0 );
        localizer.SetPropertyName( lblMessage, "" );
        localizer.SetResourceName( lblMessage, "Message" );
        lblMessage.Name = "lblMessage";
        lblMessage.Size = new Size( 342, 98 );
        lblMessage.TabIndex = 3;
        // 
        // pbxSaveRecoveryKey
        // 
        pbxSaveRecoveryKey.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        pbxSaveRecoveryKey.Image = RalviRio.Resources.Icons.Cross16;
        pbxSaveRecoveryKey.Location = new Point( 282, 104 );
        localizer.SetPropertyName( pbxSaveRecoveryKey, "" );
        localizer.SetResourceName( pbxSaveRecoveryKey, "" );
        pbxSaveRecoveryKey.Name = "pbxSaveRecoveryKey";
        pbxSaveRecoveryKey.Size = new Size( 16, 16 );
        pbxSaveRecoveryKey.SizeMode = PictureBoxSizeMode.AutoSize;
        pbxSaveRecoveryKey.TabIndex = 4;
        pbxSaveRecoveryKey.TabStop = false;
        // 
        // pbxPrintRecoveryKey
        // 
        pbxPrintRecoveryKey.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        pbxPrintRecoveryKey.Image = RalviRio.Resources.Icons.Cross16;
        pbxPrintRecoveryKey.Location = new Point( 282, 133 );
        localizer.SetPropertyName( pbxPrintRecoveryKey, "" );
        localizer.SetResourceName( pbxPrintRecoveryKey, "" );
        pbxPrintRecoveryKey.Name = "pbxPrintRecoveryKey";
        pbxPrintRecoveryKey.Size = new Size( 16, 16 );
        pbxPrintRecoveryKey.SizeMode = PictureBoxSizeMode.AutoSize;
        pbxPrintRecoveryKey.TabIndex = 5;
        pbxPrintRecoveryKey.TabStop = false;
        // 
        // ArchiveProtectionRecoveryKeyControl
        // 
        AutoScaleDimensions = new SizeF( 96F, 96F );
        AutoScaleMode = AutoScaleMode.Dpi;
        Controls.Add( pbxPrintRecoveryKey );
        Controls.Add( pbxSaveRecoveryKey );
        Controls.Add( lblMessage );
        Controls.Add( btnPrintRecoveryKey );
        Controls.Add( btnSaveRecoveryKey );
        Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
        localizer.SetPropertyName( this, "" );
        localizer.SetResourceName( this, "" );
        Name = "ArchiveProtectionRecoveryKeyControl";
        Size = new Size( 340, 157 );
        ((System.ComponentModel.ISupportInitialize)localizer).EndInit();
        ((System.ComponentModel.ISupportInitialize)pbxSaveRecoveryKey).EndInit();
        ((System.ComponentModel.ISupportInitialize)pbxPrintRecoveryKey).EndInit();
        ResumeLayout( false );
        PerformLayout();
    }

    #endregion

    private ResourceLocalizer localizer;
    private MSButton btnSaveRecoveryKey;
    private MSButton btnPrintRecoveryKey;
    private MSLabel lblMessage;
    private PictureBox pbxSaveRecoveryKey;
    private PictureBox pbxPrintRecoveryKey;
}
