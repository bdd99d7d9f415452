/// <summary>
/// A worker or window whose run wrote a debug log the user can open.
/// </summary>
public interface IDebugLogProvider
{
    bool DebugLogAvailable { get; }

    string GetDebugLogPath();
}
