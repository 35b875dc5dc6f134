/*
 * Encrypts and decrypts strings with AES, using a key derived from a passphrase by PBKDF2 with
 * SHA-384 and one static IV shared by all calls. Both text and passphrase go through UTF-16
 * (Encoding.Unicode), so decryption returns the original text only with the same passphrase. The
 * string helpers add a Base64 layer over the byte methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CircuitManager.Module.Helpers
{
    public static class EncryptManager
    {
        /// <summary>
        /// Used by both Encrypt and DecryptAsync; its 16 bytes match the AES block size, and
        /// changing it makes all previously encrypted data unreadable.
        /// </summary>
        private static readonly byte[] IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 16, 17, 18, 19, 20, 21, 22 };

        /// <summary>
        /// Deterministic: the same passphrase always yields the same key, which lets DecryptAsync
        /// rebuild the key Encrypt used. The 16-byte output selects AES-128.
        /// </summary>
        private static byte[] DeriveKeyFromPassword(string password)
        {
            byte[] salt = Array.Empty<byte>();
            int iterations = 1000;
            var hashAlgorithm = HashAlgorithmName.SHA384;
            int keyLength = 16;

            return Rfc2898DeriveBytes.Pbkdf2(
                Encoding.Unicode.GetBytes(password),
                salt,
                iterations,
                hashAlgorithm,
                keyLength
            );
        }

        public static byte[] Encrypt(string clearText, string passphrase)
        {
            using Aes encryptor = Aes.Create();
            encryptor.Key = DeriveKeyFromPassword(passphrase);
            encryptor.IV = IV;

            using var ms = new MemoryStream();
            using var crypto = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write);

            crypto.Write(Encoding.Unicode.GetBytes(clearText));
            // FlushFinalBlock writes the padded last block; without it, ms would lack the tail of
            // the ciphertext.
            crypto.FlushFinalBlock();
            return ms.ToArray();
        }

        public static string DecryptAsync(byte[] encrypted, string passphrase)
        {
            using Aes decryptor = Aes.Create();
            decryptor.Key = DeriveKeyFromPassword(passphrase);
            decryptor.IV = IV;

            using var ms = new MemoryStream(encrypted);
            using var crypto = new CryptoStream(ms, decryptor.CreateDecryptor(), CryptoStreamMode.Read);

            using var outputTextStream = new MemoryStream();
            // Reading through the CryptoStream decrypts and strips the padding, and the bytes are
            // decoded as UTF-16 to mirror Encrypt.
            crypto.CopyTo(outputTextStream);
            return Encoding.Unicode.GetString(outputTextStream.ToArray());
        }

        // Convenience methods for string-based operations
        public static string EncryptToString(string clearText, string passphrase)
        {
            // Base64 lets the ciphertext be stored as text; DecryptFromString expects exactly this
            // output.
            return Convert.ToBase64String(Encrypt(clearText, passphrase));
        }

        public static string DecryptFromString(string encryptedText, string passphrase)
        {
            return DecryptAsync(Convert.FromBase64String(encryptedText), passphrase);
        }
    }
}
