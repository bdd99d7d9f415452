/*
 * A wizard entry that shows no dialog. Run returns a new Windows Live Mail import profile for the
 * current client context and requests the editor.
 */
namespace RalviRio.Client.ProfileWizards
{
  public class WindowsLiveMailProfileWizard : ProfileWizardBase
  {
    public override ExportProfile Run(System.Windows.Forms.IWin32Window owner, out bool showEditor)
    {
      showEditor = true;
      return new WindowsLiveMailImportProfile(new ProfileImportSource(ClientContext.Current));
    }

    public override string GetImageKey()
    {
      return "WindowsLiveMail";
    }

    public override string GetDisplayName()
    {
      return _connector.GetDisplayName();
    }

    /// <summary>
    /// The connector is static, so every instance shares it; it only supplies the display name.
    /// </summary>
    static WindowsLiveMailConnector _connector = new WindowsLiveMailConnector();
  }
}
