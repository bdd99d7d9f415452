namespace RalviRio.Common.Types
{
	internal enum CredentialType
	{
		None,

		Office365_Modern,

		SignedEnvelope,
	}
}
