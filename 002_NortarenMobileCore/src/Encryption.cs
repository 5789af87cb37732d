/*
 * Encrypts to base64 of salt (16 bytes), IV (16 bytes), AES-CBC cipher text and a 32-byte
 * HMAC-SHA256 tag over everything before it. Decryption derives both keys again from the password
 * and the embedded salt, checks the tag and only then decrypts. A new random salt on every call
 * gives new keys, so the same message and password give different output each time.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Nortaren.Mobile.Core
{
    /// <summary>
    /// AES encryption with a key derived from a password; the salt and IV travel with the cipher text,
    /// an HMAC over both guards it.
    /// </summary>
    public static class Encryption
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string SimpleEncryptWithPassword(string secretMessage, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] cryptKey, authKey;
            DeriveKeys(password, salt, out cryptKey, out authKey);
            using (var aes = Aes.Create())
            {
                aes.Key = cryptKey;
                // Aes.Create makes a random IV, and EncryptCbc pads with PKCS7: a 5-byte message
                // gives 16 bytes of cipher text, 80 bytes in all with salt, IV and tag, which is
                // 108 base64 characters.
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(secretMessage), aes.IV);
                var body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                return Convert.ToBase64String(body.Concat(HMACSHA256.HashData(authKey, body)).ToArray());
            }
        }

        public static string SimpleDecryptWithPassword(string encryptedMessage, string password)
        {
            // Empty or null input returns null rather than throwing.
            if (string.IsNullOrEmpty(encryptedMessage))
                return null;
            var data = Convert.FromBase64String(encryptedMessage);
            // The last 32 bytes are the tag; everything before them is salt, IV and cipher text.
            var body = data.Take(data.Length - 32).ToArray();
            byte[] cryptKey, authKey;
            DeriveKeys(password, body.Take(SaltSize).ToArray(), out cryptKey, out authKey);
            // A wrong password or altered data fails this check and returns null before any
            // decryption; FixedTimeEquals takes the same time whatever the bytes are.
            if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(authKey, body), data.Skip(body.Length).ToArray()))
                return null;
            using (var aes = Aes.Create())
            {
                aes.Key = cryptKey;
                var iv = body.Skip(SaltSize).Take(16).ToArray();
                return Encoding.UTF8.GetString(aes.DecryptCbc(body.Skip(SaltSize + 16).ToArray(), iv));
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] cryptKey, out byte[] authKey)
        {
            // PBKDF2 with SHA-256 gives 64 bytes: the first 32 are the AES-256 key and the last 32
            // are the HMAC key.
            var keys = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 64);
            cryptKey = keys.Take(32).ToArray();
            authKey = keys.Skip(32).ToArray();
        }
    }
}
