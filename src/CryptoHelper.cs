/*
 * Encrypts text under an embedded RSA public key in chunks, decrypts Base64 AES-CBC text, and
 * builds random strings from a character set. Both cipher methods return an empty string rather
 * than throwing on any failure.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

internal class CryptoHelper
{
    /// <summary>
    /// The PEM text is read once, when the class is first used, and parsed again on every
    /// RsaEncrypt call.
    /// </summary>
    private static string publicKeyPem = AppStartup.smethod_20(76);
    private static Random random = new Random();

    public static string RsaEncrypt(string text)
    {
        try
        {
            RSA rSA = RSA.Create();
            rSA.ImportFromPem(publicKeyPem.ToCharArray());
            List<byte> list = new List<byte>();
            // PKCS#1 v1.5 padding uses 11 bytes of each block, so a 2048-bit key leaves 245 per
            // chunk: at most 245 characters, fewer where their UTF-8 needs more bytes.
            int num = rSA.KeySize / 8 - 11;
            int length;
            for (int i = 0; i < text.Length; i += length)
            {
                length = Math.Min(num, text.Length - i);
                // Shrinks the chunk one character at a time until its UTF-8 bytes fit into one RSA
                // block.
                while (Encoding.UTF8.GetByteCount(text.AsSpan(i, length)) > num)
                    length--;
                byte[] bytes = rSA.Encrypt(Encoding.UTF8.GetBytes(text.Substring(i, length)), RSAEncryptionPadding.Pkcs1);
                // Each encrypted block is KeySize/8 bytes long, 256 for a 2048-bit key, so blocks
                // are appended with no separator.
                list.AddRange(bytes);
            }
            return Convert.ToBase64String(list.ToArray());
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }
    public static string DecryptAes(string cipherText, string key, string iv)
    {
        try
        {
            byte[] bytes = Encoding.ASCII.GetBytes(key);
            Aes aesAlg = Aes.Create();
            aesAlg.Mode = CipherMode.CBC;
            // The ASCII key must be 16, 24 or 32 bytes long, or this setter throws and an empty
            // string is returned.
            aesAlg.Key = bytes;
            aesAlg.IV = Convert.FromBase64String(iv);
            Encoding.ASCII.GetString(aesAlg.IV);
            Convert.FromBase64String(cipherText);
            return Encoding.UTF8.GetString(aesAlg.DecryptCbc(Convert.FromBase64String(cipherText), aesAlg.IV, PaddingMode.PKCS7));
        }
        catch (Exception) { return string.Empty; }
    }
    public static string GenerateRandomString(int length)

    {
        // Each character is drawn independently with a cryptographic generator from the string
        // returned for argument 0.
        return new string(Enumerable.Repeat(AppStartup.smethod_20(0), length)
            .Select(s => s[RandomNumberGenerator.GetInt32(s.Length)]).ToArray());
    }
}
