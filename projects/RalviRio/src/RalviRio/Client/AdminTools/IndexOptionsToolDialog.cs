/*
 * A dialog for choosing which attachment file extensions get indexed. The constructor gives the
 * six filter selectors their extension lists and install links and collects them in
 * filterSelectors. Initialize then loads the stored extension list: the selectors get the
 * extensions they cover, and the text box gets the rest. On OK, both sources are merged again. The
 * user is warned about extensions the server reports as missing a filter. Finally the sorted list
 * and the PDF-attachment flag are written back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("tech_index")]
	public partial class IndexOptionsToolDialog : MSForm
	{
		/// <summary>
		/// Initialize must run after construction, when the selectors' FileTypes are set, and
		/// before ShowDialog, so the controls show the stored settings.
		/// </summary>
		public static void ShowToolDialog(IWin32Window owner)
		{
			using (IndexOptionsToolDialog dlg = new IndexOptionsToolDialog())
			{
				dlg.Initialize();
				dlg.ShowDialog(owner);
			}
		}

		private List<RalviRio.Client.AdminTools.IndexOptions.FilterSelector> filterSelectors;
		/// <summary>
		/// Holds the full height taken straight after InitializeComponent. UpdateDialogLayout
		/// shrinks or restores the form from this value.
		/// </summary>
		private readonly int dialogHeight;

		public IndexOptionsToolDialog()
		{
			this.InitializeComponent();
			this.dialogHeight = this.Height;
			this.localizer.Execute(this.GetType().Assembly);

			// Initialize, UpdateEdtAttachments and btnOK_Click walk this list and read each
			// FileTypes, so every selector must be added with its types set.
			this.filterSelectors = new List<AdminTools.IndexOptions.FilterSelector>();

			this.filterPlain.FileTypes = new[] { "txt", "csv" };
			this.filterPlain.FilterInstallUrl = this.BuildIFilterInstallUrl("Plain");
			this.filterSelectors.Add(this.filterPlain);

			this.filterPDF.FileTypes = new[] { "pdf" };
			this.filterPDF.FilterInstallUrl = this.BuildIFilterInstallUrl("PDF");
			this.filterSelectors.Add(this.filterPDF);

			this.filterOffice97.FileTypes = new[] { "doc", "dot", "ppt", "pot", "pps", "xls", "xlt" };
			this.filterOffice97.FilterInstallUrl = this.BuildIFilterInstallUrl("Office97");
			this.filterSelectors.Add(this.filterOffice97);

			this.filterOffice07.FileTypes = new[] { "docx", "dotx", "pptx", "xlsx" };
			this.filterOffice07.FilterInstallUrl = this.BuildIFilterInstallUrl("Office07");
			this.filterSelectors.Add(this.filterOffice07);

			this.filterOpenDoc.FileTypes = new[] { "odt", "ods", "odp" };
			this.filterOpenDoc.FilterInstallUrl = this.BuildIFilterInstallUrl("OpenDoc");
			this.filterSelectors.Add(this.filterOpenDoc);

			this.filterXml.FileTypes = new[] { "xml" };
			this.filterXml.FilterInstallUrl = this.BuildIFilterInstallUrl("xml");
			this.filterSelectors.Add(this.filterXml);
		}

		public string BuildIFilterInstallUrl(string context)
		{
			return HomePageLinkBuilder.CreateHomePageGo("filter", context).OSBitness().ToUrlString();
		}

		private void Initialize()
		{
			string strValue = ClientContext.Current.StoreGetGlobalProperty("system.archiving.indexAttachments");
			string[] activeExtensions = FileExtensionHelper.NormalizeExtensions(strValue);
			var activeExtensionSet = new HashSet<string>(activeExtensions);

			foreach (var filterSelector in filterSelectors)
			{
				filterSelector.UpdateSelected(activeExtensionSet);
			}

			UpdateEdtAttachments(activeExtensions);

			bool indexAttachmentsOfPdf = ClientContext.Current.GlobalProperties.ReadBoolean("system.archiving.indexPDFAttachments") ?? false;
			this.chkIndexAttachmentsOfPdf.Checked = indexAttachmentsOfPdf;
			this.chkIndexAttachmentsOfPdf.Enabled = this.filterPDF.Selected;

			UpdateDialogLayout();
		}

		/// <summary>
		/// Shows only extensions that no selected selector covers. Example: if the set is {txt,
		/// csv, msg} and filterPlain (txt, csv) is selected, the box shows "msg".
		/// </summary>
		private void UpdateEdtAttachments(string[] selectedExtensions)
		{
			HashSet<string> remainingExtensions = new HashSet<string>();
			remainingExtensions.UnionWith(selectedExtensions);

			foreach (var filterSelector in filterSelectors)
			{
				if (filterSelector.Selected)
				{
					foreach (string ext in filterSelector.FileTypes)
					{
						remainingExtensions.Remove(ext);
					}
				}
			}
			this.edtAttachments.Text = String.Join(" ", remainingExtensions);
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// A null result leaves only the selectors' extensions in the selection.
			string strValue = TextNormalizer.Normalize(edtAttachments.Text);

			HashSet<string> combinedSelection = new HashSet<string>();
			if (strValue != null)
			{
				foreach (var ext in FileExtensionHelper.NormalizeExtensions(strValue))
				{
					combinedSelection.Add(ext);
				}
			}

			foreach (var filterSelector in filterSelectors)
			{
				if (filterSelector.Selected)
				{
					foreach (string ext in filterSelector.FileTypes)
					{
						combinedSelection.Add(ext);
					}
				}
			}

			// The server check runs only when something is selected. Extensions get a leading dot
			// for that call only; stored values stay without dots. Choosing Cancel in the warning
			// returns with nothing written and the dialog still open.
			if (combinedSelection.Count > 0)
			{
				string[] missing = ClientContext.Current.Intf.ServerGetMissingFilters(combinedSelection.Select(f => "." + f).ToArray());
				if (missing.Length > 0)
				{
					string msg = StringResources.IndexOptionsMissingFilters + Environment.NewLine + Environment.NewLine + String.Join(Environment.NewLine, missing);
					if (MessageReporter.Show(this, msg, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
					{
						return;
					}
				}
			}

			var combinedSelectionList = combinedSelection.ToList();
			// Sorting gives the stored string a fixed order, whatever order the HashSet yields.
			combinedSelectionList.Sort(StringComparer.InvariantCulture);
			ClientContext.Current.StoreSetGlobalProperty("system.archiving.indexAttachments", String.Join(" ", combinedSelectionList), null);
			ClientContext.Current.GlobalProperties.Write("system.archiving.indexPDFAttachments", this.chkIndexAttachmentsOfPdf.Checked);
			this.DialogResult = DialogResult.OK;
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpRequester.ProcessHelpRequest(this);
		}

		private void UpdateDialogLayout()
		{
			// The warning shows when exactly one of the XML filter and the PDF-attachment option
			// is on. With both on or both off, it is hidden and the form shrinks by the message's
			// height.
			bool showMessage = this.filterXml.Selected ^ this.chkIndexAttachmentsOfPdf.Checked;
			this.msgWarningEInvoice.Visible = showMessage;
			this.Height = showMessage ? this.dialogHeight : (this.dialogHeight - this.msgWarningEInvoice.Height);
		}

		private void filterXml_SelectedChanged(object sender, EventArgs e)
		{
			UpdateDialogLayout();
		}

		private void filterPDF_SelectedChanged(object sender, EventArgs e)
		{
			// Clearing the checkbox here raises CheckedChanged, which lays the dialog out again.
			this.chkIndexAttachmentsOfPdf.Enabled = this.filterPDF.Selected;
			if (!this.chkIndexAttachmentsOfPdf.Enabled)
			{
				this.chkIndexAttachmentsOfPdf.Checked = false;
			}
		}

		private void chkIndexAttachmentsOfPdf_CheckedChanged(object sender, EventArgs e)
		{
			UpdateDialogLayout();
		}
	}
}
