using System.ComponentModel;

namespace RalviRio {

	/// <summary>
	/// A component without a window that a localizer can hold a resource name for.
	/// </summary>
	public class LocalizedComponent : Component {

		public LocalizedComponent() {
		}

		public LocalizedComponent(IContainer container) {
			container?.Add(this);
		}

		public string Text { get; set; }
	}
}
