/*
 * Exports to a local Thunderbird profile. ThunderbirdExportProfile stores the profile name,
 * "default" unless changed, and creates ThunderbirdExportWorker, whose OpenMailbox builds a
 * ProfileMailbox for that name.
 */
using RalviRio;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors;
using RalviRio.Connectors.Mozilla;

internal sealed class ThunderbirdExportWorker : ExportWorkerBase {
   private ThunderbirdExportProfile thunderbirdExportProfile;

   public ThunderbirdExportWorker(ThunderbirdExportProfile thunderbirdExportProfile)
    : base(thunderbirdExportProfile) {
    this.thunderbirdExportProfile = thunderbirdExportProfile;
   }

   /// <summary>
   /// The profile name is read each time the mailbox is opened, so a change made before opening
   /// takes effect.
   /// </summary>
   protected override IMailbox OpenMailbox() {
    return new ProfileMailbox(ClientKind.Thunderbird, this.thunderbirdExportProfile.ThunderbirdProfile);
   }
}

internal sealed class ThunderbirdExportProfile : ExportProfileBase {
    public ThunderbirdExportProfile (ProfileHost2 host) 
        : base(host)
    {
        this.ThunderbirdProfile = "default";
    }

    protected override ConnectorBase CreateConnector()
    {
        return new ThunderbirdConnector();
    }

    public override ExportWorker CreateExportWorker()
    {
        return new ThunderbirdExportWorker(this);
    }

    public string ThunderbirdProfile
    {
        get
        {
           return this["thunderbirdProfile"];
        }
        set
        {
            this["thunderbirdProfile"] = value;
        }
    }

    /// <summary>
    /// Always false for export, whereas the Thunderbird import profile allows it when its profile
    /// value contains a backslash.
    /// </summary>
    public override bool CanRunAsAnyWindowsUser
    {
       get { return false; }
    }

    /// <summary>
    /// Returns a summary of the profile.
    /// </summary>
    public override ProfileSummary GetSummary()
    {
        ProfileSummary summary = base.GetSummary();
        summary.Mailbox = this.ThunderbirdProfile;
        return summary;
    }
}
