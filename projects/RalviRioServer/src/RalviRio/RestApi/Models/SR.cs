using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

namespace RalviRio.RestApi.Models
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal sealed class SR
	{
		public static CultureInfo Culture
		{
			get => Keys.Culture;
			set => Keys.Culture = value;
		}

		public static string RequiredField
		{
			get => Keys.GetString(Keys.RequiredField);
		}

		[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class Keys
		{
			private static ResourceManager resourceManager = new ResourceManager("RalviRio.RestApi.Models.SR", typeof(SR).Assembly);

			private static CultureInfo _culture = null;

			public const string RequiredField = "RequiredField";

			public static CultureInfo Culture
			{
				get => _culture;
				set => _culture = value;
			}

			public static string GetString(string key)
			{
				return resourceManager.GetString(key, _culture);
			}

			public static string GetString(string key, object[] args)
			{
				return string.Format(resourceManager.GetString(key, _culture), args);
			}
		}
	}
}
