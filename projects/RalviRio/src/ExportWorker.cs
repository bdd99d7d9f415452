/*
 * Runs an export: it resolves the scope, prepares and initializes it, builds a virtual folder,
 * counts its files for progress, then lets the derived worker copy them in ProcessVirtualFolder.
 * The finally block frees the folder and uninitializes the scope, logging a failure of either so
 * the later cleanup steps still run, and then calls the Uninitialize hook.
 */
using RalviRio.Connectors;
using System;

public abstract class ExportWorker : ReportingWorker
{
	private ExportProfile exportProfile;
	protected int exportFileCount = -1;
	protected int currentFile = 0;
	private ExportBase virtualFileSystem = null;

	public ExportWorker(ExportProfile exportProfile) : base(exportProfile)
	{
		this.exportProfile = exportProfile;
	}

    protected virtual void StepProgress()
    {
        // With currentFile reset to -1 in DoWork, the first call reports 0 and the second 1, each
        // against exportFileCount as the total.
        ++currentFile;
        ReportProgress(currentFile, exportFileCount);
    }

    protected override void DoWork()
    {
        WorkerHelper.WorkerStarting(exportProfile);

        SetTitle(exportProfile.Name);
        WriteLineAndReportStatus(ConnectorResources.ExportWorkerInitializing);

        if (exportProfile is IOutboundSecurity httpExportProfile)
        {
            if (!httpExportProfile.OutboundConnectionSecure)
            {
                // Only a warning; the export continues over the insecure connection.
                UserMessageList.Current.Warning(ConnectorResources.InsecureConnectionForExportProfile, false);
            }
        }

        ExportScope scope;
        if (exportProfile.OverrideScope != null)
        {
            scope = exportProfile.OverrideScope;
        }
        else
        {
            scope = exportProfile.CreateExportScope();
        }
        // Applies the profile's ScopeFormat even to an override scope, and does so before the
        // scope is initialized.
        PrepareScope(scope);

        virtualFileSystem = scope;

        VirtualFolder vfolder = null;
        // Called before the try, so if this hook throws, none of the cleanup in the finally block
        // runs.
        Initialize();
        try
        {
            WriteLineAndReportStatus(ConnectorResources.ExportWorkerPreparing(scope.GetDisplayText()));
            scope.Initialize();
            vfolder = scope.CreateVirtualFolder();
            try
            {
                exportFileCount = vfolder.GetCompleteFileCount();
            }
            catch
            {
                // If the complete count fails for any reason, the total falls back to the count of
                // vfolder.Files.
                exportFileCount = vfolder.Files.Count;
            }
            currentFile = -1;
            WriteLineAndReportStatus(ConnectorResources.ExportWorkerCopying);
            ProcessVirtualFolder(vfolder);
        }
        finally
        {
            WriteLineAndReportStatus(ConnectorResources.ExportWorkerCleaningUp);
            try
            {
                if (vfolder != null) scope.FreeVirtualFolder(vfolder);
            }
            catch (Exception e)
            {
                Logger.Exception("ExportWorkerBase.DoWork:FreeVirtualFolder", e);
            }
            try
            {
                scope.Uninitialize();
            }
            catch (Exception e)
            {
                Logger.Exception("ExportWorkerBase.DoWork:ScopeUninitialize", e);
            }
            Uninitialize();
        }
    }
    protected abstract void ProcessVirtualFolder(VirtualFolder vfolder);

    protected virtual void Initialize()
	{
    }

	protected virtual void Uninitialize()
	{
	}

    protected virtual void PrepareScope(ExportScope scope)
    {
        scope.SetFormat(exportProfile.ScopeFormat);
    }

	protected ExportBase VirtualFileSystem
	{
		get { return virtualFileSystem; }
	}
}
