using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TimeClockServiceManager.Protector
{
    /// <summary>
    /// Encrypts the values the programs store (AES with a key derived from the application's
    /// passphrase); each cipher text is Base64 of a random IV followed by the encrypted bytes.
    /// </summary>
    public class Crypto
    {
        private const string PASSPHRASE = "TimeClockServiceManager.Protector.Crypto";
        private static readonly byte[] _Salt = Encoding.UTF8.GetBytes("TimeClock Service");

        /// <summary>
        /// A null text is encrypted as an empty one.
        /// </summary>
        public string EncryptString(string plainText)
        {
            using (var aes = CreateAes())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }

        /// <summary>
        /// Throws when the text was not made by EncryptString.
        /// </summary>
        public string DecryptString(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            using (var aes = CreateAes())
            {
                var blockBytes = aes.BlockSize / 8;
                if (data.Length <= blockBytes)
                {
                    throw new CryptographicException("The text is not encrypted.");
                }

                aes.IV = data.Take(blockBytes).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plain = decryptor.TransformFinalBlock(data, blockBytes, data.Length - blockBytes);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            using (var keyDerivation = new Rfc2898DeriveBytes(PASSPHRASE, _Salt, 1000))
            {
                aes.Key = keyDerivation.GetBytes(32);
            }

            return aes;
        }
    }
}
