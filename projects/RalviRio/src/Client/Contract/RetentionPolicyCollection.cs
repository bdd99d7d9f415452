using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of RetentionPolicy as the server returns it.
/// </summary>
public class RetentionPolicyCollection : List<RetentionPolicy>
{
}
