/*
 * Builds a checklist of the audit event types that apply to the client's current product type,
 * sorted case-insensitively by event type name, and checks each one whose global boolean property
 * is true or whose type is locked. _events and the list items are filled together, so index i in
 * one matches index i in the other; the lock handler and the save loop both depend on that match.
 * Saving asks for a reason first, writes only the flags whose checked state differs from the
 * stored value, then reloads the list from the store.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// The compliance page of the audited events (WellKnownPage.Auditing): one line per event type of the server's
    /// edition (AuditEventCatalog), checked when it is logged (the global property compliance.auditEvent.&lt;type&gt;, as
    /// the server's ComplianceConfiguration keeps it); locked types are always logged. Saving asks for the reason the
    /// audit log keeps.
    /// </summary>
    public class PageAuditing : MSUserControl, IPage
    {
        /// <summary>
        /// CheckOnClick toggles an item on a single click instead of needing a select click first.
        /// </summary>
        private readonly CheckedListBox lstEvents = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<AuditEventInfo> _events = new List<AuditEventInfo>();
        private readonly MSButton btnSave = new MSButton { Text = "Save", AutoSize = true };

        public PageAuditing()
        {
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(btnSave);
            Controls.Add(lstEvents);
            Controls.Add(buttons);
            btnSave.Click += BtnSave_Click;
            // Any attempt to uncheck a locked type is turned back into Checked before it takes
            // effect; the index bound skips items with no matching _events entry.
            lstEvents.ItemCheck += (sender, e) =>
            {
                if (e.Index < _events.Count && _events[e.Index].IsEnabledLocked)
                    e.NewValue = CheckState.Checked;
            };
        }

        public IPageHost Host { get; set; }

        public void Initialize()
        {
            // In the self-test context nothing is loaded, so the list stays empty.
            if (UiSelfTest.__UISelfTestContext)
                return;
            _events.Clear();
            lstEvents.Items.Clear();
            ProductType productType = ClientContext.Current.ProductType;
            // Example: types named Login and audit sort as audit, Login, because case is ignored;
            // types not used by this product type are left out entirely.
            foreach (AuditEventInfo info in AuditEventCatalog.All().Where(i => i.IsUsed(productType)).OrderBy(i => i.EventType.ToString(), StringComparer.CurrentCultureIgnoreCase))
            {
                // Comparing with true makes a missing (null) property count as off.
                bool enabled = info.IsEnabledLocked || ClientContext.Current.StoreGetGlobalPropertyBool(AuditEventNames.FromAuditEventType(info.EventType)) == true;
                _events.Add(info);
                // The enum name is shown when there is no English description.
                lstEvents.Items.Add(info.DescriptionEN ?? info.EventType.ToString(), enabled);
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            string reason;
            // Cancelling the reason dialog returns before anything is written.
            if (!EnterReasonDialog.ShowDialog(this, SRCompliance.ConfirmChangeAuditing, Icons.Lock48, AuditEventType.ComplianceChangeSettings, out reason))
                return;
            try
            {
                for (int i = 0; i < _events.Count; i++)
                {
                    string name = AuditEventNames.FromAuditEventType(_events[i].EventType);
                    bool enabled = lstEvents.GetItemChecked(i);
                    // A missing stored value compares as false, so an unchecked, never-set type
                    // makes no write call.
                    if ((ClientContext.Current.StoreGetGlobalPropertyBool(name) == true) != enabled)
                        ClientContext.Current.StoreSetGlobalProperty(name, enabled, reason);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop; flags already written stay written.
                MessageDisplay.Exception(this, ex);
            }
            // Reloading shows the stored state, including after a partial failure.
            Initialize();
        }
    }
}
