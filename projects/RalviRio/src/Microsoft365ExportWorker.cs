/// <summary>
/// Export worker shared by both Microsoft 365 export profiles; beyond the base worker it only keeps
/// a typed reference to the profile.
/// </summary>
sealed class Microsoft365ExportWorker : MailboxExportWorkerBase
{
    readonly Microsoft365ExportProfileBase exportProfile;

    public Microsoft365ExportWorker(Microsoft365ExportProfileBase exportProfile)
        : base(exportProfile)
    {
        this.exportProfile = exportProfile;
    }
}
