/*
 * Turns strings into Base64 ciphertext and back with Rijndael in CBC mode. It uses a fixed pass
 * phrase, salt, hash name, iteration count and initialization vector held as constants. Both
 * directions derive the same 256-bit key with PasswordDeriveBytes, so changing any constant makes
 * text encrypted earlier undecryptable.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Encryption
{
    public sealed class EncryptionService : IEncryptionService
    {
        private const string PassPhrase = "PASSPHRASE_PLACEHOLDER";
        private const string SaltValue = "SALT_VALUE_PLACEHOLDER";
        private const string HashAlgorithm = "SHA1";
        private const int PasswordIterations = 3;
        /// <summary>
        /// Its ASCII bytes are the IV. Rijndael's default block is 128 bits, so the string must
        /// stay 16 ASCII characters, or creating the encryptor fails.
        /// </summary>
        private const string InitVector =  "@1B2c3D4e5F6g7H8";  // 16 bytes
        /// <summary>
        /// Key length in bits; KeySize / 8 takes 32 bytes from PasswordDeriveBytes.
        /// </summary>
        private const int KeySize = 256;
        
        public string Encrypt(string plainText)
        {
            return Encrypt(plainText, PassPhrase, SaltValue, HashAlgorithm, PasswordIterations,
                InitVector, KeySize);
        }

        private static string Encrypt(string plainText, string passPhrase, string saltValue,
            string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            var saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
            // Plain text is encoded as UTF-8, which Decrypt matches when reading back.
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);
            var keyBytes = password.GetBytes(keySize / 8);
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };
            var encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the last padded block; without it the final partial block
            // would be missing from the output.
            cryptoStream.FlushFinalBlock();
            var cipherTextBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherTextBytes);
        }

        /// <summary>
        /// Reverses Encrypt: the same key, salt and vector, from Base64 text.
        /// </summary>
        public string Decrypt(string cipherText)
        {
            // Rebuilds the key exactly as Encrypt does; text that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            var keyBytes = new PasswordDeriveBytes(PassPhrase, Encoding.ASCII.GetBytes(SaltValue), HashAlgorithm, PasswordIterations).GetBytes(KeySize / 8);
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };
            using var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(InitVector));
            using var cryptoStream = new CryptoStream(new MemoryStream(Convert.FromBase64String(cipherText)), decryptor, CryptoStreamMode.Read);
            using var reader = new StreamReader(cryptoStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
