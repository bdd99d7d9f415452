using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.CredentialManager
{
    partial class CredentialManagerDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private ResourceLocalizer localizer;

        private MSButton btnDelete;

        private MSButton btnCreate;

        private MSButton btnEdit;

        private MSButton btnClose;

        private SimpleDataGrid grid;

        private MSButton btnApply;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            localizer = new ResourceLocalizer(components);
            btnDelete = new MSButton();
            btnCreate = new MSButton();
            btnEdit = new MSButton();
            btnClose = new MSButton();
            grid = new SimpleDataGrid();
            btnApply = new MSButton();
            ((ISupportInitialize)localizer).BeginInit();
            ((ISupportInitialize)grid).BeginInit();
            SuspendLayout();
            // 
            // localizer
            // 
            localizer.ResourcePrefix = "CredMDialog_";
            localizer.ResourceSource = "RalviRio.Client.CredentialManager.UI";
            // 
            // btnDelete
            // 
            btnDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnDelete.BackColor = SystemColors.Control;
            btnDelete.Location = new Point(205, 246);
            btnDelete.Name = "btnDelete";
            localizer.SetPropertyName(btnDelete, "");
            localizer.SetResourceName(btnDelete, "Delete");
            btnDelete.Size = new Size(80, 23);
            btnDelete.TabIndex = 3;
            btnDelete.UseVisualStyleBackColor = true;
            btnDelete.Click += btnDelete_Click;
            // 
            // btnCreate
            // 
            btnCreate.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnCreate.BackColor = SystemColors.Control;
            btnCreate.Location = new Point(12, 246);
            btnCreate.Name = "btnCreate";
            localizer.SetPropertyName(btnCreate, "");
            localizer.SetResourceName(btnCreate, "Create");
            btnCreate.Size = new Size(80, 23);
            btnCreate.TabIndex = 1;
            btnCreate.UseVisualStyleBackColor = true;
            btnCreate.Click += btnCreate_Click;
            // 
            // btnEdit
            // 
            btnEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnEdit.BackColor = SystemColors.Control;
            btnEdit.Location = new Point(98, 246);
            btnEdit.Name = "btnEdit";
            localizer.SetPropertyName(btnEdit, "");
            localizer.SetResourceName(btnEdit, "Edit");
            btnEdit.Size = new Size(101, 23);
            btnEdit.TabIndex = 2;
            btnEdit.UseVisualStyleBackColor = true;
            btnEdit.Click += btnEdit_Click;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.BackColor = SystemColors.Control;
            btnClose.Location = new Point(444, 246);
            btnClose.Name = "btnClose";
            localizer.SetPropertyName(btnClose, "");
            localizer.SetResourceName(btnClose, "Close");
            btnClose.Size = new Size(90, 23);
            btnClose.TabIndex = 4;
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // grid
            // 
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            grid.ColumnAutoSize = false;
            grid.ColumnsClickable = true;
            grid.ColumnTextAligns = "L;L";
            grid.ColumnWidths = "300;130";
            grid.Location = new Point(13, 13);
            grid.Name = "grid";
            localizer.SetPropertyName(grid, "");
            localizer.SetResourceName(grid, "Grid");
            grid.Size = new Size(520, 221);
            grid.SmallImageList = null;
            grid.StateImageList = null;
            grid.TabIndex = 0;
            grid.ColumnClick += grid_ColumnClick;
            grid.ItemActivate += grid_ItemActivate;
            grid.SelectedKeyChanged += grid_ItemActivate;
            // 
            // btnApply
            // 
            btnApply.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnApply.BackColor = SystemColors.Control;
            btnApply.Location = new Point(348, 246);
            btnApply.Name = "btnApply";
            localizer.SetPropertyName(btnApply, "");
            localizer.SetResourceName(btnApply, "Apply");
            btnApply.Size = new Size(90, 23);
            btnApply.TabIndex = 5;
            btnApply.UseVisualStyleBackColor = true;
            btnApply.Click += btn_ApplyClick;
            // 
            // CredentialManagerDialog
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(546, 281);
            Controls.Add(btnApply);
            Controls.Add(grid);
            Controls.Add(btnClose);
            Controls.Add(btnDelete);
            Controls.Add(btnCreate);
            Controls.Add(btnEdit);
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(520, 320);
            Name = "CredentialManagerDialog";
            Padding = new Padding(10);
            localizer.SetPropertyName(this, "");
            localizer.SetResourceName(this, "DialogTitle");
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Shown += CredentialManagerDialog_Shown;
            ((ISupportInitialize)localizer).EndInit();
            ((ISupportInitialize)grid).EndInit();
            ResumeLayout(false);
        }

        #endregion
    }
}
