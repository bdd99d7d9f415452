// Stand-in for the maker's registration of the program as a Google "installed application" (OAuth client ID and
// secret for Gmail consent, not in the first commit): empty, so Google's consent and token endpoints refuse it.
internal static class GoogleAppCredentials
{
	public const string ClientID = "";
	public const string ClientSecret = "";
}
