using System;
using RalviRio.Common.Security;

/// <summary>
/// Reads a store's key file (the KeyContainer that KeyManager.FromKeyFile loads) for what is known without any
/// passphrase: which passphrase protects the store's recovery key.
/// </summary>
public sealed class KeyFileLoader
{
	private KeyFileLoader(KeyContainer keyContainer)
	{
		var passphrase = keyContainer.EncryptedPassphrase;
		PassphraseDescription = new KeyFileData(passphrase.PassphraseKind, passphrase.Id);
	}

	public KeyFileData PassphraseDescription { get; }

	public static KeyFileLoader Load(string keyFilePath)
	{
		return new KeyFileLoader(KeyContainer.Load(keyFilePath));
	}

	public sealed class KeyFileData
	{
		public KeyFileData(PassphraseKind? passphraseKind, Guid? id)
		{
			PassphraseKind = passphraseKind;
			Id = id;
		}

		public PassphraseKind? PassphraseKind { get; }

		public Guid? Id { get; }
	}
}
