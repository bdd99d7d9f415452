/// <summary>
/// Which of a user's passwords a stored hash is for (ArchiveFileGroupManager's password hashes).
/// </summary>
internal enum PasswordType
{
	UserPassword,
	AppPassword
}
