/*
 * Lets an admin choose among single-mailbox, batch and multidrop Google profiles and returns a new
 * profile for that choice. Cancelling returns null. The two multi-user options must pass a
 * users-and-addresses configuration check before OK closes the dialog. ShowDialogEx reads the
 * radio buttons only after the dialog has returned OK, while it is still inside the using block.
 */
using System;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
  [HelpTopic("gapps_introduction")]
  public partial class GoogleAppsProfileWizardDialog : MSForm
  {

    public GoogleAppsProfileWizardDialog()
    {
      InitializeComponent();
      this.localizer.Execute(this.GetType().Assembly);
      this.picture.Image = IconLoader.Load("GoogleMail", 48);
    }

    //####################################################################
    public static Profile2 ShowDialogEx(IWin32Window owner)
    {
      using (GoogleAppsProfileWizardDialog wizardDialog = new GoogleAppsProfileWizardDialog())
      {
        if (wizardDialog.ShowDialog(owner) != DialogResult.OK)
        {
          return null;
        }
        if (wizardDialog.rdbMailboxSingle.Checked)
        { // single mailbox profile
          // A service-account client is used here, unlike the installed-app client that non-admins
          // get directly from the wizard.
          return new GoogleAppsImportProfile(new RpcProfileAdapter(ClientContext.Current), OAuthClientType.OAuthServiceAccount);
        }
        else if (wizardDialog.rdbMailboxMultiple.Checked)
        { // multiple mailboxes profile
          return new GoogleAppsBatchImportProfile(new RpcProfileAdapter(ClientContext.Current));
        }
        else if (wizardDialog.rdbMailboxMultiDrop.Checked)
        { // multidrop profile
          // Both target folders are the connector's default folder names prefixed with the literal
          // "{u-email}/" placeholder.
          return new MultidropMailboxProfile(new RpcProfileAdapter(ClientContext.Current)) { 
            SubType = MultidropMailboxProfile.MultidropSubType.GoogleApps,
            InboxRelativeTargetFolder = "{u-email}/" + GoogleAppsConnector.DefaultInboxTargetFolder(),
            SentRelativeTargetFolder = "{u-email}/" + GoogleAppsConnector.DefaultSentItemsTargetFolder() 
          };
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
      if (rdbMailboxMultiple.Checked || rdbMailboxMultiDrop.Checked)
      {
        // The outer condition guarantees that one of the two options is checked, so if the
        // multiple option is not checked, the multidrop one is.
        string requestingButtonText = rdbMailboxMultiple.Checked ? rdbMailboxMultiple.Text : rdbMailboxMultiDrop.Text;

        // The label of the selected option is passed to the check; if the check fails, the method
        // returns early and DialogResult stays unset, so the dialog remains open.
        if (!UsersAndEmailAddressesConfiguration.CheckConfig(this, requestingButtonText))
        {
          return;
        }
      }
      DialogResult = DialogResult.OK;
    }
  }

}
