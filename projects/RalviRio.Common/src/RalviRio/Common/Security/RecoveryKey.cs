namespace RalviRio.Common.Security
{
	/// <summary>
	/// A recovery passphrase just generated, with the ID it is stored under in the key file.
	/// </summary>
	public sealed class RecoveryKey
	{
		public RecoveryKey(string id, string passphrase)
		{
			Id = id;
			Passphrase = passphrase;
		}

		public string Id { get; }

		public string Passphrase { get; }
	}
}
