namespace RalviRio.Client.CreateAttachFilegroup
{
	partial class SelectFileGroupTypeControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblSelectStoreType = new global::RalviRio.Controls.MSLabel();
			this.lblPostgresStorageHelp = new global::RalviRio.Controls.MSLabel();
			this.rdbPostgresStorage = new global::RalviRio.Controls.MSRadioButton();
			this.lblSqlServerStorageHelp = new global::RalviRio.Controls.MSLabel();
			this.rdbSqlServerStorage = new global::RalviRio.Controls.MSRadioButton();
			this.msgAdvancedArchiveStoreWarning = new global::RalviRio.Controls.MessageBoxControl();
			this.lblStandardArchiveStoreHelp = new global::RalviRio.Controls.MSLabel();
			this.rdbInternalArchiveStore = new global::RalviRio.Controls.MSRadioButton();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "CAFGDialogPage1_";
			this.localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
			// 
			// lblSelectStoreType
			// 
			this.lblSelectStoreType.AutoSize = true;
			this.lblSelectStoreType.Location = new System.Drawing.Point(0, 0);
			this.lblSelectStoreType.Name = "lblSelectStoreType";
			this.localizer.SetPropertyName(this.lblSelectStoreType, "");
			this.localizer.SetResourceName(this.lblSelectStoreType, "SelectStoreType");
			this.lblSelectStoreType.Size = new System.Drawing.Size(102, 13);
			this.lblSelectStoreType.TabIndex = 7;
			// 
			// lblPostgresStorageHelp
			// 
			this.lblPostgresStorageHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblPostgresStorageHelp.Location = new System.Drawing.Point(40, 219);
			this.lblPostgresStorageHelp.Name = "lblPostgresStorageHelp";
			this.localizer.SetPropertyName(this.lblPostgresStorageHelp, "");
			this.localizer.SetResourceName(this.lblPostgresStorageHelp, "PostgresStorageHelp");
			this.lblPostgresStorageHelp.Size = new System.Drawing.Size(380, 48);
			this.lblPostgresStorageHelp.TabIndex = 5;
			// 
			// rdbPostgresStorage
			// 
			this.rdbPostgresStorage.AutoSize = true;
			this.rdbPostgresStorage.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rdbPostgresStorage.Location = new System.Drawing.Point(2, 199);
			this.rdbPostgresStorage.Name = "rdbPostgresStorage";
			this.localizer.SetPropertyName(this.rdbPostgresStorage, "");
			this.localizer.SetResourceName(this.rdbPostgresStorage, "PostgresStorage");
			this.rdbPostgresStorage.Size = new System.Drawing.Size(138, 17);
			this.rdbPostgresStorage.TabIndex = 4;
			this.rdbPostgresStorage.UseVisualStyleBackColor = true;
			this.rdbPostgresStorage.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
			// 
			// lblSqlServerStorageHelp
			// 
			this.lblSqlServerStorageHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSqlServerStorageHelp.Location = new System.Drawing.Point(40, 138);
			this.lblSqlServerStorageHelp.Name = "lblSqlServerStorageHelp";
			this.localizer.SetPropertyName(this.lblSqlServerStorageHelp, "");
			this.localizer.SetResourceName(this.lblSqlServerStorageHelp, "SqlServerStorageHelp");
			this.lblSqlServerStorageHelp.Size = new System.Drawing.Size(380, 47);
			this.lblSqlServerStorageHelp.TabIndex = 3;
			// 
			// rdbSqlServerStorage
			// 
			this.rdbSqlServerStorage.AutoSize = true;
			this.rdbSqlServerStorage.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rdbSqlServerStorage.Location = new System.Drawing.Point(2, 118);
			this.rdbSqlServerStorage.Name = "rdbSqlServerStorage";
			this.localizer.SetPropertyName(this.rdbSqlServerStorage, "");
			this.localizer.SetResourceName(this.rdbSqlServerStorage, "SqlServerStorage");
			this.rdbSqlServerStorage.Size = new System.Drawing.Size(143, 17);
			this.rdbSqlServerStorage.TabIndex = 2;
			this.rdbSqlServerStorage.UseVisualStyleBackColor = true;
			this.rdbSqlServerStorage.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
			// 
			// msgAdvancedArchiveStoreWarning
			// 
			this.msgAdvancedArchiveStoreWarning.Icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
			this.msgAdvancedArchiveStoreWarning.Location = new System.Drawing.Point(22, 273);
			this.msgAdvancedArchiveStoreWarning.Name = "msgAdvancedArchiveStoreWarning";
			this.localizer.SetPropertyName(this.msgAdvancedArchiveStoreWarning, "");
			this.localizer.SetResourceName(this.msgAdvancedArchiveStoreWarning, "AdvancedArchiveStoreWarning");
			this.msgAdvancedArchiveStoreWarning.Size = new System.Drawing.Size(415, 59);
			this.msgAdvancedArchiveStoreWarning.TabIndex = 6;
			// 
			// lblStandardArchiveStoreHelp
			// 
			this.lblStandardArchiveStoreHelp.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblStandardArchiveStoreHelp.Location = new System.Drawing.Point(40, 61);
			this.lblStandardArchiveStoreHelp.Name = "lblStandardArchiveStoreHelp";
			this.localizer.SetPropertyName(this.lblStandardArchiveStoreHelp, "");
			this.localizer.SetResourceName(this.lblStandardArchiveStoreHelp, "StandardArchiveStoreHelp");
			this.lblStandardArchiveStoreHelp.Size = new System.Drawing.Size(380, 48);
			this.lblStandardArchiveStoreHelp.TabIndex = 1;
			// 
			// rdbInternalArchiveStore
			// 
			this.rdbInternalArchiveStore.AutoSize = true;
			this.rdbInternalArchiveStore.Checked = true;
			this.rdbInternalArchiveStore.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rdbInternalArchiveStore.Location = new System.Drawing.Point(2, 41);
			this.rdbInternalArchiveStore.Name = "rdbInternalArchiveStore";
			this.localizer.SetPropertyName(this.rdbInternalArchiveStore, "");
			this.localizer.SetResourceName(this.rdbInternalArchiveStore, "StandardArchiveStore");
			this.rdbInternalArchiveStore.Size = new System.Drawing.Size(169, 17);
			this.rdbInternalArchiveStore.TabIndex = 0;
			this.rdbInternalArchiveStore.TabStop = true;
			this.rdbInternalArchiveStore.UseVisualStyleBackColor = true;
			this.rdbInternalArchiveStore.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
			// 
			// SelectFileGroupTypeControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.lblSelectStoreType);
			this.Controls.Add(this.lblPostgresStorageHelp);
			this.Controls.Add(this.rdbPostgresStorage);
			this.Controls.Add(this.lblSqlServerStorageHelp);
			this.Controls.Add(this.rdbSqlServerStorage);
			this.Controls.Add(this.msgAdvancedArchiveStoreWarning);
			this.Controls.Add(this.lblStandardArchiveStoreHelp);
			this.Controls.Add(this.rdbInternalArchiveStore);
			this.Name = "SelectFileGroupTypeControl";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(450, 347);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private global::RalviRio.Controls.MSRadioButton rdbInternalArchiveStore;
		private global::RalviRio.Controls.MSLabel lblStandardArchiveStoreHelp;
		private ResourceLocalizer localizer;
		private global::RalviRio.Controls.MessageBoxControl msgAdvancedArchiveStoreWarning;
		private global::RalviRio.Controls.MSLabel lblPostgresStorageHelp;
		private global::RalviRio.Controls.MSRadioButton rdbPostgresStorage;
		private global::RalviRio.Controls.MSLabel lblSqlServerStorageHelp;
		private global::RalviRio.Controls.MSRadioButton rdbSqlServerStorage;
		private global::RalviRio.Controls.MSLabel lblSelectStoreType;
	}
}
