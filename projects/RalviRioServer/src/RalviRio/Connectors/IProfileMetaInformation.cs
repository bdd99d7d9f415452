namespace RalviRio.Connectors
{
  /// <summary>
  /// This interface is used by the GUI for formatting purposes and to join GUI elements therewith.
  /// </summary>
  public interface IProfileMetaInformation
  {
    /// <summary>
    /// Denotes whether the communication of the provider with its services is SSL/TLS-secured.<br/>
    /// It's for example useful to display an icon signing the security in this case.
    /// </summary>
    bool OutboundConnectionSecure { get; }
  }
}
