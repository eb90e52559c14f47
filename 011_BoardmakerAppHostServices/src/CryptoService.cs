using AppHostServices = Boardmaker.AppHostServices;
using Boardmaker.Crypto;

namespace Boardmaker.AppHostServices
{
    /// <summary>
    /// Provides AES encryption/decryption and legacy encryption/decryption for JavaScript.
    /// </summary>
    public class CryptoService
    {
        /// <summary>
        /// Encrypts a string using AES encryption with a password.
        /// </summary>
        /// <param name="text">The text to encrypt</param>
        /// <param name="password">The password to use for encryption</param>
        /// <returns>The encrypted data</returns>
        public string Encrypt(string text, string password)
        {
            // Format and key handling belong entirely to AesCrypto; this class only forwards
            // calls.
            return AesCrypto.Encrypt(text, password);
        }

        /// <summary>
        /// Decrypts a string encrypted by AES encryption with a password.
        /// </summary>
        /// <param name="text">The text to be decrypted</param>
        /// <param name="password">The password to use for decryption</param>
        /// <returns>The decrypted data</returns>
        public string Decrypt(string text, string password)
        {
            return AesCrypto.Decrypt(text, password);
        }

        /// <summary>
        /// Encrypts a string using the legacy license obfuscation (for compatibility).
        /// </summary>
        /// <param name="text">The text to be encrypted</param>
        /// <returns>The encrypted data</returns>
        public string EncryptLegacy(string text)
        {
            return LegacyLicenseObfuscation.Obfuscate(text);
        }

        /// <summary>
        /// Decrypts a string using the legacy license obfuscation (for compatibility).
        /// </summary>
        /// <param name="text">The text to be decrypted</param>
        /// <returns>The decrypted data</returns>
        public string DecryptLegacy(string text)
        {
            return LegacyLicenseObfuscation.Deobfuscate(text);
        }

        /// <summary>
        /// Decrypts a string using the legacy proxy password encryption.
        /// </summary>
        /// <param name="text">The text to be decrypted</param>
        /// <returns>The decrypted data</returns>
        public string DecryptLegacyProxyPassword(string text)
        {
            // Pairs with EncryptLegacyProxyPassword; both delegate to
            // LegacyProxyPasswordEncryption.
            return LegacyProxyPasswordEncryption.Decrypt(text);
        }

        /// <summary>
        /// Encrypts a string using the legacy proxy password encryption.
        /// </summary>
        /// <param name="text">The text to be encrypted</param>
        /// <returns>The encrypted data</returns>
        public string EncryptLegacyProxyPassword(string text)
        {
            return LegacyProxyPasswordEncryption.Encrypt(text);
        }
    }
}
