using System.ComponentModel;

namespace RalviRio {

	/// <summary>
	/// The resource localizer of a form.
	/// </summary>
	public class FormLocalizer : ResourceLocalizer {

		public FormLocalizer() {
		}

		public FormLocalizer(IContainer container) : base(container) {
		}
	}
}
