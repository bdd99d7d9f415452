/*
 * A fixed-size, always-on-top dialog that shows a message and icon and returns DialogResult.OK
 * from the accept button or DialogResult.Cancel from the reject button, with Enter and Escape
 * bound to them. The caller sets certificate before the view button can be used. That button
 * writes the certificate's raw bytes to a temporary file and opens it with the Windows cryptext
 * shell extension through rundll32. HideViewButton lets a caller remove that option.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace CertificateViewer
{
    public class CertificateViewerForm : Form
    {
        /// <summary>
        /// Read only when the view button is clicked. A null value makes GetRawCertData throw, and
        /// the click handler shows that error in a message box.
        /// </summary>
        internal X509Certificate certificate;

        private IContainer components;

        private PictureBox iconPictureBox;

        private Label messageLabel;

        private Button viewCertificateButton;

        private Button acceptButton;

        private Button rejectButton;

        public CertificateViewerForm()
        {
            InitializeComponent();
        }

        public void HideViewButton()
        {
            viewCertificateButton.Visible = false;
        }

        private void viewCertificateButton_Click(object sender, EventArgs e)
        {
            try
            {
                OpenCertificate(certificate);
            }
            catch (Exception ex)
            {
                // The button caption, with any colons removed, is used as the error box title.
                MessageBox.Show(ex.Message,
                    viewCertificateButton.Text.Replace(":", ""),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
        }

        private static void OpenCertificate(X509Certificate certificate)
        {
            // GetTempFileName creates an empty, uniquely named file. The finally block deletes it
            // whether writing, starting the viewer or waiting fails or succeeds.
            string tempFile = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(tempFile,
                    certificate.GetRawCertData());
                ProcessStartInfo startInfo = new ProcessStartInfo("rundll32.exe",
                    "cryptext.dll,CryptExtOpenCER " + tempFile);
                using (Process process = Process.Start(startInfo))
                {
                    // Waiting keeps the temporary file on disk until the viewer process exits, so
                    // the viewer can still read it.
                    process.WaitForExit();
                }
            }
            finally
            {
                File.Delete(tempFile);
            }
        }

        /// <summary>
        ///     使用中のすべてのリソースをクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        ///     デザイナ サポートに必要なメソッドです。このメソッドの内容を
        ///     コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof (CertificateViewerForm));
            iconPictureBox = new PictureBox();
            messageLabel = new Label();
            viewCertificateButton = new Button();
            acceptButton = new Button();
            rejectButton = new Button();
            ((ISupportInitialize) (iconPictureBox)).BeginInit();
            SuspendLayout();
            // 
            // iconPictureBox
            // 
            iconPictureBox.Image = (Image) resources.GetObject("xd33e8729d80e99f9.Image");
            iconPictureBox.Location = new Point(12, 12);
            iconPictureBox.Name = "xd33e8729d80e99f9";
            iconPictureBox.Size = new Size(32, 32);
            iconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            iconPictureBox.TabIndex = 0;
            iconPictureBox.TabStop = false;
            // 
            // messageLabel
            // 
            messageLabel.Font = new Font("msgothic",
                8.25F,
                FontStyle.Regular,
                GraphicsUnit.Point,
                ((Byte) (0)));
            messageLabel.Location = new Point(59, 12);
            messageLabel.Name = "xf5622c25220a6c23";
            messageLabel.Size = new Size(323, 143);
            messageLabel.TabIndex = 1;
            messageLabel.Text = resources.GetString("xf5622c25220a6c23.Text");
            // 
            // viewCertificateButton
            // 
            viewCertificateButton.Location = new Point(62, 158);
            viewCertificateButton.Name = "xda4d0a0214d8fb50";
            viewCertificateButton.Size = new Size(108, 23);
            viewCertificateButton.TabIndex = 2;
            viewCertificateButton.Text = "Windows の証明書インポート ウイザード(&I)";
            viewCertificateButton.UseVisualStyleBackColor = true;
            viewCertificateButton.Click += viewCertificateButton_Click;
            // 
            // acceptButton
            // 
            acceptButton.DialogResult = DialogResult.OK;
            acceptButton.Location = new Point(226, 158);
            acceptButton.Name = "x001d6f009d73b306";
            acceptButton.Size = new Size(75, 23);
            acceptButton.TabIndex = 0;
            acceptButton.Text = "承認 (&A)";
            acceptButton.UseVisualStyleBackColor = true;
            // 
            // rejectButton
            // 
            rejectButton.DialogResult = DialogResult.Cancel;
            rejectButton.Location = new Point(307, 158);
            rejectButton.Name = "x755bce13ce1c1440";
            rejectButton.Size = new Size(75, 23);
            rejectButton.TabIndex = 1;
            rejectButton.Text = "不承認 (&D)";
            rejectButton.UseVisualStyleBackColor = true;
            // 
            // CertificateViewerForm
            // 
            AcceptButton = acceptButton;
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            CancelButton = rejectButton;
            ClientSize = new Size(394, 193);
            Controls.Add(rejectButton);
            Controls.Add(acceptButton);
            Controls.Add(viewCertificateButton);
            Controls.Add(messageLabel);
            Controls.Add(iconPictureBox);
            Font = new Font("msgothic", 8.25F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "xdc9ad443919c580f";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "RalviRio Home への接続 - 確認";
            TopMost = true;
            ((ISupportInitialize) (iconPictureBox)).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
