/// <summary>
/// Batch worker for GoogleAppsBatchImportProfile. Before child profiles are created, it runs the
/// base step and then, only if the profile's PerformDirectorySync is set, a directory
/// synchronization.
/// </summary>
internal sealed class GoogleAppsBatchImportWorker : BatchImportWorkerBase
{
    private GoogleAppsBatchImportProfile googleAppsBatchImportProfile;
    public GoogleAppsBatchImportWorker(GoogleAppsBatchImportProfile googleAppsBatchImportProfile) : base(googleAppsBatchImportProfile) 
    {
        this.googleAppsBatchImportProfile = googleAppsBatchImportProfile;
    }

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();

        if (googleAppsBatchImportProfile.PerformDirectorySync)
        {
            DirectorySynchronizer.Synchronize(googleAppsBatchImportProfile.ProfileHost.Service);
        }
    }
}
