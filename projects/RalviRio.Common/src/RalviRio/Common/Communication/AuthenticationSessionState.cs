/*
 * Defines the kinds of sign-in session and the states of an OpenID Connect sign-in, each member
 * tagged with its serialized name.
 */
namespace RalviRio.Common.Communication
{
  public enum AuthenticationSessionType
  {
    [SerializedName("None")]
    None,
    [SerializedName("Internal")]
    Internal,
    [SerializedName("OpenIDConnect")]
    OpenIDConnect,
  }

  public enum AuthenticationSessionState
  {
    [SerializedName("NotFound")]
    NotFound,
    [SerializedName("OpenIDConnectInProgress")]
    OpenIDConnectInProgress,
    [SerializedName("OpenIDConnectFailed")]
    OpenIDConnectFailed,
    [SerializedName("OpenIDAuthenticated")]
    OpenIDAuthenticated,
  }
}
