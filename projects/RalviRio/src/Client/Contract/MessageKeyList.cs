using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of message keys (ItemProviderData) as the server returns it.
/// </summary>
public class MessageKeyList : List<ItemProviderData>
{
}
