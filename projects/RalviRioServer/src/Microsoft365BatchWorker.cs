/// <summary>
/// Batch worker that, after the base class's pre-step, runs a directory sync against the profile
/// host's service when PerformDirectorySync is set, before per-user import profiles are created.
/// </summary>
internal sealed class Microsoft365BatchWorker : BatchWorkerBase
{
    private Microsoft365BatchProfileBase microsoft365BatchImportProfile;

    public Microsoft365BatchWorker( Microsoft365BatchProfileBase microsoft365BatchImportProfile )
        : base( microsoft365BatchImportProfile )
    {
        this.microsoft365BatchImportProfile = microsoft365BatchImportProfile;
    }

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();

        if ( microsoft365BatchImportProfile.PerformDirectorySync )
        {
            DirectorySync.Synchronize( microsoft365BatchImportProfile.ProfileHost.Service );
        }
    }
}
