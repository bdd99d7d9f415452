using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace RalviRio {

	/// <summary>
	/// Sets the texts of a form's components from the resource strings named by SetResourceName:
	/// the string ResourcePrefix + name of the resources ResourceSource goes to the property named by
	/// SetPropertyName (Text when none is named).
	/// </summary>
	[ProvideProperty("ResourceName", typeof(object))]
	[ProvideProperty("PropertyName", typeof(object))]
	public class ResourceLocalizer : Component, IExtenderProvider, ISupportInitialize {

		private readonly Dictionary<object, string> resourceNames = new Dictionary<object, string>();
		private readonly Dictionary<object, string> propertyNames = new Dictionary<object, string>();
		private readonly List<object> components = new List<object>();

		public ResourceLocalizer() {
		}

		public ResourceLocalizer(IContainer container) {
			container?.Add(this);
		}

		/// <summary>
		/// The base name of the resources the strings are read from, e.g. "RalviRio.Client.UI".
		/// </summary>
		public string ResourceSource { get; set; }

		/// <summary>
		/// Put before every resource name, e.g. "LoginDialog_".
		/// </summary>
		public string ResourcePrefix { get; set; }

		public bool CanExtend(object extendee) {
			return extendee != null && extendee != this;
		}

		public string GetResourceName(object component) {
			return resourceNames.TryGetValue(component, out var name) ? name : "";
		}

		public void SetResourceName(object component, string name) {
			if (!components.Contains(component)) {
				components.Add(component);
			}
			resourceNames[component] = name ?? "";
		}

		public string GetPropertyName(object component) {
			return propertyNames.TryGetValue(component, out var name) ? name : "";
		}

		public void SetPropertyName(object component, string name) {
			if (!components.Contains(component)) {
				components.Add(component);
			}
			propertyNames[component] = name ?? "";
		}

		public void BeginInit() {
		}

		public void EndInit() {
		}

		/// <summary>
		/// Applies the resource strings of the assembly to the components.
		/// </summary>
		public void Execute(Assembly assembly) {
			if (string.IsNullOrEmpty(ResourceSource)) {
				return;
			}
			var resourceManager = new ResourceManager(ResourceSource, assembly);
			foreach (var component in components) {
				var resourceName = GetResourceName(component);
				if (resourceName.Length == 0) {
					continue;
				}
				string text;
				try {
					text = resourceManager.GetString((ResourcePrefix ?? "") + resourceName);
				} catch (MissingManifestResourceException) {
					return;
				}
				if (text == null) {
					continue;
				}
				var propertyName = GetPropertyName(component);
				if (propertyName.Length == 0) {
					propertyName = "Text";
				}
				var property = component.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
				if (property != null && property.CanWrite && property.PropertyType == typeof(string)) {
					property.SetValue(component, text, null);
				}
			}
		}
	}
}
