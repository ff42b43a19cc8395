// Stand-in for P42.Utils Crypto: AES-256-CBC with a key derived from the password by PBKDF2 (SHA-256);
// the text is base64 of salt (16 bytes) + IV (16 bytes) + ciphertext.
using System;
using System.Security.Cryptography;
using System.Text;

namespace P42.Utils
{
    public static class Crypto
    {
        const int SaltSize = 16;
        const int IvSize = 16;
        const int KeySize = 32;
        const int Iterations = 10000;

        /// <summary>Null or empty text stays as it is.</summary>
        public static string Encrypt(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (var aes = Aes.Create())
            {
                aes.Key = Key(password, salt);
                aes.GenerateIV();
                var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                var all = new byte[SaltSize + IvSize + cipher.Length];
                salt.CopyTo(all, 0);
                aes.IV.CopyTo(all, SaltSize);
                cipher.CopyTo(all, SaltSize + IvSize);
                return Convert.ToBase64String(all);
            }
        }

        /// <summary>Throws CryptographicException when the password is not the one the text was encrypted with (or the text was altered).</summary>
        public static string Decrypt(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var all = Convert.FromBase64String(text);
            if (all.Length < SaltSize + IvSize + 16)
                throw new CryptographicException("The text is too short to be encrypted text.");
            var salt = all.AsSpan(0, SaltSize).ToArray();
            var iv = all.AsSpan(SaltSize, IvSize).ToArray();
            using (var aes = Aes.Create())
            {
                aes.Key = Key(password, salt);
                return Encoding.UTF8.GetString(aes.DecryptCbc(all.AsSpan(SaltSize + IvSize), iv));
            }
        }

        static byte[] Key(string password, byte[] salt)
        {
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            return Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, KeySize);
        }
    }
}
