/*
 * A connector named "Outlook MSG" that offers only an import profile, OutlookMsgImportSource, for
 * the given host. It reuses the "Outlook" image key and shows the MSG display name.
 */
using RalviRio.Connectors.Outlook;
using System;
using System.Windows.Forms;

internal sealed class MsgFileConnector : Connector
{
    public override String GetInternalName()
    {
        return "Outlook MSG";
    }

    public override String GetDisplayName()
    {
        return SR.DisplayNameMsg;
    }

    public override ImportProfile2 CreateImportProfile(IServerContext host)
    {
        return new OutlookMsgImportSource(host);
    }

    public override String GetImageKey()
    {
        return "Outlook";
    }
}
