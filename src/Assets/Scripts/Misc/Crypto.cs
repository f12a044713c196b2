/*
 * Encrypts strings with AES in CBC mode under one key, the SHA-256 hash of a built-in text
 * computed once and shared by every call. EncryptString draws a fresh IV on each call and returns
 * Base64 of the IV followed by the cipher text, so the same input gives different output each
 * time; DecryptString splits the first block of bytes back off as the IV and decrypts the rest.
 * GenerateSHA256 returns a lowercase hex digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// Obfuscation of the locally stored login (PlayerPrefs): AES with a fixed app key, Base64 of IV + cipher text.
public static class Crypto
{
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("salainen_avain!"));

    public static string GenerateSHA256(string text)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }

    public static string EncryptString(string text)
    {
        using (var aes = Aes.Create())
        {
            aes.Key = Key;
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            var result = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(result, 0);
            cipher.CopyTo(result, aes.IV.Length);
            return Convert.ToBase64String(result);
        }
    }

    public static string DecryptString(string text)
    {
        var data = Convert.FromBase64String(text);
        using (var aes = Aes.Create())
        {
            aes.Key = Key;
            // BlockSize is in bits; AES's 128 bits give the 16-byte IV that EncryptString put
            // first.
            var iv = new byte[aes.BlockSize / 8];
            Array.Copy(data, iv, iv.Length);
            var plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, iv.Length, data.Length - iv.Length), iv);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
