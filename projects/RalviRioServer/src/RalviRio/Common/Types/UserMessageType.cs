/*
 * Three severity levels for user messages, each serialized under a lowercase name.
 */
namespace RalviRio.Common.Types
{
  public enum UserMessageType
  {
    [SerializedName("information")]
    Information,
    [SerializedName("warning")]
    Warning,
    [SerializedName("error")]
    Error
  }
}
