/*
 * Shows a modal, read-only dialog describing how long an archived message is retained, from up to
 * three retention policies and its archive info. The static ShowDialog builds the form through the
 * private constructor, which stores the policies after the controls exist. The Load handler picks
 * one of four prebuilt panels and fills its labels with computed dates and policy names.
 * SetVisible then hides the other panels, and DoLayout stacks what remains and resizes the form.
 * Policy links reopen the chosen policy in AddOrUpdateRetentionPolicyDialog with readOnly set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	public class MessageRetentionDetailsDialog : MSForm
	{
		/// <summary>
		/// Drives the minimum-retention lines and every link wired to
		/// lkMinimumRetentionDatePolicy_LinkClicked; null together with deletePolicy selects the
		/// no-retention panel.
		/// </summary>
		private readonly RetentionPolicy keepPolicy;

		private readonly RetentionPolicy maximumKeepPolicy;

		private readonly RetentionPolicy deletePolicy;

		private readonly MessageArchiveInfo archiveInfo;

		/// <summary>
		/// Fixed stacking order used by SetVisible and DoLayout; panels outside this array are
		/// never shown, hidden or moved by them.
		/// </summary>
		private readonly Panel[] panels;

		private IContainer components;

		private FormLocalizer localizer;

		private Panel pnlNoRetention;

		private MSLabel lblNoRetention_RemoveAnyTime;

		private MSLabel lblNoRetention_NoRetentionPolicy;

		private GroupLabel glNoRetention_NoRetentionDate;

		private Panel pnlMinimumRetention;

		private MSLinkLabel lkMinimumRetention_MinimumRetentionDatePolicy;

		private MSLabel lblMinimumRetention_MayRemoveAfterDate;

		private MSLabel lblMinimumRetention_MinimumRetentionDateUntil;

		private GroupLabel glMinimumRetention_MinimumRetentionDate;

		private Panel pnlRetentionDate;

		private MSLinkLabel lkRetentionDate_RetentionDatePolicy;

		private MSLabel lblRetentionDate_AutomaticRemoveAfterDate;

		private MSLabel lblRetentionDate_RetentionDateUntil;

		private GroupLabel glRetentionDate_RetentionDate;

		private Panel pnlMinimumMaximumRetention;

		private MSLinkLabel lkMinimumMaximumRetention_MaximumRetentionDatePolicy;

		private MSLabel lblMinimumMaximumRetention_MaximumRetentionDateUntil;

		private GroupLabel glMinimumMaximumRetention_MaximumRetentionDate;

		private MSLinkLabel lkMinimumMaximumRetention_MinimumRetentionDatePolicy;

		private MSLabel lblMinimumMaximumRetention_MinimumRetentionDateUntil;

		private GroupLabel glMinimumMaximumRetention_MinimumRetentionDate;

		private MSLabel lblMinimumMaximumRetention_AutomaticRemoveAfterDate;

		private MSButton btnOk;

		private MSLabel lblMinimumMaximumRetention_MayRemoveAfterDate;

		private MSLinkLabel lkMinimumMaximumRetention_DeletePolicy;

		private MSLinkLabel lkRetentionDate_DeletePolicy;

		public MessageRetentionDetailsDialog()
		{
			InitializeComponent();
			// Must follow InitializeComponent, since the panel fields are null until the designer
			// code creates them.
			panels = new Panel[4] { pnlNoRetention, pnlMinimumRetention, pnlRetentionDate, pnlMinimumMaximumRetention };
			localizer.Execute(GetType().Assembly);
		}

		/// <summary>
		/// Shows only the panels passed in and hides all others, then restacks them inside one
		/// suspended layout pass.
		/// </summary>
		private void SetVisible(params Panel[] visiblePanels)
		{
			SuspendLayout();
			foreach (Panel panel in panels)
			{
				panel.Visible = visiblePanels.Contains(panel);
			}
			DoLayout();
			ResumeLayout();
		}

		/// <summary>
		/// Stacks visible panels from the top in array order and places the OK button under the
		/// last one. For example, if only pnlMinimumRetention (height 90) is visible, it moves to
		/// top 0, btnOk.Top becomes 90, and the form height grows by 90 + 23 plus 9 DPI-scaled
		/// pixels.
		/// </summary>
		private void DoLayout()
		{
			int top = 0;
			foreach (Panel panel in panels)
			{
				if (panel.Visible)
				{
					panel.Top = top;
					top += panel.Height;
				}
			}
			btnOk.Top = top;
			Height = 0;
			Height += btnOk.Top + btnOk.Height + DpiScaler.Apply(9);
		}

		/// <summary>
		/// Chains to this() so controls, panels and localization are ready; the readonly policy
		/// fields can only be assigned here.
		/// </summary>
		private MessageRetentionDetailsDialog(RetentionPolicy keepPolicy, RetentionPolicy maximumKeepPolicy, RetentionPolicy deletePolicy, MessageArchiveInfo archiveInfo)
			: this()
		{
			this.keepPolicy = keepPolicy;
			this.maximumKeepPolicy = maximumKeepPolicy;
			this.deletePolicy = deletePolicy;
			this.archiveInfo = archiveInfo;
		}

		/// <summary>
		/// Blocks until the user closes the dialog; the using block disposes the form and its
		/// components afterwards.
		/// </summary>
		public static void ShowDialog(IWin32Window owner, RetentionPolicy keepPolicy, RetentionPolicy maximumKeepPolicy, RetentionPolicy deletePolicy, MessageArchiveInfo archiveInfo)
		{
			using (MessageRetentionDetailsDialog messageRetentionDetailsDialog = new MessageRetentionDetailsDialog(keepPolicy, maximumKeepPolicy, deletePolicy, archiveInfo))
			{
				messageRetentionDetailsDialog.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Panels are chosen by null checks and Order comparisons. If only deletePolicy is
		/// non-null, no branch runs and SetVisible is never called, so the panels keep their
		/// designer visibility.
		/// </summary>
		private void RetentionDetailsDialog_Load(object sender, EventArgs e)
		{
			if (keepPolicy == null && deletePolicy == null)
			{
				SetVisible(pnlNoRetention);
			}
			else if (keepPolicy != null && deletePolicy == null)
			{
				// Takes the reference date from archiveInfo by the policy's ReferenceDateType,
				// offsets it by Period and PeriodInterval, and shows it in local time with the "g"
				// short date and time pattern.
				DateTime dateTime = DateIntervalFormatter.DateAdd(keepPolicy.PeriodInterval, keepPolicy.Period, ReferenceDateTranslator.SelectDate(keepPolicy.ReferenceDateType, archiveInfo));
				lblMinimumRetention_MinimumRetentionDateUntil.Text = StringResources.MessageRetentionDetailsRetainAtLeast(dateTime.ToLocalTime().ToString("g"));
				lkMinimumRetention_MinimumRetentionDatePolicy.Text = keepPolicy.Name;
				SetVisible(pnlMinimumRetention);
			}
			else if (keepPolicy != null && deletePolicy != null)
			{
				// Equal Order means the keep and delete policies coincide, so one date, taken from
				// deletePolicy, is shown under the keep policy's name.
				if (keepPolicy.Order == deletePolicy.Order)
				{
					DateTime dateTime2 = DateIntervalFormatter.DateAdd(deletePolicy.PeriodInterval, deletePolicy.Period, ReferenceDateTranslator.SelectDate(deletePolicy.ReferenceDateType, archiveInfo));
					lblRetentionDate_RetentionDateUntil.Text = StringResources.MessageRetentionDetailsRetain(dateTime2.ToLocalTime().ToString("g"));
					lkRetentionDate_RetentionDatePolicy.Text = keepPolicy.Name;
					lkRetentionDate_DeletePolicy.Visible = false;
					// The height must shrink before SetVisible, because DoLayout reads panel
					// heights to place the button and size the form.
					pnlRetentionDate.Height -= lkRetentionDate_DeletePolicy.Height;
					SetVisible(pnlRetentionDate);
				}
				else
				{
					// When the keep policy matches the maximum policy, the single-date panel shows
					// the maximum date plus a separate delete link. The return skips the
					// minimum/maximum panel.
					if (keepPolicy.Order == maximumKeepPolicy.Order)
					{
						DateTime dateTime3 = DateIntervalFormatter.DateAdd(maximumKeepPolicy.PeriodInterval, maximumKeepPolicy.Period, ReferenceDateTranslator.SelectDate(maximumKeepPolicy.ReferenceDateType, archiveInfo));
						lblRetentionDate_RetentionDateUntil.Text = StringResources.MessageRetentionDetailsRetain(dateTime3.ToLocalTime().ToString("g"));
						lkRetentionDate_RetentionDatePolicy.Text = keepPolicy.Name;
						lblRetentionDate_AutomaticRemoveAfterDate.Text = StringResources.MessageRetentionDetailsAutomaticallyRemoveDueTo;
						lkRetentionDate_DeletePolicy.Text = deletePolicy.Name;
						SetVisible(pnlRetentionDate);
						return;
					}
					DateTime dateTime4 = DateIntervalFormatter.DateAdd(keepPolicy.PeriodInterval, keepPolicy.Period, ReferenceDateTranslator.SelectDate(keepPolicy.ReferenceDateType, archiveInfo));
					DateTime dateTime5 = DateIntervalFormatter.DateAdd(maximumKeepPolicy.PeriodInterval, maximumKeepPolicy.Period, ReferenceDateTranslator.SelectDate(maximumKeepPolicy.ReferenceDateType, archiveInfo));
					lblMinimumMaximumRetention_MinimumRetentionDateUntil.Text = StringResources.MessageRetentionDetailsRetainAtLeast(dateTime4.ToLocalTime().ToString("g"));
					lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Text = keepPolicy.Name;
					lblMinimumMaximumRetention_MaximumRetentionDateUntil.Text = StringResources.MessageRetentionDetailsRetainAtMost(dateTime5.ToLocalTime().ToString("g"));
					lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Text = maximumKeepPolicy.Name;
					// A delete policy with the same Order as the maximum policy adds nothing, so
					// its link is hidden and the panel loses the link's 13-pixel height.
					if (maximumKeepPolicy.Order != deletePolicy.Order)
					{
						lblMinimumMaximumRetention_AutomaticRemoveAfterDate.Text = StringResources.MessageRetentionDetailsAutomaticallyRemoveDueTo;
						lkMinimumMaximumRetention_DeletePolicy.Text = deletePolicy.Name;
					}
					else
					{
						lkMinimumMaximumRetention_DeletePolicy.Visible = false;
						pnlMinimumMaximumRetention.Height -= lkMinimumMaximumRetention_DeletePolicy.Height;
					}
					SetVisible(pnlMinimumMaximumRetention);
				}
			}
		}

		/// <summary>
		/// Shared by the minimum-policy links in three panels; each one opens keepPolicy.
		/// </summary>
		private void lkMinimumRetentionDatePolicy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			AddOrUpdateRetentionPolicyDialog.ShowDialog(this, keepPolicy, readOnly: true);
		}

		private void lkMaximumRetentionDatePolicy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			AddOrUpdateRetentionPolicyDialog.ShowDialog(this, maximumKeepPolicy, readOnly: true);
		}

		/// <summary>
		/// Wired to the delete links in both the retention-date and minimum/maximum panels.
		/// </summary>
		private void lkDeletePolicy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			AddOrUpdateRetentionPolicyDialog.ShowDialog(this, deletePolicy, readOnly: true);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the panel heights that DoLayout stacks. Labels and links given an empty resource
		/// name get their text from the Load handler rather than from the localizer.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.localizer = new FormLocalizer(this.components);
			this.pnlNoRetention = new Panel();
			this.lblNoRetention_RemoveAnyTime = new MSLabel();
			this.lblNoRetention_NoRetentionPolicy = new MSLabel();
			this.glNoRetention_NoRetentionDate = new GroupLabel();
			this.pnlMinimumRetention = new Panel();
			this.lkMinimumRetention_MinimumRetentionDatePolicy = new MSLinkLabel();
			this.lblMinimumRetention_MayRemoveAfterDate = new MSLabel();
			this.lblMinimumRetention_MinimumRetentionDateUntil = new MSLabel();
			this.glMinimumRetention_MinimumRetentionDate = new GroupLabel();
			this.pnlRetentionDate = new Panel();
			this.lkRetentionDate_DeletePolicy = new MSLinkLabel();
			this.lkRetentionDate_RetentionDatePolicy = new MSLinkLabel();
			this.lblRetentionDate_AutomaticRemoveAfterDate = new MSLabel();
			this.lblRetentionDate_RetentionDateUntil = new MSLabel();
			this.glRetentionDate_RetentionDate = new GroupLabel();
			this.pnlMinimumMaximumRetention = new Panel();
			this.lblMinimumMaximumRetention_MayRemoveAfterDate = new MSLabel();
			this.lkMinimumMaximumRetention_DeletePolicy = new MSLinkLabel();
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate = new MSLabel();
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy = new MSLinkLabel();
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil = new MSLabel();
			this.glMinimumMaximumRetention_MaximumRetentionDate = new GroupLabel();
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy = new MSLinkLabel();
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil = new MSLabel();
			this.glMinimumMaximumRetention_MinimumRetentionDate = new GroupLabel();
			this.btnOk = new MSButton();
			((ISupportInitialize)this.localizer).BeginInit();
			this.pnlNoRetention.SuspendLayout();
			this.pnlMinimumRetention.SuspendLayout();
			this.pnlRetentionDate.SuspendLayout();
			this.pnlMinimumMaximumRetention.SuspendLayout();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "MessageRetentionDetailsDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.RetentionPolicies.UI";
			// 
			// pnlNoRetention
			// 
			this.pnlNoRetention.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlNoRetention.Controls.Add(this.lblNoRetention_RemoveAnyTime);
			this.pnlNoRetention.Controls.Add(this.lblNoRetention_NoRetentionPolicy);
			this.pnlNoRetention.Controls.Add(this.glNoRetention_NoRetentionDate);
			this.pnlNoRetention.Location = new Point(0, 0);
			this.pnlNoRetention.Name = "pnlNoRetention";
			this.localizer.SetPropertyName(this.pnlNoRetention, "");
			this.localizer.SetResourceName(this.pnlNoRetention, "");
			this.pnlNoRetention.Size = new Size(561, 75);
			this.pnlNoRetention.TabIndex = 0;
			// 
			// lblNoRetention_RemoveAnyTime
			// 
			this.lblNoRetention_RemoveAnyTime.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblNoRetention_RemoveAnyTime.Location = new Point(18, 50);
			this.lblNoRetention_RemoveAnyTime.Name = "lblNoRetention_RemoveAnyTime";
			this.localizer.SetPropertyName(this.lblNoRetention_RemoveAnyTime, "");
			this.localizer.SetResourceName(this.lblNoRetention_RemoveAnyTime, "RemoveAnyTime");
			this.lblNoRetention_RemoveAnyTime.Size = new Size(533, 13);
			this.lblNoRetention_RemoveAnyTime.TabIndex = 2;
			// 
			// lblNoRetention_NoRetentionPolicy
			// 
			this.lblNoRetention_NoRetentionPolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblNoRetention_NoRetentionPolicy.Location = new Point(18, 29);
			this.lblNoRetention_NoRetentionPolicy.Name = "lblNoRetention_NoRetentionPolicy";
			this.localizer.SetPropertyName(this.lblNoRetention_NoRetentionPolicy, "");
			this.localizer.SetResourceName(this.lblNoRetention_NoRetentionPolicy, "NoRetentionPolicy");
			this.lblNoRetention_NoRetentionPolicy.Size = new Size(533, 13);
			this.lblNoRetention_NoRetentionPolicy.TabIndex = 1;
			// 
			// glNoRetention_NoRetentionDate
			// 
			this.glNoRetention_NoRetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.glNoRetention_NoRetentionDate.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
			this.glNoRetention_NoRetentionDate.Location = new Point(3, 3);
			this.glNoRetention_NoRetentionDate.Name = "glNoRetention_NoRetentionDate";
			this.localizer.SetPropertyName(this.glNoRetention_NoRetentionDate, "");
			this.localizer.SetResourceName(this.glNoRetention_NoRetentionDate, "NoRetentionDate");
			this.glNoRetention_NoRetentionDate.Size = new Size(554, 23);
			this.glNoRetention_NoRetentionDate.TabIndex = 0;
			// 
			// pnlMinimumRetention
			// 
			this.pnlMinimumRetention.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlMinimumRetention.Controls.Add(this.lkMinimumRetention_MinimumRetentionDatePolicy);
			this.pnlMinimumRetention.Controls.Add(this.lblMinimumRetention_MayRemoveAfterDate);
			this.pnlMinimumRetention.Controls.Add(this.lblMinimumRetention_MinimumRetentionDateUntil);
			this.pnlMinimumRetention.Controls.Add(this.glMinimumRetention_MinimumRetentionDate);
			this.pnlMinimumRetention.Location = new Point(0, 81);
			this.pnlMinimumRetention.Name = "pnlMinimumRetention";
			this.localizer.SetPropertyName(this.pnlMinimumRetention, "");
			this.localizer.SetResourceName(this.pnlMinimumRetention, "");
			this.pnlMinimumRetention.Size = new Size(561, 90);
			this.pnlMinimumRetention.TabIndex = 3;
			// 
			// lkMinimumRetention_MinimumRetentionDatePolicy
			// 
			this.lkMinimumRetention_MinimumRetentionDatePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkMinimumRetention_MinimumRetentionDatePolicy.AutoEllipsis = true;
			this.lkMinimumRetention_MinimumRetentionDatePolicy.Location = new Point(18, 43);
			this.lkMinimumRetention_MinimumRetentionDatePolicy.Name = "lkMinimumRetention_MinimumRetentionDatePolicy";
			this.localizer.SetPropertyName(this.lkMinimumRetention_MinimumRetentionDatePolicy, "");
			this.localizer.SetResourceName(this.lkMinimumRetention_MinimumRetentionDatePolicy, "");
			this.lkMinimumRetention_MinimumRetentionDatePolicy.Size = new Size(533, 13);
			this.lkMinimumRetention_MinimumRetentionDatePolicy.TabIndex = 0;
			this.lkMinimumRetention_MinimumRetentionDatePolicy.TabStop = true;
			this.lkMinimumRetention_MinimumRetentionDatePolicy.Text = "[MinimumRetentionDatePolicy]";
			this.lkMinimumRetention_MinimumRetentionDatePolicy.LinkClicked += this.lkMinimumRetentionDatePolicy_LinkClicked;
			// 
			// lblMinimumRetention_MayRemoveAfterDate
			// 
			this.lblMinimumRetention_MayRemoveAfterDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumRetention_MayRemoveAfterDate.Location = new Point(18, 66);
			this.lblMinimumRetention_MayRemoveAfterDate.Name = "lblMinimumRetention_MayRemoveAfterDate";
			this.localizer.SetPropertyName(this.lblMinimumRetention_MayRemoveAfterDate, "");
			this.localizer.SetResourceName(this.lblMinimumRetention_MayRemoveAfterDate, "MayRemoveAfterDate");
			this.lblMinimumRetention_MayRemoveAfterDate.Size = new Size(533, 13);
			this.lblMinimumRetention_MayRemoveAfterDate.TabIndex = 2;
			// 
			// lblMinimumRetention_MinimumRetentionDateUntil
			// 
			this.lblMinimumRetention_MinimumRetentionDateUntil.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumRetention_MinimumRetentionDateUntil.Location = new Point(18, 29);
			this.lblMinimumRetention_MinimumRetentionDateUntil.Name = "lblMinimumRetention_MinimumRetentionDateUntil";
			this.localizer.SetPropertyName(this.lblMinimumRetention_MinimumRetentionDateUntil, "");
			this.localizer.SetResourceName(this.lblMinimumRetention_MinimumRetentionDateUntil, "");
			this.lblMinimumRetention_MinimumRetentionDateUntil.Size = new Size(533, 13);
			this.lblMinimumRetention_MinimumRetentionDateUntil.TabIndex = 1;
			this.lblMinimumRetention_MinimumRetentionDateUntil.Text = "[MinimumRetentionDateUntil]";
			// 
			// glMinimumRetention_MinimumRetentionDate
			// 
			this.glMinimumRetention_MinimumRetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.glMinimumRetention_MinimumRetentionDate.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
			this.glMinimumRetention_MinimumRetentionDate.Location = new Point(3, 3);
			this.glMinimumRetention_MinimumRetentionDate.Name = "glMinimumRetention_MinimumRetentionDate";
			this.localizer.SetPropertyName(this.glMinimumRetention_MinimumRetentionDate, "");
			this.localizer.SetResourceName(this.glMinimumRetention_MinimumRetentionDate, "MinimumRetentionDate");
			this.glMinimumRetention_MinimumRetentionDate.Size = new Size(551, 23);
			this.glMinimumRetention_MinimumRetentionDate.TabIndex = 0;
			// 
			// pnlRetentionDate
			// 
			this.pnlRetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlRetentionDate.Controls.Add(this.lkRetentionDate_DeletePolicy);
			this.pnlRetentionDate.Controls.Add(this.lkRetentionDate_RetentionDatePolicy);
			this.pnlRetentionDate.Controls.Add(this.lblRetentionDate_AutomaticRemoveAfterDate);
			this.pnlRetentionDate.Controls.Add(this.lblRetentionDate_RetentionDateUntil);
			this.pnlRetentionDate.Controls.Add(this.glRetentionDate_RetentionDate);
			this.pnlRetentionDate.Location = new Point(0, 177);
			this.pnlRetentionDate.Name = "pnlRetentionDate";
			this.localizer.SetPropertyName(this.pnlRetentionDate, "");
			this.localizer.SetResourceName(this.pnlRetentionDate, "");
			this.pnlRetentionDate.Size = new Size(561, 108);
			this.pnlRetentionDate.TabIndex = 4;
			// 
			// lkRetentionDate_DeletePolicy
			// 
			this.lkRetentionDate_DeletePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkRetentionDate_DeletePolicy.AutoEllipsis = true;
			this.lkRetentionDate_DeletePolicy.Location = new Point(18, 80);
			this.lkRetentionDate_DeletePolicy.Name = "lkRetentionDate_DeletePolicy";
			this.localizer.SetPropertyName(this.lkRetentionDate_DeletePolicy, "");
			this.localizer.SetResourceName(this.lkRetentionDate_DeletePolicy, "");
			this.lkRetentionDate_DeletePolicy.Size = new Size(533, 13);
			this.lkRetentionDate_DeletePolicy.TabIndex = 3;
			this.lkRetentionDate_DeletePolicy.TabStop = true;
			this.lkRetentionDate_DeletePolicy.Text = "[DeletePolicy]";
			this.lkRetentionDate_DeletePolicy.LinkClicked += this.lkDeletePolicy_LinkClicked;
			// 
			// lkRetentionDate_RetentionDatePolicy
			// 
			this.lkRetentionDate_RetentionDatePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkRetentionDate_RetentionDatePolicy.AutoEllipsis = true;
			this.lkRetentionDate_RetentionDatePolicy.Location = new Point(18, 43);
			this.lkRetentionDate_RetentionDatePolicy.Name = "lkRetentionDate_RetentionDatePolicy";
			this.localizer.SetPropertyName(this.lkRetentionDate_RetentionDatePolicy, "");
			this.localizer.SetResourceName(this.lkRetentionDate_RetentionDatePolicy, "");
			this.lkRetentionDate_RetentionDatePolicy.Size = new Size(533, 13);
			this.lkRetentionDate_RetentionDatePolicy.TabIndex = 0;
			this.lkRetentionDate_RetentionDatePolicy.TabStop = true;
			this.lkRetentionDate_RetentionDatePolicy.Text = "[MinimumRetentionDatePolicy]";
			this.lkRetentionDate_RetentionDatePolicy.LinkClicked += this.lkMinimumRetentionDatePolicy_LinkClicked;
			// 
			// lblRetentionDate_AutomaticRemoveAfterDate
			// 
			this.lblRetentionDate_AutomaticRemoveAfterDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblRetentionDate_AutomaticRemoveAfterDate.Location = new Point(18, 66);
			this.lblRetentionDate_AutomaticRemoveAfterDate.Name = "lblRetentionDate_AutomaticRemoveAfterDate";
			this.localizer.SetPropertyName(this.lblRetentionDate_AutomaticRemoveAfterDate, "");
			this.localizer.SetResourceName(this.lblRetentionDate_AutomaticRemoveAfterDate, "AutomaticRemoveAfterDate");
			this.lblRetentionDate_AutomaticRemoveAfterDate.Size = new Size(533, 13);
			this.lblRetentionDate_AutomaticRemoveAfterDate.TabIndex = 2;
			// 
			// lblRetentionDate_RetentionDateUntil
			// 
			this.lblRetentionDate_RetentionDateUntil.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblRetentionDate_RetentionDateUntil.Location = new Point(18, 29);
			this.lblRetentionDate_RetentionDateUntil.Name = "lblRetentionDate_RetentionDateUntil";
			this.localizer.SetPropertyName(this.lblRetentionDate_RetentionDateUntil, "");
			this.localizer.SetResourceName(this.lblRetentionDate_RetentionDateUntil, "");
			this.lblRetentionDate_RetentionDateUntil.Size = new Size(533, 13);
			this.lblRetentionDate_RetentionDateUntil.TabIndex = 1;
			this.lblRetentionDate_RetentionDateUntil.Text = "[MinimumRetentionDateUntil]";
			// 
			// glRetentionDate_RetentionDate
			// 
			this.glRetentionDate_RetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.glRetentionDate_RetentionDate.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
			this.glRetentionDate_RetentionDate.Location = new Point(3, 3);
			this.glRetentionDate_RetentionDate.Name = "glRetentionDate_RetentionDate";
			this.localizer.SetPropertyName(this.glRetentionDate_RetentionDate, "");
			this.localizer.SetResourceName(this.glRetentionDate_RetentionDate, "RetentionDate");
			this.glRetentionDate_RetentionDate.Size = new Size(554, 23);
			this.glRetentionDate_RetentionDate.TabIndex = 0;
			// 
			// pnlMinimumMaximumRetention
			// 
			this.pnlMinimumMaximumRetention.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.pnlMinimumMaximumRetention.Controls.Add(this.lblMinimumMaximumRetention_MayRemoveAfterDate);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lkMinimumMaximumRetention_DeletePolicy);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lblMinimumMaximumRetention_MaximumRetentionDateUntil);
			this.pnlMinimumMaximumRetention.Controls.Add(this.glMinimumMaximumRetention_MaximumRetentionDate);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy);
			this.pnlMinimumMaximumRetention.Controls.Add(this.lblMinimumMaximumRetention_MinimumRetentionDateUntil);
			this.pnlMinimumMaximumRetention.Controls.Add(this.glMinimumMaximumRetention_MinimumRetentionDate);
			this.pnlMinimumMaximumRetention.Location = new Point(0, 291);
			this.pnlMinimumMaximumRetention.Name = "pnlMinimumMaximumRetention";
			this.localizer.SetPropertyName(this.pnlMinimumMaximumRetention, "");
			this.localizer.SetResourceName(this.pnlMinimumMaximumRetention, "");
			this.pnlMinimumMaximumRetention.Size = new Size(561, 191);
			this.pnlMinimumMaximumRetention.TabIndex = 5;
			// 
			// lblMinimumMaximumRetention_MayRemoveAfterDate
			// 
			this.lblMinimumMaximumRetention_MayRemoveAfterDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumMaximumRetention_MayRemoveAfterDate.Location = new Point(18, 66);
			this.lblMinimumMaximumRetention_MayRemoveAfterDate.Name = "lblMinimumMaximumRetention_MayRemoveAfterDate";
			this.localizer.SetPropertyName(this.lblMinimumMaximumRetention_MayRemoveAfterDate, "");
			this.localizer.SetResourceName(this.lblMinimumMaximumRetention_MayRemoveAfterDate, "MayRemoveAfterDate");
			this.lblMinimumMaximumRetention_MayRemoveAfterDate.Size = new Size(533, 13);
			this.lblMinimumMaximumRetention_MayRemoveAfterDate.TabIndex = 8;
			// 
			// lkMinimumMaximumRetention_DeletePolicy
			// 
			this.lkMinimumMaximumRetention_DeletePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkMinimumMaximumRetention_DeletePolicy.AutoEllipsis = true;
			this.lkMinimumMaximumRetention_DeletePolicy.Location = new Point(18, 163);
			this.lkMinimumMaximumRetention_DeletePolicy.Name = "lkMinimumMaximumRetention_DeletePolicy";
			this.localizer.SetPropertyName(this.lkMinimumMaximumRetention_DeletePolicy, "");
			this.localizer.SetResourceName(this.lkMinimumMaximumRetention_DeletePolicy, "");
			this.lkMinimumMaximumRetention_DeletePolicy.Size = new Size(533, 13);
			this.lkMinimumMaximumRetention_DeletePolicy.TabIndex = 2;
			this.lkMinimumMaximumRetention_DeletePolicy.TabStop = true;
			this.lkMinimumMaximumRetention_DeletePolicy.Text = "[DeletePolicy]";
			this.lkMinimumMaximumRetention_DeletePolicy.LinkClicked += this.lkDeletePolicy_LinkClicked;
			// 
			// lblMinimumMaximumRetention_AutomaticRemoveAfterDate
			// 
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate.Location = new Point(18, 149);
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate.Name = "lblMinimumMaximumRetention_AutomaticRemoveAfterDate";
			this.localizer.SetPropertyName(this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate, "");
			this.localizer.SetResourceName(this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate, "AutomaticRemoveAfterDate");
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate.Size = new Size(533, 13);
			this.lblMinimumMaximumRetention_AutomaticRemoveAfterDate.TabIndex = 7;
			// 
			// lkMinimumMaximumRetention_MaximumRetentionDatePolicy
			// 
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.AutoEllipsis = true;
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Location = new Point(18, 126);
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Name = "lkMinimumMaximumRetention_MaximumRetentionDatePolicy";
			this.localizer.SetPropertyName(this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy, "");
			this.localizer.SetResourceName(this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy, "");
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Size = new Size(533, 13);
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.TabIndex = 1;
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.TabStop = true;
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.Text = "[MaximumRetentionDatePolicy]";
			this.lkMinimumMaximumRetention_MaximumRetentionDatePolicy.LinkClicked += this.lkMaximumRetentionDatePolicy_LinkClicked;
			// 
			// lblMinimumMaximumRetention_MaximumRetentionDateUntil
			// 
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.Location = new Point(18, 112);
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.Name = "lblMinimumMaximumRetention_MaximumRetentionDateUntil";
			this.localizer.SetPropertyName(this.lblMinimumMaximumRetention_MaximumRetentionDateUntil, "");
			this.localizer.SetResourceName(this.lblMinimumMaximumRetention_MaximumRetentionDateUntil, "");
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.Size = new Size(533, 13);
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.TabIndex = 5;
			this.lblMinimumMaximumRetention_MaximumRetentionDateUntil.Text = "[MaximumRetentionDateUntil]";
			// 
			// glMinimumMaximumRetention_MaximumRetentionDate
			// 
			this.glMinimumMaximumRetention_MaximumRetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.glMinimumMaximumRetention_MaximumRetentionDate.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
			this.glMinimumMaximumRetention_MaximumRetentionDate.Location = new Point(3, 86);
			this.glMinimumMaximumRetention_MaximumRetentionDate.Name = "glMinimumMaximumRetention_MaximumRetentionDate";
			this.localizer.SetPropertyName(this.glMinimumMaximumRetention_MaximumRetentionDate, "");
			this.localizer.SetResourceName(this.glMinimumMaximumRetention_MaximumRetentionDate, "MaximumRetentionDate");
			this.glMinimumMaximumRetention_MaximumRetentionDate.Size = new Size(551, 23);
			this.glMinimumMaximumRetention_MaximumRetentionDate.TabIndex = 4;
			// 
			// lkMinimumMaximumRetention_MinimumRetentionDatePolicy
			// 
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.AutoEllipsis = true;
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Location = new Point(18, 43);
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Name = "lkMinimumMaximumRetention_MinimumRetentionDatePolicy";
			this.localizer.SetPropertyName(this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy, "");
			this.localizer.SetResourceName(this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy, "");
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Size = new Size(533, 13);
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.TabIndex = 0;
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.TabStop = true;
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.Text = "[MinimumRetentionDatePolicy]";
			this.lkMinimumMaximumRetention_MinimumRetentionDatePolicy.LinkClicked += this.lkMinimumRetentionDatePolicy_LinkClicked;
			// 
			// lblMinimumMaximumRetention_MinimumRetentionDateUntil
			// 
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.Location = new Point(18, 29);
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.Name = "lblMinimumMaximumRetention_MinimumRetentionDateUntil";
			this.localizer.SetPropertyName(this.lblMinimumMaximumRetention_MinimumRetentionDateUntil, "");
			this.localizer.SetResourceName(this.lblMinimumMaximumRetention_MinimumRetentionDateUntil, "");
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.Size = new Size(533, 13);
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.TabIndex = 1;
			this.lblMinimumMaximumRetention_MinimumRetentionDateUntil.Text = "[MinimumRetentionDateUntil]";
			// 
			// glMinimumMaximumRetention_MinimumRetentionDate
			// 
			this.glMinimumMaximumRetention_MinimumRetentionDate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.glMinimumMaximumRetention_MinimumRetentionDate.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
			this.glMinimumMaximumRetention_MinimumRetentionDate.Location = new Point(3, 3);
			this.glMinimumMaximumRetention_MinimumRetentionDate.Name = "glMinimumMaximumRetention_MinimumRetentionDate";
			this.localizer.SetPropertyName(this.glMinimumMaximumRetention_MinimumRetentionDate, "");
			this.localizer.SetResourceName(this.glMinimumMaximumRetention_MinimumRetentionDate, "MinimumRetentionDate");
			this.glMinimumMaximumRetention_MinimumRetentionDate.Size = new Size(551, 23);
			this.glMinimumMaximumRetention_MinimumRetentionDate.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnOk.DialogResult = DialogResult.OK;
			this.btnOk.Location = new Point(478, 506);
			this.btnOk.Name = "btnOk";
			this.localizer.SetPropertyName(this.btnOk, "");
			this.localizer.SetResourceName(this.btnOk, "OK");
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.UseVisualStyleBackColor = true;
			// 
			// MessageRetentionDetailsDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(562, 542);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.pnlMinimumMaximumRetention);
			this.Controls.Add(this.pnlRetentionDate);
			this.Controls.Add(this.pnlMinimumRetention);
			this.Controls.Add(this.pnlNoRetention);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageRetentionDetailsDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "RetentionDetails");
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += this.RetentionDetailsDialog_Load;
			((ISupportInitialize)this.localizer).EndInit();
			this.pnlNoRetention.ResumeLayout(false);
			this.pnlMinimumRetention.ResumeLayout(false);
			this.pnlRetentionDate.ResumeLayout(false);
			this.pnlMinimumMaximumRetention.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
