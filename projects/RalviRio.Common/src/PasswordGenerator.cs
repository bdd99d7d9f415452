using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Random passwords for accounts the programs create (the user changes or never needs them).
/// </summary>
public static class PasswordGenerator
{
	private const string Characters = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789!$%&*+-=?";
	private const int Length = 20;

	/// <summary>
	/// A new random password; purpose names what it is for and is not part of it.
	/// </summary>
	public static string Generate(string purpose)
	{
		var bytes = new byte[Length];
		using (var rng = RandomNumberGenerator.Create())
		{
			rng.GetBytes(bytes);
		}
		var sb = new StringBuilder(Length);
		foreach (byte b in bytes)
			sb.Append(Characters[b % Characters.Length]);
		return sb.ToString();
	}
}
