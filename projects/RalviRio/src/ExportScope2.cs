/*
 * Export scope over an explicit message list supplied by the caller: Selection must be set before
 * a virtual folder is built, and the scope cannot be serialized.
 */
using System;
using RalviRio;
using RalviRio.Connectors.ExportCommon;

internal sealed class ExportScope2 : FullScopeFolder
{
    // Fields

    private MessageKeyList selection;

    // Methods

    public ExportScope2(IServerContext host)
        : base(host)
    { }

    public MessageKeyList Selection { get { return selection; } set { selection = value; } }

    public override string Serialize()
    {
        // Always throws, so this scope can't be stored or restored as text.
        throw new InvalidOperationException("Can't serialize a SelectionExportScope.");
    }

    public override string GetDisplayText()
    {
        // A null selection shows as a count of zero instead of failing.
        int count = 0;
        if(selection != null)
            count = selection.Count;
        return this.BuildDisplayText(SR.ScopeDisplaySelection(count));
    }

    protected override MessageKeyList BuildMessageList()
    {
        // Unlike the display text, building the folder tree needs a selection and fails without
        // one.
        if(selection == null)
            throw new InvalidOperationException("No selection is specified.");
        return selection;
    }
}
