using System.ComponentModel;

namespace RalviRio {

	/// <summary>
	/// The resource localizer of a configuration page.
	/// </summary>
	public class ComponentLocalizer : ResourceLocalizer {

		public ComponentLocalizer() {
		}

		public ComponentLocalizer(IContainer container) : base(container) {
		}
	}
}
