/*
 * Binds an email-generator import profile to this editor's text boxes. ReadFromProfile copies the
 * URL and the three folder counts into the controls, and WriteToProfile parses them back, stores
 * them and then checks each one through Validate.
 */
namespace RalviRio.Client.Profiles
{
    public partial class EmailGeneratorImportProfileEditor : ProfileEditorBase
    {
        public EmailGeneratorImportProfileEditor()
        {
            InitializeComponent();
        }

        public override void ReadFromProfile(Profile2 profile)
        {
            base.ReadFromProfile(profile);
            // The cast throws InvalidCastException if the host passes any other profile type.
            EmailGeneratorImportProfile emailGeneratorProfile = (EmailGeneratorImportProfile)profile;

            this.edtUrl.Text = emailGeneratorProfile.Url;
            this.edtFolderCountLevel1.Text = emailGeneratorProfile.FolderCountLevel1.ToString();
            this.edtFolderCountLevel2.Text = emailGeneratorProfile.FolderCountLevel2.ToString();
            this.edtFolderCountLevel3.Text = emailGeneratorProfile.FolderCountLevel3.ToString();
        }

        public override void WriteToProfile(Profile2 profile)
        {
            base.WriteToProfile(profile);
            EmailGeneratorImportProfile emailGeneratorProfile = (EmailGeneratorImportProfile)profile;

            emailGeneratorProfile.Url = edtUrl.TextNormalized;
            // When ToInt32 yields null, the count is stored as 0, which the > 0 check below then
            // flags for that box.
            emailGeneratorProfile.FolderCountLevel1 = TextNormalizer.ToInt32(this.edtFolderCountLevel1.Text) ?? 0;
            emailGeneratorProfile.FolderCountLevel2 = TextNormalizer.ToInt32(this.edtFolderCountLevel2.Text) ?? 0;
            emailGeneratorProfile.FolderCountLevel3 = TextNormalizer.ToInt32(this.edtFolderCountLevel3.Text) ?? 0;

            // Checks run only after every value is stored, so the profile already holds the
            // entered values when a field is flagged.
            Validate(emailGeneratorProfile.Url != null, edtUrl);
            Validate(emailGeneratorProfile.FolderCountLevel1 > 0, edtFolderCountLevel1);
            Validate(emailGeneratorProfile.FolderCountLevel2 > 0, edtFolderCountLevel2);
            Validate(emailGeneratorProfile.FolderCountLevel3 > 0, edtFolderCountLevel3);
        }
    }
}
