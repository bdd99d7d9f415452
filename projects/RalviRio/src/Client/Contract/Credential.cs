using RalviRio.Common.Types;
/// <summary>
/// Credentials stored at the server for connectors (description, kind, settings).
/// </summary>
public class Credential
{
}
