using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalviRio.Common.Dialogs {

	/// <summary>
	/// Shows an HTML text (e.g. the product's About page) in a dialog.
	/// </summary>
	internal sealed class HtmlViewerDialog : Form {

		private readonly WebBrowser webBrowser;

		private HtmlViewerDialog(string html, float zoom, string title) {
			Text = title ?? string.Empty;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Size = new Size((int)(300 * zoom), (int)(260 * zoom));
			webBrowser = new WebBrowser {
				Dock = DockStyle.Fill,
				AllowWebBrowserDrop = false,
				IsWebBrowserContextMenuEnabled = false,
				WebBrowserShortcutsEnabled = true,
				DocumentText = html ?? string.Empty,
			};
			var btnClose = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add(webBrowser);
			Controls.Add(btnClose);
			AcceptButton = btnClose;
			CancelButton = btnClose;
		}

		/// <summary>
		/// Shows the HTML; zoom scales the dialog's size.
		/// </summary>
		public static void ShowDialog(IWin32Window owner, string html, float zoom, string title) {
			using (var dialog = new HtmlViewerDialog(html, zoom, title)) {
				dialog.ShowDialog(owner);
			}
		}
	}
}
