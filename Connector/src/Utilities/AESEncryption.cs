/*
 * EncryptFile writes the random salt as plain bytes and then the ciphertext into one file.
 * DecryptFile reads that salt back first and gives it, with the same key text, to CreateAes, so
 * both sides derive the same key and IV. The two methods must agree on SaltSize and Iterations.
 */
using System.IO;
using System.Security.Cryptography;

namespace Utilities
{
    /// <summary>
    /// AES-256 in CBC mode with a key and IV derived from the key text (PBKDF2) and a random salt
    /// that is written at the head of the encrypted file.
    /// </summary>
    public static class AESEncryption
    {
        private const int SaltSize = 16;
        /// <summary>
        /// Changing SaltSize or Iterations derives other keys, so files written before can no
        /// longer be decrypted.
        /// </summary>
        private const int Iterations = 10000;

        public static void EncryptFile(string inputFile, string outputFile, string key)
        {
            var salt = new byte[SaltSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }
            using (var output = File.Create(outputFile))
            {
                // The salt is written before the CryptoStream wraps output, so it stays
                // unencrypted at the head of the file.
                output.Write(salt, 0, salt.Length);
                using (var aes = CreateAes(key, salt))
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                using (var input = File.OpenRead(inputFile))
                {
                    input.CopyTo(crypto);
                }
            }
        }

        public static void DecryptFile(string inputFile, string outputFile, string key)
        {
            using (var input = File.OpenRead(inputFile))
            {
                var salt = new byte[SaltSize];
                input.Read(salt, 0, salt.Length);
                using (var aes = CreateAes(key, salt))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var output = File.Create(outputFile))
                {
                    crypto.CopyTo(output);
                }
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            var aes = Aes.Create();
            using (var derive = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                // Key and IV come from one derive stream in order: the first 32 bytes are the
                // AES-256 key, the next 16 the IV.
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }
    }
}
