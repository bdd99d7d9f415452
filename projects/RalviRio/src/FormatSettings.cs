/// <summary>
/// Holds custom format strings; the escaped colons stay literal regardless of culture.
/// </summary>
internal sealed class FormatSettings
{
    public const string DateTimeFormat = @"yyyy-MM-ddTHH\:mm\:ss";
    public const string TimeFormat = @"hh\:mm\:ss";
}
