using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A view of HTML content.
	/// </summary>
	public class MSHtmlViewer : WebBrowser {

		public void SetDocumentHtml(string html) {
			DocumentText = html ?? string.Empty;
		}
	}
}
