using System;
using System.Drawing;
using System.Text;
using QRCoder;

/// <summary>
/// The set-up of an authenticator app: the QR code of the otpauth address and the secret in readable groups.
/// </summary>
internal static class TotpHelper
{
    /// <summary>
    /// The QR code an authenticator app scans to add the account (label, issuer and the Base32 secret).
    /// </summary>
    public static Bitmap CreateQRImage(string userName, string secret, string issuerAndLabel, bool drawQuietZones)
    {
        string label = Uri.EscapeDataString(issuerAndLabel + ":" + userName);
        string uri = "otpauth://totp/" + label + "?secret=" + Uri.EscapeDataString(secret ?? string.Empty) + "&issuer=" + Uri.EscapeDataString(issuerAndLabel);
        using (var generator = new QRCodeGenerator())
        using (QRCodeData data = generator.CreateQrCode(uri, QRCodeGenerator.ECCLevel.M))
        using (var code = new QRCode(data))
        {
            return code.GetGraphic(4, Color.Black, Color.White, drawQuietZones);
        }
    }

    /// <summary>
    /// The secret in groups of four characters, to type into an app.
    /// </summary>
    public static string ToDisplayString(string secret)
    {
        if (secret == null)
        {
            return null;
        }

        var result = new StringBuilder();
        for (int i = 0; i < secret.Length; i += 4)
        {
            if (result.Length > 0)
            {
                result.Append(' ');
            }

            result.Append(secret, i, Math.Min(4, secret.Length - i));
        }

        return result.ToString();
    }
}
