/// <summary>
/// Profile settings that can have the mail connections write a debug log.
/// </summary>
public interface IConnectionDebugLog
{
    bool WriteConnectionDebugLog { get; }
}
