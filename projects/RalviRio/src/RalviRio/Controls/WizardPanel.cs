using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A panel that shows a wizard's pages one by one. A page that is an IPageValidation is shown only when its
	/// PageShowing agrees (asked with testOnly to look ahead) and is left forward only when its PageAccepting agrees.
	/// Going forward from the last page finishes the wizard.
	/// </summary>
	public class WizardPanel : Panel {

		public enum CanGoNextResult {
			Failed,
			SuccessNextStep,
			SuccessLastPage,
		}

		private Control[] _pages = new Control[0];
		private int _index = -1;

		[System.ComponentModel.Browsable(false)]
		public Control CurrentPage => _index >= 0 && _index < _pages.Length ? _pages[_index] : null;

		public bool IsFinished { get; private set; }

		public bool IsSinglePageWizard => _pages.Length == 1;

		public bool IsLastPage => FindPage(_index + 1, 1, true) < 0;

		public bool IsBackVisible => CanGoBack();

		/// <summary>
		/// Puts the pages into the panel (none shown: the first GoNext shows the first one that wants to be shown) and
		/// returns the size of the biggest page.
		/// </summary>
		public Size SetPages(params Control[] pages) {
			SuspendLayout();
			try {
				Controls.Clear();
				_pages = pages;
				_index = -1;
				IsFinished = false;
				var biggest = Size.Empty;
				foreach (var page in pages) {
					biggest = new Size(Math.Max(biggest.Width, page.Width), Math.Max(biggest.Height, page.Height));
					page.Visible = false;
					page.Dock = DockStyle.Fill;
					Controls.Add(page);
				}
				return biggest;
			} finally {
				ResumeLayout();
			}
		}

		public bool CurrentPageFinalChecksPassed() {
			return !(CurrentPage is IPageValidation validation) || validation.PageAccepting();
		}

		public CanGoNextResult CanGoNext() {
			if (CurrentPage == null) {
				return CanGoNextResult.Failed;
			}
			return FindPage(_index + 1, 1, true) < 0 ? CanGoNextResult.SuccessLastPage : CanGoNextResult.SuccessNextStep;
		}

		public bool CanGoBack() {
			return FindPage(_index - 1, -1, true) >= 0;
		}

		/// <summary>
		/// Shows the next page that wants to be shown; past the last page the wizard is finished.
		/// </summary>
		public bool GoNext() {
			int next = FindPage(_index + 1, 1, false);
			if (next < 0) {
				IsFinished = true;
				return true;
			}
			ShowPage(next);
			return true;
		}

		public bool GoBack() {
			int previous = FindPage(_index - 1, -1, false);
			if (previous < 0) {
				return false;
			}
			ShowPage(previous);
			return true;
		}

		private int FindPage(int start, int step, bool testOnly) {
			for (int i = start; i >= 0 && i < _pages.Length; i += step) {
				if (!(_pages[i] is IPageValidation validation) || validation.PageShowing(testOnly)) {
					return i;
				}
			}
			return -1;
		}

		private void ShowPage(int index) {
			var old = CurrentPage;
			_index = index;
			_pages[index].Visible = true;
			if (old != null && old != _pages[index]) {
				old.Visible = false;
			}
		}
	}
}
