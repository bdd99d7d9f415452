using RalviRio.Common.Types;
using System.Collections.Generic;

/// <summary>
/// A list of Credential as the server returns it.
/// </summary>
public class CredentialList : List<Credential>
{
}
