namespace RalviRio.Client.AdminTools
{
	partial class IndexOptionsToolDialog
	{
		private System.ComponentModel.IContainer components = null;

		private RalviRio.Controls.MSButton btnCancel;
		private RalviRio.Controls.MSTextBox edtAttachments;
		private FormLocalizer localizer;
		private RalviRio.Controls.MSLabel lblAttachmentsDesc;
		private RalviRio.Controls.MSButton btnOK;
		private RalviRio.Controls.MSButton btnHelp;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterPlain;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterPDF;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterOffice97;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterOffice07;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterOpenDoc;
		private RalviRio.Controls.MSLabel msLabel2;
		private RalviRio.Controls.GroupLabel lblSpacer;
		private RalviRio.Client.AdminTools.IndexOptions.FilterSelector filterXml;
		private RalviRio.Controls.MSCheckBox chkIndexAttachmentsOfPdf;
		private RalviRio.Controls.MessageBoxControl msgWarningEInvoice;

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
			this.btnCancel = new RalviRio.Controls.MSButton();
			this.edtAttachments = new RalviRio.Controls.MSTextBox();
			this.lblAttachmentsDesc = new RalviRio.Controls.MSLabel();
			this.btnOK = new RalviRio.Controls.MSButton();
			this.localizer = new FormLocalizer(this.components);
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.msLabel2 = new RalviRio.Controls.MSLabel();
			this.lblSpacer = new RalviRio.Controls.GroupLabel();
			this.chkIndexAttachmentsOfPdf = new RalviRio.Controls.MSCheckBox();
			this.msgWarningEInvoice = new RalviRio.Controls.MessageBoxControl();
			this.filterXml = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			this.filterOpenDoc = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			this.filterOffice07 = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			this.filterOffice97 = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			this.filterPDF = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			this.filterPlain = new RalviRio.Client.AdminTools.IndexOptions.FilterSelector();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			//
			// btnCancel
			//
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(213, 527);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 3;
			//
			// edtAttachments
			//
			this.edtAttachments.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.edtAttachments.Location = new System.Drawing.Point(16, 492);
			this.edtAttachments.Name = "edtAttachments";
			this.localizer.SetPropertyName(this.edtAttachments, "");
			this.localizer.SetResourceName(this.edtAttachments, "");
			this.edtAttachments.Size = new System.Drawing.Size(362, 21);
			this.edtAttachments.TabIndex = 1;
			//
			// lblAttachmentsDesc
			//
			this.lblAttachmentsDesc.Location = new System.Drawing.Point(13, 14);
			this.lblAttachmentsDesc.Name = "lblAttachmentsDesc";
			this.localizer.SetPropertyName(this.lblAttachmentsDesc, "");
			this.localizer.SetResourceName(this.lblAttachmentsDesc, "AttachmentsDesc");
			this.lblAttachmentsDesc.Size = new System.Drawing.Size(366, 44);
			this.lblAttachmentsDesc.TabIndex = 0;
			//
			// btnOK
			//
			this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnOK.Location = new System.Drawing.Point(127, 527);
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName(this.btnOK, "");
			this.localizer.SetResourceName(this.btnOK, "OK");
			this.btnOK.Size = new System.Drawing.Size(80, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			//
			// localizer
			//
			this.localizer.ResourcePrefix = "IndexOptionsToolDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			//
			// btnHelp
			//
			this.btnHelp.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnHelp.Location = new System.Drawing.Point(299, 527);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 4;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			//
			// msLabel2
			//
			this.msLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.msLabel2.AutoSize = true;
			this.msLabel2.Location = new System.Drawing.Point(13, 465);
			this.msLabel2.Name = "msLabel2";
			this.localizer.SetPropertyName(this.msLabel2, "");
			this.localizer.SetResourceName(this.msLabel2, "OtherExtensionsHelp");
			this.msLabel2.Size = new System.Drawing.Size(124, 13);
			this.msLabel2.TabIndex = 16;
			//
			// lblSpacer
			//
			this.lblSpacer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblSpacer.Location = new System.Drawing.Point(13, 439);
			this.lblSpacer.Name = "lblSpacer";
			this.localizer.SetPropertyName(this.lblSpacer, "");
			this.localizer.SetResourceName(this.lblSpacer, "OtherExtensionsCaption");
			this.lblSpacer.Size = new System.Drawing.Size(365, 23);
			this.lblSpacer.TabIndex = 17;
			//
			// chkIndexAttachmentsOfPdf
			//
			this.chkIndexAttachmentsOfPdf.AutoSize = true;
			this.chkIndexAttachmentsOfPdf.Location = new System.Drawing.Point(37, 157);
			this.chkIndexAttachmentsOfPdf.Name = "chkIndexAttachmentsOfPdf";
			this.localizer.SetPropertyName(this.chkIndexAttachmentsOfPdf, "");
			this.localizer.SetResourceName(this.chkIndexAttachmentsOfPdf, "IndexPdfAttachments");
			this.chkIndexAttachmentsOfPdf.Size = new System.Drawing.Size(147, 17);
			this.chkIndexAttachmentsOfPdf.TabIndex = 18;
			this.chkIndexAttachmentsOfPdf.UseVisualStyleBackColor = true;
			this.chkIndexAttachmentsOfPdf.CheckedChanged += new System.EventHandler(this.chkIndexAttachmentsOfPdf_CheckedChanged);
			//
			// msgWarningEInvoice
			//
			this.msgWarningEInvoice.Location = new System.Drawing.Point(16, 376);
			this.msgWarningEInvoice.Name = "msgWarningEInvoice";
			this.localizer.SetPropertyName(this.msgWarningEInvoice, "");
			this.localizer.SetResourceName(this.msgWarningEInvoice, "IndexPdfAttachmentsHint");
			this.msgWarningEInvoice.Size = new System.Drawing.Size(362, 60);
			this.msgWarningEInvoice.TabIndex = 19;
			//
			// filterXml
			//
			this.filterXml.FileTypes = null;
			this.filterXml.FilterAvailable = false;
			this.filterXml.FilterInstallUrl = null;
			this.filterXml.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterXml.Location = new System.Drawing.Point(16, 331);
			this.filterXml.Name = "filterXml";
			this.localizer.SetPropertyName(this.filterXml, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterXml, "XmlFilterCaption;FileExtensions;FilterInstallCaption");
			this.filterXml.Size = new System.Drawing.Size(363, 44);
			this.filterXml.TabIndex = 14;
			this.filterXml.SelectedChanged += new System.EventHandler(this.filterXml_SelectedChanged);
			//
			// filterOpenDoc
			//
			this.filterOpenDoc.FileTypes = null;
			this.filterOpenDoc.FilterAvailable = false;
			this.filterOpenDoc.FilterInstallUrl = null;
			this.filterOpenDoc.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterOpenDoc.Location = new System.Drawing.Point(16, 281);
			this.filterOpenDoc.Name = "filterOpenDoc";
			this.localizer.SetPropertyName(this.filterOpenDoc, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterOpenDoc, "OpenDocFilterCaption;FileExtensions;FilterInstallCaption");
			this.filterOpenDoc.Size = new System.Drawing.Size(363, 44);
			this.filterOpenDoc.TabIndex = 13;
			//
			// filterOffice07
			//
			this.filterOffice07.FileTypes = null;
			this.filterOffice07.FilterAvailable = false;
			this.filterOffice07.FilterInstallUrl = null;
			this.filterOffice07.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterOffice07.Location = new System.Drawing.Point(16, 231);
			this.filterOffice07.Name = "filterOffice07";
			this.localizer.SetPropertyName(this.filterOffice07, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterOffice07, "Office07FilterCaption;FileExtensions;FilterInstallCaption");
			this.filterOffice07.Size = new System.Drawing.Size(363, 44);
			this.filterOffice07.TabIndex = 12;
			//
			// filterOffice97
			//
			this.filterOffice97.FileTypes = null;
			this.filterOffice97.FilterAvailable = false;
			this.filterOffice97.FilterInstallUrl = null;
			this.filterOffice97.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterOffice97.Location = new System.Drawing.Point(16, 181);
			this.filterOffice97.Name = "filterOffice97";
			this.localizer.SetPropertyName(this.filterOffice97, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterOffice97, "Office97FilterCaption;FileExtensions;FilterInstallCaption");
			this.filterOffice97.Size = new System.Drawing.Size(363, 44);
			this.filterOffice97.TabIndex = 11;
			//
			// filterPDF
			//
			this.filterPDF.FileTypes = null;
			this.filterPDF.FilterAvailable = false;
			this.filterPDF.FilterInstallUrl = null;
			this.filterPDF.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterPDF.Location = new System.Drawing.Point(16, 111);
			this.filterPDF.Name = "filterPDF";
			this.localizer.SetPropertyName(this.filterPDF, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterPDF, "PdfFilterCaption;FileExtensions;FilterInstallCaption");
			this.filterPDF.Size = new System.Drawing.Size(363, 44);
			this.filterPDF.TabIndex = 10;
			this.filterPDF.SelectedChanged += new System.EventHandler(this.filterPDF_SelectedChanged);
			//
			// filterPlain
			//
			this.filterPlain.FileTypes = null;
			this.filterPlain.FilterAvailable = false;
			this.filterPlain.FilterInstallUrl = null;
			this.filterPlain.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.filterPlain.Location = new System.Drawing.Point(16, 61);
			this.filterPlain.Name = "filterPlain";
			this.localizer.SetPropertyName(this.filterPlain, "FilterCaption;FilterDescription;FilterInstallCaption");
			this.localizer.SetResourceName(this.filterPlain, "PlainCaption;FileExtensions;FilterInstallCaption");
			this.filterPlain.Size = new System.Drawing.Size(363, 44);
			this.filterPlain.TabIndex = 9;
			//
			// IndexOptionsToolDialog
			//
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 563);
			this.Controls.Add(this.msgWarningEInvoice);
			this.Controls.Add(this.chkIndexAttachmentsOfPdf);
			this.Controls.Add(this.filterXml);
			this.Controls.Add(this.lblSpacer);
			this.Controls.Add(this.msLabel2);
			this.Controls.Add(this.filterOpenDoc);
			this.Controls.Add(this.filterOffice07);
			this.Controls.Add(this.filterOffice97);
			this.Controls.Add(this.filterPDF);
			this.Controls.Add(this.filterPlain);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lblAttachmentsDesc);
			this.Controls.Add(this.edtAttachments);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IndexOptionsToolDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "DialogTitle");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
