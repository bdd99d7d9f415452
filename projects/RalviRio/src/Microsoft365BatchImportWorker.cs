/// <summary>
/// Batch import worker for Microsoft 365 profiles. Its one addition to the base worker runs before
/// the per-user profiles are created: when PerformDirectorySync is set, it first synchronizes the
/// directory through the profile host's service.
/// </summary>
sealed class Microsoft365BatchImportWorker : BatchImportWorkerBase
{
    Microsoft365BatchImportProfileBase microsoft365BatchImportProfile;

    public Microsoft365BatchImportWorker(Microsoft365BatchImportProfileBase microsoft365BatchImportProfile)
        : base(microsoft365BatchImportProfile)
    {
        this.microsoft365BatchImportProfile = microsoft365BatchImportProfile;
    }

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();

        if (this.microsoft365BatchImportProfile.PerformDirectorySync)
        {
            DirectorySynchronizer.Synchronize(microsoft365BatchImportProfile.ProfileHost.Service);
        }
    }
}
