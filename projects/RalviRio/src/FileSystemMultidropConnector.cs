/*
 * Registers the file-system multidrop import connector with a fixed internal name and image key, a
 * localized display name, and import profiles of type MultipleMailboxProfile bound to the given
 * host.
 */
using RalviRio.Common.Types;
using SR = RalviRio.Connectors.FileSystemMultidrop.SR;

internal sealed class FileSystemMultidropConnector : Connector {
    #region constructor
    public FileSystemMultidropConnector() { }
    #endregion
    #region connector methods
    public override string GetInternalName() {
        return "FSMultidrop";
    }
    public override string GetDisplayName() {
        return SR.DisplayName;
    }
    public override string GetImageKey() {
        return "FileSystem";
    }
    public override ImportProfile2 CreateImportProfile(IServerContext host) {
        return new MultipleMailboxProfile(host);
    }
    #endregion
}
