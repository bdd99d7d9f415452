/// <summary>
/// Batch import worker that runs the base preparation step before the per-user import profiles are
/// built. When the profile's PerformDirectorySync flag is set, it then synchronizes the directory
/// through the host service.
/// </summary>
internal sealed class Microsoft365BatchImportWorker2
    : BatchImportWorkerBase
{
    Microsoft365BatchImportProfileBase2 microsoft365BatchImportProfile;

    public Microsoft365BatchImportWorker2(Microsoft365BatchImportProfileBase2 microsoft365BatchImportProfile)
        : base(microsoft365BatchImportProfile)
    {
        this.microsoft365BatchImportProfile = microsoft365BatchImportProfile;
    }

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();

        if (microsoft365BatchImportProfile.PerformDirectorySync)
        {
            DirectorySynchronizer.Synchronize(microsoft365BatchImportProfile.ProfileHost.Service);
        }
    }
}
