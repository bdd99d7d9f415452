/*
 * Lets the user pick a SeaMonkey profile for import, either from a sorted drop-down of found
 * profiles or from a folder chosen with Browse. Reading a profile falls back to the first listed
 * entry when none is stored. The combo text is written back unchanged, must not be blank, and feeds
 * the suggested profile name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;




namespace RalviRio.Client.Profiles
{
    [HelpTopic("arch_mailclients")]
    public partial class SeaMonkeyImportProfileEditor
        : ProfileEditorBase
    {
        public SeaMonkeyImportProfileEditor()
        {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);

            // Do manual control inits which cannot be performed by the visual designer here
            this.cmbProfile.Items.Clear();
            try
            {
                List<string> profileNames = new List<string>();
                // Only the dictionary keys are listed, sorted so the drop-down order is fixed.
                Dictionary<string, string> profiles = ThunderbirdProfiles.GetSeaMonkeyProfiles();
                if (profiles != null)
                {
                    profileNames.AddRange(profiles.Keys);
                    profileNames.Sort();
                }
                this.cmbProfile.Items.AddRange(profileNames.ToArray());
            }
            catch
            {
                // Any exception while listing profiles leaves the drop-down empty; a profile can
                // still be typed or picked with Browse.
                ;
            }
        }

        #region ProfileEditorBase implementation

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);

            var impProfile = (SeaMonkeyImportProfile)profile;

            this.cmbProfile.Text = impProfile.SeaMonkeyProfile;
            // With no stored profile, the first entry is selected when the list has one.
            if (string.IsNullOrEmpty(this.cmbProfile.Text))
            {
                if (this.cmbProfile.Items.Count > 0)
                {
                    this.cmbProfile.SelectedIndex = 0;
                }
            }

            // Called directly as well, because selecting an index fires the handler only when
            // something is selected.
            this.DoSuggestProfileName();
        }


        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);

            var impProfile = (SeaMonkeyImportProfile)profile;

            // The combo text is stored as typed or picked, without NormStr.
            impProfile.SeaMonkeyProfile = this.cmbProfile.Text;

            this.Validate(NormStr(impProfile.SeaMonkeyProfile) != null, this.cmbProfile);
        }


        private void DoSuggestProfileName()
        {
            var p = this.NormStr(this.cmbProfile.Text);
            // For example, with profile "default" the suggestion is the connector name, a space,
            // then "default"; with blank text it is the connector name alone.
            if (p == null)
            {
                this.SuggestProfileName(new WebMailConnector().GetDisplayName());
            }
            else
            {
                this.SuggestProfileName(new WebMailConnector().GetDisplayName() + " " + p);
            }
        }
        #endregion


        #region UI Events

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (var browser = new FolderBrowserDialog())
            {
                browser.ShowNewFolderButton = false;
                if (browser.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // The chosen folder path replaces the combo text and is stored as is by
                    // WriteToProfile.
                    this.cmbProfile.Text = browser.SelectedPath;
                }
            }
        }

        private void cmbProfile_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.DoSuggestProfileName();
        }
        #endregion
    }
}
