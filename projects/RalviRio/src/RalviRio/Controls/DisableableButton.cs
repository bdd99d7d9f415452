using System;
using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A branded button that can be disabled for some seconds, counting them down on its face.
	/// </summary>
	public class DisableableButton : BrandableButton {

		private readonly Timer timer = new Timer { Interval = 1000 };
		private int secondsLeft;
		private string originalText;
		private Func<bool> enableCondition;

		public DisableableButton() {
			timer.Tick += (sender, e) => {
				if (--secondsLeft <= 0) {
					DisableCounter();
					Enabled = enableCondition == null || enableCondition();
				} else {
					Text = originalText + " (" + secondsLeft + ")";
				}
			};
		}

		/// <summary>
		/// Disables the button for the seconds; afterwards it is enabled when the condition holds.
		/// </summary>
		public void DisableFor(int seconds, Func<bool> enableCondition) {
			DisableCounter();
			this.enableCondition = enableCondition;
			originalText = Text;
			secondsLeft = seconds;
			Enabled = false;
			Text = originalText + " (" + secondsLeft + ")";
			timer.Start();
		}

		/// <summary>
		/// Stops a countdown and restores the text.
		/// </summary>
		public void DisableCounter() {
			if (timer.Enabled) {
				timer.Stop();
				Text = originalText;
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
