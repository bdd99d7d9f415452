/// <summary>
/// Import sources: one of two mail clients or a single mbox file.
/// </summary>
internal enum ImportSourceKind
{
    Thunderbird = 0,
    SeaMonkey = 1,
    SingleMboxFile = 2
}
