using System.CodeDom.Compiler;
using System.Globalization;
using System.Resources;

namespace RalviRio.Client.CredentialManager
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	public class SR
	{
		public static CultureInfo Culture
		{
			get
			{
				return SR.Keys.Culture;
			}
			set
			{
				SR.Keys.Culture = value;
			}
		}

		public static string CreateCertificateReplacementWarning
		{
			get
			{
				return SR.Keys.GetString("CreateCertificateReplacementWarning");
			}
		}

		public static string CreateKeyPairReplacementWarning
		{
			get
			{
				return SR.Keys.GetString("CreateKeyPairReplacementWarning");
			}
		}

		public static string CredentialDescriptionDuplicateWarning
		{
			get
			{
				return SR.Keys.GetString("CredentialDescriptionDuplicateWarning");
			}
		}

		public static string CredentialsDelete(string description)
		{
			return SR.Keys.GetString("CredentialsDelete", new object[] { description });
		}

		public static string CredentialTypeOffice365Modern
		{
			get
			{
				return SR.Keys.GetString("CredentialTypeOffice365Modern");
			}
		}

		public static string CredentialTypeSignedEnvelope
		{
			get
			{
				return SR.Keys.GetString("CredentialTypeSignedEnvelope");
			}
		}

		public static string CredentialTypeUnknown
		{
			get
			{
				return SR.Keys.GetString("CredentialTypeUnknown");
			}
		}

		public static string CredManagerOffice365MDialog_CreateTitle
		{
			get
			{
				return SR.Keys.GetString("CredManagerOffice365MDialog_CreateTitle");
			}
		}

		public static string CredManagerOffice365MDialog_EditTitle
		{
			get
			{
				return SR.Keys.GetString("CredManagerOffice365MDialog_EditTitle");
			}
		}

		public static string SelfSignedCertificateFailedToCreate
		{
			get
			{
				return SR.Keys.GetString("SelfSignedCertificateFailedToCreate");
			}
		}

		public static string SelfSignedCertificateMessage
		{
			get
			{
				return SR.Keys.GetString("SelfSignedCertificateMessage");
			}
		}

		public static string SignedEnvelopeCredentialsDialog_CreateTitle
		{
			get
			{
				return SR.Keys.GetString("SignedEnvelopeCredentialsDialog_CreateTitle");
			}
		}

		public static string SignedEnvelopeCredentialsDialog_EditTitle
		{
			get
			{
				return SR.Keys.GetString("SignedEnvelopeCredentialsDialog_EditTitle");
			}
		}

		public SR()
		{
		}

		[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
		public class Keys
		{
			public const string CreateCertificateReplacementWarning = "CreateCertificateReplacementWarning";

			public const string CreateKeyPairReplacementWarning = "CreateKeyPairReplacementWarning";

			public const string CredentialDescriptionDuplicateWarning = "CredentialDescriptionDuplicateWarning";

			public const string CredentialsDelete = "CredentialsDelete";

			public const string CredentialTypeOffice365Modern = "CredentialTypeOffice365Modern";

			public const string CredentialTypeSignedEnvelope = "CredentialTypeSignedEnvelope";

			public const string CredentialTypeUnknown = "CredentialTypeUnknown";

			public const string CredManagerOffice365MDialog_CreateTitle = "CredManagerOffice365MDialog_CreateTitle";

			public const string CredManagerOffice365MDialog_EditTitle = "CredManagerOffice365MDialog_EditTitle";

			public const string SelfSignedCertificateFailedToCreate = "SelfSignedCertificateFailedToCreate";

			public const string SelfSignedCertificateMessage = "SelfSignedCertificateMessage";

			public const string SignedEnvelopeCredentialsDialog_CreateTitle = "SignedEnvelopeCredentialsDialog_CreateTitle";

			public const string SignedEnvelopeCredentialsDialog_EditTitle = "SignedEnvelopeCredentialsDialog_EditTitle";

			private static System.Resources.ResourceManager resourceManager;

			private static CultureInfo _culture;

			public static CultureInfo Culture
			{
				get
				{
					return SR.Keys._culture;
				}
				set
				{
					SR.Keys._culture = value;
				}
			}

			static Keys()
			{
				SR.Keys.resourceManager = new System.Resources.ResourceManager("RalviRio.Client.CredentialManager.SR", typeof(SR).Assembly);
				SR.Keys._culture = null;
			}

			public Keys()
			{
			}

			public static string GetString(string key)
			{
				return SR.Keys.resourceManager.GetString(key, SR.Keys._culture);
			}

			public static string GetString(string key, object[] args)
			{
				return string.Format(SR.Keys.resourceManager.GetString(key, SR.Keys._culture), args);
			}
		}
	}
}
