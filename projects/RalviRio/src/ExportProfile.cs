/*
 * Base for export profiles: it stores the export scope as a serialized string in the property bag,
 * rebuilds the scope object from it on demand, and hands the actual work to an ExportWorker
 * created by the derived class.
 */
using RalviRio.Common.Types;
using RalviRio.Connectors;
using System;

public abstract class ExportProfile : Profile2
{
	public ExportProfile(IServerContext host) : base(host)
	{
	}

	public abstract ExportWorker CreateExportWorker();
	
	public override ProfileWorker CreateWorker()
	{
		return CreateExportWorker();
	}
	
	public string Scope
	{
		get { return this["scope"]; }
		set { this["scope"] = value; }
	}

    public string ScopeFormat
    {
        get { return this["scopeFormat"]; }
        set { this["scopeFormat"] = value; }
    }

    /// <summary>
    /// Held only in this field, not in the property bag, so it is not persisted; when set,
    /// ExportWorker uses it instead of the stored scope.
    /// </summary>
    private ExportScope overrideScope;

    public ExportScope OverrideScope
    {
        get { return overrideScope; }
        set { overrideScope = value; }
    }

	public ExportScope CreateExportScope()
	{
	    return ExportScope.Deserialize(ProfileHost, Scope);
	}

	public override string EffectiveTargetUserFolder
	{
		get { return null; }
	}

	public void SetTemporaryName()
	{
        this.Name = ConnectorResources.TemporaryExportName(this.GetDisplayName());
	}

	public virtual bool ExportSupportsAnyFiles
	{
		get { return false; }
	}

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings result = base.GetSummary();
	    result.Folders = CreateExportScope().GetDisplayText();
		return result;
	}

    public bool RetainFolderStructure
    {
        get
        {
            // Any value other than "0", including a missing one, reads as true, so folder
            // structure is kept by default.
            string value = this["retainFolderStructure"];
            return value != "0";
        }
        set
        {
            this["retainFolderStructure"] = Convert.ToInt32(value).ToString();
        }
    }
}
