/*
 * Generic directory-service settings pages, each built as a two-column table with one row per
 * global property key. A subclass constructor calls AddSetting once per key, and the order of
 * those calls sets both the row order and the order of reading and writing. ReadSettings and
 * WriteSettings walk the same key and control list. Check boxes map to boolean properties, and
 * text boxes map to string properties. Three sealed subclasses cover generic LDAP, Kerio and
 * IceWarp.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
    /// <summary>
    /// A directory-services subpage that edits global properties of the server (public.ldap.&lt;type&gt;.*, the keys the
    /// server's directory classes read), one row per setting: text, password or yes/no.
    /// </summary>
    public abstract class PageDirectoryServicesSettingsSubpage : MSUserControl, IPageDirectoryServicesSubpage
    {
        /// <summary>
        /// Text and Password both produce a text box, and Password masks the input; YesNo produces
        /// a check box.
        /// </summary>
        protected enum SettingKind { Text, Password, YesNo }

        /// <summary>
        /// These are the key and control pairs in the order they were added; the key is the global
        /// property name that is read and written.
        /// </summary>
        private readonly List<KeyValuePair<string, Control>> _settings = new List<KeyValuePair<string, Control>>();
        /// <summary>
        /// The table sizes itself and docks at the top, so rows stack as they are added.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Top, Padding = new Padding(4) };

        protected PageDirectoryServicesSettingsSubpage()
        {
            this.Controls.Add(_table);
        }

        protected void AddSetting(string key, string label, SettingKind kind)
        {
            Control control;
            // A check box carries its own label, so YesNo rows leave column 0 empty.
            if (kind == SettingKind.YesNo)
                control = new CheckBox { Text = label, AutoSize = true };
            else
                control = new TextBox { Width = 320, UseSystemPasswordChar = kind == SettingKind.Password };
            // The post-increment returns the old count; for example, the first call uses row 0 and
            // leaves RowCount at 1.
            int row = _table.RowCount++;
            if (kind != SettingKind.YesNo)
                _table.Controls.Add(new Label { Text = label + ":", AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            _table.Controls.Add(control, 1, row);
            _settings.Add(new KeyValuePair<string, Control>(key, control));
        }

        /// <summary>
        /// A missing boolean property reads as unchecked.
        /// </summary>
        public void ReadSettings()
        {
            foreach (var setting in _settings)
            {
                if (setting.Value is CheckBox checkBox)
                    checkBox.Checked = ClientContext.Current.StoreGetGlobalPropertyBool(setting.Key) ?? false;
                else
                    setting.Value.Text = ClientContext.Current.StoreGetGlobalProperty(setting.Key);
            }
        }

        /// <summary>
        /// Text is normalized before it is stored, and check boxes are stored as booleans.
        /// </summary>
        public bool WriteSettings()
        {
            foreach (var setting in _settings)
            {
                if (setting.Value is CheckBox checkBox)
                    ClientContext.Current.StoreSetGlobalProperty(setting.Key, checkBox.Checked, null);
                else
                    ClientContext.Current.StoreSetGlobalProperty(setting.Key, TextNormalizer.Normalize(setting.Value.Text), null);
            }
            // No value is validated, so this always reports success.
            return true;
        }
    }

    /// <summary>
    /// A generic LDAP server (LdapGeneric): server, protocol, account, base DN, filters and the attributes users are read from.
    /// </summary>
    public sealed class PageDirectoryServicesLdap : PageDirectoryServicesSettingsSubpage
    {
        /// <summary>
        /// The row order on the page follows these calls.
        /// </summary>
        public PageDirectoryServicesLdap()
        {
            AddSetting("public.ldap.generic.server", "Server", SettingKind.Text);
            AddSetting("public.ldap.generic.protocol", "Protocol", SettingKind.Text);
            AddSetting("public.ldap.generic.ignoreSslPolicyErrors", "Ignore SSL policy errors", SettingKind.YesNo);
            AddSetting("public.ldap.generic.userName", "User name", SettingKind.Text);
            // This is a masked text box; its value is read and written as plain text like the
            // other text rows.
            AddSetting("public.ldap.generic.password", "Password", SettingKind.Password);
            AddSetting("public.ldap.generic.baseDN", "Base DN", SettingKind.Text);
            AddSetting("public.ldap.generic.filter", "User filter", SettingKind.Text);
            AddSetting("public.ldap.generic.groupsFilter", "Group filter", SettingKind.Text);
            AddSetting("public.ldap.generic.attr.userName", "User name attribute", SettingKind.Text);
            AddSetting("public.ldap.generic.attr.fullName", "Full name attribute", SettingKind.Text);
            AddSetting("public.ldap.generic.attr.smtpAddresses", "E-mail addresses attribute", SettingKind.Text);
            // This setting is stored as free text, not chosen from a list.
            AddSetting("public.ldap.generic.authenticationProtocol", "Authentication", SettingKind.Text);
        }
    }

    /// <summary>
    /// Kerio Connect: its administration server and account, and the IMAP server users sign in through.
    /// </summary>
    public sealed class PageDirectoryServicesKerio : PageDirectoryServicesSettingsSubpage
    {
        public PageDirectoryServicesKerio()
        {
            // These are the Kerio administration server settings, followed by the IMAP server used
            // for signing in.
            AddSetting("public.ldap.kerio.server", "Server", SettingKind.Text);
            AddSetting("public.ldap.kerio.ignoreSslPolicyErrors", "Ignore SSL policy errors", SettingKind.YesNo);
            AddSetting("public.ldap.kerio.userName", "User name", SettingKind.Text);
            AddSetting("public.ldap.kerio.password", "Password", SettingKind.Password);
            AddSetting("public.ldap.kerio.auth.imap.host", "IMAP server", SettingKind.Text);
            AddSetting("public.ldap.kerio.auth.imap.protocol", "IMAP protocol", SettingKind.Text);
            AddSetting("public.ldap.kerio.auth.imap.ignoreSslPolicyErrors", "Ignore SSL policy errors (IMAP)", SettingKind.YesNo);
        }
    }

    /// <summary>
    /// IceWarp: the address of its API and the administrator account.
    /// </summary>
    public sealed class PageDirectoryServicesIceWarp : PageDirectoryServicesSettingsSubpage
    {
        public PageDirectoryServicesIceWarp()
        {
            // The URL row is a plain text box and its value is not checked before it is stored.
            AddSetting("public.ldap.icewarp.url", "URL", SettingKind.Text);
            AddSetting("public.ldap.icewarp.ignoreSslPolicyErrors", "Ignore SSL policy errors", SettingKind.YesNo);
            AddSetting("public.ldap.icewarp.userName", "User name", SettingKind.Text);
            AddSetting("public.ldap.icewarp.password", "Password", SettingKind.Password);
        }
    }
}
