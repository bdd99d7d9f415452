/// <summary>
/// Base for import workers; keeps the ImportProfile2 it was built for and exposes it to derived
/// workers.
/// </summary>
public abstract class ImportWorker : ReportingWorker
{
    private ImportProfile2 importProfile;

    protected ImportProfile2 ImportProfile
    {
        get { return importProfile; }
    }

    protected ImportWorker(ImportProfile2 importProfile) : base(importProfile)
    {
        this.importProfile = importProfile;
    }
}
