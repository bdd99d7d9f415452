/*
 * Wraps a caller-supplied root folder, display text and optional copy delegate as an export scope,
 * so the scope hands back that folder as it is instead of building one. It has no serialized form,
 * and copying works only when a delegate was supplied.
 */
using System;

sealed class CallbackExportScope : ExportScope
{
    private VirtualFolder rootFolder;
    private string displayText;
    private CopyVirtualFileCallback copyVirtualFileCallback;

    public CallbackExportScope(IServerContext host, VirtualFolder rootFolder, string displayText, CopyVirtualFileCallback copyVirtualFileCallback)
        : base(host)
    {
        if (rootFolder == null)
            throw new ArgumentNullException("rootFolder");
        if (displayText == null)
            throw new ArgumentNullException("displayText");
        this.rootFolder = rootFolder;
        this.displayText = displayText;
        this.copyVirtualFileCallback = copyVirtualFileCallback;
    }

    public override string Serialize()
    {
        // Always throws, so this scope cannot be turned into a string.
        throw new NotSupportedException();
    }

    public override string GetDisplayText()
    {
        return displayText;
    }

    public override VirtualFolder CreateVirtualFolder()
    {
        return rootFolder;
    }

    public override void CopyVirtualFile(VirtualFile source, string destination)
    {
        // The delegate may be null at construction, and copying then fails here with
        // InvalidOperationException rather than with a null reference.
        if (copyVirtualFileCallback == null)
            throw new InvalidOperationException();
        copyVirtualFileCallback(source, destination);
    }

    public delegate void CopyVirtualFileCallback(VirtualFile source, string destination);
}
