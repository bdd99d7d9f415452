/*
 * Shows a modal dialog with three radio options and turns the user's choice into a new, unsaved
 * profile, or null if the user does not confirm. The constructor builds the controls, applies
 * localized text and loads the icon. When OK is clicked, the multiple-mailbox option must first
 * pass a configuration check before the dialog may close. ShowDialogEx then reads which radio
 * button is checked and creates the matching profile.
 */
using System;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
  [HelpTopic("arch_filesystem")]
  public partial class EmailFilesProfileWizardDialog : MSForm
  {

    public EmailFilesProfileWizardDialog()
    {
      InitializeComponent();
      // This runs after InitializeComponent because the localizer can only fill in the resource
      // names that the designer code registered there.
      this.localizer.Execute(this.GetType().Assembly);
      this.picture.Image = IconLoader.Load("FileSystem", 48);
    }

    //####################################################################
    public static Profile2 ShowDialogEx(IWin32Window owner)
    {
      using (EmailFilesProfileWizardDialog wizardDialog = new EmailFilesProfileWizardDialog())
      {
        // Cancel, Escape or closing the window all give a result other than OK.
        if (wizardDialog.ShowDialog(owner) != DialogResult.OK)
        {
          return null;
        }
        if (wizardDialog.rdbMailboxSingle.Checked)
        { // single mailbox profile
          // Accepts .eml and .msg files and ignores the product's own headers, while the export
          // option below accepts only .eml and reads them.
          return new FileSystemImportProfile(new RpcProfileAdapter(ClientContext.Current)) { CustomFileExtensions = "eml msg", ReadXRalviRioHeaders = false };
        }
        else if (wizardDialog.rdbMailboxMultiple.Checked)
        { // multiple mailboxes profile
          return new MultipleMailboxProfile(new RpcProfileAdapter(ClientContext.Current));
        }
        else if (wizardDialog.rdbMailboxExport.Checked)
        { // export profile
          return new FileSystemImportProfile(new RpcProfileAdapter(ClientContext.Current)) { CustomFileExtensions = "eml", ReadXRalviRioHeaders = true };
        }
        return null; // should not happen
      }
    }

    //####################################################################
    private void btnHelp_Click(object sender, EventArgs e)
    {
      HelpService.ProcessHelpRequest(this);
    }


    //####################################################################
    private void btnOK_Click(object sender, EventArgs e)
    {
      // The OK button has no DialogResult of its own, so returning here leaves the dialog open for
      // the user to fix the configuration.
      if (rdbMailboxMultiple.Checked &&
        !UsersAndEmailAddressesConfiguration.CheckConfig(this, rdbMailboxMultiple.Text))
      {
        return;
      }
      DialogResult = DialogResult.OK;
    }
  }
}
