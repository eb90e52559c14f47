using PelteMex.Rubicon.Mobile.Services;

namespace Boardmaker.Crypto;

/// <summary>
/// Password-based AES in the format of the mobile bridge's CryptoService (AES-192 CBC, PBKDF2 key,
/// upper-case hex), so text encrypted by either host decrypts in the other.
/// </summary>
public static class AesCrypto
{
    public static string Encrypt(string text, string password) => new CryptoService().EncryptSync(text, password);

    /// <summary>
    /// Null when the text does not decrypt with the password.
    /// </summary>
    public static string Decrypt(string text, string password) => new CryptoService().DecryptSync(text, password);
}
