/*
 * The three connection security modes of a mail autoconfiguration entry, numbered implicitly:
 * Plain 0, StartTls 1, Ssl 2.
 */
namespace RalviRio.Common.Types.AutoConfig
{
  public enum ThunderbirdSocketType
  {
    /// <summary>
    /// Denotes a plain cleartext connection that is not secured at all.
    /// </summary>
    Plain,
    /// <summary>
    /// Denotes a connection secured by STARTTLS. Used with the SMTP protocol (including the submission variant) as
    /// well as IMAP.
    /// </summary>
    StartTls,
    /// <summary>
    /// Denotes a connection secured by immediate use of SSL.
    /// </summary>
    Ssl
  }
}
