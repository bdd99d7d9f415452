/*
 * Credential kinds: None, Office365_Modern or SignedEnvelope.
 */
namespace RalviRio.Common.Types
{
	public enum CredentialType
	{
		None,

		Office365_Modern,

		SignedEnvelope,
	}
}
