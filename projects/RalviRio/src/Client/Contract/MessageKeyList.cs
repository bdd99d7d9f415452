using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of MessageIdentifier as the server returns it.
/// </summary>
public class MessageKeyList : List<MessageIdentifier>
{
}
