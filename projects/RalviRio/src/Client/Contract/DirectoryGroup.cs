using RalviRio.Common.Types;
/// <summary>
/// A value of the server's session contract (IRalviRioApi) as the client receives it.
/// </summary>
public class DirectoryGroup
{
    public string Name { get; set; }

    public string Description { get; set; }

    public int? UserCount { get; set; }
}
