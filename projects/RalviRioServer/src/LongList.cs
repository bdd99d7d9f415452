using System;
using System.Collections.Generic;

/// <summary>
/// A list of IDs (message or MIME entity IDs) a store upgrade collects before it walks them; disposing it drops them.
/// </summary>
internal sealed class LongList : List<long>, IDisposable
{
	public void Dispose()
	{
		Clear();
		TrimExcess();
	}
}
