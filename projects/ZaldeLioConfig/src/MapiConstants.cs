/// <summary>
/// Two MAPI integer constants: a public-folders store flag and a read-message flag.
/// </summary>
internal static class MapiConstants
{
    public const int STORE_PUBLIC_FOLDERS = 16384;
    public const int MSGFLAG_READ = 1;
}
