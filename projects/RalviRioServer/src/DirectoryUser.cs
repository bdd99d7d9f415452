/*
 * A user as a directory service lists it (DirectoryGetUsers, DirectorySync): user name, full name,
 * distinguished name and e-mail addresses, and after a sync what the sync does to the archive's
 * user of that name. Sorted by user name, ignoring case. The client calls it DirectorySyncResult.
 */
using System;

internal enum DirectorySyncAction
{
	None,
	Added,
	Modified,
	Deleted
}

internal sealed class DirectoryUser : IComparable<DirectoryUser>
{
	public string UserName { get; set; }

	public string FullName { get; set; }

	public string DistinguishedName { get; set; }

	public string[] SmtpAddresses { get; set; }

	public DirectorySyncAction State { get; set; }

	public int CompareTo(DirectoryUser other)
	{
		return string.Compare(UserName, other.UserName, StringComparison.InvariantCultureIgnoreCase);
	}
}
