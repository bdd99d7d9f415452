/// <summary>
/// Receives a running progress total and returns a bool to its caller.
/// </summary>
internal delegate bool ProgressCallback(int progressTotal);
