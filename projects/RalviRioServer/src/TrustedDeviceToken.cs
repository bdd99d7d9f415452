using System;
using System.IO;

/// <summary>
/// What a client keeps after a log-in with a multi-factor code to skip the code on that device next time: the user
/// and when it was issued. The store encrypts it; it stops being valid when the user's MFA is initialized anew.
/// </summary>
internal sealed class TrustedDeviceToken
{
	const int Version = 1;

	readonly int userId;
	readonly DateTime issuedUtc;

	public TrustedDeviceToken(int userId)
		: this(userId, DateTime.UtcNow)
	{
	}

	TrustedDeviceToken(int userId, DateTime issuedUtc)
	{
		this.userId = userId;
		this.issuedUtc = issuedUtc;
	}

	public byte[] Serialize()
	{
		using (var stream = new MemoryStream())
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(Version);
			writer.Write(userId);
			writer.Write(issuedUtc.Ticks);
			writer.Flush();
			return stream.ToArray();
		}
	}

	public static bool Validate(byte[] data, int userId, DateTime? mfaInitializationTime)
	{
		using (var reader = new BinaryReader(new MemoryStream(data)))
		{
			if (reader.ReadInt32() != Version)
				return false;
			var token = new TrustedDeviceToken(reader.ReadInt32(), new DateTime(reader.ReadInt64(), DateTimeKind.Utc));
			return token.userId == userId && (mfaInitializationTime == null || token.issuedUtc >= mfaInitializationTime.Value.ToUniversalTime());
		}
	}
}
