using System.Security.Cryptography;

namespace Rebex.Net
{
	internal abstract class SshConnectionState
	{
		public static readonly SshConnectionState Null = new ConnectionStateNull();

		private class ConnectionStateNull : SshConnectionState
		{
			public override int Transform(byte[] data, int count)
			{
				return count;
			}

			public override bool IsStreamCipher
			{
				get
				{
					return true;
				}
			}

			public override ICryptoTransform Cipher
			{
				get
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Transforms a chunk of data in order to encrypt new messages that will be send or decrypt message that are received.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		public abstract int Transform(byte[] data, int count);

		public abstract bool IsStreamCipher { get; }

		public abstract ICryptoTransform Cipher { get; }

		public virtual void Clear()
		{
		}
	}
}
