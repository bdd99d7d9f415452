/*
 * Carries a notification type and its detail values from Notify to Notification handlers; Detail
 * is the same params array that Notify received.
 */
using System;

public sealed class NotificationEventArgs : EventArgs
{
    private NotificationType type;
    private object[] detail;

    public NotificationEventArgs(NotificationType type, object[] detail)
    {
        this.type = type;
        this.detail = detail;
    }

    public NotificationType Type
    {
        get { return type; }
    }

    public object[] Detail
    {
        get { return detail; }
    }

    /// <summary>
    /// Needs at least one detail whose first value is a string or null.
    /// </summary>
    public string DetailStr
    {
        get { return (string)detail[0]; }
    }
}
