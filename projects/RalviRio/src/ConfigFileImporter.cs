using System;
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Dialogs;

internal static class ConfigFileImporter
{
	/// <summary>
	/// Loads the configuration from a file.
	/// </summary>
	/// <param name="owner">The owner of the dialog to load the file.</param>
	/// <param name="privateKey">The private key from the file.</param>
	/// <param name="serviceAccountEmailAddress">The service account email address from the file..</param>
	/// <param name="certificateThumbprint">The certificate thumbprint from the file.</param>
	/// <returns>Returns true, if a config was successfully loaded.</returns>
	public static bool LoadConfigFromFile(System.Windows.Forms.IWin32Window owner, out string privateKey, out string serviceAccountEmailAddress, out string certificateThumbprint)
	{
		privateKey = null;
		serviceAccountEmailAddress = null;
		certificateThumbprint = null;

		using (var dialog = new System.Windows.Forms.OpenFileDialog())
		{
		dialog.Title = SR.GoogleApiConfigurationImportTitle;
		dialog.Filter = $"{SR.GoogleApiConfigurationImportFileTypeJSON} (*.json)|*.json";
		dialog.Multiselect = false;

		if (dialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
		{
			var file = new FileInfo(dialog.FileName);

			if (string.Equals(file.Extension, ".json", StringComparison.OrdinalIgnoreCase))
			{

				try
				{
					var config = ServiceAccountConfig.LoadFromFile(file.FullName);
					privateKey = config.PrivateKey;
					serviceAccountEmailAddress = config.ClientEmail;
					certificateThumbprint = config.CertificateThumbPrint;
				}
				catch (Exception)
				{
					MessageDisplay.Show(owner, SR.GoogleApiConfigurationImportInvalidJSONConfig, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
					return false;
				}
			}
			else
			{
				MessageDisplay.Show(owner, SR.GoogleApiConfigurationImportInvalidFileType, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
				return false;
			}
			return true;
		}
		}

		return false;
	}
}
