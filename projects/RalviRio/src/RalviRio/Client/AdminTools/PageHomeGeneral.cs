/*
 * A tab page for the admin host that shows the store location, its total size, the state of the
 * search indexes, which attachment types get indexed, and the telemetry and update-check switches.
 * Initialize loads every value once through DoRefresh. The rebuild, attachment-options, compact
 * and verify actions run server work through progress dialogs and then call DoRefresh again, so
 * the labels always show the server state after the action. All data goes through
 * ClientContext.Current and its Intf, and OnLayout stacks the groups from top to bottom under the
 * current DPI.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("home_administration")]
	public class PageHomeGeneral : MSUserControl, IPage
	{
		#region Construction & Destruction
		public PageHomeGeneral()
		{
			InitializeComponent();
			// The localizer field is created inside InitializeComponent, so this call must come
			// after it. It applies the resources with the prefix set there.
			localizer.Execute(GetType().Assembly);

			_ = UiSelfTest.__UISelfTestContext;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
		#region IPage members
		/// <summary>
		/// Backing field for Host. This class only stores it and never reads it.
		/// </summary>
		IPageHost m_host;
		/// <summary>
		/// Gets or sets the [IPageHost] interface of the host container.
		/// </summary>
		public IPageHost Host
		{
			get { return m_host; }
			set { m_host = value; }
		}

		/// <summary>
		/// Initialize control. Only called once after it has been added to the [IPageHost] tab bar.
		/// </summary>
		public void Initialize()
		{
			// This is the only initial load. Later refreshes come from the action handlers.
			DoRefresh();
		}
		#endregion
		#region DoRefresh

		/// <summary>
		/// Reloads every displayed value from the server. Setting the two check boxes at the end
		/// raises CheckedChanged when their state changes, which writes the same value straight
		/// back through the handlers in the Settings region.
		/// </summary>
		private void DoRefresh()
		{
			// A portable Home install shows its local base directory. Any other setup asks the
			// server for the store path.
			if (ProductInfo.ProductType == ProductType.Home && PortableMode.IsPortable)
			{
				edtMasterPath.Text = PortableMode.PortableBaseDirectory;
			}
			else
			{
				edtMasterPath.Text = ClientContext.Current.Intf.StoreGetPath();
			}

			long size1;
			long size2;
			long size3;
			ClientContext.Current.Intf.StoreGetSize(out size1, out size2, out size3);
			// The three parts are summed into one byte count for display.
			long size = size1 + size2 + size3;
			// Integer division drops the remainder and then adds 1, so the value is effectively
			// rounded up and is never below 1. For example, 5,500,000 bytes gives 5 + 1 = 6 MB,
			// and 0 bytes shows "1 MB". Grouping separators follow the current culture.
			lblCompactSize.Text = ((size / 1024 / 1024) + 1).ToString("#,##0", System.Globalization.CultureInfo.CurrentCulture) + " MB";

			// Starts as good and stays good for an empty index list. One failing index is enough
			// to flip it.
			bool indexStateGood = true;
			foreach (IndexInfo indexInfo in ClientContext.Current.Intf.IndexList())
			{
				// An index counts as needing a rebuild if its file is missing, if a rebuild is
				// recommended or required, or if its version is anything other than 2.
				if ((!indexInfo.FileExists) || (indexInfo.RebuildRecommended) || (indexInfo.RebuildRequired) || (indexInfo.Version != 2))
				{
					indexStateGood = false;
					break;
				}
			}
			if (indexStateGood)
			{
				picIndexState.Image = Icons.LightbulbOn48;
				lblIndexState.Text = StringResources.HomeGeneralIndexOK;
			}
			else
			{
				picIndexState.Image = Icons.LightbulbOff48;
				lblIndexState.Text = StringResources.HomeGeneralIndexNeedsRebuild;
			}

			string indexAttachments = ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments");
			// ReadBoolean returns a nullable value, so an unset property is treated as false.
			bool indexPDFAttachments = (ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false);

			edtAttachmentsExtensions.Text = FileExtensionHelper.NormalizeExtensionsForUI(indexAttachments, indexPDFAttachments);

			chkSendTelemetry.Checked = ClientContext.Current.Intf.TelemetryGetEnabled();
			// Only an explicit true result checks the box.
			chkAutomaticUpdateCheck.Checked = ClientContext.Current.Intf.UpdateCheckGetEnabled() == true;
		}

		/// <summary>
		/// Relayout child controls after resizing.
		/// </summary>
		/// <param name="e">Event arguments.</param>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);

			// These offsets are in 96-DPI units and are scaled, to match AutoScaleMode.Dpi.
			int groupAreaTopOffset = DpiScaler.Apply(36);
			int ctlOffset = DpiScaler.Apply(12);
			int frameHelpOffset = DpiScaler.Apply(0);

			// Master directory group
			LayoutHelper.LayoutGroupParts(null, groupAreaTopOffset, lblMasterTitle, picMaster, lblMasterDesc);

			// Each group is placed below the last control of the group before it, so moving or
			// resizing one group shifts every group beneath it.
			edtMasterPath.Top = lblMasterDesc.Bottom + ctlOffset;
			btnMasterExplorer.Top = edtMasterPath.Top + LayoutHelper.ButtonTopOffsetFromTextBox;

			// Index group
			LayoutHelper.LayoutGroupParts(edtMasterPath, groupAreaTopOffset, lblIndexTitle, pictAttachments, lblAttachmentsDesc);

			edtAttachmentsExtensions.Top = lblAttachmentsDesc.Bottom + ctlOffset;
			btnAttachmentsChange.Top = edtAttachmentsExtensions.Top + LayoutHelper.ButtonTopOffsetFromTextBox;

			// This sub-block sits inside the index group, so it uses the smaller control gap
			// instead of the group gap.
			LayoutHelper.LayoutGroupParts(edtAttachmentsExtensions, ctlOffset, lblIndexTitle3, picIndexState, lblIndexDesc);

			lblIndexStateDesc.Top = lblIndexDesc.Bottom + ctlOffset;
			lblIndexState.Top = lblIndexStateDesc.Top;
			btnIndexRebuild.Top = lblIndexStateDesc.Bottom + ctlOffset;

			// Compact group
			LayoutHelper.LayoutGroupParts(btnIndexRebuild, groupAreaTopOffset, lblCompactTitle, picCompact, lblCompactDesc);

			lblCompactSizeDesc.Top = lblCompactDesc.Bottom + ctlOffset;
			lblCompactSize.Top = lblCompactSizeDesc.Top;
			btnCompactCmd.Top = lblCompactSize.Bottom + ctlOffset;
			btnVerifyStore.Top = btnCompactCmd.Top;

			// Data transmission
			LayoutHelper.LayoutGroupParts(btnCompactCmd, groupAreaTopOffset, lblDataTransmission, picDataTransmission, null);

			chkAutomaticUpdateCheck.Top = picDataTransmission.Top;
			lblAutomaticUpdateCheckHelp.Top = chkAutomaticUpdateCheck.Bottom + frameHelpOffset;
			LayoutHelper.SetLabelHeight(lblAutomaticUpdateCheckHelp);

			// The double gap separates the two check boxes, because each has a help label that
			// SetLabelHeight may have resized.
			chkSendTelemetry.Top = lblAutomaticUpdateCheckHelp.Bottom + 2 * ctlOffset;
			lklSendTelemetrySample.Top = chkSendTelemetry.Top;
			lblSendTelemetryHelp.Top = chkSendTelemetry.Bottom + frameHelpOffset;
			LayoutHelper.SetLabelHeight(lblSendTelemetryHelp);
		}

		/// <summary>
		/// Returns non-localized unique ID for the currently displayed "help page". Return
		/// [null] if context sensitive help is currently not available for this help page.
		/// </summary>
		/// <returns>Help system unique context ID.</returns>
		public string GetHelpTopicId()
		{
			// Always null, so this page offers no context help ID of its own.
			return null;
		}

		private void btnMasterExplorer_Click(object sender, EventArgs e)
		{
			BrowserLauncher.SelectInWindowsExplorer(edtMasterPath.Text);
		}
		#endregion


		#region IndexRebuild
		private void btnIndexRebuild_Click(object sender, EventArgs e)
		{
			DoIndexRebuild();
		}

		private void DoIndexRebuild()
		{
			// Set only when a rebuild returns without throwing. It decides whether the completion
			// message appears.
			bool anyRebuilt = false;
			IndexInfoList indices = ClientContext.Current.Intf.IndexList();
			foreach (IndexInfo indexInfo in indices)
			{
				try
				{
					// Each index gets its own cancellable progress dialog. Its title reads as a
					// rebuild for version 2 indexes and as an update for any other version.
					TerminalSimpleProgressDialog.Run(this, (indexInfo.Version == 2) ? RalviRio.Client.StringResources.RebuildingSearchIndex : RalviRio.Client.StringResources.UpdatingSearchIndex, true, new TerminalSimpleProgressDialog.RunWithTerminalMethod(delegate(Guid terminalID)
					{
						ClientContext.Current.Intf.IndexRebuild(terminalID, indexInfo.FolderFullName, indexInfo.FileGroupID);
						return null;
					}));
					anyRebuilt = true;
				}
				catch (RalviRio.Common.Interfaces.ServerCancelledException)
				{
					// User cancelled the rebuild process, so don't attempt to rebuild another one
					break;
				}
				catch (Exception ex)
				{
					// Any other error is reported and the loop moves on to the next index.
					MessageReporter.Exception(this, ex);
				}
			}
			
			// Runs even after a cancel or an error, so the lightbulb state matches whatever the
			// server now holds.
			DoRefresh();
			if (anyRebuilt)
			{
				MessageReporter.ShowProcessCompleted(this);
			}
		}
		#endregion
		#region IndexAttachments

		private void btnIndexAttachmentsEdit_Click(object sender, EventArgs e)
		{
			// Takes a snapshot before the dialog so the old settings can be compared with what it
			// saved.
			string oldIndexAttachments = ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments");
			bool oldIndexPDFAttachments = (ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false);

			IndexOptionsToolDialog.ShowToolDialog(this);
			DoRefresh();

			string newIndexAttachments = ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments");
			bool newIndexPDFAttachments = (ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false);

			// The && means the user is asked only when the helper reports that the indexes would
			// change. A rebuild runs only if the user then confirms.
			if (
				(
					FileExtensionHelper.WouldIndicesChangeOnRebuild(oldIndexAttachments, newIndexAttachments, oldIndexPDFAttachments != newIndexPDFAttachments, ClientContext.Current.Intf)) &&
				MessageReporter.Confirm(this, StringResources.HomeGeneralAttachmentsChangedIndexRebuild)
			)
			{
				DoIndexRebuild();
			}
		}
		#endregion
		#region Compact

		private void btnCompactCmd_Click(object sender, EventArgs e)
		{
			// Runs with no owner window. The refresh afterwards updates the size label after
			// compacting.
			TerminalProgressDialog.Run(null, new TerminalProgressDialog.RunWithTerminalMethod(delegate(Guid terminalID)
				{
					ClientContext.Current.Intf.HomeCompact(terminalID);
					return null;
				}), "HomeGeneral_CompactCmd", true);
			DoRefresh();
		}

		private void btnVerifyStore_Click(object sender, EventArgs e)
		{
			TerminalProgressDialog.Run(null, new TerminalProgressDialog.RunWithTerminalMethod(delegate(Guid terminalID)
			{
				ClientContext.Current.Intf.FileGroupVerify(terminalID, null, true);
				return null;
			}), "HomeGeneral_VerifyStore", true);
			DoRefresh();
		}

		#endregion
		#region Settings

		private void chkSendTelemetry_CheckedChanged(object sender, System.EventArgs e)
		{
			// Writes to the server on every change, including changes DoRefresh makes from code.
			ClientContext.Current.Intf.TelemetrySetEnabled(chkSendTelemetry.Checked);
		}

		private void lklSendTelemetrySample_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			TextViewerDialog.ShowDialog(this, ClientContext.Current.Intf.TelemetryGenerateCurrentJSON(), 2);
		}

		/// <summary>
		/// Writes to the server on every change, including changes DoRefresh makes from code.
		/// </summary>
		private void chkAutomaticUpdateCheck_CheckedChanged(object sender, EventArgs e)
		{
			ClientContext.Current.Intf.UpdateCheckSetEnabled(chkAutomaticUpdateCheck.Checked);
		}

        #endregion
		#region Component Designer generated code

		/// <summary>
		/// Owns the localizer and the localized component, and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private FormLocalizer localizer;
		private MSTextBox edtMasterPath;
		private MSLabel lblIndexState;
		private PictureBox picIndexState;
		private MSTextBox edtAttachmentsExtensions;
		private MSButton btnIndexRebuild;
		private MSButton btnAttachmentsChange;
		private MSButton btnMasterExplorer;
		private GroupLabel lblMasterTitle;
		private PictureBox picMaster;
		private MSLabel lblMasterDesc;
		private GroupLabel lblIndexTitle3;
		private MSLabel lblIndexDesc;
		private MSLabel lblIndexStateDesc;
		private MSLabel lblAttachmentsDesc;
		private Panel placeholderForAutoScroll;
		private PictureBox pictAttachments;
		private MSButton btnVerifyStore;
		private MSLabel lblCompactSizeDesc;
		private PictureBox picCompact;
		private GroupLabel lblCompactTitle;
		private MSButton btnCompactCmd;
		private MSLabel lblCompactSize;
		private MSLabel lblCompactDesc;
		private GroupLabel lblIndexTitle;
		private GroupLabel lblDataTransmission;
		private PictureBox picDataTransmission;
		private MSCheckBox chkAutomaticUpdateCheck;
		private MSLabel lblAutomaticUpdateCheckHelp;
		private MSCheckBox chkSendTelemetry;
		private MSLabel lblSendTelemetryHelp;
		private MSLinkLabel lklSendTelemetrySample;

		/// <summary>
		/// Builds every control, wires the click and CheckedChanged handlers, and sets the
		/// localizer to read resources whose names start with "PageHomeGeneral_". The fixed
		/// positions set here are replaced by OnLayout.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.localizer = new FormLocalizer(this.components);
			this.edtMasterPath = new MSTextBox();
			this.lblIndexState = new MSLabel();
			this.edtAttachmentsExtensions = new MSTextBox();
			this.btnIndexRebuild = new MSButton();
			this.btnAttachmentsChange = new MSButton();
			this.btnMasterExplorer = new MSButton();
			this.lblMasterTitle = new GroupLabel();
			this.lblMasterDesc = new MSLabel();
			this.lblIndexTitle3 = new GroupLabel();
			this.lblIndexDesc = new MSLabel();
			this.lblIndexStateDesc = new MSLabel();
			this.lblAttachmentsDesc = new MSLabel();
			this.placeholderForAutoScroll = new Panel();
			this.btnVerifyStore = new MSButton();
			this.lblCompactSizeDesc = new MSLabel();
			this.lblCompactTitle = new GroupLabel();
			this.btnCompactCmd = new MSButton();
			this.lblCompactSize = new MSLabel();
			this.lblCompactDesc = new MSLabel();
			this.lblIndexTitle = new GroupLabel();
			this.lblDataTransmission = new GroupLabel();
			this.chkAutomaticUpdateCheck = new MSCheckBox();
			this.lblAutomaticUpdateCheckHelp = new MSLabel();
			this.chkSendTelemetry = new MSCheckBox();
			this.lblSendTelemetryHelp = new MSLabel();
			this.lklSendTelemetrySample = new MSLinkLabel();
			this.picDataTransmission = new PictureBox();
			this.picCompact = new PictureBox();
			this.pictAttachments = new PictureBox();
			this.picMaster = new PictureBox();
			this.picIndexState = new PictureBox();
			LocalizedComponent localizedComponent = new LocalizedComponent(this.components);
			((ISupportInitialize)(this.localizer)).BeginInit();
			((ISupportInitialize)(this.picDataTransmission)).BeginInit();
			((ISupportInitialize)(this.picCompact)).BeginInit();
			((ISupportInitialize)(this.pictAttachments)).BeginInit();
			((ISupportInitialize)(this.picMaster)).BeginInit();
			((ISupportInitialize)(this.picIndexState)).BeginInit();
			this.SuspendLayout();
			// 
			// localizedComponent
			// 
			this.localizer.SetPropertyName(localizedComponent, "");
			this.localizer.SetResourceName(localizedComponent, "");
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "PageHomeGeneral_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// edtMasterPath
			// 
			this.edtMasterPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtMasterPath.Location = new Point(106, 67);
			this.edtMasterPath.Name = "edtMasterPath";
			this.localizer.SetPropertyName(this.edtMasterPath, "");
			this.edtMasterPath.ReadOnly = true;
			this.localizer.SetResourceName(this.edtMasterPath, "");
			this.edtMasterPath.Size = new Size(343, 21);
			this.edtMasterPath.TabIndex = 2;
			// 
			// lblIndexState
			// 
			this.lblIndexState.AutoSize = true;
			this.lblIndexState.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblIndexState.Location = new Point(206, 342);
			this.lblIndexState.Name = "lblIndexState";
			this.localizer.SetPropertyName(this.lblIndexState, "");
			this.localizer.SetResourceName(this.lblIndexState, "");
			this.lblIndexState.Size = new Size(48, 13);
			this.lblIndexState.TabIndex = 11;
			this.lblIndexState.Text = "[State]";
			// 
			// edtAttachmentsExtensions
			// 
			this.edtAttachmentsExtensions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtAttachmentsExtensions.Location = new Point(106, 243);
			this.edtAttachmentsExtensions.Name = "edtAttachmentsExtensions";
			this.localizer.SetPropertyName(this.edtAttachmentsExtensions, "");
			this.edtAttachmentsExtensions.ReadOnly = true;
			this.localizer.SetResourceName(this.edtAttachmentsExtensions, "");
			this.edtAttachmentsExtensions.Size = new Size(343, 21);
			this.edtAttachmentsExtensions.TabIndex = 6;
			// 
			// btnIndexRebuild
			// 
			this.btnIndexRebuild.BackColor = SystemColors.Control;
			this.btnIndexRebuild.Location = new Point(106, 363);
			this.btnIndexRebuild.Name = "btnIndexRebuild";
			this.localizer.SetPropertyName(this.btnIndexRebuild, "");
			this.localizer.SetResourceName(this.btnIndexRebuild, "IndexRebuild");
			this.btnIndexRebuild.Size = new Size(207, 23);
			this.btnIndexRebuild.TabIndex = 12;
			this.btnIndexRebuild.UseVisualStyleBackColor = true;
			this.btnIndexRebuild.Click += new EventHandler(this.btnIndexRebuild_Click);
			// 
			// btnAttachmentsChange
			// 
			this.btnAttachmentsChange.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnAttachmentsChange.BackColor = SystemColors.Control;
			this.btnAttachmentsChange.Location = new Point(455, 241);
			this.btnAttachmentsChange.Name = "btnAttachmentsChange";
			this.localizer.SetPropertyName(this.btnAttachmentsChange, "");
			this.localizer.SetResourceName(this.btnAttachmentsChange, "AttachmentsChange");
			this.btnAttachmentsChange.Size = new Size(152, 23);
			this.btnAttachmentsChange.TabIndex = 7;
			this.btnAttachmentsChange.UseVisualStyleBackColor = true;
			this.btnAttachmentsChange.Click += new EventHandler(this.btnIndexAttachmentsEdit_Click);
			// 
			// btnMasterExplorer
			// 
			this.btnMasterExplorer.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnMasterExplorer.BackColor = SystemColors.Control;
			this.btnMasterExplorer.Location = new Point(455, 65);
			this.btnMasterExplorer.Name = "btnMasterExplorer";
			this.localizer.SetPropertyName(this.btnMasterExplorer, "");
			this.localizer.SetResourceName(this.btnMasterExplorer, "MasterExplorer");
			this.btnMasterExplorer.Size = new Size(152, 23);
			this.btnMasterExplorer.TabIndex = 3;
			this.btnMasterExplorer.UseVisualStyleBackColor = true;
			this.btnMasterExplorer.Click += new EventHandler(this.btnMasterExplorer_Click);
			// 
			// lblMasterTitle
			// 
			this.lblMasterTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMasterTitle.Font = new Font("Tahoma", 10F);
			this.lblMasterTitle.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblMasterTitle.Location = new Point(9, 7);
			this.lblMasterTitle.Name = "lblMasterTitle";
			this.localizer.SetPropertyName(this.lblMasterTitle, "");
			this.localizer.SetResourceName(this.lblMasterTitle, "MasterTitle");
			this.lblMasterTitle.Size = new Size(609, 21);
			this.lblMasterTitle.TabIndex = 0;
			// 
			// lblMasterDesc
			// 
			this.lblMasterDesc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMasterDesc.AutoSize = true;
			this.lblMasterDesc.Location = new Point(103, 40);
			this.lblMasterDesc.Name = "lblMasterDesc";
			this.localizer.SetPropertyName(this.lblMasterDesc, "");
			this.localizer.SetResourceName(this.lblMasterDesc, "MasterDesc");
			this.lblMasterDesc.Size = new Size(79, 13);
			this.lblMasterDesc.TabIndex = 1;
			// 
			// lblIndexTitle3
			// 
			this.lblIndexTitle3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblIndexTitle3.Font = new Font("Tahoma", 10F);
			this.lblIndexTitle3.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblIndexTitle3.Location = new Point(106, 274);
			this.lblIndexTitle3.Name = "lblIndexTitle3";
			this.localizer.SetPropertyName(this.lblIndexTitle3, "");
			this.localizer.SetResourceName(this.lblIndexTitle3, "");
			this.lblIndexTitle3.Size = new Size(512, 21);
			this.lblIndexTitle3.TabIndex = 8;
			// 
			// lblIndexDesc
			// 
			this.lblIndexDesc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblIndexDesc.Location = new Point(103, 307);
			this.lblIndexDesc.Name = "lblIndexDesc";
			this.localizer.SetPropertyName(this.lblIndexDesc, "");
			this.localizer.SetResourceName(this.lblIndexDesc, "IndexDesc");
			this.lblIndexDesc.Size = new Size(504, 48);
			this.lblIndexDesc.TabIndex = 9;
			// 
			// lblIndexStateDesc
			// 
			this.lblIndexStateDesc.AutoSize = true;
			this.lblIndexStateDesc.Location = new Point(103, 342);
			this.lblIndexStateDesc.Name = "lblIndexStateDesc";
			this.localizer.SetPropertyName(this.lblIndexStateDesc, "");
			this.localizer.SetResourceName(this.lblIndexStateDesc, "IndexStateDesc");
			this.lblIndexStateDesc.Size = new Size(100, 13);
			this.lblIndexStateDesc.TabIndex = 10;
			// 
			// lblAttachmentsDesc
			// 
			this.lblAttachmentsDesc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblAttachmentsDesc.Location = new Point(103, 186);
			this.lblAttachmentsDesc.Name = "lblAttachmentsDesc";
			this.localizer.SetPropertyName(this.lblAttachmentsDesc, "");
			this.localizer.SetResourceName(this.lblAttachmentsDesc, "AttachmentsDesc");
			this.lblAttachmentsDesc.Size = new Size(504, 48);
			this.lblAttachmentsDesc.TabIndex = 5;
			// 
			// placeholderForAutoScroll
			// 
			this.placeholderForAutoScroll.Location = new Point(9, 433);
			this.placeholderForAutoScroll.Name = "placeholderForAutoScroll";
			this.localizer.SetPropertyName(this.placeholderForAutoScroll, "");
			this.localizer.SetResourceName(this.placeholderForAutoScroll, "");
			this.placeholderForAutoScroll.Size = new Size(25, 105);
			this.placeholderForAutoScroll.TabIndex = 14;
			// 
			// btnVerifyStore
			// 
			this.btnVerifyStore.BackColor = SystemColors.Control;
			this.btnVerifyStore.Location = new Point(319, 515);
			this.btnVerifyStore.Name = "btnVerifyStore";
			this.localizer.SetPropertyName(this.btnVerifyStore, "");
			this.localizer.SetResourceName(this.btnVerifyStore, "VerifyCmd");
			this.btnVerifyStore.Size = new Size(207, 23);
			this.btnVerifyStore.TabIndex = 19;
			this.btnVerifyStore.UseVisualStyleBackColor = true;
			this.btnVerifyStore.Click += new EventHandler(this.btnVerifyStore_Click);
			// 
			// lblCompactSizeDesc
			// 
			this.lblCompactSizeDesc.AutoSize = true;
			this.lblCompactSizeDesc.Location = new Point(103, 494);
			this.lblCompactSizeDesc.Name = "lblCompactSizeDesc";
			this.localizer.SetPropertyName(this.lblCompactSizeDesc, "");
			this.localizer.SetResourceName(this.lblCompactSizeDesc, "CompactSizeDesc");
			this.lblCompactSizeDesc.Size = new Size(107, 13);
			this.lblCompactSizeDesc.TabIndex = 16;
			// 
			// lblCompactTitle
			// 
			this.lblCompactTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblCompactTitle.Font = new Font("Tahoma", 10F);
			this.lblCompactTitle.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblCompactTitle.Location = new Point(9, 400);
			this.lblCompactTitle.Name = "lblCompactTitle";
			this.localizer.SetPropertyName(this.lblCompactTitle, "");
			this.localizer.SetResourceName(this.lblCompactTitle, "CompactTitle");
			this.lblCompactTitle.Size = new Size(609, 21);
			this.lblCompactTitle.TabIndex = 13;
			// 
			// btnCompactCmd
			// 
			this.btnCompactCmd.BackColor = SystemColors.Control;
			this.btnCompactCmd.Location = new Point(106, 515);
			this.btnCompactCmd.Name = "btnCompactCmd";
			this.localizer.SetPropertyName(this.btnCompactCmd, "");
			this.localizer.SetResourceName(this.btnCompactCmd, "CompactCmd");
			this.btnCompactCmd.Size = new Size(207, 23);
			this.btnCompactCmd.TabIndex = 18;
			this.btnCompactCmd.UseVisualStyleBackColor = true;
			this.btnCompactCmd.Click += new EventHandler(this.btnCompactCmd_Click);
			// 
			// lblCompactSize
			// 
			this.lblCompactSize.AutoSize = true;
			this.lblCompactSize.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblCompactSize.Location = new Point(206, 494);
			this.lblCompactSize.Name = "lblCompactSize";
			this.localizer.SetPropertyName(this.lblCompactSize, "");
			this.localizer.SetResourceName(this.lblCompactSize, "");
			this.lblCompactSize.Size = new Size(42, 13);
			this.lblCompactSize.TabIndex = 17;
			this.lblCompactSize.Text = "[SIZE]";
			// 
			// lblCompactDesc
			// 
			this.lblCompactDesc.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblCompactDesc.Location = new Point(103, 433);
			this.lblCompactDesc.Name = "lblCompactDesc";
			this.localizer.SetPropertyName(this.lblCompactDesc, "");
			this.localizer.SetResourceName(this.lblCompactDesc, "CompactDesc");
			this.lblCompactDesc.Size = new Size(504, 52);
			this.lblCompactDesc.TabIndex = 15;
			// 
			// lblIndexTitle
			// 
			this.lblIndexTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblIndexTitle.Font = new Font("Tahoma", 10F);
			this.lblIndexTitle.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblIndexTitle.Location = new Point(9, 153);
			this.lblIndexTitle.Name = "lblIndexTitle";
			this.localizer.SetPropertyName(this.lblIndexTitle, "");
			this.localizer.SetResourceName(this.lblIndexTitle, "IndexTitle");
			this.lblIndexTitle.Size = new Size(609, 21);
			this.lblIndexTitle.TabIndex = 4;
			// 
			// lblDataTransmission
			// 
			this.lblDataTransmission.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblDataTransmission.Font = new Font("Tahoma", 10F);
			this.lblDataTransmission.ForeColor = Color.FromArgb(0, 51, 153);
			this.lblDataTransmission.Location = new Point(9, 561);
			this.lblDataTransmission.Name = "lblDataTransmission";
			this.localizer.SetPropertyName(this.lblDataTransmission, "");
			this.localizer.SetResourceName(this.lblDataTransmission, "DataTransmissionTitle");
			this.lblDataTransmission.Size = new Size(609, 21);
			this.lblDataTransmission.TabIndex = 20;
			// 
			// chkAutomaticUpdateCheck
			// 
			this.chkAutomaticUpdateCheck.AutoSize = true;
			this.chkAutomaticUpdateCheck.Location = new Point(106, 588);
			this.chkAutomaticUpdateCheck.Name = "chkAutomaticUpdateCheck";
			this.localizer.SetPropertyName(this.chkAutomaticUpdateCheck, "");
			this.localizer.SetResourceName(this.chkAutomaticUpdateCheck, "AutomaticUpdateCheck");
			this.chkAutomaticUpdateCheck.Size = new Size(154, 17);
			this.chkAutomaticUpdateCheck.TabIndex = 21;
			this.chkAutomaticUpdateCheck.UseVisualStyleBackColor = true;
			this.chkAutomaticUpdateCheck.CheckedChanged += new EventHandler(this.chkAutomaticUpdateCheck_CheckedChanged);
			// 
			// lblAutomaticUpdateCheckHelp
			// 
			this.lblAutomaticUpdateCheckHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblAutomaticUpdateCheckHelp.Location = new Point(122, 608);
			this.lblAutomaticUpdateCheckHelp.Name = "lblAutomaticUpdateCheckHelp";
			this.localizer.SetPropertyName(this.lblAutomaticUpdateCheckHelp, "");
			this.localizer.SetResourceName(this.lblAutomaticUpdateCheckHelp, "AutomaticUpdateCheckHelp");
			this.lblAutomaticUpdateCheckHelp.Size = new Size(496, 45);
			this.lblAutomaticUpdateCheckHelp.TabIndex = 22;
			// 
			// chkSendTelemetry
			// 
			this.chkSendTelemetry.AutoSize = true;
			this.chkSendTelemetry.Location = new Point(106, 656);
			this.chkSendTelemetry.Name = "chkSendTelemetry";
			this.localizer.SetPropertyName(this.chkSendTelemetry, "");
			this.localizer.SetResourceName(this.chkSendTelemetry, "SendTelemetry");
			this.chkSendTelemetry.Size = new Size(114, 17);
			this.chkSendTelemetry.TabIndex = 23;
			this.chkSendTelemetry.UseVisualStyleBackColor = true;
			this.chkSendTelemetry.CheckedChanged += new EventHandler(this.chkSendTelemetry_CheckedChanged);
			// 
			// lblSendTelemetryHelp
			// 
			this.lblSendTelemetryHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblSendTelemetryHelp.Location = new Point(122, 678);
			this.lblSendTelemetryHelp.Name = "lblSendTelemetryHelp";
			this.localizer.SetPropertyName(this.lblSendTelemetryHelp, "");
			this.localizer.SetResourceName(this.lblSendTelemetryHelp, "SendTelemetryHelp");
			this.lblSendTelemetryHelp.Size = new Size(496, 71);
			this.lblSendTelemetryHelp.TabIndex = 25;
			// 
			// lklSendTelemetrySample
			// 
			this.lklSendTelemetrySample.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lklSendTelemetrySample.Location = new Point(362, 657);
			this.lklSendTelemetrySample.Name = "lklSendTelemetrySample";
			this.localizer.SetPropertyName(this.lklSendTelemetrySample, "");
			this.localizer.SetResourceName(this.lklSendTelemetrySample, "SendTelemetrySample");
			this.lklSendTelemetrySample.Size = new Size(256, 16);
			this.lklSendTelemetrySample.TabIndex = 24;
			this.lklSendTelemetrySample.TabStop = true;
			this.lklSendTelemetrySample.TextAlign = ContentAlignment.TopRight;
			this.lklSendTelemetrySample.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lklSendTelemetrySample_LinkClicked);
			// 
			// picDataTransmission
			// 
			this.picDataTransmission.Image = Icons.ServerClientExchange48;
			this.picDataTransmission.Location = new Point(40, 588);
			this.picDataTransmission.Name = "picDataTransmission";
			this.localizer.SetPropertyName(this.picDataTransmission, "");
			this.localizer.SetResourceName(this.picDataTransmission, "");
			this.picDataTransmission.Size = new Size(48, 48);
			this.picDataTransmission.SizeMode = PictureBoxSizeMode.Zoom;
			this.picDataTransmission.TabIndex = 112;
			this.picDataTransmission.TabStop = false;
			// 
			// picCompact
			// 
			this.picCompact.Image = Icons.DataGear48;
			this.picCompact.Location = new Point(40, 433);
			this.picCompact.Name = "picCompact";
			this.localizer.SetPropertyName(this.picCompact, "");
			this.localizer.SetResourceName(this.picCompact, "");
			this.picCompact.Size = new Size(48, 48);
			this.picCompact.SizeMode = PictureBoxSizeMode.Zoom;
			this.picCompact.TabIndex = 107;
			this.picCompact.TabStop = false;
			// 
			// pictAttachments
			// 
			this.pictAttachments.Image = Icons.RebuildIndex48;
			this.pictAttachments.Location = new Point(40, 186);
			this.pictAttachments.Name = "pictAttachments";
			this.localizer.SetPropertyName(this.pictAttachments, "");
			this.localizer.SetResourceName(this.pictAttachments, "");
			this.pictAttachments.Size = new Size(48, 48);
			this.pictAttachments.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictAttachments.TabIndex = 101;
			this.pictAttachments.TabStop = false;
			// 
			// picMaster
			// 
			this.picMaster.Image = Icons.Data48;
			this.picMaster.Location = new Point(40, 40);
			this.picMaster.Name = "picMaster";
			this.localizer.SetPropertyName(this.picMaster, "");
			this.localizer.SetResourceName(this.picMaster, "");
			this.picMaster.Size = new Size(48, 48);
			this.picMaster.SizeMode = PictureBoxSizeMode.Zoom;
			this.picMaster.TabIndex = 36;
			this.picMaster.TabStop = false;
			// 
			// picIndexState
			// 
			this.picIndexState.Image = Icons.LightbulbOn48;
			this.picIndexState.Location = new Point(40, 307);
			this.picIndexState.Name = "picIndexState";
			this.localizer.SetPropertyName(this.picIndexState, "");
			this.localizer.SetResourceName(this.picIndexState, "");
			this.picIndexState.Size = new Size(48, 48);
			this.picIndexState.SizeMode = PictureBoxSizeMode.Zoom;
			this.picIndexState.TabIndex = 26;
			this.picIndexState.TabStop = false;
			// 
			// PageHomeGeneral
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = Color.White;
			this.Controls.Add(this.chkAutomaticUpdateCheck);
			this.Controls.Add(this.lblAutomaticUpdateCheckHelp);
			this.Controls.Add(this.chkSendTelemetry);
			this.Controls.Add(this.lblSendTelemetryHelp);
			this.Controls.Add(this.lklSendTelemetrySample);
			this.Controls.Add(this.picDataTransmission);
			this.Controls.Add(this.lblDataTransmission);
			this.Controls.Add(this.btnVerifyStore);
			this.Controls.Add(this.lblCompactSizeDesc);
			this.Controls.Add(this.picCompact);
			this.Controls.Add(this.lblCompactTitle);
			this.Controls.Add(this.btnCompactCmd);
			this.Controls.Add(this.lblCompactSize);
			this.Controls.Add(this.lblCompactDesc);
			this.Controls.Add(this.pictAttachments);
			this.Controls.Add(this.btnIndexRebuild);
			this.Controls.Add(this.placeholderForAutoScroll);
			this.Controls.Add(this.lblIndexStateDesc);
			this.Controls.Add(this.lblIndexTitle3);
			this.Controls.Add(this.lblMasterDesc);
			this.Controls.Add(this.picMaster);
			this.Controls.Add(this.lblMasterTitle);
			this.Controls.Add(this.btnMasterExplorer);
			this.Controls.Add(this.btnAttachmentsChange);
			this.Controls.Add(this.edtAttachmentsExtensions);
			this.Controls.Add(this.lblIndexState);
			this.Controls.Add(this.picIndexState);
			this.Controls.Add(this.edtMasterPath);
			this.Controls.Add(this.lblIndexTitle);
			this.Controls.Add(this.lblAttachmentsDesc);
			this.Controls.Add(this.lblIndexDesc);
			this.Font = new Font("Tahoma", 8.25F);
			this.Name = "PageHomeGeneral";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "Master");
			this.Size = new Size(633, 754);
			((ISupportInitialize)(this.localizer)).EndInit();
			((ISupportInitialize)(this.picDataTransmission)).EndInit();
			((ISupportInitialize)(this.picCompact)).EndInit();
			((ISupportInitialize)(this.pictAttachments)).EndInit();
			((ISupportInitialize)(this.picMaster)).EndInit();
			((ISupportInitialize)(this.picIndexState)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
    }
}
