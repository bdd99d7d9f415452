/*
 * Fixed codes 0 to 4 naming the kinds of managed worker notification.
 */
namespace RalviRio.Common.WorkerFramework
{
  public enum ManagedWorkerNotificationType
  {
    SetTitle = 0,
    SetCurrentFolder = 1,
    IncrementItemsProcessed = 2,
    IncrementItemsArchived = 3,
    WriteLine = 4
  }
}
