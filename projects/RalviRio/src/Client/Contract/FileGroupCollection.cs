using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of FileGroup as the server returns it.
/// </summary>
public class FileGroupCollection : List<FileGroup>
{
}
