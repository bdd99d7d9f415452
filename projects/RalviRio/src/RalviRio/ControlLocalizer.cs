using System.ComponentModel;

namespace RalviRio {

	/// <summary>
	/// The resource localizer of a user control.
	/// </summary>
	public class ControlLocalizer : ResourceLocalizer {

		public ControlLocalizer() {
		}

		public ControlLocalizer(IContainer container) : base(container) {
		}
	}
}
