/*
 * Connector that names this mailbox source and builds its profiles. The preset given to the
 * constructor is kept and passed to every single-mailbox import profile, while batch and export
 * profiles are built from the host alone. Static properties relay localized messages from the
 * connector's resource class so other code can read them.
 */
using System.Diagnostics.CodeAnalysis;

using RalviRio.Common.Types;

internal sealed class ExchangeProfileResources : Connector
{
    // Fields

    private readonly MailboxKind importProfilePresets;

    // Constructors

    public ExchangeProfileResources()
    {
        // With no preset given, single-mailbox profiles are created with MailboxKind.None.
        this.importProfilePresets = MailboxKind.None;
    }

    public ExchangeProfileResources(MailboxKind importProfilePresets)
    {
        this.importProfilePresets = importProfilePresets;
    }

    // Methods
    public override string GetInternalName() { return "Exchange"; }

    /// <summary>
    /// Unlike the fixed internal name and image key, the display name is read from localized
    /// resources.
    /// </summary>
    public override string GetDisplayName() { return RalviRio.Connectors.Exchange.SR.DisplayName; }

    public override string GetImageKey() { return "Exchange"; }

    /// <summary>
    /// Each call returns a new profile that carries the constructor's preset.
    /// </summary>
    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new ExchangeProfile(host, this.importProfilePresets);
    }

    /// <summary>
    /// The batch profile is built without the preset, so its archive-mailbox options stay at their
    /// defaults.
    /// </summary>
    public override ImportProfileBase CreateBatchImportProfile(IServerContext host)
    {
        return new MultiMailboxProfileSetup(host);
    }

    public override ExportProfile CreateExportProfile(IServerContext host)
    {
        return new ExchangeExportProfile(host);
    }

    /// <summary>
    /// Each wrapper reads through to the resource class on every access; the attributes only
    /// silence code-analysis warnings about these names.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [SuppressMessage("Microsoft.Naming", "CA1716")]
    public static string SRImapNotRecommended { get { return RalviRio.Connectors.Exchange.SR.ImapNotRecommended; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [SuppressMessage("Microsoft.Naming", "CA1716")]
    public static string SRImapNotSupported { get { return RalviRio.Connectors.Exchange.SR.ImapNotSupported; } }

    [SuppressMessage("Microsoft.Globalization", "CA1303")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502")]
    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [SuppressMessage("Microsoft.Naming", "CA1716")]
    public static string SRPop3NotRecommended { get { return RalviRio.Connectors.Exchange.SR.Pop3NotRecommended; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [SuppressMessage("Microsoft.Naming", "CA1716")]
    public static string SRDisplayNameMulti { get { return RalviRio.Connectors.Exchange.SR.DisplayNameMulti; } }

    [SuppressMessage("Microsoft.Naming", "CA1720")]
    [SuppressMessage("Microsoft.Naming", "CA1716")]
    public static string SRDisplayNameMultiArchiveMailboxes { get { return RalviRio.Connectors.Exchange.SR.DisplayNameMultiArchiveMailboxes; } }

    /// <summary>
    /// A fixed value of 2, whatever preset was given.
    /// </summary>
    public override int HomeImportProfileLimitation { get { return 2; } }
}
