/// <summary>
/// Import worker for the multi-mailbox profile setup. Before the per-mailbox import profiles are
/// created, it runs the base preparation first. Then, only when the setup's directory-sync flag is
/// set, it synchronizes the directory through the profile host's service.
/// </summary>
internal sealed class ExchangeBatchImportWorker : BatchImportWorkerBase
{
    // Fields

    private MultiMailboxProfileSetup exchangeBatchImportProfile;

    // Constructors

    public ExchangeBatchImportWorker(MultiMailboxProfileSetup exchangeBatchImportProfile)
        : base(exchangeBatchImportProfile)
    {
        this.exchangeBatchImportProfile = exchangeBatchImportProfile;
    }

    // Methods

    protected override void BeforeCreateImportProfiles()
    {
        base.BeforeCreateImportProfiles();

        if (this.exchangeBatchImportProfile.PerformDirectorySync)
            DirectorySynchronizer.Synchronize(this.exchangeBatchImportProfile.ProfileHost.Service);
    }
}
