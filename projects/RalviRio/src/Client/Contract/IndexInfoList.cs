using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of IndexInfo as the server returns it.
/// </summary>
public class IndexInfoList : List<IndexInfo>
{
}
