/*
 * Registers the "EmailGenerator" connector, whose import profile is an EmailGeneratorImportProfile
 * bound to the given server context, shown with the "GlobeDown" image key.
 */
using RalviRio.Connectors;

internal sealed class EmailGeneratorConnector : Connector {

    public override string GetInternalName() {
        return "EmailGenerator";
    }

    public override string GetDisplayName() {
        return "E-mail Generator";
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host) {
        return new EmailGeneratorImportProfile(host);
    }

    public override string GetImageKey() {
        return "GlobeDown";
    }
}
