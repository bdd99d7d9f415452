/// <summary>
/// What a worker tells its user interface (NotificationEventArgs.Type).
/// </summary>
public enum NotificationType
{
    SetTitle,
    SetCurrentFolder,
    SetFolderStatus,
    SetItemStatus,
    IncrementItemsProcessed,
    IncrementItemsArchived,
    WriteLine,
}
