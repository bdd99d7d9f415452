/*
 * Checks for a newer version behind a progress dialog, then takes one of three paths. It tells the
 * user no update exists, or opens a web page when no download link is given. Otherwise, after the
 * user confirms, it downloads the installer to the temp directory and records it as the program to
 * start on restart with the matching arguments.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common.Progress;

namespace RalviRio.Client.Home {

	public static class HomeAutoUpdate {

		// Returns true if program should exit now to allow downloaded update to install
		public static bool Run(IWin32Window owner) {

			PropertySet propset = null;
			ProgressDialog.Show(owner, SR.AutoUpdateCheck, ProgressFlags.Threadsafe, _ => propset = UpdateChecker.RalviRioUpdateCheck(null));

			// Only the exact value "1" counts as available; a missing key defaults to "0".
			var updateAvailable = !(propset.Get("Update-Available", "0") != "1");
			if (!updateAvailable) {
				MessageDisplay.Information(owner, SR.AutoUpdateNotAvailable);
				return false;
			}

			var version = propset.Get("Update-Version", "unknown");
			var updateDownloadUrl = propset.Get("Update-Download-Url", null);
			var updateDownloadFileName = propset.Get("Update-Download-FileName", string.Format("RalviRioHomeSetup-{0}.exe", version));
			var updateWebsiteUrl = propset.Get("Update-Website-Url", null);

			// Without a download URL the user is sent to the update website, or to the home page
			// link when that is missing too, and nothing is downloaded.
			if (updateDownloadUrl == null) {
				if (updateWebsiteUrl != null) {
					BrowserLauncher.OpenInWebBrowser(updateWebsiteUrl, false);
				} else {
					BrowserLauncher.OpenInWebBrowser(GetRalviRioHomeUrl(), false);
				}
				return false;
			}

			if (!MessageDisplay.Confirm(owner, SR.AutoUpdateAvailable(ProductInfo.GetFullAppName(false), version))) {
				return false;
			}

			// Rejects names containing "..", "\\" or "/", so that Path.Combine yields a file
			// directly inside the temp directory.
			if ((updateDownloadFileName.Contains("..") || updateDownloadFileName.Contains("\\") || updateDownloadFileName.Contains("/"))) {
				throw new Exception("Invalid file name.");
			}
			var updateDownloadLocalPath = Path.Combine(RalviRio.Core.MSTemp.GetTempFileDirectory(), updateDownloadFileName);


			ProgressDialog.Show(owner, SR.AutoUpdateDownload, ProgressFlags.Threadsafe, (ProgressContext dialog) => {
				var wc = new WebClient();
				using var inStream = wc.OpenRead(updateDownloadUrl);
				using var outStream = FileOpener.OpenCreate(updateDownloadLocalPath);
				dialog.ShowCancelButton();
				long bytesRead = 0;
				byte[] buffer = new byte[0x10000];
				var bytesReadNow = inStream.Read(buffer, 0, 0x10000);
				while (bytesReadNow > 0) {
					outStream.Write(buffer, 0, bytesReadNow);
					bytesRead += bytesReadNow;
					// Copies in 65536-byte chunks and shows the running total in whole kilobytes;
					// for example, 150000 bytes shows as "146 KB".
					var kbytes = bytesRead / 1024;
					dialog.SetStatusText(kbytes.ToString("#,##0", CultureInfo.CurrentCulture) + " KB");
					dialog.SafeToCancel();
					bytesReadNow = inStream.Read(buffer, 0, 0x10000);
				}
			});
			Program.RestartFileName = updateDownloadLocalPath;
			Program.RestartArguments = "run-by-software";
			if (PortableMode.IsPortable) {
				// The portable base directory is passed as quoted Base64 of its UTF-8 bytes, so
				// spaces or quotes in the path stay inside one argument.
				Program.RestartArguments += " \"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(PortableMode.PortableBaseDirectory)) + "\"";
			}
			return true;
		}

		public static string GetRalviRioHomeUrl() {
			return HomePageLinkBuilder.CreateHomePageGo("updatecheck", null).Product(ProductInfo.GetFullAppName(true)).ToUrlString();
		}

	}
}
