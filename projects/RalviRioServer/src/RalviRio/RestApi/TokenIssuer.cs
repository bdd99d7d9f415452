using System.Security.Cryptography;

/// <summary>
/// Issues the REST API's tokens: random strings of letters and digits, a reference token (the login's token,
/// sent as Bearer header) of JsonConfig.TokenSettings.ReferenceTokenLength characters, a transient token (short-lived,
/// sent as access_token in the URL) of TransientTokenLength characters. A token's kind is told by its length.
/// A reference token lives as long as an idle server session (MSConstants.SessionExpirationInMinutes), since its use
/// keeps the session alive.
/// </summary>
internal sealed class TokenIssuer : ITokenFactory
{
	private const string TokenCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	public int TokenLifetime => RalviRio.Core.MSConstants.SessionExpirationInMinutes * 60;

	public TypedValue CreateReferenceToken()
	{
		return new TypedValue(TokenKind.ReferenceToken, CreateValue(JsonConfig.TokenSettings.ReferenceTokenLength));
	}

	public TypedValue CreateTransientToken()
	{
		return new TypedValue(TokenKind.TransientToken, CreateValue(JsonConfig.TokenSettings.TransientTokenLength));
	}

	public TypedValue GetToken(string token)
	{
		TokenKind kind = TokenKind.None;
		if (token != null && token.Length == JsonConfig.TokenSettings.ReferenceTokenLength)
		{
			kind = TokenKind.ReferenceToken;
		}
		else if (token != null && token.Length == JsonConfig.TokenSettings.TransientTokenLength)
		{
			kind = TokenKind.TransientToken;
		}

		return new TypedValue(kind, token);
	}

	private static string CreateValue(int length)
	{
		byte[] random = new byte[length];
		using (var rng = RandomNumberGenerator.Create())
		{
			rng.GetBytes(random);
		}

		char[] value = new char[length];
		for (int i = 0; i < length; i++)
		{
			value[i] = TokenCharacters[random[i] % TokenCharacters.Length];
		}

		return new string(value);
	}
}
