// Stand-in for Rebex's SSH private key class, which the Google profile editors use only to check that the service
// account's key (the PEM private key of its JSON key file) can be read: parsed here with BouncyCastle; a key that
// cannot be read throws.
using System;
using System.IO;
using System.Text;

namespace Rebex.Net
{
	public class SshPrivateKey
	{
		public SshPrivateKey(byte[] data, string password)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			using (var reader = new StringReader(Encoding.UTF8.GetString(data)))
			{
				object key = password == null
					? new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject()
					: new Org.BouncyCastle.OpenSsl.PemReader(reader, new Password(password)).ReadObject();
				if (!(key is Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair) && !(key is Org.BouncyCastle.Crypto.AsymmetricKeyParameter))
					throw new FormatException("The private key cannot be read.");
			}
		}

		private sealed class Password : Org.BouncyCastle.OpenSsl.IPasswordFinder
		{
			private readonly string _password;

			public Password(string password)
			{
				_password = password;
			}

			public char[] GetPassword()
			{
				return _password.ToCharArray();
			}
		}
	}
}
