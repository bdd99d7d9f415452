/// <summary>
/// Receives the progress lines of a long database operation (compacting, encrypting, repairing indexes).
/// </summary>
internal delegate void ProgressCallback2(string message);
