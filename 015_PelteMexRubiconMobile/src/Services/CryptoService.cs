/*
 * Encrypts and decrypts text with a password using AES in CBC mode with PKCS7 padding, returning
 * ciphertext as an uppercase hex string. Both methods derive the same key from the password
 * through PBKDF2 and set the same block-sized IV, so DecryptSync inverts EncryptSync only when key
 * size, salt, iteration count and IV match. The two static helpers convert between bytes and hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelteMex.Rubicon.Mobile.Services
{
    /**
     * Implementation of CryptoService.
     */
    public class CryptoService
    {
        private const string CryptoAlgorithm = "AES";
        /// <summary>
        /// 192 bits gives a 24-byte key; 128 bits gives a 16-byte block.
        /// </summary>
        private const int KeySize = 192;
        private const int BlockSize = 128;
        

        public string EncryptSync(string text, string password)
        {
            using var cryptoServiceProvider = Aes.Create();
            cryptoServiceProvider.KeySize = KeySize;
            cryptoServiceProvider.BlockSize = BlockSize;
            cryptoServiceProvider.Mode = CipherMode.CBC;
            cryptoServiceProvider.Padding = PaddingMode.PKCS7;

            // Fixed salt with 1000 iterations: the same password always yields the same key, which
            // DecryptSync depends on to reproduce it.
            using (var passwordBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("salt"), 1000))
            {
                cryptoServiceProvider.Key = passwordBytes.GetBytes(cryptoServiceProvider.KeySize / 8);
                cryptoServiceProvider.IV = new byte[cryptoServiceProvider.BlockSize / 8];
            }

            using (var encryptor = cryptoServiceProvider.CreateEncryptor())
            using (var memoryStream = new MemoryStream())
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                var plainBytes = Encoding.UTF8.GetBytes(text);
                cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                // FlushFinalBlock writes the padded last block; the stream is only read after
                // that, or the output would lack its final block.
                cryptoStream.FlushFinalBlock();
                return ToHexString(memoryStream.ToArray());
            }
        }

        /// <summary>
        /// Returns null or empty input unchanged; any other failure, such as a wrong password, bad
        /// padding or malformed hex, gives null.
        /// </summary>
        public string DecryptSync(string text, string password)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            try
            {
                using var cryptoServiceProvider = Aes.Create();
                cryptoServiceProvider.KeySize = KeySize;
                cryptoServiceProvider.BlockSize = BlockSize;
                cryptoServiceProvider.Mode = CipherMode.CBC;
                cryptoServiceProvider.Padding = PaddingMode.PKCS7;

                using (var passwordBytes = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes("salt"), 1000))
                {
                    cryptoServiceProvider.Key = passwordBytes.GetBytes(cryptoServiceProvider.KeySize / 8);
                    cryptoServiceProvider.IV = new byte[cryptoServiceProvider.BlockSize / 8];
                }
                // Reading through a StreamReader decodes the plaintext bytes as UTF-8 by default,
                // matching the encoding used in EncryptSync.
                using (var decryptor = cryptoServiceProvider.CreateDecryptor())
                using (var memStream = new MemoryStream(FromHexString(text)))
                using (var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                using (var reader = new StreamReader(cryptoStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                // Decryption should NEVER fail. If the PIN can't be decrypted something is very very wrong.
                return null;
            }
        }

        /// <summary>
        /// Converts a hex string to a byte array.
        /// </summary>
        /// <param name="hex">The hex string to convert.</param>
        /// <returns>The byte array.</returns>

        public static byte[] FromHexString(string hex)
        {
            // Each byte needs two characters, so an odd length is rejected; a non-hex pair makes
            // Convert.ToByte throw FormatException.
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("Invalid length of the hex string");
            }

            var bytes = new byte[hex.Length / 2];

            for (var i = 0; i < hex.Length; i += 2)
            {
                // Example: "0AFF" gives pairs "0A" and "FF", so bytes 10 and 255.
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }

            return bytes;
        }

        /// <summary>
        /// Converts a byte array to a hex string.
        /// </summary>
        /// <param name="bytes">The byte array to convert.</param>
        /// <returns>The hex string.</returns>

        public static string ToHexString(byte[] bytes)
        {
            var c = new char[bytes.Length * 2];
            for (var j = 0; j < bytes.Length; j++)
            {
                var b = bytes[j] >> 4;
                // (b - 10) >> 31 is -1 when b < 10 and 0 otherwise, so -7 is added only for
                // digits. Example: b = 3 gives 55 + 3 - 7 = 51, '3'; b = 11 gives 55 + 11 = 66,
                // 'B'.
                c[j * 2] = (char)(55 + b + (((b - 10) >> 31) & -7));
                // The low four bits form the second character of the pair.
                b = bytes[j] & 15;
                c[j * 2 + 1] = (char)(55 + b + (((b - 10) >> 31) & -7));
            }
            return new string(c);
        }
    }
}
