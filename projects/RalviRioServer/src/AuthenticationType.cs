/*
 * How a user signs in: the server's UserAuth (Integrated 0, DirectoryServices 1) with one kind more,
 * Internal, for the service's own built-in accounts.
 */
public enum AuthenticationType
{
	Integrated,
	DirectoryServices,
	Internal
}
