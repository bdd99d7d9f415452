/*
 * The Office 365 (EWS) profiles of earlier versions, as the dashboard (ArchiveComplianceService.Dashboard.cs) looks for them among
 * the stored profiles to advise converting them to Microsoft 365 profiles: a profile for several mailboxes (possibly
 * their archive mailboxes or the public folders), one for a single mailbox (possibly its archive mailbox), and the
 * generic one. No connector of this version reads a stored profile into one of them (ConnectorFactory knows none), so
 * the dashboard finds none; they keep the dashboard's rules as written.
 */
internal abstract class Office365MultiMailboxProfile : ProfileRunner
{
	protected Office365MultiMailboxProfile(ProfileHost2 profileHost) : base(profileHost)
	{
	}

	public bool ArchiveMailbox { get; set; }

	public bool PublicFolders { get; set; }
}

internal abstract class Office365SingleMailboxProfile : ProfileRunner
{
	protected Office365SingleMailboxProfile(ProfileHost2 profileHost) : base(profileHost)
	{
	}

	public bool ArchiveMailbox { get; set; }
}

internal abstract class Office365GenericProfile : ProfileRunner
{
	protected Office365GenericProfile(ProfileHost2 profileHost) : base(profileHost)
	{
	}
}
