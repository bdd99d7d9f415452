/// <summary>
/// Two deployment targets; Staging is the zero default.
/// </summary>
public enum DeploymentEnvironment
{
    Staging = 0,
    Production = 1
}
