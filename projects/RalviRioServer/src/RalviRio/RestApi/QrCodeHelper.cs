using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

/// <summary>
/// The authenticator-app set-up the REST login answers with: the QR code of the otpauth address as a base64 PNG, and
/// the secret in readable groups. Both as the client shows them (TotpHelper).
/// </summary>
internal static class QrCodeHelper
{
	public static string CreateQRImageAsBase64(string userName, string secret, string issuerAndLabel)
	{
		using (Bitmap image = TotpHelper.CreateQRImage(userName, secret, issuerAndLabel, true))
		using (var png = new MemoryStream())
		{
			image.Save(png, ImageFormat.Png);
			return Convert.ToBase64String(png.ToArray());
		}
	}

	public static string ToDisplayString(string secret)
	{
		return TotpHelper.ToDisplayString(secret);
	}
}
