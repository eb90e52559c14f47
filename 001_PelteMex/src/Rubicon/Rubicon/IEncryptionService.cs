/*
 * Turns a plain-text string into an encrypted string through one method.
 */
namespace PelteMex.Rubicon.Rubicon;

public interface IEncryptionService
{
    string Encrypt(string plainText);
}
