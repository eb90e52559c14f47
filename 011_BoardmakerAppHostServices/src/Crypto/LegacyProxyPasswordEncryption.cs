using PelteMex.Rubicon.Encryption;

namespace Boardmaker.Crypto;

/// <summary>
/// The fixed-key encryption of the engine's EncryptionService (Rijndael CBC, Base64), in which
/// proxy passwords were kept.
/// </summary>
public static class LegacyProxyPasswordEncryption
{
    public static string Encrypt(string text) => new EncryptionService().Encrypt(text);

    public static string Decrypt(string text) => new EncryptionService().Decrypt(text);
}
