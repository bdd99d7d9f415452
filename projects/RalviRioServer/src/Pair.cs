/// <summary>
///   Two values set one by one (FileGroupSearchIndexManager.GetSizes: search index ID and its file size).
/// </summary>
internal sealed class Pair<TFirst, TSecond>
{
	public TFirst First { get; set; }

	public TSecond Second { get; set; }
}
