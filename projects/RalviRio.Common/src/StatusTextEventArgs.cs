/*
 * Carries the text given to ReportStatus to StatusTextChanged handlers, raised only while no
 * cancel is pending.
 */
using System;

public sealed class StatusTextEventArgs : EventArgs
{
    private string statusText;

    public StatusTextEventArgs(string statusText)
    {
        this.statusText = statusText;
    }

    public string StatusText
    {
        get { return statusText; }
    }
}
