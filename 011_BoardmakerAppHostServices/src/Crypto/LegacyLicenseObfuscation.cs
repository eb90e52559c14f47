using System.Text;

namespace Boardmaker.Crypto;

/// <summary>
/// Keyless obfuscation of licence text: its UTF-8 bytes XORed with a fixed key, in Base64.
/// </summary>
public static class LegacyLicenseObfuscation
{
    private static readonly byte[] Key = Encoding.ASCII.GetBytes("LicenseObfuscation");

    public static string Obfuscate(string text) => Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));

    public static string Deobfuscate(string text) => Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));

    private static byte[] Xor(byte[] bytes)
    {
        for (var i = 0; i < bytes.Length; i++)
            bytes[i] ^= Key[i % Key.Length];
        return bytes;
    }
}
