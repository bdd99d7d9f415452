namespace RalviRio.Api
{
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal sealed class SR
	{
		public static System.Globalization.CultureInfo Culture
		{
			get { return ResourceAccessor.Culture; }
			set { ResourceAccessor.Culture = value; }
		}

		public static string SmtpSettingsToolTestBodyText
		{
			get { return ResourceAccessor.GetString("SmtpSettingsToolTestBodyText"); }
		}

		public static string SmtpSettingsToolTestSubject
		{
			get { return ResourceAccessor.GetString("SmtpSettingsToolTestSubject"); }
		}

		public SR()
		{
		}

		[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class ResourceAccessor
		{
			public const string SmtpSettingsToolTestBodyText = "SmtpSettingsToolTestBodyText";
			public const string SmtpSettingsToolTestSubject = "SmtpSettingsToolTestSubject";

			private static System.Resources.ResourceManager resourceManager =
				new System.Resources.ResourceManager("RalviRio.Api.SR", typeof(SR).Assembly);
			private static System.Globalization.CultureInfo _culture = null;

			public static System.Globalization.CultureInfo Culture
			{
				get { return _culture; }
				set { _culture = value; }
			}

			public static string GetString(string key)
			{
				return resourceManager.GetString(key, _culture);
			}

			public static string GetString(string key, object[] args)
			{
				return string.Format(resourceManager.GetString(key, _culture), args);
			}

			public ResourceAccessor()
			{
			}
		}
	}
}
