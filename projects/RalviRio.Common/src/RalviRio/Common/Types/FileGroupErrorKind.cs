/*
 * Lists file group error kinds with fixed numeric values and the lower-camel names they serialize
 * under.
 */
namespace RalviRio.Common.Types
{
  public enum FileGroupErrorKind
  {
    [SerializedName("none")]
    None = 0,
    [SerializedName("undefined")]
    Undefined = 1,
    [SerializedName("noEncryptionKey")]
    NoEncryptionKey = 2,
    [SerializedName("foreign")]
    Foreign = 3,
    [SerializedName("invalidProperties")]
    InvalidProperties = 4
  }
}
