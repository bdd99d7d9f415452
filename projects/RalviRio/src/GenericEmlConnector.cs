/// <summary>
/// Gives generic EML its connector identity: a fixed internal name, a localized display name and
/// the "Globe" image key.
/// </summary>
sealed class GenericEmlConnector : Connector
{
    public override string GetInternalName()
    {
        return "Generic EML";
    }

    public override string GetDisplayName()
    {
        return RalviRio.Connectors.GenericEml.SR.DisplayName;
    }

    public override string GetImageKey()
    {
        return "Globe";
    }
}
