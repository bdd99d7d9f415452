using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;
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

		/// <summary>
		/// Shows a worker's or connector's messages, one paragraph each with its type (information, warning, error).
		/// </summary>
		public static void ShowUserMessages(IWin32Window owner, IEnumerable<ReportMessage> messages) {
			var html = new StringBuilder("<html><body style=\"font-family: Tahoma, sans-serif; font-size: 9pt\">");
			foreach (ReportMessage message in messages) {
				html.Append("<p><b>").Append(WebUtility.HtmlEncode(message.Type.ToString())).Append(":</b> ")
					.Append(WebUtility.HtmlEncode(message.Text ?? string.Empty)).Append("</p>");
			}
			html.Append("</body></html>");
			ShowDialog(owner, html.ToString(), 2f, null);
		}
	}
}
