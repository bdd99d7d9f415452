/*
 * A stored credential (CredentialsGet, CredentialGet, CredentialAdd): its ID, kind, description and
 * its settings (for Microsoft 365 the app's tenant, ID and certificate; for signed envelopes the
 * signing certificate). The settings are stored in their own serialized form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalviRio.Common.Types;

public sealed class Credential
{
	public long? CredentialId { get; set; }

	public CredentialType Type { get; set; }

	public string Description { get; set; }

	/// <summary>
	/// Over the session RPC (JSON) the settings carry their class ($type): CredentialSetting is abstract, and the
	/// server could not read a credential the client added (CredentialAdd), nor the client one the server sent.
	/// </summary>
	[JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
	public CredentialSetting Setting { get; set; }

	/// <summary>
	/// The settings as the kind the caller expects; null if they are of another kind.
	/// </summary>
	public T SettingAs<T>() where T : CredentialSetting
	{
		return Setting as T;
	}
}

public sealed class CredentialList : List<Credential>
{
}

/// <summary>
/// The settings of one kind of credential; each kind reads its own form back with its static Deserialize(string).
/// </summary>
public abstract class CredentialSetting
{
	public abstract string Serialize();
}
