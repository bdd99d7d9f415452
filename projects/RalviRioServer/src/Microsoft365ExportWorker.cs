/// <summary>
/// Export worker for Microsoft 365 profiles; it keeps the profile and otherwise relies entirely on
/// ExportWorkerBase.
/// </summary>
internal sealed class Microsoft365ExportWorker : ExportWorkerBase
{
    private readonly Microsoft365ExportProfileBase exportProfile;

    public Microsoft365ExportWorker( Microsoft365ExportProfileBase exportProfile )
        : base( exportProfile )
    {
        this.exportProfile = exportProfile;
    }
}
