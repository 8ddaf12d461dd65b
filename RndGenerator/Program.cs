using System;
using System.Security.Cryptography;
using System.Text;

namespace RndGenerator
{
    /// <summary>
    /// RndGenerator.exe N prints N random letters and digits from a cryptographic generator, and
    /// nothing else.
    /// </summary>
    static class Program
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        static void Main(string[] args)
        {
            int count = int.Parse(args[0]);
            var result = new StringBuilder(count);
            var buffer = new byte[1];
            using (var random = new RNGCryptoServiceProvider())
            {
                while (result.Length < count)
                {
                    random.GetBytes(buffer);
                    // 248 is the largest multiple of 62 below 256, so every character is equally likely.
                    if (buffer[0] < 248)
                    {
                        result.Append(Alphabet[buffer[0] % Alphabet.Length]);
                    }
                }
            }
            Console.Write(result);
        }
    }
}
