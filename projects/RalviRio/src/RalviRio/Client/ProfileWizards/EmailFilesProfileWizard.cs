/*
 * Starts the email-file import wizard. Non-admin users and the Home product get a plain
 * file-system profile with no dialog; everyone else goes through EmailFilesProfileWizardDialog.
 * showEditor is set true before either path.
 */
using System.Windows.Forms;

using RalviRio.Common.Types;

namespace RalviRio.Client.ProfileWizards
{

	public class EmailFilesProfileWizard : ProfileWizardBase
	{

		#region Private Fields

		private Connector _connector = new ExchangeProfileResources();

		#endregion

		#region Public Methods



		public EmailFilesProfileWizard() { }

		public override Profile2 Run(IWin32Window owner, out bool showEditor)
		{
			showEditor = true;
			if (!ClientContext.Current.UserInfo.IsAdmin || ProductInfo.ProductType == ProductType.Home) return new FileSystemImportProfile(new RpcProfileAdapter(ClientContext.Current));
			return EmailFilesProfileWizardDialog.ShowDialogEx(owner);
		}

		public override string GetImageKey()
		{
			return "FileSystem";
		}

		public override string GetDisplayName()
		{
			return StringResources.WizardEmailFiles;
		}

		#endregion
	}

}
