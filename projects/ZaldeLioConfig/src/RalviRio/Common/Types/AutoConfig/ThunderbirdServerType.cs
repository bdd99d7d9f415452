/*
 * Two server kinds for Thunderbird autoconfig data: POP3 or IMAP.
 */
namespace RalviRio.Common.Types.AutoConfig
{
    internal enum ThunderbirdServerType
    {
        Pop3 = 0,
        Imap = 1
    }
}
