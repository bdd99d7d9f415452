/*
 * Incoming mail server types, POP3 or IMAP, for auto-configuration data.
 */
namespace RalviRio.Common.Types.AutoConfig;

public enum ThunderbirdServerType
{
    Pop3,
    Imap
}
#nullable restore
