/*
 * Lists the profiles whose connector is a key of GraphConnectorOf, all checked. On Convert it asks
 * the server to switch each checked profile to its mapped connector, then reloads the list. The
 * list box and _profiles are filled together, so row i of the list is entry i of _profiles.
 * ShowToolDialog is the only way in: it builds the dialog, loads the profiles and shows it
 * modally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Client.ProfileConversion
{
    /// <summary>
    /// Converts archiving profiles of the Microsoft 365 connectors that read mailboxes through Exchange Web Services
    /// ("Microsoft365", "M365China") to the connectors that read them through Microsoft Graph ("MS365GraphGlobal",
    /// "MS365GraphChina"), keeping their settings (ProfileConnectorChange): the dashboard's "EWSConversion" notice.
    /// </summary>
    internal sealed class ProfileConversionDialog : Form
    {
        /// <summary>
        /// Keys are matched without regard to case. A profile is offered only if its connector is a
        /// key, and the value is the connector it is changed to.
        /// </summary>
        private static readonly Dictionary<string, string> GraphConnectorOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Microsoft365", "MS365GraphGlobal" },
            { "M365China", "MS365GraphChina" },
        };

        private readonly CheckedListBox lstProfiles = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly List<ProfileInfo> _profiles = new List<ProfileInfo>();

        private ProfileConversionDialog()
        {
            Text = "Convert Microsoft 365 Profiles";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Size = new Size(480, 360);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var btnClose = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            var btnConvert = new Button { Text = "Convert", AutoSize = true };
            btnConvert.Click += BtnConvert_Click;
            buttons.Controls.Add(btnClose);
            buttons.Controls.Add(btnConvert);
            Controls.Add(lstProfiles);
            // The list is added before the bottom panel, so the panel takes its strip first and
            // the filled list gets the rest.
            Controls.Add(buttons);
            CancelButton = btnClose;
        }

        private void LoadProfiles()
        {
            _profiles.Clear();
            lstProfiles.Items.Clear();
            foreach (ProfileInfo profile in ClientContext.Current.Intf.ProfileList(null))
            {
                if (profile.Connector != null && GraphConnectorOf.ContainsKey(profile.Connector))
                {
                    _profiles.Add(profile);
                    lstProfiles.Items.Add(profile.Owner + ": " + profile.Name, true);
                }
            }
        }

        /// <summary>
        /// Convert has no DialogResult, so the dialog stays open. One try covers the whole loop, so
        /// the first failing call ends it and any profile changed before that stays changed. The
        /// list is reloaded either way, so a profile whose connector is no longer a key drops out.
        /// </summary>
        private void BtnConvert_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < _profiles.Count; i++)
                {
                    if (!lstProfiles.GetItemChecked(i))
                        continue;
                    ProfileInfo profile = _profiles[i];
                    ClientContext.Current.Intf.ProfileConnectorChange(profile.ProfileID.Value, GraphConnectorOf[profile.Connector], profile.Properties ?? new PropertyBag());
                }
            }
            catch (Exception ex)
            {
                MessageDisplay.Exception(this, ex);
            }
            LoadProfiles();
        }

        public static void ShowToolDialog(IWin32Window owner)
        {
            using (var dialog = new ProfileConversionDialog())
            {
                dialog.LoadProfiles();
                dialog.ShowDialog(owner);
            }
        }
    }
}
