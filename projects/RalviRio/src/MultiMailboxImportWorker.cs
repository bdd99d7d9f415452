/// <summary>
/// Batch import worker that runs a directory sync before the base builds the per-user import
/// profiles, if the profile asks for it.
/// </summary>
internal sealed class MultiMailboxImportWorker : BatchImportWorkerBase
{
    private MultiMailboxImportProfile mmImportProfile;

    public MultiMailboxImportWorker(MultiMailboxImportProfile mmImportProfile) : base(mmImportProfile)
    {
        this.mmImportProfile = mmImportProfile;
    }

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();
        if (mmImportProfile.PerformDirectorySync)
            DirectorySynchronizer.Synchronize(mmImportProfile.ProfileHost.Service);
    }
}
