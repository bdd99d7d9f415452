/// <summary>
/// Export worker that binds a GoogleAppsExportProfile to the mailbox export base class, which
/// receives the same profile.
/// </summary>
internal sealed class GoogleAppsExportWorker : MailboxExportWorkerBase
{
    private GoogleAppsExportProfile _googleAppsExportProfile;
    public GoogleAppsExportWorker(GoogleAppsExportProfile googleAppsExportProfile) : base(googleAppsExportProfile) 
    {
        _googleAppsExportProfile = googleAppsExportProfile;
    }
}
