using System.Windows.Forms;

namespace RalviRio.Controls {

	/// <summary>
	/// A panel that shows a wizard's pages one by one.
	/// </summary>
	public class WizardPanel : Panel {
	}
}
