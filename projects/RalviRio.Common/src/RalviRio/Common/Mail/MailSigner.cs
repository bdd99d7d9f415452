/*
 * Signs exported messages and checks them again on import. An export makes a new RSA key pair (2048
 * bits), saves its public key beside the messages ("publickey.pem", SubjectPublicKeyInfo in PEM) and
 * writes for every message file a signature file (RSA PKCS#1 v1.5 over SHA-256, raw bytes). An import
 * loads that public key and verifies each message against its signature. The public key's hash
 * (SHA-256 of its DER form, hex) names the key in the audit log and in the log.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public sealed class MailSigner : IDisposable
{
    private const string PemHeader = "-----BEGIN PUBLIC KEY-----";
    private const string PemFooter = "-----END PUBLIC KEY-----";

    // rsaEncryption (1.2.840.113549.1.1.1) with NULL parameters
    private static readonly byte[] RsaAlgorithmIdentifier = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

    private RSACryptoServiceProvider _rsa;
    private bool _hasPrivateKey;

    /// <summary>
    /// Signs the data with the private key of this export and writes the signature to the file.
    /// </summary>
    public void SignAndSaveSignature(byte[] data, string signaturePath)
    {
        if (!_hasPrivateKey)
        {
            throw new InvalidOperationException("No private key to sign with.");
        }
        byte[] signature = _rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        File.WriteAllBytes(signaturePath, signature);
    }

    /// <summary>
    /// Makes a new key pair and saves its public key to the file.
    /// </summary>
    public void ExportPublicKeyToFile(string path, out string publicKeyHash)
    {
        DisposeKey();
        _rsa = new RSACryptoServiceProvider(2048);
        _hasPrivateKey = true;
        byte[] der = EncodePublicKey(_rsa.ExportParameters(false));
        var pem = new StringBuilder();
        pem.Append(PemHeader).Append("\r\n");
        pem.Append(Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
        pem.Append(PemFooter).Append("\r\n");
        File.WriteAllText(path, pem.ToString(), Encoding.ASCII);
        publicKeyHash = GetPublicKeyHash();
    }

    /// <summary>
    /// Loads the public key the export saved; the signer then only verifies.
    /// </summary>
    public void LoadPublicKeyFile(string path)
    {
        string text = File.ReadAllText(path, Encoding.ASCII);
        int start = text.IndexOf(PemHeader, StringComparison.Ordinal);
        int end = text.IndexOf(PemFooter, StringComparison.Ordinal);
        if (start < 0 || end < start)
        {
            throw new CryptographicException("Not a PEM public key: " + path);
        }
        start += PemHeader.Length;
        byte[] der = Convert.FromBase64String(text.Substring(start, end - start));
        DisposeKey();
        _rsa = new RSACryptoServiceProvider();
        _rsa.ImportParameters(DecodePublicKey(der));
        _hasPrivateKey = false;
    }

    public string GetPublicKeyHash()
    {
        if (_rsa == null)
        {
            return null;
        }
        using (var sha = SHA256.Create())
        {
            byte[] hash = sha.ComputeHash(EncodePublicKey(_rsa.ExportParameters(false)));
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    /// <summary>
    /// Whether the signature file holds this key's signature of the file's content. A missing file throws
    /// FileNotFoundException (FileName: the missing path).
    /// </summary>
    public bool Verify(string path, string signaturePath)
    {
        byte[] data = File.ReadAllBytes(path);
        byte[] signature = File.ReadAllBytes(signaturePath);
        return _rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    public void Dispose()
    {
        DisposeKey();
    }

    private void DisposeKey()
    {
        if (_rsa != null)
        {
            _rsa.Dispose();
            _rsa = null;
        }
        _hasPrivateKey = false;
    }

    // SubjectPublicKeyInfo ::= SEQUENCE { algorithm, BIT STRING (RSAPublicKey ::= SEQUENCE { modulus, exponent }) }
    private static byte[] EncodePublicKey(RSAParameters parameters)
    {
        byte[] rsaPublicKey = DerTlv(0x30, Concat(DerInteger(parameters.Modulus), DerInteger(parameters.Exponent)));
        byte[] bitString = DerTlv(0x03, Concat(new byte[] { 0 }, rsaPublicKey));
        return DerTlv(0x30, Concat(RsaAlgorithmIdentifier, bitString));
    }

    private static RSAParameters DecodePublicKey(byte[] der)
    {
        int position = 0;
        ReadHeader(der, ref position, 0x30);
        int algorithmLength = ReadHeader(der, ref position, 0x30);
        position += algorithmLength;
        ReadHeader(der, ref position, 0x03);
        if (der[position++] != 0)
        {
            throw new CryptographicException("Unexpected public key encoding.");
        }
        ReadHeader(der, ref position, 0x30);
        byte[] modulus = ReadInteger(der, ref position);
        byte[] exponent = ReadInteger(der, ref position);
        return new RSAParameters { Modulus = modulus, Exponent = exponent };
    }

    private static byte[] ReadInteger(byte[] der, ref int position)
    {
        int length = ReadHeader(der, ref position, 0x02);
        int start = position;
        position += length;
        while (length > 1 && der[start] == 0)
        {
            start++;
            length--;
        }
        byte[] value = new byte[length];
        Array.Copy(der, start, value, 0, length);
        return value;
    }

    private static int ReadHeader(byte[] der, ref int position, byte tag)
    {
        if (der[position++] != tag)
        {
            throw new CryptographicException("Unexpected public key encoding.");
        }
        int length = der[position++];
        if (length >= 0x80)
        {
            int count = length & 0x7F;
            length = 0;
            for (int i = 0; i < count; i++)
            {
                length = (length << 8) | der[position++];
            }
        }
        return length;
    }

    private static byte[] DerInteger(byte[] unsignedValue)
    {
        byte[] value = unsignedValue[0] >= 0x80 ? Concat(new byte[] { 0 }, unsignedValue) : unsignedValue;
        return DerTlv(0x02, value);
    }

    private static byte[] DerTlv(byte tag, byte[] value)
    {
        byte[] length;
        if (value.Length < 0x80)
        {
            length = new[] { (byte)value.Length };
        }
        else if (value.Length < 0x100)
        {
            length = new byte[] { 0x81, (byte)value.Length };
        }
        else
        {
            length = new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length };
        }
        return Concat(new[] { tag }, Concat(length, value));
    }

    private static byte[] Concat(byte[] first, byte[] second)
    {
        byte[] result = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, result, 0, first.Length);
        Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
        return result;
    }
}
